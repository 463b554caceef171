/*
 * Declares file operations: reading a file, moving, deleting, finding a parent directory, and
 * getting the current document folder.
 */
using System.IO;

namespace PhotoProof
{
    public interface IFileSystemTools
    {
        StreamReader GetStreamReaderFromFile(string Filepath);
		bool Move(string inputPath, string outputPath);
		string GetParentDirecory(string filepath);
        bool Delete(string path);

        string CurrentDocumentFolder();
    }
}
