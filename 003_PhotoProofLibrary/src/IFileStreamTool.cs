/*
 * Platform hook that opens a readable stream for a file path.
 */
using System.IO;

namespace PhotoProofLibrary
{
    public interface IFileStreamTool
    {
        Stream GetStreamReaderFromFile(string Filepath);
    }
}
