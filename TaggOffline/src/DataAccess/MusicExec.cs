/*
 * Reads and writes a local SQLite database file kept next to the executable. The file holds the
 * scanned music library in MusicFiles and its staging copy MusicFilesTemp, the search and user
 * folder lists, and the Workout, Training and MusicalGenreTab tables. Every operation calls
 * SetConnection to put a fresh connection into the shared sql_con field, runs one statement, and
 * closes it in a finally block, so no connection or transaction outlives a single call. Reads fill
 * an untyped DataSet through an adapter, and GetMusicData and GetTempMusicData then copy the rows
 * by column position into the typed dsMusicLib. Writes build SQL text with single quotes doubled
 * and go through ExecuteQuery, which reports failure as false instead of throwing. Upserts first
 * call the matching Check...Exists lookup and then choose an update or an insert; a few methods
 * also walk the iTunes library over COM or change the shared Program.dsMusicLibrary.
 */
using System;
using System.Data;
using System.IO;
using TaggOffline.BusinessFacade;
using iTunesLib;
using System.Windows.Forms;


namespace TaggOffline.DataAccess
{
    /// <summary>
    /// One instance holds a single connection, command and adapter in fields, and every call
    /// replaces them. Two overlapping calls on the same instance would therefore overwrite each
    /// other's connection and command.
    /// </summary>
    public class MusicExec
    {
        /// <summary>
        /// Set anew by SetConnection at the start of each database call. Every finally block reads
        /// its State to decide whether to clean up.
        /// </summary>
        Finisar.SQLite.SQLiteConnection sql_con;
        /// <summary>
        /// Shared across calls, so a finally block disposes whatever command this field holds at
        /// that moment. That may be a command left from an earlier call if the current one failed
        /// before CreateCommand.
        /// </summary>
        Finisar.SQLite.SQLiteCommand sql_cmd;
        /// <summary>
        /// Rebuilt for each select from the statement text and the connection. The adapter runs its
        /// own command built from that text, not sql_cmd.
        /// </summary>
        Finisar.SQLite.SQLiteDataAdapter DB;

        #region Local Music DB

        /// <summary>
        /// Only creates the connection object and does not open it. Each caller opens it, so every
        /// statement gets a fresh connection.
        /// </summary>
        private void SetConnection()
        {
            // The database file must sit in the application's startup folder. With the Finisar
            // provider, New=False opens the existing file instead of creating an empty one, and
            // Version=3 selects the SQLite 3 file format.
            sql_con = new Finisar.SQLite.SQLiteConnection
                ("Data Source=" + Application.StartupPath + "/TAGOfflineDB.db;Version=3;New=False;Compress=True;");
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside one quoted literal, both in SQL text
        /// and in DataTable filter expressions. For example, Rock'n'Roll becomes Rock''n''Roll. A
        /// null gives an empty string, whereas calling Replace directly on a null throws.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs one non-query on its own connection and returns false on any error, so callers
        /// can tell a failed write from a successful one. An empty text also ends up here and is
        /// absorbed by the catch.
        /// </summary>
        private bool ExecuteQuery(string txtQuery)
        {
            try
            {
                // A new connection object is made on every call, so each statement runs and
                // commits on its own; two writes issued in a row are not grouped.
                SetConnection();
                if (sql_con.State == System.Data.ConnectionState.Closed)
                    sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = txtQuery;
                // The affected-row count is thrown away, so an update whose where clause matches
                // no row still returns true.
                sql_cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                // The exception is dropped. In this class only InsertSearchSelectedFolders and
                // InsertUserSelectedFolders read the returned bool; every other writer ignores it.
                return false;
            }
            finally
            {
                // If SetConnection or Open throws before CreateCommand, sql_cmd still holds the
                // previous call's command, or null on the first call, which is skipped.
                if (sql_cmd != null) sql_cmd.Dispose();
                // The try block never closes the connection, so this branch runs after any
                // successful Open.
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }
            }
        }

