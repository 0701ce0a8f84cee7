/*
 * Writes dispensing records into the SCRIPT table of the DBF export, one row per script number
 * SRXNO. Save first creates any missing DINTGRP, DRUG, DRUGPRIV and SCRIPT tables, prepares the
 * insert and update commands once, and then walks the scripts, reporting progress for each one.
 * For each script it resolves the drug through PractiDrugStore, falling back to an upsert into
 * DRUGPRIV. It then upserts the script row through isNewRow and setValueToCmd. A failing script is
 * logged and skipped, so the rest of the batch still runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using NLog;
using Agent.Models;
using Agent.Utility;

namespace Agent.DL
{
	public class ScriptStore : ObjectStore
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public ScriptStore(string connectionString, string dbfExportFolder)
			: base (connectionString, dbfExportFolder)
		{
			logger.Debug("init ScriptStore");
		}

		/// <summary>
		/// The index statement runs separately after the table is created, because it needs SCRIPT
		/// to exist before it can build tag SRXNO.
		/// </summary>
		public override DLResponse CreateTable()
		{
			string sql = @"CREATE TABLE SCRIPT (
SRXNO N(10,0), SPATNO N(10,0), SDISPDATE D, SDRUGCODE C(50), SDRUGDESC C(42), 
SALTDESC C(42), SSIGS C(100), SSTATUS C(1), SQTY N(10,2), SRPTNO C(6),
SRPTRXNO N(10,0), SMAXDISP N(4,0), SDISPNO N(4,0), STYPE C(4), SORIGRXNO C(10),
AUSTR C(20), BARCODE C(50), SGENCODE C(12), SRXDATE D
)";
			cmdInsert.CommandText = sql;
			cmdInsert.ExecuteNonQuery();

			sql = @"EXECSCRIPT([SELECT 0]+CHR(13)+CHR(10)+[USE SCRIPT EXCLUSIVE]+CHR(13)+CHR(10)+[INDEX ON SRXNO TAG SRXNO])";
			cmdInsert.CommandText = sql;
			cmdInsert.ExecuteNonQuery();

			return new DLResponse();
		}

		/// <summary>
		/// Deletes all rows through the insert command and returns a response with ReturnCode 0.
		/// </summary>
		public override DLResponse TruncateTable()
		{
			string query = "DELETE FROM SCRIPT";
			cmdInsert.CommandText = query;
			cmdInsert.ExecuteNonQuery();

			return new DLResponse();
		}

		/// <summary>
		/// Formats the numeric ScriptNumber straight into the SQL text instead of binding a
		/// parameter. Any matching row means the script is an update.
		/// </summary>
		private bool isNewRow(Script script)
		{
			bool isNew = true;
			cmdSelect.CommandText = string.Format("select SRXNO FROM SCRIPT WHERE SRXNO = {0}", script.ScriptNumber);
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

		public DLResponse Save(List<Script> scripts, string SQLConnectionString)
		{
            logger.Debug("enter ScriptStore.Save");
            // Each companion table is created only when its DBF file is missing, using a
            // short-lived store that is disposed at once. SCRIPT itself goes through this
            // instance's CreateTable.
            if (!isDBFFileExists("DINTGRP.DBF"))
            {
                DIntGrp dintGroup = new DIntGrp(_connectionString, _dbfExportFolder);
                dintGroup.CreateTable();
                dintGroup.Dispose();
                dintGroup = null;
            }

            if (!isDBFFileExists("DRUG.DBF"))
            {
                DrugStore drugStore = new DrugStore(_connectionString, _dbfExportFolder);
                drugStore.CreateTable();
                drugStore.Dispose();
                drugStore = null;
            }

            if (!isDBFFileExists("DRUGPRIV.DBF"))
            {
                PrivateDrugStore newPrivateDrugStore = new PrivateDrugStore(_connectionString, _dbfExportFolder);
                newPrivateDrugStore.CreateTable();
                newPrivateDrugStore.Dispose();
                newPrivateDrugStore = null;
            }

            if (!isDBFFileExists("SCRIPT.DBF"))
            {
                CreateTable();
            }

			// Opened with the separate SQLConnectionString rather than the DBF connection string.
			PractiDrugStore practiDrugStore = new PractiDrugStore(SQLConnectionString, _dbfExportFolder);
			if (practiDrugStore == null)
			{
				logger.Error("msd OR cmd is NULL");
				return new DLResponse() ;
			}

			#region setup insert/update queries

			string insertSql = @"INSERT INTO SCRIPT (
SRXNO, SPATNO, SDISPDATE, SDRUGCODE, SDRUGDESC, 
SALTDESC, SSIGS, SSTATUS, SQTY, SRPTNO,
 SMAXDISP, SDISPNO, STYPE, SORIGRXNO,
AUSTR, BARCODE, SRXDATE
) VALUES (
?, ?, ?, ?, ?,
?, ?, ?, ?, ?,
 ?, ?, ?, ?,
?, ?, ?
)";

			string updateSql = @"UPDATE SCRIPT SET
SPATNO=?, SDISPDATE=?, SDRUGCODE=?, SDRUGDESC=?, 
SALTDESC=?, SSIGS=?, SSTATUS=?, SQTY=?, SRPTNO=?,
 SMAXDISP=?, SDISPNO=?, STYPE=?, SORIGRXNO=?,
AUSTR=?, BARCODE=?, SRXDATE=? WHERE SRXNO=?";

			cmdInsert.CommandText = insertSql;
			cmdUpdate.CommandText = updateSql;

			// Parameters are built once here, and only their values change per script. Insert and
			// update each carry 17 positional parameters: SRXNO is first in the insert and last in
			// the update.
			addParameters(cmdInsert, true);
			addParameters(cmdUpdate, false);

			#endregion

			// This is a separate store instance, so its Add rewrites its own insert and update
			// commands without disturbing the ones prepared above.
			PrivateDrugStore privateDrugStore = new PrivateDrugStore(_connectionString, _dbfExportFolder);

			// The progress bar is sized to the whole list, including scripts later skipped for a
			// missing dispense date.
			_resetProgressbar(scripts.Count());

            bool isNew;
            MasterDrug md;

			foreach (Script script in scripts)
			{
				OnUpdated(_postMessage(string.Format("Writing script {0}", script.DrugName)));
				_moveProgressbar();
                try
                {
                    md = practiDrugStore.FindDrug(script);
                    
                    // Unknown drugs are upserted into DRUGPRIV. Known ones replace the script's
                    // DrugCode with the master DrugCode before the row is written.
                    if (md == null)
                    {
                        privateDrugStore.Add(script.Drug);
                    }
                    else
                    {
                        script.DrugCode = md.DrugCode;
                    }

                    // This check comes after the drug step, so a script without a dispense date
                    // can still add a private drug but never gets a SCRIPT row. The check also
                    // protects the .Value read in setValueToCmd.
                    if (!script.DateDispensed.HasValue)
                    {
                        logger.Debug("script missing dateDispensed. skip", script.ScriptNumber);
                        continue;
                    }

                    isNew = isNewRow(script);
                    if (isNew)
                        setValueToCmd(cmdInsert, script, isNew);
                    else
                        setValueToCmd(cmdUpdate, script, isNew);
                }
				catch (Exception ex)
				{
                    // Errors from one script are logged along with its ToString dump, and the loop
                    // moves on. Save still returns ReturnCode 0.
                    logger.Error(ex.Message);
                    logger.Debug(script.ToString());
				}
			}
			privateDrugStore.Dispose();
			return new DLResponse();
		}

		/// <summary>
		/// Values are set by name, but the collection order from addParameters decides their
		/// position. SRPTNO is always written empty, and SSIGS takes only Direction1.
		/// </summary>
		private void setValueToCmd(OleDbCommand cmd, Script script, bool isNew)
		{
			if (isNew)
				cmd.Parameters["SRXNO"].Value = script.ScriptNumber;

			cmd.Parameters["SPATNO"].Value = script.PatientId;
			// Only the calendar date is kept, and the time part is dropped.
			cmd.Parameters["SDISPDATE"].Value = script.DateDispensed.Value.Date;
			cmd.Parameters["SDRUGCODE"].Value = script.DrugCode;
			cmd.Parameters["SDRUGDESC"].Value = script.DrugName;
			cmd.Parameters["SALTDESC"].Value = script.Drug.AltName;
			cmd.Parameters["SSIGS"].Value = script.Direction1;
			cmd.Parameters["SSTATUS"].Value = script.Status;
			cmd.Parameters["SQTY"].Value = script.Qty;
			cmd.Parameters["SRPTNO"].Value = "";
			cmd.Parameters["SMAXDISP"].Value = script.NumOfRepeats;
			cmd.Parameters["SDISPNO"].Value = script.DispenseNo;
			cmd.Parameters["STYPE"].Value = script.Type;
			cmd.Parameters["SORIGRXNO"].Value = script.PreviousScriptNumber;
			cmd.Parameters["AUSTR"].Value = script.AUSTR;
			cmd.Parameters["BARCODE"].Value = script.Barcode;

            // A script without a DateScripted value gets the fixed DateTime below instead of a
            // null.
            if (script.DateScripted != null)
                cmd.Parameters["SRXDATE"].Value = script.DateScripted.Value.Date;
            else
                cmd.Parameters["SRXDATE"].Value = new DateTime(1899, 12, 31);

			if (!isNew)
				cmd.Parameters["SRXNO"].Value = script.ScriptNumber; //where condition last

			cmd.ExecuteNonQuery();
		}


		/// <summary>
		/// Clearing is needed because cmdInsert and cmdUpdate are reused on every Save call.
		/// Numeric columns use Decimal, and the two date columns use Date.
		/// </summary>
		private void addParameters(OleDbCommand cmd, bool isNew)
		{
            cmd.Parameters.Clear();
            
			if (isNew)
				cmd.Parameters.Add(new OleDbParameter("SRXNO", System.Data.OleDb.OleDbType.Decimal));

			cmd.Parameters.Add(new OleDbParameter("SPATNO", System.Data.OleDb.OleDbType.Decimal));
			cmd.Parameters.Add(new OleDbParameter("SDISPDATE", System.Data.OleDb.OleDbType.Date));
			cmd.Parameters.Add(new OleDbParameter("SDRUGCODE", System.Data.OleDb.OleDbType.VarChar));
			cmd.Parameters.Add(new OleDbParameter("SDRUGDESC", System.Data.OleDb.OleDbType.VarChar));
			cmd.Parameters.Add(new OleDbParameter("SALTDESC", System.Data.OleDb.OleDbType.VarChar));
			cmd.Parameters.Add(new OleDbParameter("SSIGS", System.Data.OleDb.OleDbType.VarChar));
			cmd.Parameters.Add(new OleDbParameter("SSTATUS", System.Data.OleDb.OleDbType.VarChar));
			cmd.Parameters.Add(new OleDbParameter("SQTY", System.Data.OleDb.OleDbType.Decimal));
			cmd.Parameters.Add(new OleDbParameter("SRPTNO", System.Data.OleDb.OleDbType.VarChar));
			cmd.Parameters.Add(new OleDbParameter("SMAXDISP", System.Data.OleDb.OleDbType.Decimal));
			cmd.Parameters.Add(new OleDbParameter("SDISPNO", System.Data.OleDb.OleDbType.Decimal));
			cmd.Parameters.Add(new OleDbParameter("STYPE", System.Data.OleDb.OleDbType.VarChar));
			cmd.Parameters.Add(new OleDbParameter("SORIGRXNO", System.Data.OleDb.OleDbType.VarChar));
			cmd.Parameters.Add(new OleDbParameter("AUSTR", System.Data.OleDb.OleDbType.VarChar));
			cmd.Parameters.Add(new OleDbParameter("BARCODE", System.Data.OleDb.OleDbType.VarChar));
			cmd.Parameters.Add(new OleDbParameter("SRXDATE", System.Data.OleDb.OleDbType.Date));

			if (!isNew)
				cmd.Parameters.Add(new OleDbParameter("SRXNO", System.Data.OleDb.OleDbType.Decimal));
		}
	}
}
