/*
 * Request body for saving a repository object: its id, name, path, type name and assembly, the
 * client version, comments, and the object either as serialized text or as compressed bytes with a
 * scheme number.
 */
namespace QuasaRia.Core.ApiClient.Models.RepositoryObjects {
    public class SaveRepositoryObjectModel {

        /// <summary>
        /// The id is held as a string here, while RepositoryObjectDescriptorModel uses a Guid.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string ObjectTypeFullName { get; set; }

        public string ObjectTypeAssembly { get; set; }

        public string ClientApplicationVersion { get; set; }

        public string SerializedObject { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// Compression Scheme..
        /// </summary>
        public int CompressionScheme { get; set; }

        /// <summary>
        /// Gets or sets the compressed serialized object.
        /// </summary>
        public byte[] CompressedSerializedObject { get; set; }
    }
}