        /// <summary>
        /// Returns the MusicFilesTemp rows whose FilePath equals the argument exactly. Callers
        /// treat Tables[0].Rows.Count &gt; 0 as "already staged". A null path throws at Replace and
        /// is caught. On any failure the DataSet comes back with no tables, so a caller that reads
        /// Tables[0] then throws in its own code.
        /// </summary>
        public DataSet CheckMusicFilesTempDataExists(string filepath)
        {
            DataSet ds = new DataSet();
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                // For example, the path D:\Music\Rock'n'Roll.mp3 becomes the literal
                // 'D:\Music\Rock''n''Roll.mp3'. The match is the SQL = comparison on the stored
                // text.
                string stm = "select * from MusicFilesTemp where FilePath='" + filepath.Replace("'", "''") + "'";
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                //Inserting a value in a dataSet
                ds.Reset();
                // Fill creates the result table inside ds. When no row matches, Tables[0] still
                // exists and has zero rows, which is what the existence checks rely on.
                DB.Fill(ds);
                // Closing here means the finally block finds the connection closed and skips its
                // own cleanup branch.
                sql_con.Close();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }
            }
            // The method never returns null; on failure it returns an empty DataSet with no
            // tables.
            return ds;
        }

        /// <summary>
        /// Same exact-path lookup against MusicFiles. UpdateActiveStatus, both UpdateStatus
        /// overloads and both UpdateMusicData overloads use it to choose between an update and an
        /// insert.
        /// </summary>
        public DataSet CheckMusicFilesDataExists(string filepath)
        {
            DataSet ds = new DataSet();
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                // The path is quoted the same way as in the temp lookup, so a stored path must
                // match character for character, including drive-letter case and slashes.
                string stm = "select * from MusicFiles where FilePath='" + filepath.Replace("'", "''") + "'";
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                //Inserting a value in a dataSet
                ds.Reset();
                DB.Fill(ds);
                sql_con.Close();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns every Workout row in its own DataSet, Wds, when the read succeeds. The outer ds
        /// is only the empty fallback returned by the catch.
        /// </summary>
        public DataSet GetWorkoutIntro()
        {
            DataSet ds = new DataSet();
            try
            {
                DataSet Wds = new DataSet();
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                string stm = "select * from  Workout ";
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                //Inserting a value in a dataSet
                Wds.Reset();
                DB.Fill(Wds);
                sql_con.Close();
                // The finally block still runs after this return value has been chosen, so the
                // connection and command are cleaned up before the caller receives Wds.
                return Wds;
            }
            catch (Exception ex)
            {
                return ds;
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }
            }
          
        }

        /// <summary>
        /// Same read for the Training table, except that success and failure both return ds. After
        /// an exception, ds is returned as it stood when the exception was raised.
        /// </summary>
        public DataSet GetTraingIntro()
        {
            DataSet ds = new DataSet();
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                string stm = "select * from  Training ";
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                //Inserting a value in a dataSet
                ds.Reset();
                DB.Fill(ds);
                sql_con.Close();
            }
            catch (Exception ex)
            {
                return ds;
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// Loads all of MusicFiles, highest Usage first, and copies it into a new typed dsMusicLib.
        /// Table i of the result feeds typed table i. Column j of each row is written by position
        /// into column j of the typed row, so the select's column order must match the typed
        /// table's column order.
        /// </summary>
        public dsMusicLib GetMusicData()
        {
           
                dsMusicLib newMusicData = new dsMusicLib();
                try
                {

                    DataSet ds = new DataSet();
                    SetConnection();
                    sql_con.Open();
                    sql_cmd = sql_con.CreateCommand();
                    // With descending Usage, rows whose Usage has grown the most since their last
                    // reset come first; see UpdateSelectedSongUsageStatus and
                    // UpdateUnselectedSongUsageStatus.
                    string stm = "select * from  MusicFiles Order by Usage DESC";
                    DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                    //Inserting a value in a dataSet
                    ds.Reset();
                    DB.Fill(ds);
                    sql_con.Close();
                    for (int tableCounter = 0; tableCounter < ds.Tables.Count; tableCounter++)
                    {
                        foreach (DataRow dr in ds.Tables[tableCounter].Rows)
                        {
                            // NewRow gives a detached row filled with the typed table's defaults.
                            // Any cell skipped by the catch below keeps that default.
                            DataRow newRw = newMusicData.Tables[tableCounter].NewRow();
                            for (int i = 0; i < ds.Tables[tableCounter].Columns.Count; i++)
                            {
                                try
                                {
                                    // Every value is passed as text, and the typed column converts
                                    // it to its own type; for example, 120 read from the database
                                    // becomes "120" and then the column's type. A DBNull turns
                                    // into an empty string. A NoNullAllowedException skips only
                                    // that cell. Any other failure, such as text that cannot
                                    // convert to the column type, leaves the loops, and the outer
                                    // catch returns the rows copied so far.
                                    newRw[i] = dr[i].ToString();
                                }
                                catch (System.Data.NoNullAllowedException ex)
                                {

                                }
                            }
                            newMusicData.Tables[tableCounter].Rows.Add(newRw);
                        }
                    }
                    // AcceptChanges marks all copied rows as Unchanged, so any change the typed
                    // set reports later comes from edits made after loading.
                    newMusicData.AcceptChanges();
                    return newMusicData;
                }
                catch (Exception ex)
                {
                    // Returns whatever was copied before the failure, which may be an empty typed
                    // set. The caller cannot tell a partial load from a full one.
                    return newMusicData;
                }
                finally
                {
                    if (sql_cmd != null) sql_cmd.Dispose();
                    if (sql_con.State != ConnectionState.Closed)
                    {
                        sql_con.Dispose();
                        sql_con.Close();
                    }

                }
            
        }

        /// <summary>
        /// Returns all rows of MusicalGenreTab, or an empty DataSet with no tables if the read
        /// fails.
        /// </summary>
        public DataSet GetMusicalGenreTab()
        {
            DataSet ds = new DataSet();
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                string stm = "select * from  MusicalGenreTab";
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                //Inserting a value in a dataSet
                ds.Reset();
                DB.Fill(ds);
                sql_con.Close();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// Counts rows in the first typed table whose ElleliaGenre equals Genre, ignoring case. If
        /// Select throws, drs stays null and reading Length raises NullReferenceException to the
        /// caller.
        /// </summary>
        public int GetFilecountByGenre(string Genre, dsMusicLib dsMusic)
        {
            // Stays null if Select throws, which makes the Length read below fail, as the summary
            // describes.
            DataRow[] drs = null;
            try
            {
                // CaseSensitive is set on the caller's DataSet, so it still applies to every
                // filter on that set after this method returns.
                dsMusic.CaseSensitive = false;
                // Filter expressions use the same doubled quote as SQL. For example, Genre
                // Drum'n'Bass builds ElleliaGenre='Drum''n''Bass'. A null Genre becomes
                // ElleliaGenre='', which counts rows with an empty genre.
                drs = dsMusic.Tables[0].Select("ElleliaGenre='" + EscapeLiteral(Genre) + "'");
            }
            catch (Exception ex)
            {
            }
            return drs.Length;
          
        }
        



        /// <summary>
        /// Performs the same position-by-position copy into a new typed dsMusicLib as GetMusicData,
        /// but reads MusicFilesTemp with no ORDER BY, so rows arrive in whatever order SQLite
        /// returns them.
        /// </summary>
        public dsMusicLib GetTempMusicData()
        {

            dsMusicLib newMusicData = new dsMusicLib();
            try
            {

                DataSet ds = new DataSet();
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                string stm = "select * from  MusicFilesTemp";
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                //Inserting a value in a dataSet
                ds.Reset();
                DB.Fill(ds);
                sql_con.Close();
                for (int tableCounter = 0; tableCounter < ds.Tables.Count; tableCounter++)
                {
                    foreach (DataRow dr in ds.Tables[tableCounter].Rows)
                    {
                        DataRow newRw = newMusicData.Tables[tableCounter].NewRow();
                        for (int i = 0; i < ds.Tables[tableCounter].Columns.Count; i++)
                        {
                            try
                            {
                                // Conversion works the same way as in GetMusicData: DBNull becomes
                                // an empty string, NoNullAllowedException skips the cell, and any
                                // other exception ends the copy early.
                                newRw[i] = dr[i].ToString();
                            }
                            catch (System.Data.NoNullAllowedException ex)
                            {

                            }
                        }
                        newMusicData.Tables[tableCounter].Rows.Add(newRw);
                    }
                }
                newMusicData.AcceptChanges();
                return newMusicData;
            }
            catch (Exception ex)
            {
                return newMusicData;
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }

            }
          
        }

        /// <summary>
        /// Returns every row of SearchSelectedFolders, or an empty DataSet when the read fails.
        /// </summary>
        public DataSet GetSearchSelectedFolders()
        {
            DataSet ds = new DataSet();
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                string stm = "select * from  SearchSelectedFolders";
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                //Inserting a value in a dataSet
                ds.Reset();
                DB.Fill(ds);
                sql_con.Close();
            }
            catch (Exception ex)
            {
                return ds;
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }

            }
            return ds;
        }

        /// <summary>
        /// Returns every row of UserSelectedFolders, or an empty DataSet when the read fails.
        /// </summary>
        public DataSet GetUserSelectedFolders()
        {
            DataSet ds = new DataSet();
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                string stm = "select * from  UserSelectedFolders";
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                //Inserting a value in a dataSet
                ds.Reset();
                DB.Fill(ds);
                sql_con.Close();
            }
            catch (Exception ex)
            {
                return ds;
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }

            }
            return ds;
        }

        /// <summary>
        /// For each incoming row whose FilePath exists in MusicFiles, runs a statement that changes
        /// every Active='True' row in the whole table to 'False'. Apart from FilePath, which drives
        /// the lookup, the incoming row's values do not appear in the statement. Once the first
        /// such statement has run, repeating it for later rows changes nothing more.
        /// </summary>
        public void UpdateActiveStatus(DataSet ds)
        {
            try
            {
                // Declared outside the loops and never reset, so each row without a match runs the
                // last statement built, or the empty text if none has been built yet.
                string queryString = "";
                for (int tableCounter = 0; tableCounter < ds.Tables.Count; tableCounter++)
                {

                    foreach (DataRow dtRow in ds.Tables[tableCounter].Rows)
                    {
                        // Each row costs one select and one write, each on its own connection. The
                        // row must have a FilePath column, or the indexer throws and the catch
                        // ends the batch.
                        DataSet dsFiles = CheckMusicFilesDataExists(dtRow["FilePath"].ToString());
                        if (dsFiles != null)
                        {
                            // If the lookup failed and returned a DataSet with no tables,
                            // Tables[0] throws here. The outer catch then skips every remaining
                            // row and table.
                            if (dsFiles.Tables[0].Rows.Count > 0)
                            {
                                queryString = "update MusicFiles set Active='False' where  Active='True'";

                            }
                        }
                        ExecuteQuery(queryString);
                    }

                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Copies each incoming row's Active text onto the MusicFiles row with the same FilePath.
        /// Every table in ds must have FilePath and Active columns; a missing column throws, and
        /// the catch stops the batch at that row.
        /// </summary>
        public void UpdateStatus(DataSet ds)
        {
            try
            {
                string queryString = "";
                for (int tableCounter = 0; tableCounter < ds.Tables.Count; tableCounter++)
                {

                    foreach (DataRow dtRow in ds.Tables[tableCounter].Rows)
                    {
                        DataSet dsFiles = CheckMusicFilesDataExists(dtRow["FilePath"].ToString());
                        if (dsFiles != null)
                        {
                            if (dsFiles.Tables[0].Rows.Count > 0)
                            {
                                // For example, a row with Active True and FilePath D:\a.mp3 builds
                                // update MusicFiles set Active='True' where FilePath='D:\a.mp3'.
                                queryString = "update MusicFiles set Active='" + dtRow["Active"].ToString().Replace("'", "''") + "' where  FilePath='" + dtRow["FilePath"].ToString().Replace("'", "''") + "'";
                            }
                        }
                        // As in UpdateActiveStatus, queryString keeps its last value between rows,
                        // so the statement that runs for a row without a match is whatever was
                        // built before it.
                        ExecuteQuery(queryString);
                    }

                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Applies the same per-row Active copy to a plain array, such as the result of
        /// DataTable.Select. A null array throws at the foreach and is caught, so nothing is
        /// written.
        /// </summary>
        public void UpdateStatus(DataRow[] drs)
        {
            try
            {
                string queryString = "";


                foreach (DataRow dtRow in drs)
                {
                    DataSet dsFiles = CheckMusicFilesDataExists(dtRow["FilePath"].ToString());
                    if (dsFiles != null)
                    {
                        if (dsFiles.Tables[0].Rows.Count > 0)
                        {
                            queryString = "update MusicFiles set Active='" + dtRow["Active"].ToString().Replace("'", "''") + "' where  FilePath='" + dtRow["FilePath"].ToString().Replace("'", "''") + "'";
                        }
                    }
                    ExecuteQuery(queryString);
                }

            }
            catch (Exception ex)
            {
            }
        }

        //Insert and update MusicFiles
        public void UpdateMusicData(DataRow iDr)
        {
            // Upserts one row into MusicFiles keyed by FilePath. An existing path has all thirteen
            // columns overwritten, and a new path gets an insert. Rows marked Deleted are skipped,
            // because reading current column values from a deleted row throws.
            try
            {
                string queryString = "";
                if (iDr.RowState != DataRowState.Deleted)
                {
                    // The existence check and the write run on separate connections with no
                    // transaction between them.
                    DataSet dsFiles = CheckMusicFilesDataExists(iDr["FilePath"].ToString());
                    if (dsFiles != null)
                    {
                        if (dsFiles.Tables[0].Rows.Count > 0)
                        {
                            // FilePath is written back to its own value, so the key does not
                            // change. Every value goes in as quoted text; for example, BPM 128
                            // becomes BPM='128'.
                            queryString = "update MusicFiles set Active='" + iDr["Active"].ToString().Replace("'", "''") + "',Album='" + iDr["Album"].ToString().Replace("'", "''")
                                            + "',Artist='" + iDr["Artist"].ToString().Replace("'", "''") + "',BPM='" + iDr["BPM"].ToString().Replace("'", "''")
                                            + "',Duration='" + iDr["Duration"].ToString().Replace("'", "''") + "',FileName='" + iDr["FileName"].ToString().Replace("'", "''")
                                            + "',FilePath='" + iDr["FilePath"].ToString().Replace("'", "''")
                                            + "',Genre='" + iDr["Genre"].ToString().Replace("'", "''") + "',ElleliaGenre='" + iDr["ElleliaGenre"].ToString().Replace("'", "''") + "',Selected='" + iDr["Selected"].ToString().Replace("'", "''")
                                            + "',Title='" + iDr["Title"].ToString().Replace("'", "''") + "',TrackNo='" + iDr["TrackNo"].ToString().Replace("'", "''")
                                            + "',Usage='" + iDr["Usage"].ToString().Replace("'", "''") + "' where  FilePath='" + iDr["FilePath"].ToString().Replace("'", "''") + "'";

                        }
                        else
                        {
                            // The column list is explicit, so values line up with this list and
                            // not with the table's declared column order.
                            queryString = "insert into  MusicFiles (Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo,Usage) values ('"
                                + iDr["Active"].ToString().Replace("'", "''") + "','"
                                + iDr["Album"].ToString().Replace("'", "''") + "','"
                                + iDr["Artist"].ToString().Replace("'", "''") + "','"
                                + iDr["BPM"].ToString().Replace("'", "''") + "','"
                                + iDr["Duration"].ToString().Replace("'", "''") + "','"
                                + iDr["FileName"].ToString().Replace("'", "''") + "','"
                                + iDr["FilePath"].ToString().Replace("'", "''") + "','"
                                + iDr["Genre"].ToString().Replace("'", "''") + "','"
                                + iDr["ElleliaGenre"].ToString().Replace("'", "''") + "','"
                                + iDr["Selected"].ToString().Replace("'", "''") + "','"
                                + iDr["Title"].ToString().Replace("'", "''") + "','"
                                + iDr["TrackNo"].ToString().Replace("'", "''")
                                + "','" + iDr["Usage"].ToString().Replace("'", "''")
                                + "')";
                        }
                    }
                    else
                    {
                        queryString = "insert into  MusicFiles (Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo,Usage) values ('"
                                + iDr["Active"].ToString().Replace("'", "''") + "','"
                                + iDr["Album"].ToString().Replace("'", "''") + "','"
                                + iDr["Artist"].ToString().Replace("'", "''") + "','"
                                + iDr["BPM"].ToString().Replace("'", "''") + "','"
                                + iDr["Duration"].ToString().Replace("'", "''") + "','"
                                + iDr["FileName"].ToString().Replace("'", "''") + "','"
                                + iDr["FilePath"].ToString().Replace("'", "''") + "','"
                                + iDr["Genre"].ToString().Replace("'", "''") + "','"
                                + iDr["ElleliaGenre"].ToString().Replace("'", "''") + "','"
                                + iDr["Selected"].ToString().Replace("'", "''") + "','"
                                + iDr["Title"].ToString().Replace("'", "''") + "','"
                                + iDr["TrackNo"].ToString().Replace("'", "''")
                                        + "','" + iDr["Usage"].ToString().Replace("'", "''")
                                + "')";
                    }
                    // Runs only for rows that are not deleted. The result is not checked, so a
                    // failed write is silent.
                    ExecuteQuery(queryString);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs the same upsert as the single-row overload for every row of every table in ds. Each
        /// table must have all thirteen MusicFiles columns.
        /// </summary>
        public void UpdateMusicData(DataSet ds)
        {
            try
            {
                string queryString = "";
                for (int tableCounter = 0; tableCounter < ds.Tables.Count; tableCounter++)
                {

                    foreach (DataRow dtRow in ds.Tables[tableCounter].Rows)
                    {
                        // Deleted rows are skipped for the same reason as in the single-row
                        // overload: their current values cannot be read.
                        if (dtRow.RowState != DataRowState.Deleted)
                        {
                            DataSet dsFiles = CheckMusicFilesDataExists(dtRow["FilePath"].ToString());
                            if (dsFiles != null)
                            {
                                if (dsFiles.Tables[0].Rows.Count > 0)
                                {
                                    // Each field passes through ToString before quoting, so a
                                    // DBNull is stored as an empty string, not as NULL.
                                    queryString = "update MusicFiles set Active='" + dtRow["Active"].ToString().Replace("'", "''") + "',Album='" + dtRow["Album"].ToString().Replace("'", "''")
                                                    + "',Artist='" + dtRow["Artist"].ToString().Replace("'", "''") + "',BPM='" + dtRow["BPM"].ToString().Replace("'", "''")
                                                    + "',Duration='" + dtRow["Duration"].ToString().Replace("'", "''") + "',FileName='" + dtRow["FileName"].ToString().Replace("'", "''")
                                                    + "',FilePath='" + dtRow["FilePath"].ToString().Replace("'", "''")
                                                    + "',Genre='" + dtRow["Genre"].ToString().Replace("'", "''") + "',ElleliaGenre='" + dtRow["ElleliaGenre"].ToString().Replace("'", "''") + "',Selected='" + dtRow["Selected"].ToString().Replace("'", "''")
                                                    + "',Title='" + dtRow["Title"].ToString().Replace("'", "''") + "',TrackNo='" + dtRow["TrackNo"].ToString().Replace("'", "''")
                                                    + "',Usage='" + dtRow["Usage"].ToString().Replace("'", "''") + "' where  FilePath='" + dtRow["FilePath"].ToString().Replace("'", "''") + "'";

                                }
                                else
                                {
                                    queryString = "insert into  MusicFiles (Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo,Usage) values ('"
                                        + dtRow["Active"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Album"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Artist"].ToString().Replace("'", "''") + "','"
                                        + dtRow["BPM"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Duration"].ToString().Replace("'", "''") + "','"
                                        + dtRow["FileName"].ToString().Replace("'", "''") + "','"
                                        + dtRow["FilePath"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Genre"].ToString().Replace("'", "''") + "','"
                                        + dtRow["ElleliaGenre"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Selected"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Title"].ToString().Replace("'", "''") + "','"
                                        + dtRow["TrackNo"].ToString().Replace("'", "''")
                                        + "','" + dtRow["Usage"].ToString().Replace("'", "''")
                                        + "')";
                                }
                            }
                            else
                            {
                                queryString = "insert into  MusicFiles (Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo,Usage) values ('"
                                        + dtRow["Active"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Album"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Artist"].ToString().Replace("'", "''") + "','"
                                        + dtRow["BPM"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Duration"].ToString().Replace("'", "''") + "','"
                                        + dtRow["FileName"].ToString().Replace("'", "''") + "','"
                                        + dtRow["FilePath"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Genre"].ToString().Replace("'", "''") + "','"
                                        + dtRow["ElleliaGenre"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Selected"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Title"].ToString().Replace("'", "''") + "','"
                                        + dtRow["TrackNo"].ToString().Replace("'", "''")
                                        + "','" + dtRow["Usage"].ToString().Replace("'", "''")
                                        + "')";
                            }
                            // Each row's statement runs right after it is built, so rows written
                            // before a failure stay written.
                            ExecuteQuery(queryString);
                        }

                    }

                }

            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Sets Usage to 0 for the row with this path. UpdateUnselectedSongUsageStatus adds 1 to
        /// every row, and GetMusicData sorts by Usage descending. For example, after three
        /// increments and then a reset of A, A has 0 and an untouched B has 3, so B is listed
        /// before A.
        /// </summary>
        public void UpdateSelectedSongUsageStatus(string FilePath)
        {
            try
            {
                string queryString = "";
                // A null FilePath throws at Replace and is caught, so nothing is written.
                queryString = "update MusicFiles set Usage='0' where  FilePath='" + FilePath.Replace("'", "''") + "'";
                ExecuteQuery(queryString);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds 1 to Usage on every MusicFiles row, with no filter. A row whose Usage is NULL stays
        /// NULL, because NULL+1 is NULL in SQL.
        /// </summary>
        public void UpdateUnselectedSongUsageStatus()
        {
            try
            {
                string queryString = "";
                queryString = "update MusicFiles set Usage=Usage+1";
                ExecuteQuery(queryString);
            }
            catch (Exception ex)
            {
            }
        }

        //Insert and update MusicFilesTemp
        public void UpdateTempMusicData(DataSet ds)
        {
            // Runs the same upsert as UpdateMusicData(DataSet), but against MusicFilesTemp and
            // checked through CheckMusicFilesTempDataExists. The staging table and the main table
            // are written independently.
            try
            {
                string queryString = "";

                for (int tableCounter = 0; tableCounter < ds.Tables.Count; tableCounter++)
                {

                    foreach (DataRow dtRow in ds.Tables[tableCounter].Rows)
                    {
                        if (dtRow.RowState != DataRowState.Deleted)
                        {
                            DataSet dsFiles = CheckMusicFilesTempDataExists(dtRow["FilePath"].ToString());
                            if (dsFiles != null)
                            {
                                if (dsFiles.Tables[0].Rows.Count > 0)
                                {
                                    // Overwrites all thirteen columns, including Usage, of the
                                    // staged row with this FilePath.
                                    queryString = "update MusicFilesTemp set Active='" + dtRow["Active"].ToString().Replace("'", "''") + "',Album='" + dtRow["Album"].ToString().Replace("'", "''")
                                                    + "',Artist='" + dtRow["Artist"].ToString().Replace("'", "''") + "',BPM='" + dtRow["BPM"].ToString().Replace("'", "''")
                                                    + "',Duration='" + dtRow["Duration"].ToString().Replace("'", "''") + "',FileName='" + dtRow["FileName"].ToString().Replace("'", "''")
                                                    + "',FilePath='" + dtRow["FilePath"].ToString().Replace("'", "''")
                                                    + "',Genre='" + dtRow["Genre"].ToString().Replace("'", "''") + "',ElleliaGenre='" + dtRow["ElleliaGenre"].ToString().Replace("'", "''") + "',Selected='" + dtRow["Selected"].ToString().Replace("'", "''")
                                                    + "',Title='" + dtRow["Title"].ToString().Replace("'", "''") + "',TrackNo='" + dtRow["TrackNo"].ToString().Replace("'", "''")
                                                    + "',Usage='" + dtRow["Usage"].ToString().Replace("'", "''") + "' where  FilePath='" + dtRow["FilePath"].ToString().Replace("'", "''") + "'";

                                }
                                else
                                {
                                    queryString = "insert into  MusicFilesTemp (Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo,Usage) values ('"
                                        + dtRow["Active"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Album"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Artist"].ToString().Replace("'", "''") + "','"
                                        + dtRow["BPM"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Duration"].ToString().Replace("'", "''") + "','"
                                        + dtRow["FileName"].ToString().Replace("'", "''") + "','"
                                        + dtRow["FilePath"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Genre"].ToString().Replace("'", "''") + "','"
                                        + dtRow["ElleliaGenre"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Selected"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Title"].ToString().Replace("'", "''") + "','"
                                        + dtRow["TrackNo"].ToString().Replace("'", "''")
                                        + "','" + dtRow["Usage"].ToString().Replace("'", "''")
                                        + "')";
                                }
                            }
                            else
                            {
                                queryString = "insert into  MusicFilesTemp (Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo,Usage) values ('"
                                        + dtRow["Active"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Album"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Artist"].ToString().Replace("'", "''") + "','"
                                        + dtRow["BPM"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Duration"].ToString().Replace("'", "''") + "','"
                                        + dtRow["FileName"].ToString().Replace("'", "''") + "','"
                                        + dtRow["FilePath"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Genre"].ToString().Replace("'", "''") + "','"
                                        + dtRow["ElleliaGenre"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Selected"].ToString().Replace("'", "''") + "','"
                                        + dtRow["Title"].ToString().Replace("'", "''") + "','"
                                        + dtRow["TrackNo"].ToString().Replace("'", "''")
                                        + "','" + dtRow["Usage"].ToString().Replace("'", "''")
                                        + "')";
                            }
                            // Deleted rows never reach this call, so a row removed in memory is
                            // not removed from MusicFilesTemp by this method.
                            ExecuteQuery(queryString);
                        }

                    }

                }

            }
            catch (Exception ex)
            {
            }
        }

        public void UpdateTempMusicData(DataRow iDr)
        {
            // Upserts a single row into MusicFilesTemp keyed by FilePath and skips rows marked
            // Deleted, following the same rules as the DataSet overload.
            try
            {
                string queryString = "";
                if (iDr.RowState != DataRowState.Deleted)
                {
                    DataSet dsFiles = CheckMusicFilesTempDataExists(iDr["FilePath"].ToString());
                    if (dsFiles != null)
                    {
                        if (dsFiles.Tables[0].Rows.Count > 0)
                        {
                            queryString = "update MusicFilesTemp set Active='" + iDr["Active"].ToString().Replace("'", "''") + "',Album='" + iDr["Album"].ToString().Replace("'", "''")
                                            + "',Artist='" + iDr["Artist"].ToString().Replace("'", "''") + "',BPM='" + iDr["BPM"].ToString().Replace("'", "''")
                                            + "',Duration='" + iDr["Duration"].ToString().Replace("'", "''") + "',FileName='" + iDr["FileName"].ToString().Replace("'", "''")
                                            + "',FilePath='" + iDr["FilePath"].ToString().Replace("'", "''")
                                            + "',Genre='" + iDr["Genre"].ToString().Replace("'", "''") + "',ElleliaGenre='" + iDr["ElleliaGenre"].ToString().Replace("'", "''") + "',Selected='" + iDr["Selected"].ToString().Replace("'", "''")
                                            + "',Title='" + iDr["Title"].ToString().Replace("'", "''") + "',TrackNo='" + iDr["TrackNo"].ToString().Replace("'", "''")
                                            + "',Usage='" + iDr["Usage"].ToString().Replace("'", "''") + "' where  FilePath='" + iDr["FilePath"].ToString().Replace("'", "''") + "'";

                        }
                        else
                        {
                            queryString = "insert into  MusicFilesTemp (Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo,Usage) values ('"
                                + iDr["Active"].ToString().Replace("'", "''") + "','"
                                + iDr["Album"].ToString().Replace("'", "''") + "','"
                                + iDr["Artist"].ToString().Replace("'", "''") + "','"
                                + iDr["BPM"].ToString().Replace("'", "''") + "','"
                                + iDr["Duration"].ToString().Replace("'", "''") + "','"
                                + iDr["FileName"].ToString().Replace("'", "''") + "','"
                                + iDr["FilePath"].ToString().Replace("'", "''") + "','"
                                + iDr["Genre"].ToString().Replace("'", "''") + "','"
                                + iDr["ElleliaGenre"].ToString().Replace("'", "''") + "','"
                                + iDr["Selected"].ToString().Replace("'", "''") + "','"
                                + iDr["Title"].ToString().Replace("'", "''") + "','"
                                + iDr["TrackNo"].ToString().Replace("'", "''")
                                + "','" + iDr["Usage"].ToString().Replace("'", "''")
                                + "')";
                        }
                    }
                    else
                    {
                        queryString = "insert into  MusicFilesTemp (Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo,Usage) values ('"
                                + iDr["Active"].ToString().Replace("'", "''") + "','"
                                + iDr["Album"].ToString().Replace("'", "''") + "','"
                                + iDr["Artist"].ToString().Replace("'", "''") + "','"
                                + iDr["BPM"].ToString().Replace("'", "''") + "','"
                                + iDr["Duration"].ToString().Replace("'", "''") + "','"
                                + iDr["FileName"].ToString().Replace("'", "''") + "','"
                                + iDr["FilePath"].ToString().Replace("'", "''") + "','"
                                + iDr["Genre"].ToString().Replace("'", "''") + "','"
                                + iDr["ElleliaGenre"].ToString().Replace("'", "''") + "','"
                                + iDr["Selected"].ToString().Replace("'", "''") + "','"
                                + iDr["Title"].ToString().Replace("'", "''") + "','"
                                + iDr["TrackNo"].ToString().Replace("'", "''")
                                 + "','" + iDr["Usage"].ToString().Replace("'", "''")
                                + "')";
                    }
                    // Like the other writers here, this discards ExecuteQuery's result.
                    ExecuteQuery(queryString);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Inserts twelve columns into MusicFilesTemp and leaves Usage to whatever the table
        /// supplies for an omitted column. Album, Artist, FileName, FilePath and Title call Replace
        /// directly, so a null in any of them throws before ExecuteQuery and nothing is written.
        /// The other arguments go through EscapeLiteral, which turns null into ''.
        /// </summary>
        public void InsertTempMusicData(string Active, string Album, string Artist, string BPM,
                                string Duration, string FileName, string FilePath, string Genre,
                                string ElleliaGenre, string Selected, string Title, string TrackNo)
        {
            try
            {
                string queryString = "";

                queryString = "insert into  MusicFilesTemp (Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo) values ('"
                        + EscapeLiteral(Active) + "','"
                        + Album.Replace("'", "''") + "','"
                        + Artist.Replace("'", "''") + "','"
                        + EscapeLiteral(BPM) + "','"
                        + EscapeLiteral(Duration) + "','"
                        + FileName.Replace("'", "''") + "','"
                        + FilePath.Replace("'", "''") + "','"
                        + EscapeLiteral(Genre) + "','"
                        + EscapeLiteral(ElleliaGenre) + "','"
                        + EscapeLiteral(Selected) + "','"
                        + Title.Replace("'", "''") + "','"
                        + EscapeLiteral(TrackNo)
                + "')";
                ExecuteQuery(queryString);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Overwrites the same twelve columns of the MusicFilesTemp row with this FilePath and
        /// leaves Usage untouched. A path with no row updates nothing, yet ExecuteQuery still
        /// reports success. Null handling follows InsertTempMusicData.
        /// </summary>
        public void UpdateTempMusicData(string Active, string Album, string Artist, string BPM,
                                 string Duration, string FileName, string FilePath, string Genre,
                                 string ElleliaGenre, string Selected, string Title, string TrackNo)
        {
            try
            {
                string queryString = "";

                queryString = "update MusicFilesTemp set Active='" + EscapeLiteral(Active) + "',Album='" + Album.Replace("'", "''")
                                + "',Artist='" + Artist.Replace("'", "''") + "',BPM='" + EscapeLiteral(BPM)
                                + "',Duration='" + EscapeLiteral(Duration) + "',FileName='" + FileName.Replace("'", "''")
                                + "',FilePath='" + FilePath.Replace("'", "''")
                                + "',Genre='" + EscapeLiteral(Genre) + "',ElleliaGenre='" + EscapeLiteral(ElleliaGenre) + "',Selected='" + EscapeLiteral(Selected)
                                + "',Title='" + Title.Replace("'", "''") + "',TrackNo='" + EscapeLiteral(TrackNo)
                                + "' where  FilePath='" + FilePath.Replace("'", "''") + "'";
                ExecuteQuery(queryString);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Removes staged rows whose FilePath equals the argument exactly. A null path throws at
        /// Replace and is caught.
        /// </summary>
        public void DeleteTempMusicData(string FilePath)
        {
            try
            {
                string queryString = "delete from MusicFilesTemp where  FilePath='" + FilePath.Replace("'", "''") + "'";
                ExecuteQuery(queryString);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Criteria is appended as the entire where clause, exactly as given and with no quoting.
        /// For example, Criteria FilePath like 'E:%' removes every staged row whose path starts
        /// with E:. A null or empty Criteria leaves a bare where, which fails and is absorbed by
        /// ExecuteQuery.
        /// </summary>
        public void DeleteTempMusicData(string FilePath, string Criteria)
        {
            try
            {
                string queryString = "delete from MusicFilesTemp where " + Criteria;
                ExecuteQuery(queryString);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Starts or attaches to iTunes through its COM interface, minimises its browser window,
        /// and removes from MusicFilesTemp every row whose path matches a file track in the library
        /// playlist. Any COM failure, such as iTunes being absent, is swallowed and nothing is
        /// deleted.
        /// </summary>
        public void DeleteItunesTempMusicData()
        {
            try
            {
                iTunesApp app = new iTunesAppClass();
                app.BrowserWindow.Minimized = true;
                DeleteItunesTempMusicFiles(app.LibraryPlaylist);
            }
            catch (Exception)
            {
            }
        }

        void DeleteItunesTempMusicFiles(IITPlaylist playlist)
        {

            try
            {

                // The iTunes track collection is indexed from 1 to Count, which is why the loop
                // runs from 1 through trackCount inclusive.
                IITTrackCollection tracks = playlist.Tracks;
                int trackCount = tracks.Count;
                for (int j = 1; j <= trackCount; j++)
                {
                    IITTrack track = tracks[j];
                    // Only file tracks are cast to IITFileOrCDTrack and read for a location;
                    // tracks of any other kind are passed over.
                    if (track.Kind == ITTrackKind.ITTrackKindFile)
                    {
                        IITFileOrCDTrack fileTrack = (IITFileOrCDTrack)track;

                        // One delete runs per track, each on its own connection. An exception on
                        // any track ends the walk, and deletes already done stay in place.
                        if (fileTrack.Location != null && fileTrack.Location != "")
                        {
                            String queryString = "delete from MusicFilesTemp where  FilePath='" + fileTrack.Location.Replace("'", "''") + "'";
                            ExecuteQuery(queryString);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Inserts all thirteen MusicFiles columns. Usage comes first in the parameter list but is
        /// written to the last column. Null arguments follow the same rules as InsertTempMusicData.
        /// </summary>
        public void InsertMusicFiles(string Usage, string Active, string Album, string Artist, string BPM,
                                 string Duration, string FileName, string FilePath, string Genre,
                                 string ElleliaGenre, string Selected, string Title, string TrackNo)
        {
            try
            {
                string queryString = "";

                queryString = "insert into  MusicFiles (Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo,Usage) values ('"
                        + EscapeLiteral(Active) + "','"
                        + Album.Replace("'", "''") + "','"
                        + Artist.Replace("'", "''") + "','"
                        + EscapeLiteral(BPM) + "','"
                        + EscapeLiteral(Duration) + "','"
                        + FileName.Replace("'", "''") + "','"
                        + FilePath.Replace("'", "''") + "','"
                        + EscapeLiteral(Genre) + "','"
                        + EscapeLiteral(ElleliaGenre) + "','"
                        + EscapeLiteral(Selected) + "','"
                        + Title.Replace("'", "''") + "','"
                        + EscapeLiteral(TrackNo)
                        + "','" + EscapeLiteral(Usage)
                        + "')";
                ExecuteQuery(queryString);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Overwrites twelve MusicFiles columns of the row with this FilePath and leaves Usage
        /// untouched, so Usage counts survive a metadata refresh.
        /// </summary>
        public void UpdateMusicFiles(string Active, string Album, string Artist, string BPM,
                                string Duration, string FileName, string FilePath, string Genre,
                                string ElleliaGenre, string Selected, string Title, string TrackNo)
        {
            try
            {
                string queryString = "";

                queryString = "update MusicFiles set Active='" + EscapeLiteral(Active) + "',Album='" + Album.Replace("'", "''")
                                + "',Artist='" + Artist.Replace("'", "''") + "',BPM='" + EscapeLiteral(BPM)
                                + "',Duration='" + EscapeLiteral(Duration) + "',FileName='" + FileName.Replace("'", "''")
                                + "',FilePath='" + FilePath.Replace("'", "''")
                                + "',Genre='" + EscapeLiteral(Genre) + "',ElleliaGenre='" + EscapeLiteral(ElleliaGenre) + "',Selected='" + EscapeLiteral(Selected)
                                + "',Title='" + Title.Replace("'", "''") + "',TrackNo='" + EscapeLiteral(TrackNo)
                                + "' where  FilePath='" + FilePath.Replace("'", "''") + "'";
                ExecuteQuery(queryString);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Removes MusicFiles rows whose FilePath equals the argument exactly. This does not touch
        /// MusicFilesTemp.
        /// </summary>
        public void DeleteMusicFiles(string FilePath)
        {
            try
            {
                string queryString = "delete from MusicFiles where  FilePath='" + FilePath.Replace("'", "''") + "'";
                ExecuteQuery(queryString);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Does the same as DeleteItunesTempMusicData, but deletes from MusicFiles instead of the
        /// staging table.
        /// </summary>
        public void DeleteItunesMusicFiles()
        {
            try
            {
                iTunesApp app = new iTunesAppClass();
                app.BrowserWindow.Minimized = true;
                DeleteItunesMusicFiles(app.LibraryPlaylist);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks the tracks from 1 through Count, deletes one MusicFiles row per file track with a
        /// non-empty location, and stops at the first exception.
        /// </summary>
        void DeleteItunesMusicFiles(IITPlaylist playlist)
        {

            try
            {

                IITTrackCollection tracks = playlist.Tracks;
                int trackCount = tracks.Count;
                for (int j = 1; j <= trackCount; j++)
                {

                    IITTrack track = tracks[j];
                    
                    if (track.Kind == ITTrackKind.ITTrackKindFile)
                    {
                        IITFileOrCDTrack fileTrack = (IITFileOrCDTrack)track;

                        if (fileTrack.Location != null && fileTrack.Location != "")
                        {
                            String queryString = "delete from MusicFiles where  FilePath='" + fileTrack.Location.Replace("'", "''") + "'";
                            ExecuteQuery(queryString);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
            }
        }



        /// <summary>
        /// criteria is appended unchanged as the full where clause of a delete on MusicFiles, in
        /// the same way as DeleteTempMusicData with Criteria.
        /// </summary>
        public void DeleteMusicFiles(string FilePath, string criteria)
        {
            try
            {
                string queryString = "delete from MusicFiles where " + criteria;
                ExecuteQuery(queryString);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// deleteQuery is a where clause applied to both MusicFiles and MusicFilesTemp. An empty
        /// string deletes nothing. A null passes the check and builds a bare where, which
        /// ExecuteQuery turns into false for both statements.
        /// </summary>
        public void DeleteMusicFilesInUndetectedDrives(string deleteQuery)
        {
            try
            {

                if (deleteQuery != "")
                {

                    string queryString = "delete from MusicFiles where " + deleteQuery;
                    ExecuteQuery(queryString);

                    // This runs even if the first delete failed, because ExecuteQuery reports
                    // failure by its return value, not by throwing.
                    queryString = "delete from MusicFilesTemp where " + deleteQuery;
                    ExecuteQuery(queryString);

                }


            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Empties MusicFiles and then MusicFilesTemp. The second delete runs even if the first
        /// fails, and the two deletes are not one transaction.
        /// </summary>
        public void ClearMusicFilesTable()
        {
            try
            {
                string queryString = "delete from MusicFiles";
                ExecuteQuery(queryString);

                queryString = "delete from MusicFilesTemp";
                ExecuteQuery(queryString);
            }
            catch (Exception ex)
            {
            }
        }

        public void InsertSearchSelectedFolders(string FolderName, string Path, string Selected)
        {
            try
            {
                string queryString = "";

                // FolderName and Path are quoted with Replace, so a null in either throws here
                // before anything is written.
                queryString = "insert into  SearchSelectedFolders (FolderName,Path,Selected) values ('"
                               + FolderName.Replace("'", "''") + "','" + Path.Replace("'", "''") + "','"
                               + EscapeLiteral(Selected) + "')";
                // If the insert fails, the row is not added in memory either, so the two copies
                // stay in step.
                if (!ExecuteQuery(queryString))
                    return;


                dsMusicLib.SearchSelectedFoldersRow musicSelectedFolders = null;

                // The in-memory copy is the program-wide Program.dsMusicLibrary.
                // IsAnalyzeEnoughSongs replaces that object, so this row lands in whichever
                // instance is current at the time of the call.
                musicSelectedFolders = Program.dsMusicLibrary.SearchSelectedFolders.NewSearchSelectedFoldersRow();
                musicSelectedFolders.FolderName = FolderName;
                musicSelectedFolders.Path = Path;
                musicSelectedFolders.Selected = Selected;

                // A row from NewSearchSelectedFoldersRow starts out Detached, so this check passes
                // for the row built just above. Rows.Add then leaves the row in the Added state.
                if (musicSelectedFolders.RowState == DataRowState.Detached)
                    Program.dsMusicLibrary.SearchSelectedFolders.Rows.Add(musicSelectedFolders);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sets Selected on the SearchSelectedFolders rows with the same Path as dr. dr must have
        /// Selected and Path columns. Only the database is written; the in-memory row is not
        /// changed here.
        /// </summary>
        public void UpdateSearchSelectedFolders(DataRow dr)
        {
            try
            {
                string queryString = "update SearchSelectedFolders set Selected='" + dr["Selected"].ToString().Replace("'", "''") + "' where Path='" + dr["Path"].ToString().Replace("'", "''") + "'";
                ExecuteQuery(queryString);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Deletes from the database only, so Program.dsMusicLibrary keeps its
        /// SearchSelectedFolders row until it is reloaded.
        /// </summary>
        public void DeleteSearchSelectedFolders(string Path)
        {
            try
            {
                string queryString = "delete from SearchSelectedFolders where  Path='" + Path.Replace("'", "''") + "'";
                ExecuteQuery(queryString);

            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// criteria is appended unchanged as the full where clause of a delete on
        /// SearchSelectedFolders.
        /// </summary>
        public void DeleteSearchSelectedFolders(string Path, string criteria)
        {
            try
            {
                string queryString = "delete from SearchSelectedFolders where " + criteria;
                ExecuteQuery(queryString);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Performs the same insert-then-mirror as InsertSearchSelectedFolders, for
        /// UserSelectedFolders. The row is added to Program.dsMusicLibrary only after the database
        /// insert reports success.
        /// </summary>
        public void InsertUserSelectedFolders(string FolderName, string Path, string Selected)
        {
            try
            {
                string queryString = "";

                queryString = "insert into  UserSelectedFolders (FolderName,Path,Selected) values ('"
                               + FolderName.Replace("'", "''") + "','" + Path.Replace("'", "''") + "','"
                               + EscapeLiteral(Selected) + "')";
                if (!ExecuteQuery(queryString))
                    return;

                dsMusicLib.UserSelectedFoldersRow musicSelectedFolders = null;

                musicSelectedFolders = Program.dsMusicLibrary.UserSelectedFolders.NewUserSelectedFoldersRow();
                musicSelectedFolders.FolderName = FolderName;
                musicSelectedFolders.Path = Path;
                musicSelectedFolders.Selected = Selected;

                if (musicSelectedFolders.RowState == DataRowState.Detached)
                    Program.dsMusicLibrary.UserSelectedFolders.Rows.Add(musicSelectedFolders);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Only Selected changes, for rows with this Path. The database alone is written;
        /// Program.dsMusicLibrary is left as it is.
        /// </summary>
        public void UpdateUserSelectedFolders(string FolderName, string Path, string Selected)
        {
            try
            {
                string queryString = "update UserSelectedFolders set Selected='" + EscapeLiteral(Selected) + "' where Path='" + Path.Replace("'", "''") + "'";
                ExecuteQuery(queryString);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Removes UserSelectedFolders rows with this exact Path from the database only.
        /// </summary>
        public void DeleteUserSelectedFolders(string Path)
        {
            try
            {
                string queryString = "delete from UserSelectedFolders where  Path='" + Path.Replace("'", "''") + "'";
                ExecuteQuery(queryString);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// criteria is appended unchanged as the full where clause of a delete on
        /// UserSelectedFolders.
        /// </summary>
        public void DeleteUserSelectedFolders(string Path, string criteria)
        {
            try
            {
                string queryString = "delete from UserSelectedFolders where " + criteria;
                ExecuteQuery(queryString);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Exact-Path lookup in UserSelectedFolders. It returns an empty DataSet with no tables on
        /// failure, including a null path.
        /// </summary>
        public DataSet CheckUserSelectedFoldersExists(string path)
        {
            DataSet ds = new DataSet();
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                string stm = "select * from UserSelectedFolders where Path='" + path.Replace("'", "''") + "'";
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                //Inserting a value in a dataSet
                ds.Reset();
                DB.Fill(ds);
                sql_con.Close();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// Exact-Path lookup in SearchSelectedFolders, with the same empty-DataSet result on
        /// failure.
        /// </summary>
        public DataSet CheckSearchSelectedFoldersExists(string path)
        {
            DataSet ds = new DataSet();
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                string stm = "select * from SearchSelectedFolders where Path='" + path.Replace("'", "''") + "'";
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                //Inserting a value in a dataSet
                ds.Reset();
                DB.Fill(ds);
                sql_con.Close();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }
            }
            return ds;
        }
        #endregion

        /// <summary>
        /// Reloads the library through MusicSystem.GetMusicData into the global
        /// Program.dsMusicLibrary, then returns true when its MusicLib table has at least one row.
        /// A single row is enough. A missing table, an empty table or an exception all give false.
        /// </summary>
        public bool IsAnalyzeEnoughSongs()
        {
            try
            {
                MusicSystem musicLib = new MusicSystem();
                // Once this call returns, the global has been replaced whatever the method then
                // returns, so rows other code added to the previous instance are no longer
                // reachable through Program.
                Program.dsMusicLibrary = musicLib.GetMusicData();
                if (Program.dsMusicLibrary.Tables["MusicLib"] != null)
                {
                    // Select with no filter returns every row, so this is a test for at least one
                    // row.
                    if (Program.dsMusicLibrary.Tables["MusicLib"].Select().Length > 0)
                        return true;

                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }
            return false;
        }

        public DataTable GetElleliaGenreCount()
        {
            // These locals hide the fields of the same names. If Open throws, sql_cmd is still
            // null here, the Dispose in the finally is skipped and null is returned.
            Finisar.SQLite.SQLiteCommand sql_cmd = null;
            Finisar.SQLite.SQLiteDataAdapter DB;
            DataSet ds = new DataSet();
            
            try
            {
                // Counts MusicFiles rows per ElleliaGenre and leaves out the genre 'save no use'.
                // Rows with a NULL genre drop out of both the IN list and the count. For example,
                // Rock, Rock, Jazz and save no use give the rows Rock 2 and Jazz 1.
                string stm = @"select ElleliaGenre, Count(ElleliaGenre) As TotalMusics
                                                        from Musicfiles
                                                        where ElleliaGenre in (SELECT ElleliaGenre from MusicFiles 
                                                                 where ElleliaGenre!= 'save no use' group by ElleliaGenre)
                                                        Group By ElleliaGenre";

                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();

                // The adapter builds its own command from stm, so the command created just above
                // is only disposed in the finally block.
                DB = new Finisar.SQLite.SQLiteDataAdapter(stm, sql_con);
                ds.Reset();
                DB.Fill(ds);
                sql_con.Close();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (sql_cmd != null) sql_cmd.Dispose();
                if (sql_con.State != ConnectionState.Closed)
                {
                    sql_con.Dispose();
                    sql_con.Close();
                }
            }
            // Null, not an empty table, reaches the caller whenever Fill produced no table, for
            // example when the select itself fails. Callers must check for null before reading
            // rows.
            DataTable dtGenreCount = null;
            if (ds.Tables.Count > 0)
                 dtGenreCount = ds.Tables[0];
            return dtGenreCount;
        }
        

    }
}
