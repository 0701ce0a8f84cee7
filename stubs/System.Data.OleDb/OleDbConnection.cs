// Stand-in for System.Data.OleDb (the Windows-only Visual FoxPro OLE DB provider and the dispensing
// system's database): each table is a SQLite file <TABLE>.DBF in the Data Source folder (see OleDbConnection).
using System;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        private string _folder;

        public OleDbConnection(string connectionString)
        {
            // Only Data Source is read and Provider is ignored here, unlike OleDbConnection, which
            // requires a valid provider.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            _folder = (string)builder["Data Source"];
        }

        internal SqliteConnection Sqlite { get; set; }

        public ConnectionState State
        {
            get { return Sqlite == null ? ConnectionState.Closed : Sqlite.State; }
        }

        /// <summary>
        /// Opening an already open connection replaces the SQLite one here, unlike OleDbConnection,
        /// which throws InvalidOperationException.
        /// </summary>
        public void Open()
        {
            Sqlite = new SqliteConnection("Data Source=:memory:;Pooling=False");
            Sqlite.Open();
            Sqlite.CreateFunction("LEN", (string text) => text == null ? (int?)null : text.Length);
            foreach (string file in Directory.GetFiles(_folder, "*.DBF"))
            {
                Attach(Path.GetFileNameWithoutExtension(file));
            }
        }

        // Makes <folder>/<table>.DBF reachable under the table's own name.
        internal void Attach(string table)
        {
            using (SqliteCommand cmd = Sqlite.CreateCommand())
            {
                cmd.CommandText = "ATTACH DATABASE @file AS " + table;
                cmd.Parameters.AddWithValue("@file", Path.Combine(_folder, table + ".DBF"));
                cmd.ExecuteNonQuery();
            }
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(this);
        }

        public void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Dispose();
                Sqlite = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
