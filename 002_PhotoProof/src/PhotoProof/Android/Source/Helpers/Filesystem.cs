/*
 * Every path is built from the app's private files directory: for profile "abc" the database is
 * <files>/db/abc.db, the ciphered file <files>/db/abc.db.aes and the folder <files>/users/abc.
 * createBaseDirectories has to run before database files are written there.
 */
using System.IO;
using XamarinAlrelioCore.services;

namespace PhotoProof.Android.Source.Helpers
{
    /// <summary>
    /// Folders of the core library's accounts under the app's private files: "db" holds one
    /// database per profile, "users" one folder per profile.
    /// </summary>
    public class Filesystem : IFilesystem
    {
        private static string Root
        {
            get { return Xamarin.Forms.Forms.Context.FilesDir.AbsolutePath; }
        }

        /// <summary>
        /// CreateDirectory does nothing for a folder that already exists, so this can run at every
        /// start; a failure throws rather than returning false.
        /// </summary>
        public bool createBaseDirectories()
        {
            Directory.CreateDirectory(getDBFolder());
            Directory.CreateDirectory(getUsersFolder());
            return true;
        }

        public bool createUserDirectory(string profileIdx)
        {
            Directory.CreateDirectory(getUserFolder(profileIdx));
            return true;
        }

        public string getUserDBFile(string profileIdx)
        {
            return Path.Combine(getDBFolder(), profileIdx + ".db");
        }

        public string getUserDBCipheredFile(string profileIdx)
        {
            return Path.Combine(getDBFolder(), profileIdx + ".db.aes");
        }

        public string getDBFolder()
        {
            return Path.Combine(Root, "db");
        }

        public string getUserFolder(string profileIdx)
        {
            return Path.Combine(getUsersFolder(), profileIdx);
        }

        public string getUsersFolder()
        {
            return Path.Combine(Root, "users");
        }
    }
}
