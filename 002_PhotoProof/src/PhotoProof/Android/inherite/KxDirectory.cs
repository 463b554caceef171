/*
 * Directory adapter for the core library: lists the files directly inside path, not those in
 * subfolders, and opens each one by name as a KxFile backed by local file streams.
 */
using System.Collections.Generic;
using XamarinAlrelioCore.abstracts;
using System.IO;

namespace PhotoProof.Android.inherite
{
    class KxDirectory : ADirectory
    {
        public KxDirectory(string path) : base(path)
        {
        }

        public override IEnumerable<string> GetAllFiles()
        {
            var files = Directory.EnumerateFiles(this.path);
            return files;
        }

        public override AFile OpenFile(string file)
        {
            return new KxFile(file);
        }
    }
}
