using System.Collections.Generic;
using System.IO;

namespace QuasaRia.Core.IO
{
    /// <summary>
    /// Folder operations, so callers can be given another file system.
    /// </summary>
    public interface IDirectory
    {
        void CreateDirectory(string path);

        void Delete(string path, bool recursive = true);

        bool Exists(string path);

        string GetCurrentDirectory();

        IEnumerable<string> GetDirectories(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly);

        IEnumerable<string> GetFiles(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly);

        void SetCurrentDirectory(string currentDirectory);

        bool IsDirectoryWritable(string dirPath, bool throwIfFails = false);
    }
}
