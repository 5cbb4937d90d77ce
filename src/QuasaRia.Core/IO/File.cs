/*
 * Exposes System.IO.File operations through the IFile interface, each member passing its arguments
 * straight to the framework call so its behaviour and exceptions reach the caller unchanged.
 * Streams and writers returned here belong to the caller to dispose.
 */
using System;
using System.IO;

namespace QuasaRia.Core.IO
{
    public class File : IFile
    {
        public string GetTempFileName()
        {
            // Path.GetTempFileName creates an empty file on disk and returns its path, so the
            // caller owns deleting it.
            return Path.GetTempFileName();
        }

        public void Copy(string source, string destination, bool overwrite = false)
        {
            System.IO.File.Copy(source, destination, overwrite);
        }

        public void Delete(string filePath)
        {
            System.IO.File.Delete(filePath);
        }

        public bool Exists(string filePath)
        {
            return System.IO.File.Exists(filePath);
        }

        public DateTime GetLastWriteTimeUtc(string filePath)
        {
            return System.IO.File.GetLastWriteTimeUtc(filePath);
        }

        public void Move(string source, string destination)
        {
            System.IO.File.Move(source, destination);
        }

        public FileStream OpenRead(string filePath)
        {
            return System.IO.File.OpenRead(filePath);
        }

        /// <summary>
        /// File.OpenWrite creates a missing file but does not truncate an existing one, so writing
        /// fewer bytes than it held leaves the old tail in place.
        /// </summary>
        public FileStream OpenWrite(string filePath)
        {
            return System.IO.File.OpenWrite(filePath);
        }

        public string ReadAllText(string filePath)
        {
            return System.IO.File.ReadAllText(filePath);
        }
        
        public byte[] ReadAllBytes(string filePath)
        {
            return System.IO.File.ReadAllBytes(filePath);
        }

        public void WriteAllText(string filePath, string contents)
        {
            System.IO.File.WriteAllText(filePath, contents);
        }
        
        public void WriteAllBytes(string filePath, byte[] contents)
        {
            System.IO.File.WriteAllBytes(filePath, contents);
        }

        /// <summary>
        /// Creates the file if absent; the writer keeps it open until disposed.
        /// </summary>
        public StreamWriter AppendText(string filePath)
        {
            return System.IO.File.AppendText(filePath);
        }

        /// <summary>
        /// SetAttributes replaces the whole attribute set, so other flags such as Hidden are
        /// cleared while ReadOnly is set.
        /// </summary>
        public void SetAttributesReadOnly(string filePath)
        {
            System.IO.File.SetAttributes(filePath, FileAttributes.ReadOnly);
        }

        public void SetAttributesNormal(string filePath)
        {
            // Normal clears every other attribute, which is how a read-only file becomes writable
            // again.
            System.IO.File.SetAttributes(filePath, FileAttributes.Normal);
        }
    }
}
