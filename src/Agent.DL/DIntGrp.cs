/*
 * Creates and empties a DINTGRP table whose DINTCODE column has the same N(10,0) numeric type as
 * DINTGROUP in the DRUG table.
 */
using System.Data.OleDb;

namespace Agent.DL
{
    public class DIntGrp : ObjectStore
    {
        public DIntGrp(string connectionString, string dbfExportFolder)
            : base(connectionString, dbfExportFolder)
        {
        }

        public override DLResponse CreateTable()
        {
            string sql = @"CREATE TABLE DINTGRP (
DINTCODE N(10,0), DINTTYPE C(1), DINTNAME C(30))";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();
            return new DLResponse();
        }

        public override DLResponse TruncateTable()
        {
            // No existence check comes before this DELETE, so DINTGRP must already exist.
            string sql = @"DELETE FROM DINTGRP";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();
            return new DLResponse();
        }
    }
}
