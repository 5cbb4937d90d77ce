/*
 * Carries a file to write: its bytes, target directory, file name, file type and the naming
 * strategy for the file.
 */
using QuasaRia.Core.Scheduler;

namespace QuasaRia.Core.ApiClient.Models.SaveFiles {
    public class SaveFileApiModel {
        public string TargetDirectory { get; set; }
        public FileNamingStrategy NamingStrategy { get; set; }
        public string FileName { get; set; }
        public GenerationFileType FileType { get; set; }
        public byte[] FileData { get; set; }
    }
}
