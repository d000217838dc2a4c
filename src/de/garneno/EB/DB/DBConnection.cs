using UnityEngine;
using Mono.Data.Sqlite;
using System.Collections.Generic;

namespace de.garneno.EB.DB
{
    /// <summary>
    /// Wraps one open SQLite connection. With reuse on, results are cached by exact SQL text, so
    /// repeated identical queries return the same TableContainer instance and never see later
    /// changes to the data.
    /// </summary>
    public class DBConnection
    {
        private bool reuseQuerrys = true;
        public string databasePath { get; private set; }
        private Dictionary<string, TableContainer> lastCmdResults = new Dictionary<string, TableContainer>();
        private SqliteConnection _dbc;
        private SqliteCommand _dbcm;
        private SqliteDataReader _dbr;
        public DBConnection(string connectionPath, bool reuseQuerrys = true)
        {
            Debug.Log("Create DBCONNECTION to: " + connectionPath);
            this.databasePath = connectionPath;

            _dbc = new SqliteConnection("Data Source=" + databasePath + "; Version=3;");
            _dbc.Open();

            this.reuseQuerrys = reuseQuerrys;
        }

        /// <summary>
        /// Returns the ConnectionState. If the state can't be read returns broken.
        /// </summary>
        public System.Data.ConnectionState State
        {
            get
            {
                try
                {
                    return _dbc.State;
                }
                catch
                {
                    return System.Data.ConnectionState.Broken;
                }

            }
        }

        /// <summary>
        /// Executes sql cmd and returns result.
        /// </summary>
        public TableContainer ExecuteSQLCommand(string cmd)
        {
            // The cache key is the whole command string, so whitespace differences miss the cache.
            if (reuseQuerrys && lastCmdResults.ContainsKey(cmd))
            {
                return lastCmdResults[cmd];
            }
            using (_dbcm = _dbc.CreateCommand())
            {
                _dbcm.CommandText = cmd;
                _dbr = _dbcm.ExecuteReader();
                TableContainer result = ReadResultAsStrings();
                if (reuseQuerrys)
                {
                    lastCmdResults[cmd] = result;
                }
                return result;
            }
            
        }

        /// <summary>
        /// Executes sql cmd and gets result
        /// </summary>
        public void ExecuteSQLCommand(string cmd, out TableContainer result)
        {
            if (reuseQuerrys && lastCmdResults.ContainsKey(cmd))
            {
                result = lastCmdResults[cmd];
            }
            else
            {
                Debug.Log("Execute SQLCMD: '" + cmd + "'");
                using (_dbcm = _dbc.CreateCommand())
                {
                    _dbcm.CommandText = cmd;
                    _dbr = _dbcm.ExecuteReader();
                    result = ReadResultAsStrings();
                    if (reuseQuerrys)
                    {
                        lastCmdResults[cmd] = result;
                    }
                }
            }
        }

        /// <summary>
        /// Transforms the DBReader output in a TableContainer object.
        /// </summary>
        /// <returns>The TableContainer with the querry response</returns>
        private TableContainer ReadResultAsStrings()
        {
            List<List<string>> output = new List<List<string>>();
            // Every value becomes a string, chosen by the column's declared type name. A column
            // whose type name contains none of text, int or double adds nothing, which shifts the
            // later columns in that row.
            while (_dbr.Read())
            {
                output.Add(new List<string>());
                for (int k = 0; k < _dbr.FieldCount; k++)
                {
                    string typeString = _dbr.GetDataTypeName(k);
                    if (typeString.Contains("text"))
                    {
                        output[output.Count - 1].Add(_dbr.GetString(k));
                    }
                    if (typeString.Contains("int"))
                    {
                        // Read as Int32, so stored integers outside the int range would not fit.
                        output[output.Count - 1].Add(_dbr.GetInt32(k) + "");
                    }
                    if (typeString.Contains("double"))
                    {
                        output[output.Count - 1].Add(_dbr.GetDouble(k) + "");
                    }
                }
            }
            return new TableContainer(output);
        }

        /// <summary>
        /// Closes the Database. Important to call. Else database remains locked.
        /// </summary>
        public void Disconnect()
        {
            // Relies on a command having run, since _dbr and _dbcm are only set by
            // ExecuteSQLCommand.
            _dbr.Read();
            _dbc.Close();
            // Clears the connection pool and forces finalizers so the file handle is released. Per
            // the summary above, the database otherwise stays locked.
            SqliteConnection.ClearAllPools();
            _dbc.Dispose();
            _dbr.Close();
            _dbr.Dispose();
            _dbcm.Cancel();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Calls Disconnect() when being destroyed, unless it was disconnected already.
        /// </summary>
        ~DBConnection()
        {
            if (_dbr != null && !_dbr.IsClosed) Disconnect();
        }
    }
}
