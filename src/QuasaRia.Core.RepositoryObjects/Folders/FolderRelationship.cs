using QuasaRia.Core.Contracts;
using QuasaRia.Core.Repository.Folders;
using System;

namespace QuasaRia.Core.RepositoryObjects.Folders {
    /// <summary>
    /// A FolderRelationship designates the Parent and Child where the Child
    /// should exist within the Parent folder.
    /// </summary>
    public class FolderRelationship {

        public FolderType Parent { get; private set; }
        public FolderType Child { get; private set; }

        public FolderRelationship(FolderType parent, FolderType child) {

            // A relationship always links two different folder types; the same type on both sides
            // is rejected.
            Contract.Requires<ArgumentException>(parent != child,
                "Parent cannot be related to itself.");

            Parent = parent;
            Child = child;
        }

    }
}
