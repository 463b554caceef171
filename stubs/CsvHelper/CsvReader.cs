// Stand-in for CsvHelper's 2.x API (no served CsvHelper version has FieldHeaders): a CsvReader over a
// TextReader whose ReadHeader reads the first record and exposes its fields as FieldHeaders.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CsvHelper
{
    public class CsvReader
    {
        private readonly TextReader reader;

        public CsvReader(TextReader reader) { this.reader = reader; }

        public string[] FieldHeaders { get; private set; }

        /// <summary>Reads one record: fields split on commas; a field that starts with a quote runs to
        /// its closing quote (a doubled quote stands for one), commas and line breaks included.</summary>
        public bool ReadHeader()
        {
            if (reader.Peek() < 0)
                return false;
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, atStart = true;
            int c;
            while ((c = reader.Read()) >= 0)
            {
                char ch = (char)c;
                if (quoted)
                {
                    if (ch == '"')
                    {
                        if (reader.Peek() == '"') { reader.Read(); field.Append('"'); }
                        else quoted = false;
                    }
                    else field.Append(ch);
                }
                else if (ch == '"' && atStart) { quoted = true; atStart = false; }
                else if (ch == ',') { fields.Add(field.ToString()); field.Clear(); atStart = true; }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && reader.Peek() == '\n') reader.Read();
                    break;
                }
                else { field.Append(ch); atStart = false; }
            }
            fields.Add(field.ToString());
            FieldHeaders = fields.ToArray();
            return true;
        }
    }
}

namespace CsvHelper.Configuration
{
    /// <summary>Configuration of a reader; KExtra imports the namespace.</summary>
    public class CsvConfiguration
    {
    }
}
