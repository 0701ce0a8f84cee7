// Stand-in for System.Data.OleDb (the Windows-only Visual FoxPro OLE DB provider and the dispensing
// system's database): each table is a SQLite file <TABLE>.DBF in the Data Source folder (see OleDbConnection).
using System;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbCommand : IDisposable
    {
        private OleDbConnection _connection;

        internal OleDbCommand(OleDbConnection connection)
        {
            _connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; set; }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Translate())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Translate().ExecuteReader());
        }

        // Turns the FoxPro statement into SQLite's and binds the ? parameters in the order they were added.
        private SqliteCommand Translate()
        {
            string sql = CommandText;
            Match create = Regex.Match(sql, @"^\s*CREATE\s+TABLE\s+(\w+)", RegexOptions.IgnoreCase);
            Match index = Regex.Match(sql, @"USE (\w+) EXCLUSIVE.*INDEX ON (\w+) TAG (\w+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (create.Success)
            {
                string table = create.Groups[1].Value;
                _connection.Attach(table);
                sql = "CREATE TABLE " + table + "." + table + Regex.Replace(sql.Substring(create.Length), @"\bC\((\d+)\)", "CHAR($1)");
            }
            else if (index.Success)
            {
                sql = string.Format("CREATE INDEX {0}.{2} ON {0}({1})", index.Groups[1].Value, index.Groups[2].Value, index.Groups[3].Value);
            }

            int number = 0;
            SqliteCommand cmd = _connection.Sqlite.CreateCommand();
            cmd.CommandText = Regex.Replace(sql, @"\?", match => "@p" + number++);
            for (int i = 0; i < Parameters.Count; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, Parameters[i].Value ?? DBNull.Value);
            }
            return cmd;
        }

        public void Dispose()
        {
        }
    }
}
