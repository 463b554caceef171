// Stand-in for the Portable.Text.Encoding package (not served): Portable.Text.Encoding.GetEncoding
// hands every call on to the System.Text encoding of the same name.
namespace Portable.Text
{
    public class Encoding : System.Text.Encoding
    {
        private readonly System.Text.Encoding inner;

        private Encoding(System.Text.Encoding inner) : base(inner.CodePage) { this.inner = inner; }

        /// <summary>
        /// Names System.Text.Encoding does not know throw ArgumentException here, while the package
        /// carries its own code-page encodings.
        /// </summary>
        public static new Encoding GetEncoding(string name) => new Encoding(System.Text.Encoding.GetEncoding(name));

        public override int GetByteCount(char[] chars, int index, int count) => inner.GetByteCount(chars, index, count);
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) => inner.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        public override int GetCharCount(byte[] bytes, int index, int count) => inner.GetCharCount(bytes, index, count);
        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) => inner.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        public override int GetMaxByteCount(int charCount) => inner.GetMaxByteCount(charCount);
        public override int GetMaxCharCount(int byteCount) => inner.GetMaxCharCount(byteCount);
    }
}
