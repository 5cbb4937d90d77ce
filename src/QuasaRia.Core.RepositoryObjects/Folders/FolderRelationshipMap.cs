using QuasaRia.Core.Repository.Folders;
using System;
using System.Collections.Generic;

namespace QuasaRia.Core.RepositoryObjects.Folders {
    /// <summary>
    /// The way this collection of folders is descriptive is that each folder
    /// will exist in a specific folder. This class is designed to serialize
    /// down to a string that will then be encrypted and saved as a system
    /// header value. When saving it takes the child folders and populates
    /// an enumerable of FolderTypes. The FolderTypes section serializes
    /// down to very little.  
    /// </summary> 
    public class FolderRelationshipMap {

        /// <summary>
        /// This key is used to act as a decryptor. The point of this key
        /// is that not every header is an encrypted header, so having
        /// a known key allows for a reasonable comparison that the property
        /// is in fact encrypted.
        /// </summary>
        public const string RelationshipKey = "RELATIONSHIP_KEY_PLACEHOLDER";

        public IEnumerable<FolderRelationship> Relationships { get; private set; }

        /// <summary>
        /// Every special folder sits in the root, except the benchmark and regression test
        /// folders, which sit in Playlists, and ReportTemplates, which sits in its group.
        /// </summary>
        public FolderRelationshipMap () {

            var relationships = new List<FolderRelationship>();

            foreach (FolderType folderType in Enum.GetValues(typeof(FolderType))) {
                if (folderType == FolderType.Root || folderType == FolderType.NormalFolder) {
                    continue;
                }

                var parent = FolderType.Root;
                if (folderType == FolderType.PlaylistBenchmark || folderType == FolderType.RegressionTests) {
                    parent = FolderType.Playlists;
                }
                else if (folderType == FolderType.ReportTemplates) {
                    parent = FolderType.ReportTemplatesGroup;
                }

                relationships.Add(new FolderRelationship(parent, folderType));
            }

            Relationships = relationships;
        }

        public IEnumerable<FolderType> AsEnumerable () {

            var list = new List<FolderType>();
            // Zero stands for the root and is always first, so a map with two relationships yields
            // three entries: root and both children.
            list.Add(FolderType.Root); // add root

            // Only children are listed; each parent is expected to appear as another
            // relationship's child or be the root.
            foreach (var relationship in Relationships) {
                list.Add(relationship.Child);
            }

            return list;

        }

    }

}
