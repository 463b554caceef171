/*
 * File adapter that supplies the core library's streams: reads open an existing file read-only,
 * and writes open or create it with read-write access without truncating existing content.
 */
using System.IO;
using XamarinAlrelioCore.abstracts;

namespace PhotoProof.Android.inherite
{
    class KxFile : AFile
    {
        public KxFile(string path) : base(path)
        {

        }

        public override Stream OpenRead(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        public override Stream OpenWrite(string path)
        {
            return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }


    }
}
