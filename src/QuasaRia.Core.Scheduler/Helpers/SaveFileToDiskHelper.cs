/*
 * Writes a generated file's bytes into a directory under a name chosen by a naming strategy. Save
 * first checks that the directory is writable, then builds a full path. The file name is made
 * safe, optionally given a suffix (a local date, a date-time or a five-digit counter), and then
 * given the extension for the file's type. The counter strategy probes the directory for the first
 * unused number.
 */
using QuasaRia.Core.IO;
using System;
using System.IO;

namespace QuasaRia.Core.Scheduler.Helpers
{
    /// <summary>
    /// Saves a file to a specified location on the file system.
    /// </summary>
    public class SaveFileToDiskHelper
    {
        /// <summary>
        /// Both stamps come from DateTime.Now, so they are local time. The date-time form joins the
        /// date to hours and minutes with an underscore and contains no colons.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";
        private const string DateTimeFormat = "yyyy-MM-dd_HHmm";

        /// <summary>
        /// Saves a specified file to a given directory using a specified <see cref="FileNamingStrategy"/>.
        /// </summary>
        public static void Save(GeneratedFile generatedFile, string targetDirectory, FileNamingStrategy namingStrategy)
        {
            // Fails before any name is built, so a missing or read-only directory never reaches
            // the write to the file system.
            if (!CanSaveDirectory(targetDirectory))
            {
                throw new Exception($"Could not save file to {targetDirectory}. Either the directory does not exist or there is no write access.");
            }

            var saveDirectory = new DirectoryInfo(targetDirectory);
            var fileData = generatedFile.FileData;
            var fileName = GenerateFileNameForNamingStrategy(generatedFile, saveDirectory, namingStrategy);
            // WriteAllBytes overwrites an existing file, so ItemName and the stamped strategies
            // replace a same-named file.
            System.IO.File.WriteAllBytes(fileName, fileData);
        }

        /// <summary>
        /// Indicates of the provided directory exists AND has local write access permissions.
        /// </summary>
        /// <param name="directory">Directory Path.</param>
        /// <returns>Bool indicating if directory exist.</returns>
        public static bool CanSaveDirectory(string directory)
        {
            var directoryOperations = new QuasaRia.Core.IO.Directory();
            return directoryOperations.IsDirectoryWritable(directory, false);
        }

        private static string GenerateFileNameForNamingStrategy(GeneratedFile generatedFile, DirectoryInfo targetDirectory, FileNamingStrategy namingStrategy)
        {
            // Every strategy starts from the safe name. The extension is only added at the end by
            // GenerateFullPath, so any suffix sits before the extension.
            string safeFileName = GeneratedFile.ConvertToSafeFilename(generatedFile.FileName);

            string result;
            switch (namingStrategy)
            {
                case FileNamingStrategy.ItemName:
                    result = safeFileName;
                    break;
                case FileNamingStrategy.AppendIncrementingNumber:
                    result = GenerateFileNameWithIncrementAppended(safeFileName, targetDirectory, generatedFile.FileType);
                    break;
                case FileNamingStrategy.AppendDate:
                    var date = DateTime.Now.ToString(DateFormat);
                    result = $"{safeFileName} - {date}";
                    break;
                case FileNamingStrategy.AppendDateTime:
                    var datetime = DateTime.Now.ToString(DateTimeFormat);
                    result = $"{safeFileName} - {datetime}";
                    break;
                default:
                    throw new NotImplementedException();
            }

            return GenerateFullPath(result, targetDirectory, generatedFile.FileType);
        }

        private static string GenerateFileNameWithIncrementAppended(string safeFileName, DirectoryInfo targetDirectory, GenerationFileType fileType)
        {
            GenerateFullPath(safeFileName, targetDirectory, fileType);

            string fileExtension = GeneratedFile.GetFileExtension(fileType);

            //get the count, so a search doesn't get wasted on guaranteed incorrect name by just starting increment at existing count.
            string searchString = $"{safeFileName} - ?????.{fileExtension}";

            // Probing starts at the count of files matching the numbered pattern plus one, so
            // lower gaps are not reused. Example: name - 00001, 00002 and 00005 exist, so the
            // count is 3 and probing starts at 4; name - 00004 is free, so it is chosen.
            int startingIncrement = targetDirectory.GetFiles(searchString, SearchOption.TopDirectoryOnly).Length + 1;
            string result = null;
            // Numbers are padded to five digits and capped at 9999. If every probed name exists,
            // result stays null and the method throws.
            for (int i = startingIncrement; i < 10000; i++)
            {
                var attemptText = $"{safeFileName} - {i.ToString("D5")}";
                bool fileExist = System.IO.File.Exists(GenerateFullPath(attemptText, targetDirectory, fileType));
                if (!fileExist)
                {
                    result = attemptText;
                    break;
                }
            }

            if (result == null)
            {
                throw new Exception($"There are too many files of the name {safeFileName} in {targetDirectory}. Please remove the files.");
            }

            return result;
        }

        private static string GenerateFullPath(string safeFileName, DirectoryInfo targetDirectory, GenerationFileType fileType)
        {
            string fileExtension = GeneratedFile.GetFileExtension(fileType);

            string file = $"{safeFileName}.{fileExtension}";

            // Path.Combine joins the directory path as given with the name plus extension. The
            // extension comes from the file type, not from the original file name.
            return Path.Combine(targetDirectory.ToString(), file);
        }
    }
}
