/*
 * The main window labels its buttons from resource strings, fills the shared Program datasets and
 * both grids, then starts a 500 ms timer. Each tick links this window with other windows and
 * worker threads. When Program.searchFormLoadFlag is set while Program.Status is "SC", one
 * background Analyze thread scans the folders and builds the library, then sets analyzeDone, and
 * the next tick reloads the grids on the UI thread. Workout generation runs on its own thread,
 * gated by Program.workoutIdleFlag, and the tick also copies the login state and the status fields
 * into the labels.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TaggOffline.BusinessFacade;
using TaggOffline.Common;
using TaggOffline.DataAccess;
using TaggOffline.MusicFiles;

namespace TaggOffline
{
    /// <summary>
    /// The main window: it starts the log in, the folder choice and analysis, the workout
    /// generation and the support message, and shows the library and the workers' progress.
    /// </summary>
    public class MusicDetails : Form
    {
        /// <summary>
        /// Owns timer1, which is created with this container, so Dispose stops and frees the timer
        /// too.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private MusicSystem oMusic = new MusicSystem();
        // Reads the "TaggOffline.MusicDetails" strings.
        private WorkoutExec oWorkoutExec = new WorkoutExec();
        // Kept for the life of the window, because its FileSystemWatchers follow the folders.
        private Search oSearch = new Search();
        /// <summary>
        /// Non-null from the start of an analysis until the tick that sees analyzeDone, so a second
        /// request cannot start another thread in between.
        /// </summary>
        private Thread analyzeThread = null;
        /// <summary>
        /// Written by the worker thread and read and cleared by timer1_Tick, so the reload touches
        /// the grids only from the UI thread.
        /// </summary>
        private bool analyzeDone = false;

        public MusicDetails()
        {
            InitializeComponent();
        }

        private void MusicDetails_Load(object sender, EventArgs e)
        {
            btnLogin.Text = oWorkoutExec.GetValueFromResource("btnLoginText", "Log in");
            btnMyMusic.Text = oWorkoutExec.GetValueFromResource("btnMyMusicText", "My music");
            btnStop.Text = oWorkoutExec.GetValueFromResource("btnStopText", "Stop");
            btnWorkout.Text = oWorkoutExec.GetValueFromResource("btnWorkoutText", "Generate workout");
            btnWorkoutFolder.Text = oWorkoutExec.GetValueFromResource("btnWorkoutFolderText", "Workout folder");
            btnSupport.Text = oWorkoutExec.GetValueFromResource("btnSupportText", "Send to support");
            // The library is loaded before the timer starts, so the first tick finds the grids
            // bound.
            LoadLibrary();
            timer1.Start();
        }

        /// <summary>
        /// Loads the library and the temporary library, the specific songs under
        /// StartupPath\SpecificSongs, and shows the songs and the count per training genre.
        /// </summary>
        private void LoadLibrary()
        {
            // Each call replaces the Program datasets, which other classes read, with fresh ones.
            Program.dsMusicLibrary = oMusic.GetMusicData();
            Program.dsTempMusicLibrary = oMusic.GetTempMusicData();

            DataTable dtSpecific = new DataTable("SpecificSongs");
            dtSpecific.Columns.Add("FilePath");
            dtSpecific.Columns.Add("FileName");
            dtSpecific.Columns.Add("Selected");
            string specificPath = Application.StartupPath + "/SpecificSongs";
            if (Directory.Exists(specificPath))
            {
                // Only .mp3 files exactly one folder below SpecificSongs are listed; files lying
                // in SpecificSongs itself or deeper down are not.
                foreach (string folder in Directory.GetDirectories(specificPath))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.mp3"))
                    {
                        // Stored as Workout builds its folder names, so its prefix filter matches.
                        dtSpecific.Rows.Add(Application.StartupPath + @"\SpecificSongs\" + Path.GetFileName(folder) + @"\" + Path.GetFileName(file), Path.GetFileName(file), "false");
                    }
                }
            }
            // Built anew on every load, so songs added to or removed from the folders appear after
            // the next analysis.
            Program.dsSpecificSongs = new DataSet();
            Program.dsSpecificSongs.Tables.Add(dtSpecific);

            // AutoGenerateColumns is false, so only the five designer columns show, bound by
            // DataPropertyName.
            dgvMusic.DataSource = Program.dsMusicLibrary.MusicLib;
            dgvGenre.DataSource = oMusic.GetElleliaGenreCount();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // MusicalSearch's scan has registered the folders: the analysis runs off the UI thread.
            if (Program.searchFormLoadFlag && Program.Status == "SC" && analyzeThread == null)
            {
                // Both flags are cleared before the thread starts: the request is used only once,
                // and a Stop from an earlier run does not cancel this one.
                Program.searchFormLoadFlag = false;
                Program.stopAnalyzeFlag = false;
                analyzeThread = new Thread(Analyze);
                analyzeThread.IsBackground = true;
                analyzeThread.Start();
            }
            if (analyzeDone)
            {
                analyzeDone = false;
                analyzeThread = null;
                LoadLibrary();
            }
            // Recomputed on every tick because btnLogin_Click only opens the Login form and does
            // not wait for it to close.
            btnLogin.Text = Program.IsLogged ? oWorkoutExec.GetValueFromResource("btnLogoutText", "Log out") : oWorkoutExec.GetValueFromResource("btnLoginText", "Log in");
            lblStatus.Text = Program.Status + " " + Program.StatusText + " " + Program.FileName;
            lblWorkout.Text = Program.workoutStatus;
        }

        private void Analyze()
        {
            try
            {
                // TagReader measures each song through FMOD (Program.system); a workout closes it.
                new UtilityFunctions().System_Create();
                // Program._files is read only after ScanSelectedFolders returns, and the temporary
                // database is processed only after Create has run.
                oSearch.ScanSelectedFolders();
                Library oLibrary = new Library();
                oLibrary.Create(Program._files.ToArray());
                oLibrary.ProcessTemporaryMusicDatabase();
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
            // Set outside the try block, so a failed analysis still frees the slot and reloads the
            // library.
            analyzeDone = true;
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            if (!Program.IsLogged)
            {
                Login login = new Login();
                login.Show();
            }
            else
            {
                // The logout is sent first, and the local flag is cleared afterwards; the tick
                // then shows the log in text again.
                Login.SetUserLoggedOut(Program.UserName);
                Program.IsLogged = false;
            }
        }

        private void btnMyMusic_Click(object sender, EventArgs e)
        {
            MusicalSearch musicalSearch = new MusicalSearch();
            musicalSearch.Show();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // This only raises the flag and does not end the thread, and the next analysis clears
            // the flag again.
            Program.stopAnalyzeFlag = true;
        }

        private void btnWorkout_Click(object sender, EventArgs e)
        {
            // This window only clears the flag, so every click returns here until other code sets
            // it back to true.
            if (!Program.workoutIdleFlag)
                return;
            Program.workoutIdleFlag = false;
            // A new Workout is made for each run and its Generate method is the thread's entry
            // point.
            Thread workoutThread = new Thread(new Workout().Generate);
            workoutThread.IsBackground = true;
            workoutThread.Start();
        }

        private void btnWorkoutFolder_Click(object sender, EventArgs e)
        {
            DirBrowser dirBrowser = new DirBrowser();
            // The folder is written under HKCU\SOFTWARE\ELLELIA as MP3PATH only on OK, as the
            // string MyRegistry makes of it.
            if (dirBrowser.ShowDialog() == DialogResult.OK)
            {
                MyRegistry myRegistry = new MyRegistry();
                myRegistry.Write("MP3PATH", dirBrowser.DirectoryPath);
            }
        }

        private void btnSupport_Click(object sender, EventArgs e)
        {
            // The typed text goes to support together with the localised confirmation message.
            ElleliaSupport.SendSupportInfo(txtSupport.Text, oWorkoutExec.GetValueFromResource("msgSupportSent", "Your message has been sent to the Ellelia support."));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnLogin = new System.Windows.Forms.Button();
            this.btnMyMusic = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnWorkout = new System.Windows.Forms.Button();
            this.btnWorkoutFolder = new System.Windows.Forms.Button();
            this.btnSupport = new System.Windows.Forms.Button();
            this.txtSupport = new System.Windows.Forms.TextBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblWorkout = new System.Windows.Forms.Label();
            this.dgvMusic = new System.Windows.Forms.DataGridView();
            this.colFile = new TaggOffline.MediaPlayerColumn();
            this.colArtist = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTitle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colBPM = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colGenre = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvGenre = new System.Windows.Forms.DataGridView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMusic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvGenre)).BeginInit();
            this.SuspendLayout();
            // 
            // buttons
            // 
            this.btnLogin.Image = global::TaggOffline.Properties.Resources.picLogin_Image;
            this.btnLogin.Location = new System.Drawing.Point(12, 12);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(120, 30);
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            this.btnMyMusic.Image = global::TaggOffline.Properties.Resources.picMymusic_Image;
            this.btnMyMusic.Location = new System.Drawing.Point(138, 12);
            this.btnMyMusic.Name = "btnMyMusic";
            this.btnMyMusic.Size = new System.Drawing.Size(120, 30);
            this.btnMyMusic.Click += new System.EventHandler(this.btnMyMusic_Click);
            this.btnStop.Image = global::TaggOffline.Properties.Resources.stopbutton;
            this.btnStop.Location = new System.Drawing.Point(264, 12);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(80, 30);
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            this.btnWorkout.Image = global::TaggOffline.Properties.Resources.picWorkout_Image;
            this.btnWorkout.Location = new System.Drawing.Point(350, 12);
            this.btnWorkout.Name = "btnWorkout";
            this.btnWorkout.Size = new System.Drawing.Size(140, 30);
            this.btnWorkout.Click += new System.EventHandler(this.btnWorkout_Click);
            this.btnWorkoutFolder.Image = global::TaggOffline.Properties.Resources.Save_WorkoutLoc_En;
            this.btnWorkoutFolder.Location = new System.Drawing.Point(496, 12);
            this.btnWorkoutFolder.Name = "btnWorkoutFolder";
            this.btnWorkoutFolder.Size = new System.Drawing.Size(130, 30);
            this.btnWorkoutFolder.Click += new System.EventHandler(this.btnWorkoutFolder_Click);
            this.btnSupport.Image = global::TaggOffline.Properties.Resources.picSupport_Image;
            this.btnSupport.Location = new System.Drawing.Point(632, 436);
            this.btnSupport.Name = "btnSupport";
            this.btnSupport.Size = new System.Drawing.Size(140, 30);
            this.btnSupport.Click += new System.EventHandler(this.btnSupport_Click);
            // 
            // txtSupport
            // 
            this.txtSupport.Location = new System.Drawing.Point(12, 436);
            this.txtSupport.Name = "txtSupport";
            this.txtSupport.Size = new System.Drawing.Size(614, 20);
            // 
            // lblStatus, lblWorkout
            // 
            this.lblStatus.Location = new System.Drawing.Point(12, 48);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(760, 20);
            this.lblWorkout.Location = new System.Drawing.Point(12, 68);
            this.lblWorkout.Name = "lblWorkout";
            this.lblWorkout.Size = new System.Drawing.Size(760, 20);
            // 
            // dgvMusic
            // 
            this.colFile.DataPropertyName = "FileName";
            this.colFile.HeaderText = "File";
            this.colFile.Width = 200;
            this.colArtist.DataPropertyName = "Artist";
            this.colArtist.HeaderText = "Artist";
            this.colTitle.DataPropertyName = "Title";
            this.colTitle.HeaderText = "Title";
            this.colBPM.DataPropertyName = "BPM";
            this.colBPM.HeaderText = "BPM";
            this.colGenre.DataPropertyName = "ElleliaGenre";
            this.colGenre.HeaderText = "Genre";
            this.dgvMusic.AllowUserToAddRows = false;
            this.dgvMusic.AutoGenerateColumns = false;
            this.dgvMusic.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.colFile, this.colArtist, this.colTitle, this.colBPM, this.colGenre });
            this.dgvMusic.Location = new System.Drawing.Point(12, 94);
            this.dgvMusic.Name = "dgvMusic";
            this.dgvMusic.ReadOnly = true;
            this.dgvMusic.Size = new System.Drawing.Size(560, 330);
            // 
            // dgvGenre
            // 
            this.dgvGenre.AllowUserToAddRows = false;
            this.dgvGenre.Location = new System.Drawing.Point(578, 94);
            this.dgvGenre.Name = "dgvGenre";
            this.dgvGenre.ReadOnly = true;
            this.dgvGenre.Size = new System.Drawing.Size(194, 330);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // MusicDetails
            // 
            this.ClientSize = new System.Drawing.Size(784, 478);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.btnMyMusic);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnWorkout);
            this.Controls.Add(this.btnWorkoutFolder);
            this.Controls.Add(this.btnSupport);
            this.Controls.Add(this.txtSupport);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblWorkout);
            this.Controls.Add(this.dgvMusic);
            this.Controls.Add(this.dgvGenre);
            this.Icon = global::TaggOffline.Properties.Resources.WorkoutIcon;
            this.Name = "MusicDetails";
            this.Text = "Ellelia";
            this.Load += new System.EventHandler(this.MusicDetails_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMusic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvGenre)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Button btnMyMusic;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnWorkout;
        private System.Windows.Forms.Button btnWorkoutFolder;
        private System.Windows.Forms.Button btnSupport;
        private System.Windows.Forms.TextBox txtSupport;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblWorkout;
        private System.Windows.Forms.DataGridView dgvMusic;
        private TaggOffline.MediaPlayerColumn colFile;
        private System.Windows.Forms.DataGridViewTextBoxColumn colArtist;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTitle;
        private System.Windows.Forms.DataGridViewTextBoxColumn colBPM;
        private System.Windows.Forms.DataGridViewTextBoxColumn colGenre;
        private System.Windows.Forms.DataGridView dgvGenre;
        private System.Windows.Forms.Timer timer1;
    }
}
