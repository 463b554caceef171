// Stand-in for Mono.Android's Android.Media.ExifInterface: reads the Exif (APP1) segment of a JPEG,
// keeps its tags, and SaveAttributes writes them back with the ones set, text as ISO-8859-1 bytes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Android.Media
{
    /// <summary>
    /// Only the ten tags in Tags are handled here, and there is no GetAttribute. Android's
    /// ExifInterface reads and writes its full set of standard tags, and it also reads PNG, WebP,
    /// HEIF and raw files. In this stub, a file without a JPEG Exif segment simply yields no tags.
    /// </summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagCopyright = "Copyright";
        public const string TagSoftware = "Software";
        public const string TagUserComment = "UserComment";
        public const string TagGpsLatitude = "GPSLatitude";
        public const string TagGpsLatitudeRef = "GPSLatitudeRef";
        public const string TagGpsLongitude = "GPSLongitude";
        public const string TagGpsLongitudeRef = "GPSLongitudeRef";
        public const string TagGpsAltitude = "GPSAltitude";
        public const string TagGpsAltitudeRef = "GPSAltitudeRef";

        const ushort Byte = 1, Ascii = 2, Short = 3, Long = 4, Rational = 5, Undefined = 7;
        const ushort ExifPointer = 0x8769, GpsPointer = 0x8825;
        static readonly int[] UnitSizes = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };
        static readonly byte[] ExifHeader = Encoding.ASCII.GetBytes("Exif\0\0");
        static readonly Encoding Latin1 = Encoding.Latin1;

        /// <summary>Name: IFD (0 main, 1 Exif, 2 GPS), tag number, type.</summary>
        static readonly Dictionary<string, (int ifd, ushort tag, ushort type)> Tags = new Dictionary<string, (int, ushort, ushort)>
        {
            { TagSoftware, (0, 0x0131, Ascii) },
            { TagCopyright, (0, 0x8298, Ascii) },
            { TagUserComment, (1, 0x9286, Undefined) },
            { TagGpsLatitudeRef, (2, 0x0001, Ascii) },
            { TagGpsLatitude, (2, 0x0002, Rational) },
            { TagGpsLongitudeRef, (2, 0x0003, Ascii) },
            { TagGpsLongitude, (2, 0x0004, Rational) },
            { TagGpsAltitudeRef, (2, 0x0005, Byte) },
            { TagGpsAltitude, (2, 0x0006, Rational) },
            { "GPSTimeStamp", (2, 0x0007, Rational) },
        };

        readonly string filename;
        /// <summary>Per IFD: tag to (type, count, value bytes in big-endian order).</summary>
        readonly SortedDictionary<ushort, (ushort type, uint count, byte[] data)>[] ifds =
        {
            new SortedDictionary<ushort, (ushort, uint, byte[])>(),
            new SortedDictionary<ushort, (ushort, uint, byte[])>(),
            new SortedDictionary<ushort, (ushort, uint, byte[])>()
        };

        public ExifInterface(string filename)
        {
            this.filename = filename;
            var exif = FindExif(File.ReadAllBytes(filename), out _, out _);
            if (exif != null)
                ReadTiff(exif);
        }

        public void SetAttribute(string tag, string value)
        {
            // A name outside Tags is dropped without notice. Setting another standard tag, such as
            // the date or the camera model, therefore has no effect in this stub, whereas Android
            // would store it.
            if (!Tags.TryGetValue(tag, out var info))
                return;
            if (value == null)
            {
                ifds[info.ifd].Remove(info.tag);
                return;
            }
            byte[] data;
            uint count;
            switch (info.type)
            {
                case Ascii:
                    data = Latin1.GetBytes(value + "\0");
                    count = (uint)data.Length;
                    break;
                case Undefined:
                    data = Concat(Encoding.ASCII.GetBytes("ASCII\0\0\0"), Latin1.GetBytes(value));
                    count = (uint)data.Length;
                    break;
                case Byte:
                    var bytes = value.Split(',');
                    data = new byte[bytes.Length];
                    for (int i = 0; i < bytes.Length; i++)
                        data[i] = byte.Parse(bytes[i].Trim(), CultureInfo.InvariantCulture);
                    count = (uint)data.Length;
                    break;
                default:
                    var parts = value.Split(',');
                    data = new byte[parts.Length * 8];
                    for (int i = 0; i < parts.Length; i++)
                    {
                        var fraction = parts[i].Split('/');
                        long numerator, denominator = 1;
                        if (fraction.Length == 2)
                        {
                            numerator = long.Parse(fraction[0].Trim(), CultureInfo.InvariantCulture);
                            denominator = long.Parse(fraction[1].Trim(), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            denominator = 10000;
                            numerator = (long)Math.Round(double.Parse(parts[i].Trim(), CultureInfo.InvariantCulture) * denominator);
                        }
                        PutUInt(data, i * 8, (uint)numerator);
                        PutUInt(data, i * 8 + 4, (uint)denominator);
                    }
                    count = (uint)parts.Length;
                    break;
            }
            ifds[info.ifd][info.tag] = (info.type, count, data);
        }

        /// <summary>Rewrites the file with one Exif segment holding every tag, right after SOI (and JFIF's APP0).</summary>
        public void SaveAttributes()
        {
            var jpeg = File.ReadAllBytes(filename);
            FindExif(jpeg, out int start, out int length);
            var rest = new MemoryStream();
            rest.Write(jpeg, 0, start);
            rest.Write(jpeg, start + length, jpeg.Length - start - length);
            var image = rest.ToArray();
            if (image.Length < 2 || image[0] != 0xFF || image[1] != 0xD8)
                throw new IOException("Invalid image: " + filename);
            int insert = 2;
            if (image.Length > 4 && image[2] == 0xFF && image[3] == 0xE0)
                insert = 4 + ((image[4] << 8) | image[5]);

            var tiff = WriteTiff();
            var segmentLength = 2 + ExifHeader.Length + tiff.Length;
            if (segmentLength > 0xFFFF)
                throw new IOException("Exif data too large");
            var output = new MemoryStream();
            output.Write(image, 0, insert);
            output.Write(new byte[] { 0xFF, 0xE1, (byte)(segmentLength >> 8), (byte)segmentLength }, 0, 4);
            output.Write(ExifHeader, 0, ExifHeader.Length);
            output.Write(tiff, 0, tiff.Length);
            output.Write(image, insert, image.Length - insert);
            File.WriteAllBytes(filename, output.ToArray());
        }

        /// <summary>The TIFF data of the Exif APP1 segment, and where that segment lies (length 0 if none).</summary>
        static byte[] FindExif(byte[] jpeg, out int start, out int length)
        {
            start = 2;
            length = 0;
            for (int i = 2; i + 4 <= jpeg.Length && jpeg[i] == 0xFF;)
            {
                int marker = jpeg[i + 1];
                if (marker == 0xDA || marker == 0xD9)
                    break;
                int size = (jpeg[i + 2] << 8) | jpeg[i + 3];
                if (marker == 0xE1 && size >= 8 && i + 2 + size <= jpeg.Length && Matches(jpeg, i + 4, ExifHeader))
                {
                    start = i;
                    length = 2 + size;
                    var tiff = new byte[size - 2 - ExifHeader.Length];
                    Array.Copy(jpeg, i + 4 + ExifHeader.Length, tiff, 0, tiff.Length);
                    return tiff;
                }
                i += 2 + size;
            }
            return null;
        }

        void ReadTiff(byte[] tiff)
        {
            if (tiff.Length < 8)
                return;
            bool little = tiff[0] == 'I';
            // Only IFD0 and its Exif and GPS sub-IFDs are read. The thumbnail IFD that follows
            // IFD0 is never followed, so saving drops any embedded thumbnail, which Android's
            // ExifInterface carries over.
            ReadIfd(tiff, little, (int)GetUInt(tiff, 4, little), 0, 0);
        }

        void ReadIfd(byte[] tiff, bool little, int offset, int ifd, int depth)
        {
            if (offset <= 0 || offset + 2 > tiff.Length || depth > 2)
                return;
            int count = GetUShort(tiff, offset, little);
            for (int i = 0; i < count; i++)
            {
                int entry = offset + 2 + i * 12;
                if (entry + 12 > tiff.Length)
                    return;
                ushort tag = GetUShort(tiff, entry, little);
                ushort type = GetUShort(tiff, entry + 2, little);
                uint n = GetUInt(tiff, entry + 4, little);
                if (ifd == 0 && (tag == ExifPointer || tag == GpsPointer))
                {
                    ReadIfd(tiff, little, (int)GetUInt(tiff, entry + 8, little), tag == ExifPointer ? 1 : 2, depth + 1);
                    continue;
                }
                // The Interoperability pointer 0xA005 is skipped here, so SaveAttributes writes no
                // interoperability IFD, whereas Android keeps it.
                if (type >= UnitSizes.Length || UnitSizes[type] == 0 || tag == 0xA005)
                    continue;
                long size = n * (long)UnitSizes[type];
                long at = size <= 4 ? entry + 8 : GetUInt(tiff, entry + 8, little);
                if (at + size > tiff.Length)
                    continue;
                var data = new byte[size];
                Array.Copy(tiff, at, data, 0, size);
                if (little)
                {
                    int unit = type == Rational || type == 10 ? 4 : UnitSizes[type];
                    for (int j = 0; unit > 1 && j + unit <= data.Length; j += unit)
                        Array.Reverse(data, j, unit);
                }
                ifds[ifd][tag] = (type, n, data);
            }
        }

        byte[] WriteTiff()
        {
            var main = new SortedDictionary<ushort, (ushort type, uint count, byte[] data)>(ifds[0]);
            // The pointers' values are set once the sizes are known.
            if (ifds[1].Count > 0) main[ExifPointer] = (Long, 1, new byte[4]);
            if (ifds[2].Count > 0) main[GpsPointer] = (Long, 1, new byte[4]);
            uint exifAt = 8 + Size(main);
            uint gpsAt = exifAt + (ifds[1].Count > 0 ? Size(ifds[1]) : 0);
            if (ifds[1].Count > 0) PutUInt(main[ExifPointer].data, 0, exifAt);
            if (ifds[2].Count > 0) PutUInt(main[GpsPointer].data, 0, gpsAt);

            var output = new MemoryStream();
            output.Write(new byte[] { (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8 }, 0, 8);
            WriteIfd(output, main);
            if (ifds[1].Count > 0) WriteIfd(output, ifds[1]);
            if (ifds[2].Count > 0) WriteIfd(output, ifds[2]);
            return output.ToArray();
        }

        static uint Size(SortedDictionary<ushort, (ushort type, uint count, byte[] data)> ifd)
        {
            uint size = 2 + 12 * (uint)ifd.Count + 4;
            foreach (var entry in ifd.Values)
                if (entry.data.Length > 4)
                    size += (uint)(entry.data.Length + entry.data.Length % 2);
            return size;
        }

        static void WriteIfd(MemoryStream output, SortedDictionary<ushort, (ushort type, uint count, byte[] data)> ifd)
        {
            uint start = (uint)output.Position;
            uint dataAt = start + 2 + 12 * (uint)ifd.Count + 4;
            var table = new byte[dataAt - start];
            var values = new MemoryStream();
            table[0] = (byte)(ifd.Count >> 8);
            table[1] = (byte)ifd.Count;
            int i = 0;
            foreach (var pair in ifd)
            {
                int entry = 2 + i++ * 12;
                table[entry] = (byte)(pair.Key >> 8);
                table[entry + 1] = (byte)pair.Key;
                table[entry + 2] = (byte)(pair.Value.type >> 8);
                table[entry + 3] = (byte)pair.Value.type;
                PutUInt(table, entry + 4, pair.Value.count);
                var data = pair.Value.data;
                if (data.Length <= 4)
                    Array.Copy(data, 0, table, entry + 8, data.Length);
                else
                {
                    PutUInt(table, entry + 8, dataAt + (uint)values.Length);
                    values.Write(data, 0, data.Length);
                    if (data.Length % 2 == 1)
                        values.WriteByte(0);
                }
            }
            output.Write(table, 0, table.Length);
            values.WriteTo(output);
        }

        static bool Matches(byte[] data, int at, byte[] expected)
        {
            for (int i = 0; i < expected.Length; i++)
                if (at + i >= data.Length || data[at + i] != expected[i])
                    return false;
            return true;
        }

        static byte[] Concat(byte[] a, byte[] b)
        {
            var result = new byte[a.Length + b.Length];
            a.CopyTo(result, 0);
            b.CopyTo(result, a.Length);
            return result;
        }

        static ushort GetUShort(byte[] d, int at, bool little) =>
            little ? (ushort)(d[at] | d[at + 1] << 8) : (ushort)(d[at] << 8 | d[at + 1]);

        static uint GetUInt(byte[] d, int at, bool little) =>
            little ? (uint)(d[at] | d[at + 1] << 8 | d[at + 2] << 16 | d[at + 3] << 24)
                   : (uint)(d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]);

        static void PutUInt(byte[] d, int at, uint value)
        {
            d[at] = (byte)(value >> 24);
            d[at + 1] = (byte)(value >> 16);
            d[at + 2] = (byte)(value >> 8);
            d[at + 3] = (byte)value;
        }
    }
}
