/*
 * Creates the DRUG DBF table, with eight text columns and a numeric N(10,0) DINTGROUP column, and
 * empties it with a DELETE; this class writes no rows itself.
 */
using System.Data.OleDb;
using Agent.Models;
using Agent.Utility;

namespace Agent.DL
{
    public class DrugStore : ObjectStore
    {
        public DrugStore(string connectionString, string dbfExportFolder)
            : base(connectionString, dbfExportFolder)
        {
        }

        public override DLResponse TruncateTable()
        {
            // No existence check comes before the DELETE, so DRUG.DBF must already exist when this
            // runs.
            string sql = @"DELETE FROM DRUG";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();
            return new DLResponse();
        }      

        public override DLResponse CreateTable()
        {
            string sql = @"CREATE TABLE DRUG (
DCODE C(50), DNAME C(30), DFORMABB C(10), DSTRNGTH C(20), DGLCODE C(12),
DGENNAME C(30), DSTATUS C(1), DSCHEDULE C(2), DINTGROUP N(10,0))";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();
            return new DLResponse();
        }
    }
}
