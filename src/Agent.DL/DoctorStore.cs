/*
 * Writes a list of doctors into the DOCTOR DBF table, inserting or updating each row by doctor
 * code. Save creates the table and its DRCODE index when DOCTOR.DBF is missing. It prepares one
 * INSERT and one UPDATE command, then for each doctor asks isNewRow whether the code is already
 * stored, and setValueToCmd fills and runs the matching command. addParameters and setValueToCmd
 * must agree on parameter order, because the OLE DB provider binds the ? markers by position, not
 * by name. A progress message goes out through the base class event before each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using Agent.Models;

namespace Agent.DL
{
    public class DoctorStore : ObjectStore
    {
        public DoctorStore(string connectionString, string dbfExportFolder)
            : base(connectionString, dbfExportFolder)
        {
        }

        public override DLResponse CreateTable()
        {
            string sqlCreate = @"CREATE TABLE DOCTOR (
DRCODE C(50), DRSNAME C(50), DRFNAME C(50), DRADDRESS  C(100), DRPHONENO  C(50), 
DRFAXNO  C(50), DRMOBILE  C(50), DRPRESCTYP  C(50))";
            cmdInsert.CommandText = sqlCreate;
            cmdInsert.ExecuteNonQuery();

            // Runs a script through the provider that opens DOCTOR exclusively in a fresh work
            // area and builds an index tag on DRCODE. It needs the CREATE TABLE above to have made
            // the file first.
            sqlCreate = @"EXECSCRIPT([SELECT 0]+CHR(13)+CHR(10)+[USE DOCTOR EXCLUSIVE]+CHR(13)+CHR(10)+[INDEX ON DRCODE TAG DRCODE])";
            cmdInsert.CommandText = sqlCreate;
            cmdInsert.ExecuteNonQuery();
            return new DLResponse();
        }

        public override DLResponse TruncateTable()
        {
            string sql = @"DELETE FROM DOCTOR";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();
            return new DLResponse();
        }

        private bool isNewRow(Doctor doctor)
        {
            bool is_new = true;
            // Character columns are padded with spaces to their declared width, so the stored code
            // is right-trimmed before it is compared with the parameter.
            cmdSelect.CommandText = "select DRCODE FROM DOCTOR WHERE RTRIM(DRCODE) = ?";
            cmdSelect.Parameters.Clear();
            cmdSelect.Parameters.Add(new OleDbParameter("p1", OleDbType.VarChar));
            cmdSelect.Parameters["p1"].Value = doctor.Code;

            OleDbDataReader rdr = cmdSelect.ExecuteReader();
            if (rdr.Read())
            {
                is_new = false;
            }
            rdr.Close();
            rdr.Dispose();
            rdr = null;
            return is_new;
        }

        public DLResponse Save(List<Doctor> doctors)
        {
            if (!isDBFFileExists("DOCTOR.DBF"))
            {
                CreateTable();
            }
            string sqlNew = @"INSERT INTO DOCTOR (
DRCODE, DRSNAME, DRFNAME, DRADDRESS, DRPHONENO, 
DRFAXNO, DRMOBILE, DRPRESCTYP) VALUES (
?, ?, ?, ?, ?,
?, ?, ?)";
            string sqlExists = @"UPDATE DOCTOR 
SET DRSNAME=?, DRFNAME=?, DRADDRESS=?, DRPHONENO=?, 
DRFAXNO=?, DRMOBILE=?, DRPRESCTYP=? WHERE RTRIM(DRCODE) =?";
            cmdInsert.CommandText = sqlNew;
            cmdUpdate.CommandText = sqlExists;
            // The insert gets DRCODE as its first parameter and the update as its last, matching
            // where the code sits in each statement; the names only serve to look up values later.
            addParameters(cmdInsert, true);

            addParameters(cmdUpdate, false);
            _resetProgressbar(doctors.Count());

            bool check_is_new;
            foreach (Doctor doctor in doctors)
            {
                // The message is built before _moveProgressbar runs, so for three doctors the
                // messages read 0/3, 1/3 and 2/3.
                OnUpdated(_postMessage(
                                String.Format("Writing doctor {0}",
                                                doctor.Name.Trim())));
                _moveProgressbar();
                check_is_new = isNewRow(doctor);
                if (check_is_new)
                {
                    setValueToCmd(cmdInsert, doctor, check_is_new);
                }
                else
                {
                    setValueToCmd(cmdUpdate, doctor, check_is_new);
                }
            }
            return new DLResponse();
        }

        private void setValueToCmd(OleDbCommand cmd, Doctor doctor, bool isNew)
        {
            if (isNew)
            {   
                cmd.Parameters["DRCODE"].Value = doctor.Code;
            }
            cmd.Parameters["DRSNAME"].Value = doctor.LastName;
            cmd.Parameters["DRFNAME"].Value = doctor.FirstName;
            cmd.Parameters["DRADDRESS"].Value = doctor.Address;
            cmd.Parameters["DRPHONENO"].Value = doctor.PhoneNumber;
            cmd.Parameters["DRFAXNO"].Value = doctor.FaxNumber;
            // The mobile column is always written empty and the registration number goes into
            // DRPRESCTYP, so an update blanks any mobile number already stored.
            cmd.Parameters["DRMOBILE"].Value = "";
            cmd.Parameters["DRPRESCTYP"].Value = doctor.RegistrationNumber;

            if (!isNew)
            {
                cmd.Parameters["DRCODE"].Value = doctor.Code;
            }
            // A provider error here is not caught and ends the whole Save, with the doctors before
            // it already written.
            cmd.ExecuteNonQuery();
        }

        private void addParameters(OleDbCommand cmd, bool isNew)
        {
            cmd.Parameters.Clear();
            if (isNew)
            {
                cmd.Parameters.Add(new OleDbParameter("DRCODE", OleDbType.VarChar));
            }
            cmd.Parameters.Add(new OleDbParameter("DRSNAME", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DRFNAME", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DRADDRESS", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DRPHONENO", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DRFAXNO", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DRMOBILE", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("DRPRESCTYP", OleDbType.VarChar));
            if (!isNew)
            {
                cmd.Parameters.Add(new OleDbParameter("DRCODE", OleDbType.VarChar));
            }
        }
    }
}
