// Stand-in for System.Data.OleDb (the Windows-only Visual FoxPro OLE DB provider and the dispensing
// system's database): each table is a SQLite file <TABLE>.DBF in the Data Source folder (see OleDbConnection).
using System;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbDataReader : IDisposable
    {
        private SqliteDataReader _reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            _reader = reader;
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public bool IsDBNull(int ordinal)
        {
            return _reader.IsDBNull(ordinal);
        }

        public string GetString(int ordinal)
        {
            return _reader.GetString(ordinal);
        }

        /// <summary>
        /// Converts here; OleDb throws unless the value is Int32.
        /// </summary>
        public int GetInt32(int ordinal)
        {
            return _reader.GetInt32(ordinal);
        }

        public void Close()
        {
            _reader.Dispose();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
