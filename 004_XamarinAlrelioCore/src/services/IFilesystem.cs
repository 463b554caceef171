/*
 * Platform filesystem contract: creates base and per-profile directories, and resolves folder
 * paths and per-profile database paths, plain and ciphered.
 */
namespace XamarinAlrelioCore.services
{
    public interface IFilesystem
    {
        bool createBaseDirectories();
        bool createUserDirectory(string profileIdx);
        string getUserDBFile(string profileIdx);
        string getUserDBCipheredFile(string profileIdx);
        string getDBFolder();
        string getUserFolder(string profileIdx);
        string getUsersFolder();
    }
}
