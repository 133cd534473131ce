/*
 * Shows a fixed-size progress window that, once loaded, downloads a vocal pack and a set of song
 * folders over FTP on a background thread. The worker first counts every remote file so the
 * progress bar maximum can be set, then fetches files that are not yet under the application
 * startup path, advancing shared Program counters after each file. A WinForms timer polls those
 * counters to move the bar, and the completion callback closes the form on the UI thread. Until
 * then, a user close only minimises the window, while a Windows shutdown is let through.
 */
#region NameSpaces

using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.IO;
using TaggOffline.Common;
#endregion
namespace TaggOffline.Pages
{
    #region Delegates
    public class DownloadScreen : Form
    {
        #region Var
        private PictureBox pictureBox1;
        private System.ComponentModel.IContainer components = null;
        private ProgressBar pbDownLoad;
        private Label lblMessage;
        private System.Windows.Forms.Timer timer1;
        private Label lblStatus;
        /// <summary>
        /// Total remote files counted across both packs; the worker writes it before
        /// SetProgressValue runs, and the timer reads it to scale the bar.
        /// </summary>
        private int filesCount = 0;
        /// <summary>
        /// Set only by CloseWindow; FormClosing lets the close proceed once it is true, and both
        /// download loops check it so they stop before the next file or folder.
        /// </summary>
        private bool closeFlag = false;
        #endregion

