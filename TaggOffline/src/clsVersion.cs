/*
 * Decides whether the installed application is current by comparing the highest VersionNo in the
 * local SQLite ApplicationInfo table with an update id read from the web address configured under
 * "CheckNewVersion". IsThisLatestVersion drives the check: it returns false without internet, true
 * when the server number is 0, and otherwise true unless the local number is lower. Both database
 * readers call SetConnection first, because it builds the shared connection they then open and
 * close. The server fields keep the folder, version text and update id from the last successful
 * reply. A separate check reports whether both the Vocals and SpecificSongs folders exist under
 * the startup path.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using TaggOffline.Common;
using Finisar.SQLite;
using System.Configuration;

namespace TaggOffline
{
    class clsVersion
    {
        static UtilityFunctions util = new UtilityFunctions();
        /// <summary>
        /// Reset to 0 before each parse, but it keeps its previous value when the reply is null or
        /// has no tables.
        /// </summary>
        static int Server_VersionNo = 0;
        static string Server_Version = "";
        static string Server_FileFolder = "";
        static string Ftp_DownLoad = "";
        /// <summary>
        /// Shared by both readers and replaced on every SetConnection call, so it only ever refers
        /// to the latest query's connection.
        /// </summary>
        static SQLiteConnection sql_con;
        static SQLiteCommand sql_cmd;
        
        public static bool IsThisLatestVersion()
        {
            int CurrentVersion = 0;
            int NewVersion = 0;
            //We need to connect the internet.
            bool IsConnetAvailable = util.IsInternetAvailable();
            if (!IsConnetAvailable)
            {
                //There is no internet connect.
                return false;
            }
            
            CurrentVersion = GetCurrentApplicationVersion();
            NewVersion = GetNewApplicationVersion();
            // Example: local 5 and server 7 gives false; server 0 (unreachable or a non-numeric
            // updateid) gives true, so no update is asked for.
            if (NewVersion == 0)
            {
                //Web service not accessed sucessfully                
                return true;
            }
            //Check for latest Zennetec Version
            if (CurrentVersion < NewVersion) //Current version is old.
            {
                //Here we need to down load latest version.
                return false;
            }
            return true;
        }

        public static bool IsVocalSpecifcPackInstalled()
        {
            // Both folders must exist; if either is missing the result is false.
            if (Directory.Exists(Application.StartupPath + "//Vocals") && Directory.Exists(Application.StartupPath + "//SpecificSongs"))
                return true;
            return false;
        }

        private static Int32 GetCurrentApplicationVersion()
        {

            Int32 CurrentVersion = 0;
            
            DateTime dtAppDate = Convert.ToDateTime("01/01/1900");
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();

            // The subquery selects the row with the highest VersionNo, so older rows are ignored.
            sql_cmd.CommandText = "Select * from ApplicationInfo Where VersionNo = (select Max(VersionNo) from ApplicationInfo)";

            using (SQLiteDataReader reader = sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    // If VersionNo isn't an integer, CurrentVersion stays 0, and any positive
                    // server number then counts as newer.
                    if (Int32.TryParse(reader["VersionNo"].ToString(), out CurrentVersion))
                    { }
                }
            }
            
            sql_con.Close();
            return CurrentVersion;
        }

        public static string GetApplicationVersion()
        {

            string CurrentVersion = "";
            
            DateTime dtAppDate = Convert.ToDateTime("01/01/1900");
            SetConnection();
            sql_con.Open();
            sql_cmd = sql_con.CreateCommand();

            sql_cmd.CommandText = "Select * from ApplicationInfo Where VersionNo = (select Max(VersionNo) from ApplicationInfo)";

            using (SQLiteDataReader reader = sql_cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    // Reads the same row as GetCurrentApplicationVersion but returns the text
                    // column; the result is empty when the table has no rows.
                    CurrentVersion = reader["CurrentVersion"].ToString();

                }
            }
            
            sql_con.Close();
            return CurrentVersion;
        }

        private static void SetConnection()
        {
            sql_con = new SQLiteConnection("Data Source=" + Application.StartupPath + "\\TAGOfflineDB.db;Version=3;New=False;Compress=True;");
        }

        private static Int32 GetNewApplicationVersion()
        {
            TaggOffline.Common.ApiFunctions apiFun = new TaggOffline.Common.ApiFunctions();
            string apiAddress = ConfigurationManager.AppSettings["CheckNewVersion"];
            System.Data.DataSet dsVersion = apiFun.GetXML(apiAddress);
	        if (dsVersion != null && dsVersion.Tables.Count > 0)
            {
                Server_VersionNo = 0;
                string Vno = "";
	        	// Expects a table named "root" in the parsed reply, whose first row supplies
	        	// filepath, version and updateid.
	        	System.Data.DataTable dtVersion = dsVersion.Tables["root"];
		        if(dtVersion.Rows.Count > 0)
                {
                    Server_FileFolder = dtVersion.Rows[0]["filepath"].ToString();
                    Server_Version = dtVersion.Rows[0]["version"].ToString();
                    Vno = dtVersion.Rows[0]["updateid"].ToString();
                    // Only updateid drives the comparison; a non-numeric value sets it to 0.
                    Int32.TryParse(Vno, out Server_VersionNo);
                    Ftp_DownLoad = Server_FileFolder;
                }
            }
            return Server_VersionNo;
        }       
    }
}
