/*
 * Thin wrapper over System.IO for reading, moving and deleting files and for locating folders;
 * Move and Delete log IO failures and report them as false instead of throwing.
 */
using System;
using System.IO;

namespace PhotoProof.Android.Source.Helpers
{
    public class FileSystemTools : IFileSystemTools
    {
        public StreamReader GetStreamReaderFromFile(string Filepath)
        {
            return new StreamReader(Filepath);
        }

        /// <summary>
        /// For /a/b/c.jpg this returns /a/b.
        /// </summary>
        public string GetParentDirecory(string filepath)
        {
            return Directory.GetParent(filepath).FullName;
        }

        /// <summary>
        /// Only IOException is caught: a missing source or an existing destination returns false,
        /// while permission errors or invalid paths still reach the caller.
        /// </summary>
        public bool Move(string inputPath, string outputPath)
        {
            try
            {
                File.Move(inputPath, outputPath);
                return true;
            }
            catch (IOException ex)
            {
                Console.WriteLine("FileSystemTools.Move: " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// File.Delete does not throw for a missing file, so deleting an absent path still returns
        /// true.
        /// </summary>
        public bool Delete(string filepath)
        {
            try
            {
                File.Delete(filepath);
                return true;
            }
            catch (IOException ex)
            {
                Console.WriteLine("FileSystemTools.Delete: " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }

        public string CurrentDocumentFolder()
        {
            return System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
    }
}
