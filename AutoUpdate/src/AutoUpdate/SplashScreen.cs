/*
 * Shows a splash window while a background delegate compares the highest version recorded in a
 * local SQLite ApplicationInfo table with the update id published by a configured web page. If the
 * server is newer, the delegate backs up the install folder into TempCurrentVersion and downloads
 * the FTP release folder, including nested folders, into TempVersionFolder. It then copies the
 * download over the install, restores the backup if that copy fails, and inserts a row for the new
 * version. The worker never touches controls directly: it updates the bar and labels through
 * SetControlPropertyValue and raises CloseWindow, which the UI-thread timer polls to close the
 * form. The server details live in static fields that GetNewApplicationVersion fills before
 * DownloadUpdateVersion and UpdateDownLoadInfo read them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TaggOffline.Common;
using System.Threading;
using System.Configuration;
using AutoUpdate;
using System.IO;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Data;
using Finisar.SQLite;



namespace AutoUpdate
{
    public class SplashScreen : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ProgressBar pbDownLoad;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblMessage;
        
        System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Running total of progress units; it starts at 5 to match the designer's initial bar
        /// Value and can grow past the maximum, since AddProgress only pushes it to the bar while
        /// it stays below.
        /// </summary>
        int ProgressBarCurrentValue = 5;
        /// <summary>
        /// Copied from pbDownLoad.Maximum (1000) in the Load handler, so it is 0 until the form has
        /// loaded.
        /// </summary>
        int ProgressBarMaxValue = 0;
        static string CurrentVersion = "";
        
        /// <summary>
        /// Set on the worker thread and read by timer1_Tick on the UI thread, so the form is closed
        /// by the thread that owns it.
        /// </summary>
        bool CloseWindow = false;
        public static string Status = "";
        public static string CurrentProcess = "";
        
        /// <summary>
        /// Progress units added after each downloaded file; recomputed before the top-level
        /// download and again before the nested folders.
        /// </summary>
        int progressBarSlides = 0;
        /// <summary>
        /// Replaced by a new connection object on every SetConnection call and shared by
        /// ExecuteQuery and GetCurrentApplicationVersion, which each open and close it.
        /// </summary>
        static SQLiteConnection sql_con;
        static SQLiteCommand sql_cmd;
        
        bool AutoUpdateStarted = false;
        
        /// <summary>
        /// Parsed from the server's updateid; it is compared with the local VersionNo and written
        /// into the new ApplicationInfo row.
        /// </summary>
        static int Server_VersionNo = 0;
        static string Server_Version = "";
        static string Server_FileFolder = "";
        static string Server_ReleaseDate = "";

        /// <summary>
        /// FTP folder path relative to the ftpWebSiteName setting; when empty,
        /// DownloadUpdateVersion ends at once with both completion flags set.
        /// </summary>
        static string Ftp_DownLoad = "";
        public static bool CompletedAll = false;
        public static bool ImmediatlyClose = false;

        private static UtilityFunctions util = new UtilityFunctions();

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public SplashScreen()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreen));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pbDownLoad = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.Location = new System.Drawing.Point(3, -4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(473, 275);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // pbDownLoad
            // 
            this.pbDownLoad.BackColor = System.Drawing.SystemColors.Control;
            this.pbDownLoad.Location = new System.Drawing.Point(2, 277);
            this.pbDownLoad.MarqueeAnimationSpeed = 5;
            this.pbDownLoad.Maximum = 1000;
            this.pbDownLoad.Name = "pbDownLoad";
            this.pbDownLoad.Size = new System.Drawing.Size(473, 15);
            this.pbDownLoad.Step = 2;
            this.pbDownLoad.TabIndex = 1;
            this.pbDownLoad.Value = 5;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(0, 295);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(475, 18);
            this.lblStatus.TabIndex = 3;
            // 
            // lblMessage
            // 
            this.lblMessage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(134)))), ((int)(((byte)(180)))));
            this.lblMessage.Font = new System.Drawing.Font("Arial", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.SystemColors.Window;
            this.lblMessage.Location = new System.Drawing.Point(12, 3);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(391, 44);
            this.lblMessage.TabIndex = 4;
            this.lblMessage.Text = "Ellelia updates are ready. It will automatically download. This will take few minut" +
                "es...";
            // 
            // SplashScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(478, 315);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.pbDownLoad);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SplashScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Ellelia Auto Update Center";
            this.Load += new System.EventHandler(this.SplashScreen_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        public int PrgressBarValue
        {
            get
            {
                return pbDownLoad.Value;
            }
        }

        /// <summary>
        /// Starts the update on a thread-pool thread through the delegate's BeginInvoke, so this
        /// handler returns and the form can paint while the check and download run.
        /// </summary>
        private void SplashScreen_Load(object sender, System.EventArgs e)
        {
            LocalizeControls(this.Controls);

            // The timer must run before the worker starts so the CloseWindow flag is polled; a
            // Windows Forms timer ticks every 100 ms by default.
            timer1.Start();

            this.Text = GetValueFromResource("Caption", this.Text);
            // Must be read before BeginInvoke, because the worker compares ProgressBarCurrentValue
            // against this value.
            ProgressBarMaxValue = pbDownLoad.Maximum;
            Del_AutoUpdate = new DelAutoUpdate(CheckAndDownLoadLatestVersion);
            int IsExec = 0;
            cbs = new AsyncCallback(AutoUpdateCompletedCallback);
            // The delegate itself is passed as the async state so the completion callback can call
            // EndInvoke on it.
            arResult = Del_AutoUpdate.BeginInvoke(100, out IsExec, cbs, Del_AutoUpdate);
        }

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            // Closing here, rather than in the worker, keeps Close on the UI thread that created
            // the form.
            if (CloseWindow) Close();
        }


        private IAsyncResult arResult;
        private DelAutoUpdate Del_AutoUpdate;
        private AsyncCallback cbs;
        /// <summary>
        /// Runs on the worker thread once CheckAndDownLoadLatestVersion returns; EndInvoke finishes
        /// the asynchronous call and rethrows any exception the worker did not catch.
        /// </summary>
        private void AutoUpdateCompletedCallback(IAsyncResult ar)
        {
            DelAutoUpdate del_s = (DelAutoUpdate)ar.AsyncState;

            if (ar.IsCompleted)
            {
                int IsExec = 0;
                // Set before EndInvoke so the window still closes on the next tick even if
                // EndInvoke throws.
                CloseWindow = true;
                del_s.EndInvoke(out IsExec, ar);
            }
        }

        /// <summary>
        /// Adds to the running total and moves the bar only while the total is below the maximum;
        /// for example, with the total at 990, AddProgress(20) makes it 1010 and the bar keeps its
        /// last value.
        /// </summary>
        public void AddProgress(int progressValue)
        {
            try
            {
                ProgressBarCurrentValue += progressValue;

                // Goes through SetControlPropertyValue because callers run on the worker thread.
                if (ProgressBarCurrentValue < ProgressBarMaxValue)
                    SetControlPropertyValue(pbDownLoad, "Value", ProgressBarCurrentValue);
            }
            catch { }
        }

        /// <summary>
        /// Get the string from the resource file based on the key
        /// </summary>
        /// <param name="ResourceName">Key Name</param>
        /// <param name="DefaultMessage">Default Messaage If the Key not found</param>
        private string GetValueFromResource(string ResourceName, string DefaultMessage)
        {
            string strMassage = DefaultMessage;

            try
            {
                Assembly MyAssembly = this.GetType().Assembly;

                // Copies the current culture into the UI culture, which the ResourceManager uses
                // to pick the localized string.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
                ResourceManager rm = new ResourceManager("AutoUpdate.SplashScreen", MyAssembly);

                strMassage = rm.GetString(ResourceName);

                // A missing key, an empty value or any exception above leaves the caller's default
                // text.
                if (strMassage == "" || strMassage == null) strMassage = DefaultMessage;
            }
            catch (Exception ex) { }

            return strMassage;

        }


        /// <summary>
        /// Walks the control tree depth-first and reapplies the form's resources to each control by
        /// name for the current culture, so nested controls are localized too.
        /// </summary>
        private void LocalizeControls(Control.ControlCollection cts)
        {
            foreach (Control ct in cts)
            {
                string cultureCodeText = System.Globalization.CultureInfo.CurrentCulture.Name;

                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashScreen));
                resources.ApplyResources(ct, ct.Name, new System.Globalization.CultureInfo(cultureCodeText));

                if (ct.Controls.Count > 0)
                    LocalizeControls(ct.Controls);
            }
        }


        #region AutoUpdate
        /// <summary>
        /// Check whether a newer version exists and, if so, download and install it
        /// </summary>
        public int CheckAndDownLoadLatestVersion(int iCallTime, out int iExecThread)
        {
            // The first step moves the total from 5 to 10.
            AddProgress(5);

            iExecThread = 10;
            

            // Downloads only when the server reports a higher id; a reachable server with a lower
            // or equal id, or no id at all, ends straight at CloseWindow.
            if (!IsThisLatestVersion())
            {
                util.isConnectionAvailable();
                // Called before any installed file is backed up or overwritten.
                Program.CloseAlreadyRunningTagoffline();
                
                try
                {
                    // Any exception escaping the download, such as a failed FTP transfer, is
                    // caught here and recorded as files not downloaded.
                    DownloadUpdateVersion();
                }
                catch { Program.IsFilesDownloaded = false; }

                if (ProgressBarCurrentValue < ProgressBarMaxValue)
                {
                    // Adds ever larger steps (the current total, then the total plus one, and so
                    // on) until the total reaches the maximum; from 900 the first call already
                    // yields 1800, so the bar stays at its last visible value.
                    for (int i = ProgressBarCurrentValue; ProgressBarCurrentValue < ProgressBarMaxValue; i++)
                        AddProgress(i);
                }
            }

            CloseWindow = true;
            

            return iExecThread;
        }

        public bool IsThisLatestVersion()
        {
            int CurrentVersion = GetCurrentApplicationVersion();
            int NewVersion     = GetNewApplicationVersion();

            // A zero server id means the page gave no usable updateid, so no update is attempted.
            if (NewVersion == 0) return true;
            if (CurrentVersion < NewVersion)
            {
                return false;
            }
            return true;
            
        }


        private void DownloadUpdateVersion()
        {
            // An empty folder means the server page supplied no file path.
            if (Ftp_DownLoad == "")
            {
                ImmediatlyClose = true;
                CompletedAll = true;
                return;
            }

            AddProgress(1);
            string msg = GetValueFromResource("mSearchUpdtFile", "searching for updated files....");
            SetControlPropertyValue(lblStatus, "Text", msg);

            string CurrentDir = Application.StartupPath;
            string ftpWebSiteName = ConfigurationManager.AppSettings["ftpWebSiteName"];
            // FTP paths are joined with "/", local paths with "\\".
            string FtpDirectory = ftpWebSiteName + "/" + Ftp_DownLoad;
            bool IsLog = Program.IsLogged;
            // Program.IsLogged is forced to true around the FTP listing and the backup copy, and
            // its previous value is restored afterwards.
            Program.IsLogged = true;

            AddProgress(25);
            string[] strFileDirs = util.GetFolderList(FtpDirectory);
            string[] strFileLists = util.GetFileList(FtpDirectory);

            // Shares what is left of the bar, minus 300 units, over five files; with the total at
            // 36 this gives (1000 - 36 - 300) / 5 = 132.
            progressBarSlides = (ProgressBarMaxValue - ProgressBarCurrentValue - 300) / 5;
            AddProgress(15);

            // Nothing is listed on the server, so the install is left untouched.
            if (strFileLists == null && strFileDirs == null)
            {
                ImmediatlyClose = true;

                CompletedAll = true;
            }
            else
            {
                string DirTemp = CurrentDir + "\\TempCurrentVersion";

                // A leftover backup from an earlier run is removed so the backup holds only the
                // current files.
                if (Directory.Exists(DirTemp)) DeleteDirectory(DirTemp);
                Directory.CreateDirectory(DirTemp);

                CurrentProcess = "Copy";
                // Backs up the install folder while skipping the backup folder itself, which sits
                // inside the install folder.
                TransferFile(CurrentDir, DirTemp, "TempCurrentVersion");

                Program.IsLogged = IsLog;

                // With folders but no top-level files, the run ends after the backup and nothing
                // is downloaded.
                if (strFileLists == null)
                {
                    ImmediatlyClose = true;
                    CompletedAll = true;
                }
                else
                {
                    string TempVersionFolder = CurrentDir + "\\TempVersionFolder";

                    if (Directory.Exists(TempVersionFolder)) DeleteDirectory(TempVersionFolder);
                    Directory.CreateDirectory(TempVersionFolder);

                    CurrentProcess = "Download";

                    IsLog = Program.IsLogged;
                    Program.IsLogged = true;
                    if (strFileLists != null) TransferFromFTP(FtpDirectory, TempVersionFolder, strFileLists);
                    Program.IsLogged = IsLog;

                    if (strFileDirs != null)
                    {
                        // Spreads what remains, less 10 units, over five files when that leaves
                        // more than 9; with the total at 900 this gives (1000 - 900 - 10) / 5 =
                        // 18, otherwise one unit per file.
                        if ((ProgressBarMaxValue - ProgressBarCurrentValue - 10) > 9)
                            progressBarSlides = (ProgressBarMaxValue - ProgressBarCurrentValue - 10) / 5;
                        else
                            progressBarSlides = 1;

                        DownloadFilesFromDir(strFileDirs, TempVersionFolder, FtpDirectory);
                    }

                    CurrentProcess = "Copy";
                    DirectoryInfo sourceDir = new DirectoryInfo(TempVersionFolder);
                    // Copies the downloaded tree over the install; a false result means some copy
                    // threw, so the backup taken earlier is copied back over the install.
                    bool Exec = TransferFile(TempVersionFolder, CurrentDir, "");

                    if (!Exec)
                    {
                        TransferFile(DirTemp, CurrentDir, "TempCurrentVersion");
                    }
                    AddProgress(20);
                    DeleteDirectory(DirTemp);
                    AddProgress(20);
                    DeleteDirectory(TempVersionFolder);

                    // The temporary folders are deleted whether the copy succeeded or not.
                    CompletedAll = true;
                    AddProgress(20);
                    // The new version is recorded only after a successful copy, so a failed copy
                    // is retried on the next run.
                    if (Exec) UpdateDownLoadInfo();
                }
            }
        }

        /// <summary>
        /// Returns the last non-empty path segment, splitting on either slash: "a/b\\c.dll" gives
        /// "c.dll", "dir/" gives "dir", and an empty string gives "".
        /// </summary>
        private string GetLastName(string FileName)
        {
            string[] seperators = new string[] { "\\", "/" };
            string[] strFiles = FileName.Split(seperators, StringSplitOptions.RemoveEmptyEntries);
            if (strFiles.Length > 0) return strFiles[strFiles.Length - 1];

            return "";
        }

        private void UpdateDownLoadInfo()
        {
            string ReleaseDate = "";
            // The server date is stored as MM/dd/yyyy, or empty when none was sent; a date that
            // Convert.ToDateTime cannot parse throws up to the caller.
            if (Server_ReleaseDate != "")
                ReleaseDate = Convert.ToDateTime(Server_ReleaseDate).ToString("MM/dd/yyyy");

            // String values have single quotes doubled so they fit inside the quoted SQL literals.
            string strQuery = "INSERT INTO ApplicationInfo " +
                                "(VersionNo, CurrentVersion, DownloadFrom, DownloadDate, ReleaseDate) " +
                                " VALUES " +
                                "('" + Server_VersionNo + "','" + Server_Version.Replace("'", "''") + "',    '" + Server_FileFolder.Replace("'", "''") + "','" + System.DateTime.Today.ToString("MM/dd/yyyy") + "','" + ReleaseDate.Replace("'", "''") + "')";
            ExecuteQuery(strQuery);
        }

        private void SetConnection()
        {
            // The database file is expected in the application's startup folder; New=False opens
            // the existing file.
            sql_con = new SQLiteConnection("Data Source=" + Application.StartupPath + "\\TAGOfflineDB.db;Version=3;New=False;Compress=True;");
        }

        private void ExecuteQuery(string txtQuery)
        {
            SetConnection();
            sql_con.Open();
            try
            {
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = txtQuery;
                sql_cmd.ExecuteNonQuery();
            }
            finally { sql_con.Close(); }
        }

        private int GetCurrentApplicationVersion()
        {
            int CurVersion = 0;
            DateTime DwnDate = Convert.ToDateTime("01/01/1900");


            SetConnection();
            sql_con.Open();
            try
            {
                sql_cmd = sql_con.CreateCommand();
                // Reads the row with the highest VersionNo, so an empty table leaves the result at
                // 0.
                sql_cmd.CommandText = "Select * from ApplicationInfo Where VersionNo = (select Max(VersionNo) from ApplicationInfo)";
                using (SQLiteDataReader reader = sql_cmd.ExecuteReader())
                {
                    if (reader.Read())
                        int.TryParse(reader["VersionNo"].ToString(), out CurVersion);
                }
            }
            finally { sql_con.Close(); }

            return CurVersion;
        }

        private int GetNewApplicationVersion()
        {
            ApiFunctions Api = new ApiFunctions();
            string WebPage = ConfigurationManager.AppSettings["CheckNewVersion"];
            // Fetches the configured page as XML into a DataSet and reads the first row of its
            // "root" table.
            DataSet xmldata = Api.GetXML(WebPage);

            if (xmldata != null)
            {
                if (xmldata.Tables.Count > 0)
                {
                    // Reset only when the DataSet has tables; when it is null the method returns
                    // whatever value the static field already holds.
                    Server_VersionNo = 0;
                    string Updateid = "";
                    DataTable dt = xmldata.Tables["root"];

                    if (dt.Rows.Count > 0)
                    {
                        Server_FileFolder = dt.Rows[0]["filepath"].ToString();
                        Server_Version = dt.Rows[0]["version"].ToString();
                        Updateid = dt.Rows[0]["updateid"].ToString();
                        int.TryParse(Updateid, out Server_VersionNo);
                        // The server file path doubles as the FTP folder used by
                        // DownloadUpdateVersion.
                        Ftp_DownLoad = Server_FileFolder;
                    }
                }
            }

            return Server_VersionNo;
        }

        /// <summary>
        /// Recurses into subdirectories first and deletes loose files itself only when there are
        /// none; the final recursive Delete removes the rest and ignores failures.
        /// </summary>
        private void DeleteDirectory(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir == null || !dir.Exists) return;

            DirectoryInfo[] dirs = dir.GetDirectories();
            if (dirs.Length > 0)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    DeleteDirectory(subdir.FullName);
                }
            }
            else
            {
                DeleteAllFilesInDirectory(path);
            }

            try
            {
                dir.Delete(true);
            }
            catch { }
        }

        private void DeleteAllFilesInDirectory(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] files = dir.GetFiles();

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo info = files[i];
                // A file that cannot be deleted is skipped so the others are still removed.
                try { info.Delete(); }
                catch { }
            }
        }

        /// <summary>
        /// Downloads each listed entry by its bare name from the FTP folder into the local folder,
        /// using "/" for the FTP path and "\\" for the local one.
        /// </summary>
        private void TransferFromFTP(string sourceDir, string DestDir, string[] FileList)
        {
            foreach (string str in FileList)
            {
                // Small steps stop 100 units short of the maximum, so room is kept for the later
                // fixed increments.
                if (ProgressBarCurrentValue < (ProgressBarMaxValue - 100)) AddProgress(2);

                string fileName = GetLastName(str);
                string sourceFile = sourceDir + "/" + fileName;
                string destinationFile = DestDir + "\\" + fileName;

                string msg = GetValueFromResource("msgDownLoading", "Downloading : ") + str;
                SetControlPropertyValue(lblStatus, "Text", msg);

                if (!util.DownloadFileUsingFTP(sourceFile, destinationFile))
                    throw new Exception("Download failed: " + sourceFile);
                SetControlPropertyValue(lblStatus, "Text", "");

                AddProgress(progressBarSlides);
            }
        }

        /// <summary>
        /// Copy DLL  File and Directories along with its sub files and dirs....
        /// </summary>
        private bool TransferFile(string source, string destination, string SkipForlder)
        {
            try
            {
                DirectoryInfo sourceDir = new DirectoryInfo(source);
                if (sourceDir == null) return true;

                FileInfo[] arraySourceFile = sourceDir.GetFiles();
                for (int i = 0; i < arraySourceFile.Length; i++)
                {
                    FileInfo fi = arraySourceFile[i];
                    if (ProgressBarCurrentValue < (ProgressBarMaxValue - 100)) AddProgress(2);

                    // The file whose string form equals "System.Data.SQLite.DLL" is left out of
                    // every copy; the comparison is case-sensitive.
                    if (fi.ToString() != "System.Data.SQLite.DLL")
                    {
                        string fileName = GetLastName(fi.ToString());
                        string sourceFile = source + "\\" + fileName;
                        string destinationFile = destination + "\\" + fileName;
                        File.Copy(sourceFile, destinationFile, true);
                    }
                }

                DirectoryInfo[] arraySourceDir = sourceDir.GetDirectories();
                if (arraySourceDir != null)
                {
                    for (int i = 0; i < arraySourceDir.Length; i++)
                    {
                        if (arraySourceDir[i].Name != SkipForlder)
                        {
                            string destinationDir = destination + "\\" + arraySourceDir[i].Name;
                            string sourceSubdir = arraySourceDir[i].FullName;

                            Directory.CreateDirectory(destinationDir);
                            bool copied = TransferFile(sourceSubdir, destinationDir, "");
                            if (!copied) return copied;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// COPY the nested directories
        /// </summary>
        private void DownloadFilesFromDir(string[] ArrDir, string TempVersionFolder, string FtpDirectory)
        {
            if (ArrDir != null)
            {
                foreach (string str in ArrDir)
                {
                    if (ProgressBarCurrentValue < (ProgressBarMaxValue - 100)) AddProgress(2);

                    bool IsLog = Program.IsLogged;
                    Program.IsLogged = true;

                    string DirName = GetLastName(str);
                    string folderName = TempVersionFolder + "/" + DirName;
                    // Clears any existing local folder of that name so only freshly downloaded
                    // files remain in it.
                    DeleteDirectory(folderName);
                    Directory.CreateDirectory(folderName);

                    string Ftpfolder = FtpDirectory + "/" + DirName;
                    string[] strFileName = util.GetFileList(Ftpfolder);
                    if (strFileName != null)
                        TransferFromFTP(Ftpfolder, folderName, strFileName);

                    string[] strFolderName = util.GetFolderList(Ftpfolder);

                    // The previous IsLogged value is restored before the recursive call, which
                    // saves and forces it again for each child.
                    Program.IsLogged = IsLog;

                    DownloadFilesFromDir(strFolderName, folderName, Ftpfolder);

                }
            }
        }

        /// <summary>
        /// Matches CheckAndDownLoadLatestVersion so it can be started with BeginInvoke and finished
        /// with EndInvoke.
        /// </summary>
        private delegate int DelAutoUpdate(int iCallTime, out int iExecThread);
        #endregion

        private delegate void SetControlValueCallback(Control oControl, string propName, object propValue);

        /// <summary>
        /// Sets a control property by name from any thread. When called off the UI thread, it
        /// re-enters itself through Control.Invoke, which blocks the worker until the UI thread has
        /// applied the value.
        /// </summary>
        private void SetControlPropertyValue(Control oControl, string propName, object propValue)
        {
            if (oControl.InvokeRequired)
            {
                SetControlValueCallback d = new SetControlValueCallback(SetControlPropertyValue);
                oControl.Invoke(d, new object[] { oControl, propName, propValue });
            }
            else
            {
                Type t = oControl.GetType();
                PropertyInfo[] props = t.GetProperties();
                foreach (PropertyInfo p in props)
                {
                    // Names are compared case-insensitively, and every matching property is set,
                    // so "value" sets ProgressBar.Value.
                    if (p.Name.ToUpper() == propName.ToUpper())
                    {
                        p.SetValue(oControl, propValue, null);
                    }
                }
            }
        }

        
        
        
    }
}
