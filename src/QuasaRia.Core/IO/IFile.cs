using System.IO;

namespace QuasaRia.Core.IO
{
    /// <summary>
    /// File operations, so callers can be given another file system.
    /// </summary>
    public interface IFile
    {
        string GetTempFileName();

        void Copy(string source, string destination, bool overwrite = false);

        void Delete(string filePath);

        bool Exists(string filePath);

        void Move(string source, string destination);

        FileStream OpenRead(string filePath);

        FileStream OpenWrite(string filePath);

        string ReadAllText(string filePath);

        byte[] ReadAllBytes(string filePath);

        void WriteAllText(string filePath, string contents);

        void WriteAllBytes(string filePath, byte[] contents);

        StreamWriter AppendText(string filePath);

        void SetAttributesReadOnly(string filePath);

        void SetAttributesNormal(string filePath);
    }
}
