/*
 * Inserts or updates facilities in the NURSING DBF table by code, writing only the code and name
 * columns. Save creates the table when NURSING.DBF is missing and prepares a two-parameter INSERT
 * and UPDATE. For each facility, the lookup in isNewRow on the shared select command picks which
 * of the two to fill and run. The columns that CreateTable declares beyond NCODE and NNAME are
 * left at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using Agent.Models;

namespace Agent.DL
{
    public class FacilityStore : ObjectStore
    {
        public FacilityStore(string connectionString, string dbfExportFolder)
            : base(connectionString, dbfExportFolder)
        {
        }

        private bool isNewRow(Facility f)
        {
            bool is_new = true;

            // NCODE is a fixed four-character column padded with spaces, so the stored value is
            // right-trimmed before it is compared with the facility code.
            cmdSelect.CommandText = "select NCODE FROM NURSING WHERE RTRIM(NCODE) = ?";
            cmdSelect.Parameters.Clear();
            cmdSelect.Parameters.Add(new OleDbParameter("p1", OleDbType.VarChar));
            cmdSelect.Parameters["p1"].Value = f.Code;

            OleDbDataReader rdr = cmdSelect.ExecuteReader();
            if (rdr.Read())
            {
                is_new = false;
            }
            rdr.Close();
            rdr.Dispose();
            return is_new;
        }

        public DLResponse Save(List<Facility> facilities)
        {
            if (!isDBFFileExists("NURSING.DBF"))
            {
                CreateTable();
            }

            string sql = "INSERT INTO NURSING (NCODE, NNAME) VALUES (?, ?)";
            cmdInsert.CommandText = sql;
            cmdInsert.Parameters.Clear();
            cmdInsert.Parameters.Add(new OleDbParameter("p1", OleDbType.VarChar));
            cmdInsert.Parameters.Add(new OleDbParameter("p2", OleDbType.VarChar));

            // Parameters bind by position, so here p1 carries the name and p2 the code, the
            // reverse of the insert.
            string sqlExists = "UPDATE NURSING SET NNAME = ? WHERE RTRIM(NCODE) = ?";
            cmdUpdate.CommandText = sqlExists;
            cmdUpdate.Parameters.Clear();
            cmdUpdate.Parameters.Add(new OleDbParameter("p1", OleDbType.VarChar));
            cmdUpdate.Parameters.Add(new OleDbParameter("p2", OleDbType.VarChar));

            _resetProgressbar(facilities.Count());
            foreach (Facility f in facilities)
            {
                // The message is built before the counter moves, so the first facility is reported
                // as 0 of the total.
                OnUpdated(_postMessage(
                                String.Format("Writing facility {0}",
                                                f.Name.Trim())));
                _moveProgressbar();
                if (isNewRow(f))
                {
                    cmdInsert.Parameters["p1"].Value = f.Code;
                    cmdInsert.Parameters["p2"].Value = f.Name;

                    cmdInsert.ExecuteNonQuery();
                }
                else
                {
                    cmdUpdate.Parameters["p1"].Value = f.Name;
                    cmdUpdate.Parameters["p2"].Value = f.Code;
                    // Errors from either command are not caught and end the loop, with earlier
                    // rows already written.
                    cmdUpdate.ExecuteNonQuery();
                }
            }
            return new DLResponse();
        }

        public override DLResponse TruncateTable()
        {
            string sql = @"DELETE FROM NURSING";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();
            return new DLResponse();
        }

        public override DLResponse CreateTable()
        {
            // NCODE holds at most four characters and NNAME forty; Save fills only these two
            // columns.
            string sql = @"CREATE TABLE NURSING (NCODE C(4), NNAME C(40), NADDRESS C(40), 
NSUBURB C(24), NPCODE C(4), NPHONE C(12), NFAX C(12), 
NTIMESLOT1 C(6), NTIMESLOT2 C(6), NTIMESLOT3 C(6), NTIMESLOT4 C(6),
NTIMESLOT5 C(6), NTIMESLOT6 C(6), NTIMESLOT7 C(6), NTIMESLOT8 C(6))";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();
            return new DLResponse();
        }
    }
}
