using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.ApiClient.Models.Permissions;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Repository;

namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects {
    public class RepositoryObjectDescriptorModel :
        IRepositoryAttributes,
        IHasPermissions {

        public string Name { get; set; }

        public bool Exists { get; set; }

        public bool CanModify { get; set; }

        public bool CanChangePermissions { get; set; }

        public bool Deleted { get; set; }

        public string DeletedBy { get; set; }

        public DateTime? DateDeleted { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime DateModified { get; set; }

        /// <summary>
        /// Gets or sets the version number of the object.
        /// </summary>
        /// <remarks>This value is set by the Repository when an object is saved; versions are assigned sequentially starting at 1.</remarks>
        /// <value>
        /// The version.
        /// </value>
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the folder guid of the object.
        /// </summary>
        public Guid FolderId { get; set; }

        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the Type of this object.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets the short type description.
        /// </summary>
        public string TypeDescription => GetTypeDescription(Type);

        public JsonSerializableDictionary<string, IEnumerable<string>> Properties { get; set; }

        /// <summary>
        /// Gets or sets the serialized Object.
        /// </summary>
        public string SerializedObject { get; set; }

        public string Comments { get; set; }

        public DateTime DateLastAccessed { get; set; }

        /// <summary>
        /// Gets the property value that corresponds to a given property key.
        /// </summary>
        /// <param name="propertyKey">The property key.</param>
        /// <returns></returns>
        public IEnumerable<string> PropertyValue(string propertyKey) {
            IEnumerable<string> result = Enumerable.Empty<string>();

            // A null Properties or a missing key both yield an empty sequence, never null.
            if (!Properties?.TryGetValue(propertyKey, out result) == true)
                result = Enumerable.Empty<string>();

            return result;
        }

        /// <summary>
        /// Identity is by Id alone; this overload does not override object.Equals or GetHashCode.
        /// </summary>
        public bool Equals(RepositoryObjectDescriptorModel other) {
            if (other == null) return false;
            return Id == other.Id;
        }

        /// <summary>
        /// For example "X.Y.OlapReport" becomes "Report", and "X.Y.DataSourceConnection" becomes
        /// "Data Source Connection". Null or blank input is returned unchanged.
        /// </summary>
        public static string GetTypeDescription(string type) {
            string result = type;

            if (!string.IsNullOrWhiteSpace(type)) {
                result = type.StringAfterLast(".");

                if (result == "OlapReport") {
                    result = "Report";
                }

                if (!string.IsNullOrWhiteSpace(result)) {
                    result = Humanizer.StringHumanizeExtensions.Humanize(result, Humanizer.LetterCasing.Title);
                }
            }

            return result;
        }
    }
}
