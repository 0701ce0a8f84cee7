/*
 * Manages a DBF table named DINTGRP with two 50-character text columns. Truncating creates the
 * table when DINTGRP.DBF is missing and otherwise deletes all its rows.
 */
using Agent.Models;
using System.Data.OleDb;

namespace Agent.DL
{
    public class AllergyStore : ObjectStore
    {
        public AllergyStore(string connectionString, string dbfExportFolder)
            : base(connectionString, dbfExportFolder)
        {
        }

        public override DLResponse CreateTable()
        {
            string sql = @"CREATE TABLE DINTGRP (DINTCODE C(50), DINTNAME C(50) )";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();
            return new DLResponse();
        }

        public override DLResponse TruncateTable()
        {
            // The check looks at the export folder, so a missing file gets a fresh empty table
            // rather than a DELETE against a table that is not there.
            if (!isDBFFileExists("DINTGRP.DBF"))
            {
                CreateTable();
            }
            else
            {
                string sql = "DELETE FROM DINTGRP";
                cmdInsert.CommandText = sql;
                cmdInsert.ExecuteNonQuery();
            }
            return new DLResponse();   
        }
    }
}
