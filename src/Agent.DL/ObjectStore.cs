/*
 * Base class for the DBF table stores. Its constructor opens one OLE DB connection and creates
 * three commands on it, which subclasses reuse for every statement, resetting CommandText and
 * parameters each time. Subclasses supply CreateTable and TruncateTable, check for a table's file
 * with isDBFFileExists, and report per-row progress through the Updated event using the counter
 * helpers. Dispose closes and releases the connection and all three commands, after which the
 * commands can no longer be used.
 */
using System;
using System.Data;
using System.Data.OleDb;
using NLog;

namespace Agent.DL
{
    public abstract class ObjectStore : IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        protected OleDbConnection conn;
        protected OleDbCommand cmdInsert;
        protected OleDbCommand cmdUpdate;
        protected OleDbCommand cmdSelect;
          
        protected string _connectionString;
        protected string _dbfExportFolder;

        protected int progressbarMaxValue;
        protected int progressbarValue;

        public abstract DLResponse CreateTable();
        public abstract DLResponse TruncateTable();

        public event UpdateEventHandler Updated;

        /// <summary>
        /// The connection opens here, so building any store fails at once on a bad connection
        /// string; the error is logged and rethrown.
        /// </summary>
        public ObjectStore(string connectionString, string dbfExportFolder)
        {
            logger.Debug("init ObjectStore");
            _dbfExportFolder = dbfExportFolder;
            _connectionString = connectionString;
            connect();
        }

        private void connect()
        {
            logger.Debug("enter ObjectStore.connect");
            try
            {
                // The connection and its three commands are created together, so they are either
                // all present or all absent.
                if (conn == null)
                {
                    conn = new OleDbConnection(_connectionString);
                    conn.Open();
                    cmdInsert = conn.CreateCommand();
                    cmdUpdate = conn.CreateCommand();
                    cmdSelect = conn.CreateCommand();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                throw ex;
            }
        }

        public void Dispose()
        {
            try
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    cmdInsert.Dispose();
                    cmdUpdate.Dispose();
                    cmdSelect.Dispose();
                    conn.Dispose();
                    conn = null;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                throw ex;
            }


        }

        /// <summary>
        /// This looks only in the export folder on disk, so it matches the connection's view only
        /// when that folder is where the provider keeps its tables.
        /// </summary>
        public bool isDBFFileExists(string filename)
        {
            string fullPath = System.IO.Path.Combine(_dbfExportFolder, filename);
            return System.IO.File.Exists(fullPath);
        }

        protected virtual void OnUpdated(EventArgs e)
        {
            if (this.Updated != null)
                this.Updated(this, e);
        }

        protected Agent.Models.PAgentEventArgs _postMessage(string msg)
        {
            Agent.Models.PAgentEventArgs eventArgs = new Agent.Models.PAgentEventArgs();
            // With max 5 and value 2 the message reads "2/5 Writing ..."; before _resetProgressbar
            // is called, max is 0 and the text goes out with no prefix.
            if (progressbarMaxValue > 0)
            {
                eventArgs.Message = String.Format("{0}/{1} {2}", progressbarValue, progressbarMaxValue, msg);
            }
            else
            {
                eventArgs.Message = msg;
            }
            return eventArgs;
        }

        protected void _resetProgressbar(int maxValue)
        {
            progressbarMaxValue = maxValue;
            progressbarValue = 0;
        }

        protected void _moveProgressbar()
        {
            progressbarValue += 1;
        }

        
       

        
    }
}
