// Stands in for LumenWorks.Framework.IO.Csv.CachedCsvReader: reads delimited records from a text
// reader, with optional header row, quoting, escaping, comment lines and trimming.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    public class CachedCsvReader : IDisposable
    {
        private readonly TextReader _Reader;
        private readonly char _Delimiter;
        private readonly char _Quote;
        private readonly char _Escape;
        private readonly char _Comment;
        private readonly bool _TrimSpaces;
        private string[] _Headers;
        private Dictionary<string, int> _HeaderIndexes;
        private string[] _Current;
        private int _FieldCount = -1;
        private bool _Disposed;

        public CachedCsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment, bool trimSpaces)
        {
            _Reader = reader ?? throw new ArgumentNullException(nameof(reader));
            HasHeaders = hasHeaders;
            _Delimiter = delimiter;
            _Quote = quote;
            _Escape = escape;
            _Comment = comment;
            _TrimSpaces = trimSpaces;
            MissingFieldAction = MissingFieldAction.ParseError;
        }

        public MissingFieldAction MissingFieldAction { get; set; }

        public bool HasHeaders { get; }

        /// <summary>
        /// The number of fields of each record: the header row's, else the first record's.
        /// </summary>
        public int FieldCount
        {
            get
            {
                EnsureHeaders();
                return Math.Max(_FieldCount, 0);
            }
        }

        public string this[int field]
        {
            get
            {
                if (_Current == null)
                    throw new InvalidOperationException("No current record.");
                if (field < 0 || field >= _Current.Length)
                    throw new ArgumentOutOfRangeException(nameof(field));
                return _Current[field];
            }
        }

        public string this[string field]
        {
            get
            {
                EnsureHeaders();
                if (_HeaderIndexes == null || field == null || !_HeaderIndexes.TryGetValue(field, out int index))
                    throw new ArgumentException($"'{field}' is not a field header.", nameof(field));
                return this[index];
            }
        }

        public string[] GetFieldHeaders()
        {
            EnsureHeaders();
            return _Headers == null ? new string[0] : (string[])_Headers.Clone();
        }

        public void CopyCurrentRecordTo(string[] array)
        {
            if (_Current == null)
                throw new InvalidOperationException("No current record.");
            Array.Copy(_Current, array, Math.Min(_Current.Length, array.Length));
        }

        public bool ReadNextRecord()
        {
            EnsureHeaders();
            List<string> fields = ReadRawRecord();
            if (fields == null)
            {
                _Current = null;
                return false;
            }
            if (_FieldCount < 0)
                _FieldCount = fields.Count;

            var record = new string[_FieldCount];
            for (int i = 0; i < _FieldCount; i++)
            {
                if (i < fields.Count)
                {
                    record[i] = fields[i];
                }
                else
                {
                    switch (MissingFieldAction)
                    {
                        case MissingFieldAction.ReplaceByEmpty:
                            record[i] = string.Empty;
                            break;
                        case MissingFieldAction.ReplaceByNull:
                            record[i] = null;
                            break;
                        default:
                            // A short record raises FormatException in this stub. LumenWorks
                            // raises MissingFieldCsvException instead.
                            throw new FormatException($"Record has {fields.Count} fields, {_FieldCount} expected.");
                    }
                }
            }
            _Current = record;
            return true;
        }

        private void EnsureHeaders()
        {
            if (!HasHeaders || _Headers != null)
                return;
            List<string> headers = ReadRawRecord();
            _Headers = headers == null ? new string[0] : headers.ToArray();
            _FieldCount = _Headers.Length;
            _HeaderIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < _Headers.Length; i++)
            {
                if (!_HeaderIndexes.ContainsKey(_Headers[i]))
                    _HeaderIndexes.Add(_Headers[i], i);
            }
        }

        /// <summary>
        /// Reads one record, which may span lines inside quotes; blank and comment lines are
        /// skipped. Returns null at the end of the input.
        /// </summary>
        private List<string> ReadRawRecord()
        {
            string line;
            do
            {
                line = _Reader.ReadLine();
                if (line == null)
                    return null;
            }
            while (line.Length == 0 || (_Comment != '\0' && line[0] == _Comment));

            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            bool wasQuoted = false;
            int i = 0;
            while (true)
            {
                if (i >= line.Length)
                {
                    if (quoted)
                    {
                        // A quoted field goes on over the line break.
                        string next = _Reader.ReadLine();
                        if (next == null)
                            break;
                        field.Append('\n');
                        line = next;
                        i = 0;
                        continue;
                    }
                    break;
                }

                char c = line[i];
                if (quoted)
                {
                    if (c == _Escape && _Escape != _Quote && i + 1 < line.Length && (line[i + 1] == _Quote || line[i + 1] == _Escape))
                    {
                        field.Append(line[i + 1]);
                        i += 2;
                        continue;
                    }
                    if (c == _Quote)
                    {
                        if (_Escape == _Quote && i + 1 < line.Length && line[i + 1] == _Quote)
                        {
                            field.Append(_Quote);
                            i += 2;
                            continue;
                        }
                        quoted = false;
                        i++;
                        continue;
                    }
                    field.Append(c);
                    i++;
                    continue;
                }

                if (c == _Delimiter)
                {
                    fields.Add(FinishField(field, wasQuoted));
                    field.Clear();
                    wasQuoted = false;
                }
                else if (c == _Quote && _Quote != '\0' && field.ToString().Trim().Length == 0)
                {
                    field.Clear();
                    quoted = true;
                    wasQuoted = true;
                }
                else
                {
                    field.Append(c);
                }
                i++;
            }
            fields.Add(FinishField(field, wasQuoted));
            return fields;
        }

        private string FinishField(StringBuilder field, bool wasQuoted)
        {
            string value = field.ToString();
            return _TrimSpaces && !wasQuoted ? value.Trim() : value;
        }

        public void Dispose()
        {
            if (!_Disposed)
            {
                _Disposed = true;
                _Reader.Dispose();
            }
        }
    }
}