        #region Constructor and Destructor
        public DownloadScreen()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Initializes the GUI components.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadScreen));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pbDownLoad = new System.Windows.Forms.ProgressBar();
            this.lblMessage = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.lblStatus = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(476, 275);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // pbDownLoad
            // 
            this.pbDownLoad.BackColor = System.Drawing.SystemColors.Control;
            this.pbDownLoad.Location = new System.Drawing.Point(0, 278);
            this.pbDownLoad.MarqueeAnimationSpeed = 5;
            this.pbDownLoad.Maximum = 1000;
            this.pbDownLoad.Name = "pbDownLoad";
            this.pbDownLoad.Size = new System.Drawing.Size(473, 15);
            this.pbDownLoad.Step = 2;
            this.pbDownLoad.TabIndex = 2;
            // 
            // lblMessage
            // 
            this.lblMessage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(134)))), ((int)(((byte)(180)))));
            this.lblMessage.Font = new System.Drawing.Font("Arial", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.SystemColors.Window;
            this.lblMessage.Location = new System.Drawing.Point(-3, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(476, 44);
            this.lblMessage.TabIndex = 5;
            this.lblMessage.Text = "Le logiciel Ellelia télécharge certains fichiers afin de finaliser l’installation. Ce"+
                "la peut prendre quelques minutes. Merci de votre patience.";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // lblStatus
            // 
            this.lblStatus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(29)))), ((int)(((byte)(54)))), ((int)(((byte)(97)))));
            this.lblStatus.Font = new System.Drawing.Font("Arial", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.ForeColor = System.Drawing.SystemColors.Window;
            this.lblStatus.Location = new System.Drawing.Point(-3, 245);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(326, 30);
            this.lblStatus.TabIndex = 6;
            this.lblStatus.Text = "Status:";
            // 
            // DownloadScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(476, 300);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.pbDownLoad);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "DownloadScreen";
            this.Text = "Ellelia";
            this.Load += new System.EventHandler(this.DownloadScreen_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DownloadScreen_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region private functions
        #region DownloadScreen_Load
        /// <summary>
        /// BeginInvoke runs downloadMusicPack on a thread-pool thread, so Load returns at once and
        /// the window keeps painting; the delegate itself is passed as async state so the callback
        /// can call EndInvoke on it.
        /// </summary>
        private void DownloadScreen_Load(object sender, EventArgs e)
        {
            int iThread;
            DownloadDelegate downloadDel = new DownloadDelegate(downloadMusicPack);
            AsyncCallback callback = new AsyncCallback(DownloadAsyncCallback);
            this.IaResult = downloadDel.BeginInvoke(1000, out iThread, callback, downloadDel);

        }
        #endregion

        #region downloadMusicPack
        /// <summary>
        /// The out parameter lets EndInvoke hand back the worker's thread id along with the string
        /// result.
        /// </summary>
        delegate string DownloadDelegate(int iCallTime, out int iExecThread);

        IAsyncResult IaResult;
        /// <summary>
        /// Downloads the music pack.
        /// </summary>
        /// <param name="iCallTime">The i call time.</param>
        /// <param name="iExecThread">The i exec thread.</param>
        /// <returns>Returns the thread id.</returns>

        private string downloadMusicPack(int iCallTime, out int iExecThread)
        {
            string[] SpecificSongList = null;
            string LinkPath = "";
            UtilityFunctions objUtil = new UtilityFunctions();
            // The worker's thread id is returned as a string on both exit paths.
            iExecThread = AppDomain.GetCurrentThreadId();
            try
            {
                // Set true at the start and cleared only by the failure path of the second try
                // block.
                Program.DownloadPackFlag = true;
                string Language = "french";
                string[] fileList = null;
                // The remote vocal folder is the configured base plus the language plus a slash. A
                // missing key throws here, which jumps to the outer catch with SpecificSongList
                // still null, so nothing is downloaded.
                string VocalPath = ConfigurationManager.AppSettings["Download_Vocal_Path"].ToString() + Language + "/";
                Program.FileName = GetValueFromResource("msgPrepVocalPack", "Prepairing to download vocal pack.");
                // lblStatus may only be touched on its creating thread, so status text travels
                // through Program.FileName and is applied by Invoke when called from the worker.
                if (this.InvokeRequired)
                    this.Invoke(new MethodInvoker(UpdateStatus));
                else
                    UpdateStatus();

                // A null listing counts as zero files.
                fileList = objUtil.GetFileList(VocalPath);
                if (fileList != null)
                    this.filesCount += fileList.Length;

                Program.FileName = GetValueFromResource("msgPrepSpecSong", "Prepairing to download specific song pack.");
                if (this.InvokeRequired)
                    this.Invoke(new MethodInvoker(UpdateStatus));
                else
                    UpdateStatus();

                LinkPath = ConfigurationManager.AppSettings["Download_SpecificSong_Path"].ToString();
                // Entries are treated as folder names and appended directly to LinkPath, so the
                // configured path needs a trailing separator.
                SpecificSongList = objUtil.GetFileList(LinkPath);
                if (SpecificSongList != null)
                {
                    foreach (string DirName in SpecificSongList)
                    {
                        string SongPath = LinkPath + DirName;
                        // This counts every file in every song folder, so the total covers both
                        // packs before downloading begins. A folder whose listing fails or is null
                        // counts as empty, so the vocal pack below still downloads.
                        try
                        {
                            string[] SongFiles = objUtil.GetFileList(SongPath);
                            if (SongFiles != null)
                                this.filesCount += SongFiles.Length;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Runs only after both packs are counted, so the bar's maximum covers the whole
                // download.
                if (this.InvokeRequired)
                    this.Invoke(new MethodInvoker(SetProgressValue));
                else
                    SetProgressValue();

                Program.FileName = GetValueFromResource("msgDownLoadVocalPack", "Downloading vocal pack.");
                if (this.InvokeRequired)
                    this.Invoke(new MethodInvoker(UpdateStatus));
                else
                    UpdateStatus();
                if (fileList != null)
                {
                    // Files already present locally are not fetched again but still advance Step,
                    // so the bar reaches the counted total.
                    foreach (string FileName in fileList)
                    {
                        if (this.closeFlag == true)
                            break;
                        if (Directory.Exists(Application.StartupPath + "/Vocals/" + Language + "/") == false)
                            Directory.CreateDirectory(Application.StartupPath + "/Vocals/" + Language + "/");

                        // Listed names that resolve outside the local vocal folder, for example
                        // through "..", are skipped but still counted.
                        if (IsPathInFolder(Application.StartupPath + "/Vocals/" + Language + "/", Application.StartupPath + "/Vocals/" + Language + "/" + FileName)
                            && File.Exists(Application.StartupPath + "/Vocals/" + Language + "/" + FileName) == false)
                            objUtil.DownloadFileUsingFTP(VocalPath + FileName, Application.StartupPath + "/Vocals/" + Language + "/" + FileName);

                        // Step is cumulative and IsIncr tells the timer there is something new;
                        // the timer clears IsIncr after reading it.
                        Program.Step = Program.Step + 1;
                        Program.IsIncr = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            // A separate try block, so the song pack is still attempted if the vocal pack step
            // failed part way.
            try
            {
                string strPath = Application.StartupPath;
                Program.FileName = GetValueFromResource("msgDownSpecSong", "Downloading specificsong pack.");
                 if (this.InvokeRequired)
                    this.Invoke(new MethodInvoker(UpdateStatus));
                else
                    UpdateStatus();
                if (SpecificSongList != null)
                {
                    foreach (string DirName in SpecificSongList)
                    {
                        if (this.closeFlag == true)
                            break;
                        string SongPath = LinkPath + DirName;
                        string strFolderName = DirName;
                        // Each folder is listed again here, so its file count can differ from the
                        // earlier count.
                        string[] ListOfFilesInDir = objUtil.GetFileList(SongPath);
                        // A folder whose listing is null was counted as empty and is skipped.
                        if (ListOfFilesInDir == null)
                            continue;
                        foreach (string FileName in ListOfFilesInDir)
                        {
                            // A per-file try lets one failed download leave the remaining files
                            // going, and Step still advances afterwards.
                            try
                            {
                                // Two checks: the folder name must stay under SpecificSongs, and
                                // the file name must stay under that folder; the doubled separator
                                // still resolves to the same path.
                                if (IsPathInFolder(strPath + "/SpecificSongs/", strPath + "/SpecificSongs/" + strFolderName)
                                    && IsPathInFolder(strPath + "/SpecificSongs/" + strFolderName, strPath + "/SpecificSongs/" + strFolderName + "//" + FileName))
                                {
                                    if (Directory.Exists(strPath + "/SpecificSongs/" + strFolderName) == false)
                                        Directory.CreateDirectory(strPath + "/SpecificSongs/" + strFolderName);

                                    if (File.Exists(strPath + "/SpecificSongs/" + strFolderName + "//" + FileName) == false)
                                        objUtil.DownloadFileUsingFTP(SongPath + "//" + FileName, strPath + "/SpecificSongs/" + strFolderName + "//" + FileName);
                                }
                            }
                            catch (Exception)
                            {
                            }
                            Program.Step = Program.Step + 1;
                            Program.IsIncr = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The failure path also clears DownloadPackFlag and FileName before returning,
                // which the success path below does not.
                Program.DownloadPackFlag = false;
                Program.Step = 0;
                Program.IsDone = true;
                Program.FileName = "";
                Program.IsIncr = false;
                return iExecThread.ToString();
            }
            // IsDone set here makes the timer fill the bar to its maximum.
            Program.Step = 0;
            Program.IsDone = true;
            Program.IsIncr = false;
            return iExecThread.ToString();
        }
        #endregion

        /// <summary>
        /// Returns true when the given path resolves to a location below the given folder.
        /// </summary>
        private static bool IsPathInFolder(string folder, string path)
        {
            try
            {
                // The folder is normalised to exactly one trailing separator so a sibling with a
                // longer name does not match by prefix. For example, root "C:\App\Vocals\french\"
                // rejects "C:\App\Vocals\frenchX\a" and rejects "..\x", which resolves to
                // "C:\App\Vocals\x".
                string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // GetFullPath throws on invalid or malformed paths; those are treated as lying
                // outside the folder.
                return false;
            }
        }

        #region void SetProgressValue()
        /// <summary>
        /// Sets the progress value of the progressbar.
        /// </summary>
        private void SetProgressValue()
        {
            this.pbDownLoad.Minimum = 0;
            // Each file is worth ten units, so 40 files give a maximum of 400; zero files give a
            // maximum of 0.
            this.pbDownLoad.Maximum = this.filesCount * 10;
            this.pbDownLoad.Value = 0;
        }
        #endregion

        #region string GetValueFromResource(string ResourceName, string DefaultMessage)
        /// <summary>
        /// Gets the value of the provided resource key from resource file. 
        /// </summary>
        /// <param name="ResourceName">Name of resource</param>
        /// <param name="DefaultMessage">Text in case of error</param>
        private string GetValueFromResource(string ResourceName, string DefaultMessage)
        {
            string RetString = DefaultMessage;
            try
            {
                Assembly _assembly = this.GetType().Assembly;
                // Sets the calling thread's UI culture to its current culture so the
                // ResourceManager looks up the matching localised strings.
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;
                ResourceManager _resourceManager = new ResourceManager("TaggOffline.MusicDetails", _assembly);

                RetString = _resourceManager.GetString(ResourceName);

                // A missing or empty resource falls back to the supplied default text.
                if (RetString == "" || RetString == null)
                    RetString = DefaultMessage;
            }
            catch (Exception ex)
            {
                Logger.Log("Error in GetValueFromResource.Details: " + ex.Message);
            }
            // Turns a literal backslash followed by n in the resource text into a real line break.
            return Regex.Replace(RetString, @"\\n", "\n");
        }
        #endregion

        #region UpdateStatus
        /// <summary>
        /// Updates the status of the file that is being downloaded
        /// </summary>
        private void UpdateStatus()
        {
            lblStatus.Text = Program.FileName;
        }
        #endregion

        #region DownloadAsyncCallback
        /// <summary>
        /// Callback function that gets call when the dowload thread processing gets complete. 
        /// </summary>
        /// <param name="ar">Async Result object</param>
        public void DownloadAsyncCallback(IAsyncResult ar)
        {
            string Value;
            int iExThread;
            // Recovers the delegate that DownloadDelegate's BeginInvoke received as state.
            DownloadDelegate del = (DownloadDelegate)ar.AsyncState;
            // The callback runs on the worker's pool thread after downloadMusicPack returns.
            // Invoke blocks until CloseWindow has run on the UI thread, and only then does
            // EndInvoke collect the result and thread id.
            if (ar.IsCompleted)
            {

                // Clears IsDone and FileName in the shared Program state before the window closes.
                Program.IsDone = false;
                Program.IsDone = false;
                Program.FileName = "";
                if (this.InvokeRequired)
                    this.Invoke(new MethodInvoker(CloseWindow));
                else
                    CloseWindow();
            }
            Value = del.EndInvoke(out iExThread, ar);


        }
        #endregion

        #region void CloseWindow()
        /// <summary>
        /// Closes the download window
        /// </summary>
        private void CloseWindow()
        {
            // The flag must be set before Close, or FormClosing would cancel the close and
            // minimise the window.
            this.closeFlag = true;
            this.Close();
        }
        #endregion

        /// <summary>
        /// Polls the shared state on the UI thread. The bar value works out to ten times Step: with
        /// filesCount 25, (250 / 25) × 7 gives 70 for Step 7. Because Step is cumulative, one tick
        /// catches up on several finished files.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // Once IsDone is set, the bar is filled to its maximum. Any exception from setting
                // Value is ignored, leaving the bar unchanged.
                if (Program.IsDone == false)
                {
                    if (Program.IsIncr == true)
                    {
                        Program.IsIncr = false;
                        if (Program.Step > 0)
                        {
                            if (Program.Step == 0)
                                this.pbDownLoad.Value = 1;
                            else
                                this.pbDownLoad.Value = ((filesCount * 10) / filesCount) * Program.Step; ;
                        }
                    }
                }
                else
                    this.pbDownLoad.Value = this.pbDownLoad.Maximum;
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Before CloseWindow runs, a close request is cancelled and the window is minimised
        /// instead, so the worker keeps its form. A Windows shutdown is the exception and is
        /// allowed through.
        /// </summary>
        private void DownloadScreen_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.closeFlag == false)
            {
                FormClosingEventArgs arg = e;
                if (arg != null)
                {
                    if (arg.CloseReason != CloseReason.WindowsShutDown)
                    {
                        e.Cancel = true;
                        WindowState = FormWindowState.Minimized;
                    }
                }
            }
        }

        #endregion


    }
}
#endregion
