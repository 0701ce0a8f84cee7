/*
 * Keeps a private drug table DRUGPRIV in the DBF export, creating it, clearing it and upserting
 * rows keyed on DCODE. Add points the inherited insert and update commands at their SQL, rebuilds
 * both parameter lists, asks isNewRow whether the code already exists, and then fills and runs
 * only one of the two commands through setValueToCmd. The placeholders are positional, so
 * addParameters must keep the same column order as the SQL text.
 */
using Agent.Utility;
using Agent.Models;
using System;
using System.Data.OleDb;
using NLog;

namespace Agent.DL
{
    public class PrivateDrugStore : ObjectStore
    {
        public PrivateDrugStore(string connectionString, string dbfExportFolder)
            : base(connectionString, dbfExportFolder)
        {
        }

        /// <summary>
        /// The two statements must run in this order, because the EXECSCRIPT call can only open
        /// DRUGPRIV exclusively and build the PRIVDCODE index tag on DCODE once the table exists.
        /// </summary>
        public override DLResponse CreateTable()
        {
            string sql = @"CREATE TABLE DRUGPRIV (
DCODE C(12), DNAME C(42), DFORMABB C(20), DSTRENGTH C(20), DGLCODE C(12), DGENNAME C(42), DSTATUS C(1), DSCHEDULE C(4), DAPNCODE1 C(50), DPACKSIZE N(10,2), DAUSREGNO C(20)
)";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();

            sql = @"EXECSCRIPT([SELECT 0]+CHR(13)+CHR(10)+[USE DRUGPRIV EXCLUSIVE]+CHR(13)+CHR(10)+[INDEX ON DCODE TAG PRIVDCODE])";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();

            return new DLResponse();
        }

        /// <summary>
        /// Removes every row through the insert command and returns a response with ReturnCode 0.
        /// </summary>
        public override DLResponse TruncateTable()
        {
            string query = "DELETE FROM DRUGPRIV";
            cmdInsert.CommandText = query;
            cmdInsert.ExecuteNonQuery();

            return new DLResponse();
        }

        /// <summary>
        /// Returns true when no row matches the trimmed code. The reader is closed before returning
        /// so that cmdSelect can run again on the next call.
        /// </summary>
        private bool isNewRow(Drug drug)
        {
            bool isNew = true;
            cmdSelect.CommandText = "SELECT DCODE FROM DRUGPRIV WHERE DCODE = ?";
            cmdSelect.Parameters.Clear();
            cmdSelect.Parameters.Add(new OleDbParameter("DCODE", OleDbType.VarChar)).Value = drug.Code.Trim();
            OleDbDataReader dr = cmdSelect.ExecuteReader();
            if (dr.Read())
            {
                isNew = false;
            }
            dr.Close();
            dr.Dispose();
            dr = null;
            return isNew;
        }

        /// <summary>
        /// Runs one upsert per call. The command texts and parameter lists are rebuilt every time,
        /// so no values carry over from one drug to the next.
        /// </summary>
        internal void Add(Drug drug)
        {
            string insertSql = @"INSERT INTO DRUGPRIV (
DCODE, DNAME, DFORMABB, DSTRENGTH, DGLCODE, 
DGENNAME, DSTATUS, DSCHEDULE, DAPNCODE1, DPACKSIZE, 
DAUSREGNO
) VALUES (
?, ?, ?, ?, ?,
?, ?, ?, ?, ?,
?
)";

            string updateSql = @"UPDATE DRUGPRIV SET
DNAME=?, DFORMABB=?, DSTRENGTH=?, DGLCODE=?, 
DGENNAME=?, DSTATUS=?, DSCHEDULE=?, DAPNCODE1=?, DPACKSIZE=?, 
DAUSREGNO=? WHERE DCODE=?";

            cmdInsert.CommandText = insertSql;
            cmdUpdate.CommandText = updateSql;

            // OLE DB binds ? markers by position, not by name. The insert therefore gets DCODE
            // first of its 11 parameters, while the update gets it last for the WHERE clause.
            addParameters(cmdInsert, true);
            addParameters(cmdUpdate, false);

            bool isNew = isNewRow(drug);

            if (isNew)
                setValueToCmd(cmdInsert, drug, isNew);
            else
                setValueToCmd(cmdUpdate, drug, isNew);
        }

        /// <summary>
        /// Sets each parameter by name and then executes. DSTATUS is always written as A, for both
        /// new and existing rows.
        /// </summary>
        private void setValueToCmd(OleDbCommand cmd, Drug drug, bool isNew)
        {
            if (isNew)
                cmd.Parameters["DCODE"].Value = drug.Code;  //primary, do not update

            cmd.Parameters["DNAME"].Value = drug.DrugName;
            cmd.Parameters["DFORMABB"].Value = drug.Form;
            cmd.Parameters["DSTRENGTH"].Value = drug.Strength;
            cmd.Parameters["DGLCODE"].Value = drug.GenericCode;
            cmd.Parameters["DGENNAME"].Value = drug.AltName;
            cmd.Parameters["DSTATUS"].Value = "A";
            cmd.Parameters["DSCHEDULE"].Value = drug.Schedule;
            cmd.Parameters["DAPNCODE1"].Value = drug.Barcode;
            cmd.Parameters["DPACKSIZE"].Value = drug.PackSize;
            cmd.Parameters["DAUSREGNO"].Value = drug.AUSTR;

            if (!isNew)
                cmd.Parameters["DCODE"].Value = drug.Code;  //where condition last
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Clearing first matters because the same command objects are reused on every Add. Without
        /// it, parameters would pile up and shift the positional binding.
        /// </summary>
        private void addParameters(OleDbCommand cmd, bool isNew)
        {
            cmd.Parameters.Clear();

            if (isNew)
                cmd.Parameters.Add(new OleDbParameter("DCODE", OleDbType.VarChar));

            cmd.Parameters.Add(new OleDbParameter("DNAME", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DFORMABB", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DSTRENGTH", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DGLCODE", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DGENNAME", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DSTATUS", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DSCHEDULE", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DAPNCODE1", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DPACKSIZE", OleDbType.Decimal));
            cmd.Parameters.Add(new OleDbParameter("DAUSREGNO", OleDbType.VarChar));

            if (!isNew)
                cmd.Parameters.Add(new OleDbParameter("DCODE", OleDbType.VarChar));
        }
    }
}
