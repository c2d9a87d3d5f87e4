using System;
using System.IO;
using System.Reflection;

namespace SwUpdateApp
{
    /// <summary>
    /// Reads an Intel HEX image embedded in this assembly one record at a time, as the bytes that
    /// its hex digits stand for: count, address high, address low, type, data, checksum.
    /// </summary>
    class HexFileParser
    {
        private string[] _records;
        private int _nextRecord;

        /// <summary>
        /// The name must match an embedded resource exactly. False when there is none.
        /// </summary>
        public bool OpenHexFile(string name)
        {
            _records = null;
            _nextRecord = 0;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (stream == null)
                    return false;
                using (StreamReader reader = new StreamReader(stream))
                {
                    _records = reader.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            return true;
        }

        public int GetNumRecords()
        {
            return (_records == null) ? 0 : _records.Length;
        }

        /// <summary>
        /// Returns the record's length, or 0 when it would not fit in maxLength. eof is true once
        /// the end of the file is reached; with no file open it returns 0 and eof is false.
        /// </summary>
        public int GetNextHexRecord(ref byte[] data, int maxLength, out bool eof)
        {
            eof = false;
            if (_records == null)
                return 0;
            if (_nextRecord >= _records.Length)
            {
                eof = true;
                return 0;
            }

            string record = _records[_nextRecord].Trim().TrimStart(':');
            int length = record.Length / 2;
            if (length > maxLength)
                return 0;
            for (int i = 0; i < length; i++)
                data[i] = Convert.ToByte(record.Substring(2 * i, 2), 16);
            _nextRecord++;
            eof = (_nextRecord == _records.Length);
            return length;
        }
    }
}
