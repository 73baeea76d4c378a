/*
 * Connects to a SQL Server instance through SMO and turns its objects and settings into text. The
 * output takes three forms: comma-terminated name lists, comma-separated backup header rows, and
 * T-SQL scripts in which every batch is followed by a "go" line. DBConnect must run first, because
 * it stores the single Server object that every other server-reading method uses. Each of those
 * methods calls DBDisconnect in its finally block, which clears that object, so the next call
 * needs a fresh DBConnect; the one exception is TableDDL with disconnect set to false. Most
 * failures are caught, their message is stored in LastError, and a result such as "-1" or an empty
 * string is returned, while the DDL methods return an "Internal Error" text holding the whole
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Index = Microsoft.SqlServer.Management.Smo.Index;

namespace SQLServerDDLExtract
{
    public class DDLExtract
    {
        /// <summary>
        /// Set only by a successful DBConnect and cleared by DBDisconnect; while it is null, each
        /// method that reads it fails inside its try and returns its error result.
        /// </summary>
        private Server theServer;

        /// <summary>
        /// Holds the message of the most recently caught exception; nothing resets it on success,
        /// so an older message can outlive later successful calls.
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Stays null until the first AddFiles call, and GetBackupScript turns every path here into
        /// a backup device.
        /// </summary>
        public List<string> Files { get; set; }

        /// <summary>
        /// Get the last error that occurred
        /// </summary>
        /// <returns>string value</returns>
        public string GetLastError()
        {
            return LastError;
        }

        /// <summary>
        /// Get a list of available database servers on localhost and network
        /// </summary>
        /// <returns>string value with , as delimiter</returns>
        public string GetSqlServers()
        {
            // Each name gets a trailing comma, so two instances give "A,B,"; no instances and a
            // failure both return an empty string.
            string values = string.Empty;

            try
            {
                // SMO broadcasts on the network and returns one row per visible instance, with the
                // instance name in the "name" column.
                DataTable dtSources = SmoApplication.EnumAvailableSqlServers();
                foreach (DataRow instanceRow in dtSources.Rows)
                {
                    values += instanceRow["name"].ToString() + ",";
                }  
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
            }

            return values;
        }

        /// <summary>
        /// Connect to database server
        /// </summary>
        /// <param name="serverName">database server name</param>
        /// <param name="uid">database user id</param>
        /// <param name="pwd">database password</param>
        /// <returns>true on success else false</returns>
        public bool DBConnect(string serverName, string uid, string pwd)
        {
            try
            {
                // A null, empty or all-blank user id selects the single-argument constructor,
                // which uses Windows integrated authentication instead of a SQL login.
                if ((uid == null) || (uid.Trim() == string.Empty))
                {
                    ServerConnection srvConn = new ServerConnection(serverName);
                    // The connection is opened before theServer is assigned, so a bad server name
                    // or login lands in the catch, returns false and leaves the previous Server
                    // untouched.
                    srvConn.Connect();
                    this.theServer = new Server(srvConn);
                    return true;
                }

                // Any other user id is treated as a SQL Server login and sent with the given
                // password.
                ServerConnection srvConn1 = new ServerConnection(serverName, uid, pwd);
                srvConn1.Connect();
                this.theServer = new Server(srvConn1);
                return true;
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
            }

            return false;
        }

        public void DBDisconnect()
        {
            // Does nothing when no connection is held, so the finally blocks that call it keep
            // the error they caught and return their failure value.
            theServer?.ConnectionContext.Disconnect();
            theServer = null;
        }

        public string GetBackupLocation()
        {
            try
            {
                    // The server's default backup folder, as a path on the server machine.
                    return theServer.BackupDirectory;
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
            }
            finally
            {
                DBDisconnect();
            }

            // Reached only after an exception, so "-1" marks failure to the caller.
            return "-1";
        }

        public string GetRecoveryModel(string database)
        {
            try
            {
                // An unknown database name makes this or the next line throw, so the caller gets
                // "-1" and the message in LastError.
                Database db = theServer.Databases[database];
                return db.RecoveryModel.ToString();
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
            }
            finally
            {
                DBDisconnect();
            }

            return "-1";
        }

        public string GetFileGroups(string database)
        {
            try
            {
                Database db = theServer.Databases[database];
                StringBuilder sb = new StringBuilder();

                // Names come out comma-terminated, for example "PRIMARY,SECONDARY,".
                foreach (FileGroup fg in db.FileGroups)
                {
                    sb.Append(fg.Name);
                    sb.Append(",");
                }

                return sb.ToString();

            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
            }
            finally
            {
                DBDisconnect();
            }

            return string.Empty;
        }

        public string GetDrives()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // The returned table has one row per storage medium visible to the server, with a
                // MediaTypes code and a Name.
                DataTable dt = theServer.EnumAvailableMedia();
                foreach(DataRow dr in dt.Rows)
                {
                    // Only fixed disks are kept; removable, CD and other media rows are skipped.
                    if ((MediaTypes)dr["MediaTypes"] == MediaTypes.FixedDisk)
                    {
                        sb.Append(dr["Name"]);
                        sb.Append(",");
                    }
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
            }
            finally
            {
                DBDisconnect();
            }

            return "-1";
        }

        public string GetDirectories(string path)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

               // Lists the subdirectories of a path on the server machine, not on the client
               // running this code.
               DataTable dt = theServer.EnumDirectories(path);
               foreach (DataRow dr in dt.Rows)
               {
                   sb.Append(dr["Name"]);
                   sb.Append(",");
               }

               return sb.ToString();
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
            }
            finally
            {
                DBDisconnect();
            }

            return "-1";
        }

        public string GetBackupSets(string database, string file)
        {
            // Declared outside the try so the final return can use it, which is reached only when
            // the try completes.
            StringBuilder sb;
            try
            {
                // The Restore object is used here only to read the header; nothing is restored.
                Restore res = new Restore();
                res.Action = RestoreActionType.Files;
                res.Database = database;
                res.DatabaseFiles.Add(file);
                res.Devices.Add(new BackupDeviceItem(file, DeviceType.File));

                // perform operation
                
                DataTable dt = res.ReadBackupHeader(theServer);

                sb = new StringBuilder();

                for (int row = 0; row < dt.Rows.Count; row++)
                {
                    for (int col = 0; col < dt.Columns.Count; col++)
                    {
                        // Columns are joined with commas and the last one gets none, so a
                        // three-column row becomes "a,b,c"; values are not quoted, so a comma
                        // inside a value shifts later columns.
                        sb.Append(dt.Rows[row][col].ToString() + (col < dt.Columns.Count - 1 ? "," : ""));
                    }

                    sb.Append("\r\n");
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                // The finally block still runs DBDisconnect before this empty string reaches the
                // caller.
                return "";
            }
            finally
            {
                DBDisconnect();
            }

            return sb.ToString();
        }

        public string GetRestoreScript(string database, int fileNumber, string file, bool replaceDatabase, bool keepReplication, bool restrictedUser, bool noRecovery, string standBy)
        {
            try
            {
                Restore restore = new Restore();
                restore.Action = RestoreActionType.Database;
                restore.Database = database;
                // Chooses which backup set inside the file to restore, counted in the same order
                // as the rows from GetBackupSets.
                restore.FileNumber = fileNumber;
                restore.DatabaseFiles.Add(file);

                restore.ReplaceDatabase = replaceDatabase;
                restore.KeepReplication = keepReplication;
                restore.RestrictedUser = restrictedUser;
                restore.NoRecovery = noRecovery;
                // When set, the database is left read-only in standby mode and this file holds the
                // undo data.
                restore.StandbyFile = standBy;

                restore.Devices.Add(new BackupDeviceItem(file, DeviceType.File));

                // perform operation
                StringCollection sc = restore.Script(theServer);
                StringBuilder sb = new StringBuilder();
                foreach (var item in sc)
                {
                    sb.Append(item);
                    // Each statement is followed by a "go" batch separator so the text can be run
                    // as a script.
                    sb.Append("\r\ngo\r\n");
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
            }
            finally
            {
                DBDisconnect();
            }

            return "";
        }

        public void AddFiles(string file)
        {
            // Paths accumulate across calls, and nothing here clears them, so every later
            // GetBackupScript writes to all of them.
            if (this.Files == null)
            {
                this.Files = new List<string>();
            }
            this.Files.Add(file);
        }

        public string GetBackupScript(string database, string name, string description, bool copyOnly, string expirationDate, bool initialize,
            string medianame, string mediadesc, bool checksum, bool continueonerror, int compression, bool format, bool skip, string backuptype)
        {
            try
            {
                Backup backup = new Backup();

                backup.Database = database;
                backup.Action = BackupActionType.Database;
                backup.BackupSetDescription = description;
                backup.BackupSetName = name;
                backup.CopyOnly = copyOnly;

                DateTime expDate ;
                // An empty or unparseable date string leaves ExpirationDate at its default and
                // adds no expiry to the script.
                if (DateTime.TryParse(expirationDate, out expDate))
                {
                    backup.ExpirationDate = expDate;
                }

                backup.Initialize = initialize;
                backup.NoRewind = true;
                backup.MediaName = medianame;
                backup.MediaDescription = mediadesc;
                backup.Checksum = checksum;
                backup.ContinueAfterError = continueonerror;

                // The comparison ignores case, so "Differential" matches; any other value keeps a
                // full database backup, and a null type throws and ends in the catch with an empty
                // result.
                switch (backuptype.ToLower())
                {
                    case "database":
                        break;

                    case "transaction log":
                        backup.Action = BackupActionType.Log;
                        break;

                    case "differential":
                        // A differential backup keeps the Database action and only sets
                        // Incremental, which adds the DIFFERENTIAL option.
                        backup.Incremental = true;
                        break;
                }

                backup.SkipTapeHeader = skip;
                backup.FormatMedia = format;

                // Compression options exist only from major version 10, so for version 9 and older
                // the compression argument is ignored.
                if (theServer.Version.Major > 9)
                {
                    switch (compression)
                    {
                        // The codes map 0 to the server default, 1 to On and 2 to Off; any other
                        // number leaves the option unset.
                        case 0:
                            backup.CompressionOption = BackupCompressionOptions.Default;
                            break;

                        case 1:
                            backup.CompressionOption = BackupCompressionOptions.On;
                            break;

                        case 2:
                            backup.CompressionOption = BackupCompressionOptions.Off;
                            break;
                    }
                }
                

                // If AddFiles was never called, Files is null, this loop throws, and the method
                // returns an empty string.
                foreach (var item in Files)
                {                    
                    backup.Devices.Add(new BackupDeviceItem(item, DeviceType.File));
                }

                // Unlike Restore.Script, this returns one string, so a single "go" follows it.
                string sc = backup.Script(theServer);
                StringBuilder sb = new StringBuilder();
                sb.Append(sc);
                sb.Append("\r\ngo\r\n");

                return sb.ToString();
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
            }
            finally
            {
                DBDisconnect();
            }

            return "";
        }

        /// <summary>
        /// Get DDL for table
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="schema"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string TableDDL(string dataBase, string schema, string tableName)
        {
            // Passes false so the connection stays open and the caller can script several tables
            // on one connection.
            return this.TableDDL(dataBase, schema, tableName, false);
        }

        /// <summary>
        /// Get DDL for table
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="schema"></param>
        /// <param name="tableName"></param>
        /// <param name="disconnect"></param>
        /// <returns></returns>
        public string TableDDL(string dataBase, string schema, string tableName, bool disconnect)
        {
            StringBuilder sb;

            try
            {
                Database smoDatabase = theServer.Databases[dataBase];
                // Tables are looked up by name and schema together, so the same name in two
                // schemas picks the one asked for.
                Table table = smoDatabase.Tables[tableName, schema];

                if (table == null)
                {
                    // A missing table returns an empty string, while errors return "Internal
                    // Error" text, so callers can tell the two apart.
                    return "";
                }

                // Set scripting options
                ScriptingOptions options = new ScriptingOptions();
                options.DriAll = true;          // defaults
                options.Indexes = true;
                options.Triggers = true;            //off by default
                options.ExtendedProperties = true;  //off by default
                options.Statistics = true;          //off by default
                options.SchemaQualifyForeignKeysReferences = true;  //off by default
                options.Permissions = true;
                options.Bindings = true;            //off by default

                // Generate the script
                StringCollection StringOut = table.Script(options);
                sb = new StringBuilder();
                foreach (string s in StringOut)
                {
                    sb.Append(s);
                    sb.Append("\r\ngo\r\n");
                }
            }
            catch (Exception ex)
            {
                // Here the exception goes back in the returned text with its stack trace, and
                // LastError is left unchanged.
                return "Internal Error\r\n\r\n" + ex.ToString();
            }
            finally
            {
                // The connection is closed only when the caller asked for it, so with the
                // three-argument overload it stays open for the next call.
                if (disconnect)
                {
                    DBDisconnect();
                }
            }

            return sb.ToString();
        }

        public string ForeignKeyDDL(string dataBase, string schema, string tableName, string fkName)
        {
            StringBuilder sb;

            try
            {
                Database smoDatabase = theServer.Databases[dataBase];
                Table table = smoDatabase.Tables[tableName, schema];

                if (table == null)
                {
                    return "";
                }

                // Foreign keys are looked up by name within the chosen table only.
                ForeignKey fKey = table.ForeignKeys[fkName];

                if (fKey == null)
                {
                    // A table without that key also returns an empty string, just like a missing
                    // table.
                    return "";
                }

                // Generate the script
                StringCollection StringOut = fKey.Script();
                sb = new StringBuilder();
                foreach (string s in StringOut)
                {
                    sb.Append(s);
                    sb.Append("\r\ngo\r\n");
                }
            }
            catch (Exception ex)
            {
                return "Internal Error\r\n\r\n" + ex.ToString();
            }
            finally
            {
                    DBDisconnect();
            }

            return sb.ToString();
        }

        public string DataTypeDDL(string dataBase, string schema, string dataTypeName)
        {
            StringBuilder sb;

            try
            {
                Database smoDatabase = theServer.Databases[dataBase];
                // Looks up an alias data type by name and schema within the database.
                UserDefinedDataType aliasType = smoDatabase.UserDefinedDataTypes[dataTypeName, schema];

                if (aliasType == null)
                {
                    return "";
                }

                // Generate the script
                StringCollection StringOut = aliasType.Script();
                sb = new StringBuilder();
                foreach (string s in StringOut)
                {
                    sb.Append(s);
                    sb.Append("\r\ngo\r\n");
                }
            }
            catch (Exception ex)
            {
                return "Internal Error\r\n\r\n" + ex.ToString();
            }
            finally
            {
                DBDisconnect();
            }

            return sb.ToString();
        }

        public string RoleDDL(string dataBase, string schema, string roleName)
        {
            StringBuilder sb;

            try
            {
                Database smoDatabase = theServer.Databases[dataBase];
                // Roles are looked up by name alone within the database.
                DatabaseRole dbRole = smoDatabase.Roles[roleName];

                if (dbRole == null)
                {
                    return "";
                }

                // Generate the script
                StringCollection StringOut = dbRole.Script();
                sb = new StringBuilder();
                foreach (string s in StringOut)
                {
                    sb.Append(s);
                    sb.Append("\r\ngo\r\n");
                }
            }
            catch (Exception ex)
            {
                return "Internal Error\r\n\r\n" + ex.ToString();
            }
            finally
            {
                DBDisconnect();
            }

            return sb.ToString();
        }

        public string IndexDDL(string dataBase, string schema, string tableName, string indexName)
        {

            try
            {
                Database smoDatabase = theServer.Databases[dataBase];
                Table table = smoDatabase.Tables[tableName, schema];
                // An unknown index name returns an empty string, while an unknown table ends in
                // the catch and returns "Internal Error" text.
                Index idx = table.Indexes[indexName];

                if (idx == null)
                {
                    return "";
                }

                // Generate the script
                StringCollection StringOut = idx.Script();
                StringBuilder sb = new StringBuilder();
                foreach (string s in StringOut)
                {
                    sb.Append(s);
                    sb.Append("\r\ngo\r\n");
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                return "Internal Error\r\n\r\n" + ex.ToString();
            }
            finally
            {
                // This runs on every path, including the early empty return, so the connection is
                // always closed after this call.
                DBDisconnect();
            }
        }
    }
}
