/*
 * Looks up one master drug record in an existing DRUG table by AUSTR code or barcode; CreateTable
 * and TruncateTable do nothing and just return a new DLResponse. FindDrug turns away scripts that
 * have neither value, or that have a non-blank AUSTR shorter than three characters after trimming.
 * It then runs a parameterised SELECT on the insert command and maps the first matching row to a
 * MasterDrug. Errors are logged rather than thrown, and the drug built so far, usually null, is
 * returned.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using Agent.Models;
using Agent.Utility;
using NLog;

namespace Agent.DL
{
    public class PractiDrugStore : ObjectStore
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public PractiDrugStore(string connectionString, string dbfExportFolder)
            : base(connectionString, dbfExportFolder)
        {
            logger.Debug("init PractiDrugStore");
        }

        public override DLResponse CreateTable()
        {
            return new DLResponse();
        }

        public override DLResponse TruncateTable()
        {
            return new DLResponse();
        }

        public Agent.Models.MasterDrug FindDrug(Agent.Models.Script script)
        {
            logger.Debug("enter  PractiDrugStore.FindDrug");
            Agent.Models.MasterDrug drug = null;

            if (string.IsNullOrEmpty(script.AUSTR) && string.IsNullOrEmpty(script.Barcode))
            {
                return drug;
            }

            // For example, an AUSTR of " 12 " trims to length 2 and returns null, even when a
            // barcode was given.
            if(!string.IsNullOrWhiteSpace(script.AUSTR) && script.AUSTR.Trim().Length < 3){
                return drug;
            }

            try
            {
                // Only rows where both AUSTR and APNCODE are longer than one character can match,
                // and a row matches on either of the two values.
                string sql = @"SELECT DRUGID, CODE, DNAME, STRENGTH, AUSTR, APNCODE FROM DRUG WHERE 
LEN(AUSTR)>1 AND LEN(APNCODE)>1 AND (AUSTR = ? OR APNCODE = ?) ";
                cmdInsert.CommandText = sql;
                cmdInsert.Parameters.Clear();
                cmdInsert.Parameters.Add(new OleDbParameter("p1", OleDbType.VarChar));
                cmdInsert.Parameters.Add(new OleDbParameter("p2", OleDbType.VarChar));
                cmdInsert.Parameters["p1"].Value = Toolkit.Trim(script.AUSTR) ?? string.Empty;
                cmdInsert.Parameters["p2"].Value = Toolkit.Trim(script.Barcode) ?? string.Empty;
                OleDbDataReader rdr = cmdInsert.ExecuteReader();
                while (rdr.Read())
                {
                    drug = new MasterDrug();
                    drug.ID = rdr.GetInt32(0);
                    if (!rdr.IsDBNull(1))
                    {
                        drug.DrugCode = rdr.GetString(1);
                    }
                    if (!rdr.IsDBNull(2))
                    {
                        drug.DrugName = rdr.GetString(2);
                    }
                    if (!rdr.IsDBNull(3))
                    {
                        drug.Strength = rdr.GetString(3);
                    }
                    if (!rdr.IsDBNull(4))
                    {
                        drug.AUSTR = rdr.GetString(4);
                    }
                    if (!rdr.IsDBNull(5))
                    {
                        drug.Barcode = rdr.GetString(5);
                    }
                    // The loop stops after the first row, so when several drugs share a code or
                    // barcode, the one returned depends on the order the rows are read.
                    break;
                }
                rdr.Close();
                rdr.Dispose();
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
            return drug;
        }
    }
}
