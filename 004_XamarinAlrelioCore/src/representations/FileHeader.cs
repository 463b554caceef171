/*
 * Wraps a fixed-size header buffer and decodes two things from it: a version, and for version 14
 * only, a 32-byte hash.
 */
using System;
using System.Text;

namespace XamarinAlrelioCore.representations
{
    public class FileHeader
    {
        public static int Size = 208;

        public Byte[] data { get; set; }

        public int version
        {
            // Reads bytes 2–3 as Latin-1 text; "14" parses to 14, and non-digit bytes make
            // Int32.Parse throw.
            get { return Int32.Parse(Portable.Text.Encoding.GetEncoding("ISO-8859-1").GetString(data, 2, 2)); }
        }
        
        public Byte[] hash
        {
            get {
                if(version == 14)
                {
                    Byte[] h = new Byte[32];
                    Array.Copy(data, 0, h, 0, 32);
                    return h;
                }
                return null;
            } 
        }
        
        public FileHeader()
        {
            data = new Byte[FileHeader.Size];
        }


    }
}
