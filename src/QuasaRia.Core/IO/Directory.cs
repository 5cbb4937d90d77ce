/*
 * Exposes System.IO.Directory operations through the IDirectory interface, forwarding each
 * argument unchanged so the framework's defaults and exceptions reach the caller, and adds a probe
 * that tests whether a folder accepts new files.
 */
using System.Collections.Generic;
using System.IO;

namespace QuasaRia.Core.IO
{
    public class Directory : IDirectory
    {
        public void CreateDirectory(string path)
        {
            System.IO.Directory.CreateDirectory(path);
        }

        public void Delete(string path, bool recursive = true)
        {
            System.IO.Directory.Delete(path, recursive);
        }

        public bool Exists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        public string GetCurrentDirectory()
        {
            return System.IO.Directory.GetCurrentDirectory();
        }

        public IEnumerable<string> GetDirectories(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return System.IO.Directory.GetDirectories(path, searchPattern, searchOption);
        }

        public IEnumerable<string> GetFiles(string path, string searchPattern = "*",SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return System.IO.Directory.GetFiles( path, searchPattern, searchOption);
        }

        public void SetCurrentDirectory(string currentDirectory)
        {
            System.IO.Directory.SetCurrentDirectory(currentDirectory);
        }

        /// <summary>
        /// Tests writability by actually creating a file rather than reading permissions; any
        /// exception from the attempt, not only an access denial, counts as not writable.
        /// </summary>
        public bool IsDirectoryWritable(string dirPath, bool throwIfFails = false)
        {
            try
            {
                // The random name avoids clashing with existing files, and DeleteOnClose removes
                // the file when the using block disposes the stream, so a successful probe leaves
                // nothing behind.
                using (var fs = System.IO.File.Create(
                    Path.Combine(
                        dirPath,
                        Path.GetRandomFileName()),
                    1,
                    FileOptions.DeleteOnClose)
                    )
                { }
                return true;
            }
            catch
            {
                // With throwIfFails true the original exception is rethrown with its stack trace
                // intact; otherwise every failure becomes false.
                if (throwIfFails)
                    throw;
                else
                    return false;
            }
        } 
    }
}
