/*
 * Starts the desktop app and holds, in public static fields, the state that its forms and the
 * directory scan share. Main first looks for an uninstall argument; if there is none, it hides
 * data items, registers the app for start-up, allows only one running instance through a named
 * mutex, may show a download screen, may look for a newer version, tests write access, creates the
 * tag cache and file list, trims the log and then runs the main form. AddNewFile fills the shared
 * _Tags table, so Main must create that table before any scan calls AddNewFile.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using Microsoft.Win32;
using System.Data;
using TaggOffline.Common;
using ID3;
using TaggOffline.DataAccess;
namespace TaggOffline
{
    static class Program
    {
        public static bool ShowSearchFlag = false;
        public static string showWorkoutPage = "";
        public static string workoutTime = "";
        public static string workoutTitle = "";
        public static string workoutAlbum = "";
        public static string workoutName = "";
        public static string workoutNumber = "";
        public static string workoutId = "";
        public static string nextWorkoutId = "";
        public static string Training_program_id = "";
        public static string musicstyle = "";
        public static string queue_id = "";
        public static bool IsDone = false;
        /// <summary>
        /// The directory scan sets this to the last backslash-separated segment of the most
        /// recently accepted file path.
        /// </summary>
        public static string FileName = "";
        public static string Status = "";
        public static string StatusText = "";
        /// <summary>
        /// The scan adds one here for each audio file it meets, whether or not AddNewFile accepts
        /// the file.
        /// </summary>
        public static int Step = 0;
        public static string Directory = "";
        public static bool IsIncr = false;
        public static string DownloadPbStatus = "";
        public static string workoutPbStatus = "";
        public static string workoutStatus = "";
        public static bool workoutIdleFlag = true;
        public static bool searchFormLoadFlag = false;
        public static bool selectedFolderSearchFlag = false;
        public static bool startSearchAgain = false;
        public static string UserName = "";
        public static string Password = "";
        public static string UserLanguage = "";
        public static string UserGenres = "";
        public static string UserLikes = "";
        public static string UserType = "";
        public static bool IsLogged = false;
        public static bool LoginFlag = false;
        public static bool IsDownloadMusicpack = false;
        public static bool showWorkoutPopup = true;
        public static bool workoutStart = false;
        public static bool DownloadStart = false;
        public static bool DownloadPackFlag = true;
        public static FMOD.Channel channel = null; //For Controlling pUlse on the playing song..
        public static FMOD.System system = null; // FOR pUlse..
        public static bool stopAnalyzeFlag = false;
        public static int TrimDiffTot;
        public static string OriginforceFilename = "";
        public static string VocalType = "";
        /// <summary>
        /// Maps a file path to its parsed tag info. It stays null until Main creates it, and
        /// AddNewFile uses it outside its try block.
        /// </summary>
        public static Hashtable _Tags = null;
        public static List<string> _files = null;
        /// <summary>
        /// A named system mutex, created unowned when the class loads. The process that acquires it
        /// counts as the running instance.
        /// </summary>
        private static Mutex _mutex = new Mutex(false, "mutexName");

        public static int TempMusicCount = 0;
        public static int MusicProgressMin = 0;
        public static int MusicProgressMax = 0;
        public static string downloadStatus = "";
        public static string downloadFilename = "";
        public static int iProgressPercentage = 0;

        public static dsMusicLib dsMusicLibrary; //Create dataset reference at program level    
        public static dsMusicLib dsTempMusicLibrary;
        public static DataSet dsSpecificSongs; // Create Dataset reference for SpecificSongs. 
        public static int GenreCount = 0;
        [STAThread]
        static void Main()
        {
            try
            {
                Logger.Log("\n Os sversion = " + Environment.OSVersion.Version + "\n");
                Logger.Log(" \n xp platform id= " + PlatformID.Win32NT + "\n");

                // Only the text between the first and second '=' is used as the installer path.
                // For example, /U="C:\x\setup.msi" gives C:\x\setup.msi after its quotes are
                // removed.
                foreach (string commandArg in Environment.GetCommandLineArgs())
                {
                    if (commandArg.Split('=')[0].ToLower() == "/u")
                    {
                        string uninstallPath = commandArg.Split('=')[1];
                        string sysFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
                        // Any quotes are stripped and the path is wrapped in one pair of quotes,
                        // so paths that contain spaces reach msiexec as a single argument.
                        ProcessStartInfo proStartInfo = new ProcessStartInfo(sysFolder + @"\msiexec.exe", "/i \"" + uninstallPath.Replace("\"", "") + "\"");
                        Process.Start(proStartInfo);
                        // Kills the first process named Ellelia, which may be this one; the return
                        // ends Main either way.
                        Process[] p = Process.GetProcessesByName("Ellelia");
                        if (p.Length > 0)
                        {
                            p[0].Kill();
                            p[0].Close();
                            p[0].Dispose();
                        }
                        return;
                    }
                }

                // These two calls must run before any window is created, so they come ahead of
                // every form shown below.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // HideFolders and AddInStartUp run before the single-instance check, so a second
                // start that is turned away still does both.
                HideFolders();
                AddInStartUp();

                // Waits up to one second for the mutex. False means another process holds it, so a
                // message is shown and Main returns. Nothing here releases the mutex, so this
                // process keeps it for its lifetime.
                if (!_mutex.WaitOne(1000, false))
                {
                    Login objlog = new Login();
                    string msgCheckAlradyrunning = objlog.GetValueFromResource("msgCheckAlradyrunning","There is already running an instance of Ellelia.");
                    MessageBox.Show(msgCheckAlradyrunning);
                    return;
                }

                // When no user name is stored, the download screen runs first. Application.Run
                // returns when that form closes, and startup then goes on to the main form.
                if (!IsVocalSpecifcPackInstalled())
                {
                    Application.Run(new Pages.DownloadScreen());
                }

                // While a ElleliaAutoUpdate value exists under the Run key, no version check is
                // made at startup.
                if (!AlreadyCheckedAutoUpdate())
                {
                    CheckForLaterVersion();
                }

                checkPermission();
                // These are created only after the earlier screens and just before the main form,
                // where scans that rely on them start.
                _Tags = new Hashtable();
                _files = new List<string>();
                manageLogFile();
                Logger.Log("\n.....................\nVersion 1.1.0\n..................\n");
                Application.Run(new MusicDetails());
            }
            catch (Exception ex)
            {
                // An exception from any startup step is only logged. Main then returns, which ends
                // the app.
                Logger.Log(ex.Message);

            }
        }

        /// <summary>
        /// Tests write access to the start-up folder by copying a file there under a new name and
        /// then deleting the copy. If the copy is absent afterwards, a message is shown. If
        /// File.Copy throws, for example on denied access or a missing source, the text goes to the
        /// log only and no message box appears.
        /// </summary>
        private static void checkPermission()
        {
            try
            {
                File.Copy(Application.StartupPath + "//LastFmLibNet.xml", 
                          Application.StartupPath + "//CopyofLastFmLibNet.xml",true); 

                if (File.Exists(Application.StartupPath + "//CopyofLastFmLibNet.xml"))
                    File.Delete(Application.StartupPath + "//CopyofLastFmLibNet.xml");
                else
                    TaggOffline.Common.TopMostMessageBox.Show("Vous n'avez visiblement pas les droits nécessaires sur votre PC pour installer automatiquement la mise a jour . Merci de télécharger la version complète de Ellelia directement sur le serveur", "Ellelia");
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }  
        }

        /// <summary>
        /// Empties log.txt once more than three days have passed since the stored LogDate, then
        /// stores today. Example: with LogDate on day 10, day 14 &gt; day 13, so the log is
        /// cleared; on day 13 it is not. On the first run, with no LogDate, only today is stored.
        /// </summary>
        private static void manageLogFile()
        {
            try
            {
                MyRegistry myRegistry = new MyRegistry();

                if (myRegistry.Read("LogDate") != null)
                {
                    DateTime logDate = Convert.ToDateTime(myRegistry.Read("LogDate"));
                    if (DateTime.Today > logDate.AddDays(3))
                    {
                        string FilePath = Application.StartupPath + "/log.txt";
                        if (File.Exists(FilePath))
                        {
                            try
                            {

                                // FileMode.Create truncates the existing file, so the whole old
                                // log is replaced by one empty line.
                                using (FileStream fs = new FileStream(FilePath, FileMode.Create))
                                {
                                    using (TextWriter tw = new StreamWriter(fs))
                                    {
                                        tw.WriteLine("");
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(ex.Message);
                            }
                        }
                        // LogDate moves to today even when log.txt is missing or clearing it
                        // failed, so the next clearing is at least three days away.
                        myRegistry.Write("LogDate", DateTime.Today);
                    }
                }
                else
                    myRegistry.Write("LogDate", DateTime.Today);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
        }

        /// <summary>
        /// Returns at once when no internet connection is found. If the version check says this
        /// build is not the latest, the auto-update value is added to the Run key and the updater
        /// executable in the base directory is started without waiting for it. Errors are only
        /// logged.
        /// </summary>
        private static void CheckForLaterVersion()
        {
            Process proc = null;
            UtilityFunctions utilityCheck = new UtilityFunctions();
            try
            {
                if (!utilityCheck.IsInternetAvailable())
                {
                    return;
                }
                if (!TaggOffline.clsVersion.IsThisLatestVersion())
                {
                    // The Run value is written before the updater starts. While that value exists,
                    // Main skips this check on later startups.
                    AddRemoveAutoUpdateRegistry("Add");

                    proc = new Process();
                    proc.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"\Ellelia-Update.exe"; 
                    proc.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when a non-empty UserName is stored in the app's registry values. No
        /// pack files are examined.
        /// </summary>
        public static bool IsVocalSpecifcPackInstalled()
        {
            MyRegistry myRegistry = new MyRegistry();
            if (myRegistry.Read("UserName") == null || myRegistry.Read("UserName") == "")
                return false;
            else
                return true;
        }

        /// <summary>
        /// "Add" stores the current date as ElleliaAutoUpdate only if the value is absent. Any
        /// other operation deletes the value if present.
        /// </summary>
        private static void AddRemoveAutoUpdateRegistry(string Operation)
        {
            if (Operation == "Add")
            {
                if (Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true).GetValue("ElleliaAutoUpdate") == null)
                    Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true).SetValue("ElleliaAutoUpdate", DateTime.Now.ToString("MM/dd/yyyy"));
            }
            else
            {
                if (Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true).GetValue("ElleliaAutoUpdate") != null)
                    Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true).DeleteValue("ElleliaAutoUpdate");
            }
        }

        /// <summary>
        /// True whenever the auto-update value exists under the current user's Run key, whatever
        /// date it holds.
        /// </summary>
        private static bool AlreadyCheckedAutoUpdate()
        {
            if (Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true).GetValue("ElleliaAutoUpdate") != null)
                return true;
            else return false;
        }

        /// <summary>
        /// For each of two folders, the database file and the log that exists, sets the attributes
        /// to exactly Hidden. This drops any other flags, such as ReadOnly. Missing items are
        /// skipped, and an error stops the remaining items and is only logged.
        /// </summary>
        private static void HideFolders()
        {
            try
            {
                string FolderPath = "";
                FolderPath = Application.StartupPath + "\\SpecificSongs";

                DirectoryInfo directory = new DirectoryInfo(FolderPath);
                if (directory.Exists)
                    directory.Attributes = FileAttributes.Hidden;

                FolderPath = Application.StartupPath + "\\Vocals";
                DirectoryInfo directoryVocal = new DirectoryInfo(FolderPath);
                if (directoryVocal.Exists)
                    directoryVocal.Attributes = FileAttributes.Hidden;

                FolderPath = Application.StartupPath + "\\TAGOfflineDB.db";
                FileInfo dbFileInfo = new FileInfo(FolderPath);
                if (dbFileInfo.Exists)
                    dbFileInfo.Attributes = FileAttributes.Hidden;

                FolderPath = Application.StartupPath + "\\log.txt";
                FileInfo logFileInfo = new FileInfo(FolderPath);
                if (logFileInfo.Exists)
                    logFileInfo.Attributes = FileAttributes.Hidden;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
        }
        /// <summary>
        /// With no stored AutoStart value, start-up registration is on by default. A stored value
        /// must parse as a boolean; otherwise the exception is swallowed and nothing is written.
        /// </summary>
        private static void AddInStartUp()
        {
            MyRegistry myRegistry = new MyRegistry();
            bool autoStart = false;
            try
            {
                autoStart = myRegistry.Read("AutoStart") != null ? Convert.ToBoolean(myRegistry.Read("AutoStart").ToString()) : true;

                if (autoStart)
                {

                    RegistryKey regkey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                    if (regkey != null)
                    {
                        // The executable path is written again on every start, so the Run entry
                        // follows the app if its folder changes.
                        regkey.SetValue("Ellelia", Application.StartupPath + "\\Ellelia.exe");
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns false when the tags can't be read, or when the artist is "ellelia" in any letter
        /// case. Otherwise it caches the tag info by path and returns true.
        /// </summary>
        public static bool AddNewFile(string FilePath)
        {
            MP3ID3TAG.ID3Info objID3Info;
            try
            {
                objID3Info = new MP3ID3TAG.ID3Info(FilePath, true);
                string artist;

                artist = "";
                // The ID3v2 artist frame TPE1 is tried first. The ID3v1 artist is used only when
                // that frame gives an empty string.
                artist = objID3Info.ID3v2Info.GetTextFrame("TPE1");
                if (artist == "")
                    artist = objID3Info.ID3v1Info.Artist;

                if (artist != "" && artist != null)
                {
                    if (artist.ToLower() == "ellelia")
                        return false;                    
                }
            }
            catch (Exception ex)
            {
                // A file whose tags cannot be read is kept out of both the cache and the scan's
                // file list.
                return false; 
            }

            // A path already cached keeps its first tag info. The fresh read is discarded, but the
            // file still counts as accepted.
            if (_Tags.ContainsKey(FilePath))
            {
                return true;
            }
            else
            {
                _Tags.Add(FilePath, objID3Info);
                return true;
            }
        }

        /// <summary>
        /// Round-trips the string through ASCII, which turns each non-ASCII character into '?', so
        /// any such character makes the result differ. Example: "café" becomes "caf?" and gives
        /// false; "abc" gives true.
        /// </summary>
        public static bool IsAscii(string st)
        {
            if (Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(st)) == st)
                return true;
            else
                return false;
        }
    }
}
