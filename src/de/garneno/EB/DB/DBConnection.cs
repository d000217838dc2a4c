using UnityEngine;
using Mono.Data.Sqlite;
using System.Collections.Generic;

namespace de.garneno.EB.DB
{
    /// <summary>
    /// Wraps one open SQLite connection. With reuse on, results of statements that return columns
    /// are cached by exact SQL text, so repeated identical queries return the same TableContainer
    /// instance and never see later changes to the data; other statements run each time.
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
                _dbr?.Close();
                _dbr = _dbcm.ExecuteReader();
                TableContainer result = ReadResultAsStrings();
                if (reuseQuerrys && _dbr.FieldCount > 0)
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
                    _dbr?.Close();
                    _dbr = _dbcm.ExecuteReader();
                    result = ReadResultAsStrings();
                    if (reuseQuerrys && _dbr.FieldCount > 0)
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
            // Every value becomes a string, chosen by the column's declared type name. A NULL
            // becomes an empty string and a type name that contains none of text, int or double
            // (upper case too) takes the value as it is, so each column adds exactly one value.
            while (_dbr.Read())
            {
                output.Add(new List<string>());
                for (int k = 0; k < _dbr.FieldCount; k++)
                {
                    string typeString = _dbr.GetDataTypeName(k);
                    if (_dbr.IsDBNull(k))
                    {
                        output[output.Count - 1].Add("");
                    }
                    else if (typeString.Contains("text"))
                    {
                        output[output.Count - 1].Add(_dbr.GetString(k));
                    }
                    else if (typeString.Contains("int"))
                    {
                        // Read as Int64, so stored integers outside the int range fit too.
                        output[output.Count - 1].Add(_dbr.GetInt64(k) + "");
                    }
                    else if (typeString.Contains("double"))
                    {
                        output[output.Count - 1].Add(_dbr.GetDouble(k) + "");
                    }
                    else
                    {
                        output[output.Count - 1].Add(_dbr.GetValue(k) + "");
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
            // _dbr and _dbcm are only set by ExecuteSQLCommand, so they are null if no command ran.
            _dbr?.Read();
            _dbc.Close();
            // Clears the connection pool and forces finalizers so the file handle is released. Per
            // the summary above, the database otherwise stays locked.
            SqliteConnection.ClearAllPools();
            _dbc.Dispose();
            _dbr?.Close();
            _dbr?.Dispose();
            _dbcm?.Cancel();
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
