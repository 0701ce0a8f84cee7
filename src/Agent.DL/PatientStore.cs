/*
 * Writes a list of patients into the PATIENT DBF table, inserting or updating each row by numeric
 * patient number. Save creates the table and its PNUMBER index when PATIENT.DBF is missing. It
 * builds a 22-marker INSERT and a 22-marker UPDATE whose last marker is the number, and for each
 * patient isNewRow chooses between them. setValueToCmd fills the chosen command and runs it,
 * catching a failed row so the rest of the list is still written. The DLResponse that Save returns
 * records the last failure, if any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using Agent.Models;
using NLog;

namespace Agent.DL
{
    public class PatientStore : ObjectStore
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        
        public PatientStore(string connectionString, string dbfExportFolder)
            : base(connectionString, dbfExportFolder)
        {
        }

        public override DLResponse CreateTable()
        {
            // PBIRTHDATE is a datetime column and PNUMBER an N(20,0) whole number; every other
            // column is text.
            string sqlCreate = @"CREATE TABLE PATIENT (PNUMBER N(20,0), PSURNAME C(50), PFIRSTNAME C(50), 
                PADDRESS C(50), PSUBURB C(50), PSEX  C(5), 
                PNURSECODE  C(32), PALLERGY  C(50), PTITLE C(6), PPOSTCODE  C(6), 
                PPHONENO  C(32), PBIRTHDATE T, PROOMNO  C(32), PMEDICARE C(50),  PCONCTYPE C(50), 
                PCONCNO C(50), PSAFENTNO C(50), PWARDNO C(50), PTYPE C(50), PREPATNO C(50), PNOTES C(50), PSTATUS C(6))";
            cmdInsert.CommandText = sqlCreate;
            cmdInsert.ExecuteNonQuery();

            // Opens PATIENT exclusively in a fresh work area and builds an index tag on PNUMBER;
            // this needs the CREATE TABLE above to have made the file first.
            sqlCreate = @"EXECSCRIPT([SELECT 0]+CHR(13)+CHR(10)+[USE PATIENT EXCLUSIVE]+CHR(13)+CHR(10)+[INDEX ON PNUMBER TAG PNUMBER])";
            cmdInsert.CommandText = sqlCreate;
            cmdInsert.ExecuteNonQuery();

            return new DLResponse();
        }

        public override DLResponse TruncateTable()
        {
            string sql = @"DELETE FROM PATIENT";
            cmdInsert.CommandText = sql;
            cmdInsert.ExecuteNonQuery();
            return new DLResponse();
        }

        private bool isNewRow(Patient p)
        {
            bool is_new = true;
            // PNUMBER is numeric, so unlike the text-keyed stores no RTRIM is needed on the
            // compared value.
            cmdSelect.CommandText = "select PNUMBER FROM PATIENT WHERE PNUMBER = ?";
            cmdSelect.Parameters.Clear();
            cmdSelect.Parameters.Add(new OleDbParameter("p1", OleDbType.Integer));
            cmdSelect.Parameters["p1"].Value = p.PatientId;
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

        public DLResponse Save(List<Patient> patients)
        {
            if (!isDBFFileExists("PATIENT.DBF"))
            {
                CreateTable();
            }
            // The column list and the 22 markers must stay in the order addParameters adds
            // parameters, since the provider binds markers by position.
            string sqlNew = @"INSERT INTO PATIENT (
PNUMBER, PSURNAME, PFIRSTNAME, PADDRESS, PSUBURB, 
PSEX, PNURSECODE , PALLERGY, PTITLE, PPOSTCODE, 
PPHONENO , PBIRTHDATE , PROOMNO , PMEDICARE,  PCONCTYPE, 
PCONCNO , PSAFENTNO , PWARDNO , PTYPE , PREPATNO , 
PNOTES , PSTATUS) VALUES (
?, ?, ?, ?, ?,
?, ?, ?, ?, ?,
?, ?, ?, ?, ?,
?, ?, ?, ?, ?,
?, ?)";
            // Twenty-one SET assignments followed by the WHERE number make 22 markers, with
            // PNUMBER last to match addParameters(cmd, false).
            string sqlExists = @"UPDATE PATIENT SET PSURNAME=?, PFIRSTNAME=?, PADDRESS=?, PSUBURB=?, 
PSEX=?, PNURSECODE=? , PALLERGY=?, PTITLE=?, PPOSTCODE=?, 
PPHONENO=? , PBIRTHDATE=? , PROOMNO=? , PMEDICARE=?,  PCONCTYPE=?, 
PCONCNO=? , PSAFENTNO=? , PWARDNO=? , PTYPE=? , PREPATNO=? , 
PNOTES=? , PSTATUS=? WHERE PNUMBER = ?";
            cmdInsert.CommandText = sqlNew;
            cmdUpdate.CommandText = sqlExists;
            addParameters(cmdInsert, true);

            addParameters(cmdUpdate, false);
            _resetProgressbar(patients.Count());

            // One response is shared by all rows, so a failure on any row leaves ReturnCode at -1
            // even when later rows succeed.
            DLResponse response = new DLResponse();
            bool check_is_new;
            foreach (Patient patient in patients)
            {
                // The message is built before _moveProgressbar runs, so the first of 10 patients
                // is reported as 0/10 and the last as 9/10.
                OnUpdated(_postMessage(
                                String.Format("Writing patient {0} {1}",
                                                patient.FirstName.Trim(),
                                                patient.LastName.Trim())));
                _moveProgressbar();
                // Each patient costs one SELECT before its write, so a list of n patients runs 2n
                // statements.
                check_is_new = isNewRow(patient);
                if (check_is_new)
                {
                    
                    setValueToCmd(cmdInsert, patient, check_is_new, response);
                }
                else
                {
                    setValueToCmd(cmdUpdate, patient, check_is_new, response);
                }
            }
            return response;
        }

        private void addParameters(OleDbCommand cmd, bool isNewPatient)
        {
            cmd.Parameters.Clear();
            if (isNewPatient)
            {
                // The number goes first for the insert and last for the update, matching its
                // position in each statement.
                cmd.Parameters.Add(new OleDbParameter("PNUMBER", OleDbType.Integer));
            }
            cmd.Parameters.Add(new OleDbParameter("PSURNAME", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PFIRSTNAME", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PADDRESS", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PSUBURB", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PSEX", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PNURSECODE", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PALLERGY", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PTITLE", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PPOSTCODE", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PPHONENO", OleDbType.VarChar));
            // The birth date is bound as a date, the number as an integer, and every other column
            // as text.
            cmd.Parameters.Add(new OleDbParameter("PBIRTHDATE", OleDbType.Date));
            cmd.Parameters.Add(new OleDbParameter("PROOMNO", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PMEDICARE", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PCONCTYPE", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PCONCNO", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PSAFENTNO", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PWARDNO", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PTYPE", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PREPATNO", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PNOTES", OleDbType.VarChar));
            cmd.Parameters.Add(new OleDbParameter("PSTATUS", OleDbType.VarChar));
            if (!isNewPatient)
            {
                cmd.Parameters.Add(new OleDbParameter("PNUMBER", OleDbType.Integer));
            }
        }

        private void setValueToCmd(OleDbCommand cmd, Patient p, bool isNewPatient, DLResponse response)
        {
            if (isNewPatient)
            {
                cmd.Parameters["PNUMBER"].Value = p.PatientId;
            }
            cmd.Parameters["PSURNAME"].Value = p.LastName;
            cmd.Parameters["PFIRSTNAME"].Value = p.FirstName;
            cmd.Parameters["PADDRESS"].Value = p.Address;
            cmd.Parameters["PSUBURB"].Value = p.Suburb;
            cmd.Parameters["PSEX"].Value = p.Gender;
            cmd.Parameters["PNURSECODE"].Value = p.FacilityCode;
            // PALLERGY, PROOMNO and PCONCTYPE are always written empty, so an update clears
            // whatever these columns held.
            cmd.Parameters["PALLERGY"].Value = "";
            cmd.Parameters["PTITLE"].Value = p.Title;
            cmd.Parameters["PPOSTCODE"].Value = p.Postcode;
            cmd.Parameters["PPHONENO"].Value = p.PhoneNumer;
            // A patient with no date of birth gets 31 December 1899 in PBIRTHDATE rather than a
            // null.
            if (p.DOB.HasValue)
            {
                cmd.Parameters["PBIRTHDATE"].Value = p.DOB.Value;
            }
            else
            {
                cmd.Parameters["PBIRTHDATE"].Value = new DateTime(1899, 12, 31);
            }
            cmd.Parameters["PROOMNO"].Value = "";
            cmd.Parameters["PMEDICARE"].Value = p.MedicareCardNo;
            cmd.Parameters["PCONCTYPE"].Value = "";
            cmd.Parameters["PCONCNO"].Value = p.ConcessionNo;
            cmd.Parameters["PSAFENTNO"].Value = p.SafetyNetNo;
            cmd.Parameters["PWARDNO"].Value = p.Ward;
            cmd.Parameters["PTYPE"].Value = p.Type;
            cmd.Parameters["PREPATNO"].Value = p.RepatNo;
            cmd.Parameters["PNOTES"].Value = p.Note;
            cmd.Parameters["PSTATUS"].Value = p.Status;
            if (!isNewPatient)
            {
                cmd.Parameters["PNUMBER"].Value = p.PatientId;
            }
            // A failing row is logged with p.ToString() and recorded in the response, then the
            // loop in Save moves on; rows before and after it stay written, and the message kept
            // is from the last failure.
            try
            {
                cmd.ExecuteNonQuery();
            }catch(Exception ex)
            {
                logger.Error(ex.Message);
                logger.Debug(p.ToString());
                response.ReturnCode = -1;
                response.Message = ex.Message;
            }
           
        }
    }
}
