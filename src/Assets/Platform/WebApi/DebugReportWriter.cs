/*
 * Builds a binary report as a run of fields, each written as "<byte length>-<name>|" followed by
 * the raw bytes; for example, Add("title", "abc") gives "3-title|abc". Fields follow each other
 * with no delimiter, so a reader must rely on the length prefix.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Assets.Platform.WebApi
{
    public class DebugReportWriter
    {
        static readonly byte[] _separator = Encoding.UTF8.GetBytes("|");
        
        List<byte[]> _data = new List<byte[]>();

        public void Add(string name, string data)
        {
            // Encoding.GetBytes throws on a null string, so a null report field fails here.
            var stringByte = Encoding.UTF8.GetBytes(data);
            Add(name, stringByte);
        }

        public void Add(string name, byte[] data)
        {
            _data.Add(Encoding.UTF8.GetBytes(data.LongLength + "-" + name));
            _data.Add(_separator);
            _data.Add(data);
        }

        public byte[] GetData()
        { 
            return _data.SelectMany(x => x).ToArray(); 
        }
    }
}
