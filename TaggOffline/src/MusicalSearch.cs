/*
 * Folder-picking form that starts the music scan. On load it fills the folder tree, sets the
 * LastFmLib authentication, ticks the special-folder boxes from the saved search folders, and
 * settles the iTunes option from the registry or by asking the user. Scan runs SearchMusicFiles on
 * a thread-pool thread through an asynchronous delegate call, hides the form and saves the iTunes
 * choice, with progress reported through static Program fields. A clickFlag shared by the tree
 * handlers keeps an expanding click from also running CheckNode.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using TaggOffline.BusinessFacade;
using TaggOffline.Common;
using LastFmLib;
using LastFmLib.API20;
using LastFmLib.API20.Types;
using TaggOffline.MusicFiles;
using File =System.IO.File;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Text.RegularExpressions;

namespace TaggOffline
{
    public partial class MusicalSearch : Form
    {
        /// <summary>
        /// Credentials for LastFmLib are built from resource strings once per type, and the load
        /// handler assigns them to the global settings.
        /// </summary>
        static readonly MD5Hash API_KEY = new MD5Hash(Resources.api_ressource.api_key, true);
        static readonly MD5Hash API_SECRET = new MD5Hash(Resources.api_ressource.api_secret, true);
        static readonly MD5Hash SESSION_KEY = new MD5Hash(Resources.api_ressource.session_key, false);


        /// <summary>
        /// Signature used for the asynchronous scan: BeginInvoke and EndInvoke carry the out thread
        /// id and the string result.
        /// </summary>
        private delegate string SearchDelegate(Int32 iCallTime, out Int32 iExecThread);
        private IContainer components = null;
        private bool clickFlag = true;
        private FileExplorer fe = new FileExplorer();
        private TaggOffline.MusicFiles.Search oSearch = new TaggOffline.MusicFiles.Search();

        public MusicalSearch()
        {
            InitializeComponent();
        }

        private void MusicalSearch_Load(object sender, EventArgs e)
        {
            try
            {
                //set regional
                LocalizeControls(this.Controls);

                //get value from resource
                lbltitle.Text = GetValueFromResource("lblTitleText", "Select folders that contains \n your music files:");

                // The tree is filled before the saved folders are read, and nodes get their
                // children later in BeforeExpand.
                fe.CreateTree(trwFileExplorer);
                Settings.AuthData = new AuthData(API_KEY, API_SECRET, null);                
                Settings.AuthData.Session = new Session();
                Settings.AuthData.Session.SessionKey = SESSION_KEY;                

                MusicSystem objms = new MusicSystem();
                DataSet dtSelectedFolders = objms.GetSearchSelectedFolders();
                if (dtSelectedFolders != null)
                {
                    if (dtSelectedFolders.Tables.Count > 0)
                    {
                        // Quotes in the path are doubled so DataTable.Select reads them as part of
                        // the string literal; a box is ticked only when that exact path is stored.
                        if (dtSelectedFolders.Tables[0].Select("Path='" + Environment.GetFolderPath(Environment.SpecialFolder.Personal).Replace("'", "''") + "'").Length > 0)
                            chkMyDoc.Checked = true;
                        else
                            chkMyDoc.Checked = false;

                        if (dtSelectedFolders.Tables[0].Select("Path='" + Environment.GetFolderPath(Environment.SpecialFolder.MyMusic).Replace("'", "''") + "'").Length > 0)
                            chkMyMusic.Checked = true;
                        else
                            chkMyMusic.Checked = false;

                        if (dtSelectedFolders.Tables[0].Select("Path='" + Environment.GetFolderPath(Environment.SpecialFolder.Personal).Replace("'", "''") + "'").Length > 0)
                            chkMyOffice.Checked = true;
                        else
                            chkMyOffice.Checked = false;
                    }
                }

                //Analyze Itunes
                MyRegistry oRegistry = new MyRegistry();
                UtilityFunctions oUtility=new UtilityFunctions();
                // When iTunes is found, a stored "true" in any case ticks the box and any other
                // stored value clears it. With nothing stored, the user is asked and the answer is
                // written back. The box is enabled in every case here and disabled otherwise.
                if (oUtility.IsiTunesAvailable())
                {
                    if (oRegistry.Read("AnalyzeItunes") != null)
                    {
                        if (oRegistry.Read("AnalyzeItunes").ToLower() == "true")
                        {
                            chkMyItunes.Enabled = true;
                            chkMyItunes.Checked = true;
                        }
                        else
                        {
                            chkMyItunes.Enabled = true;
                            chkMyItunes.Checked = false;
                        }
                    }
                    // The value is read again after the branch above, so this block runs only when
                    // no value was stored at all.
                    if (oRegistry.Read("AnalyzeItunes") == null)
                    {
                        string Message = GetValueFromResource("msgItunesDetected", "Ellelia has detected Itunes, do you want Taggofline analyzes songs in Itunes ?");
                        DialogResult dResult = MessageBox.Show(Message, "Ellelia", MessageBoxButtons.YesNo);
                        if (dResult == DialogResult.Yes)
                        {
                            oRegistry.Write("AnalyzeItunes", true);
                            chkMyItunes.Enabled = true;
                            chkMyItunes.Checked = true;
                        }
                        else
                        {
                            oRegistry.Write("AnalyzeItunes", false);
                            chkMyItunes.Enabled = true;
                            chkMyItunes.Checked = false;
                        }
                    }
                }
                else
                    chkMyItunes.Enabled = false;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        private void btnScan_Click(object sender, EventArgs e)
        {
            Program.searchFormLoadFlag = true;
            SearchDelegate sd = new SearchDelegate(SearchMusicFiles);
            Int32 execThreadId;
            AsyncCallback CallBack = new AsyncCallback(SearchAsyncCallback);
            // SearchMusicFiles runs on a thread-pool thread, and the delegate itself is passed as
            // state so the callback can call EndInvoke on it.
            IAsyncResult ar = sd.BeginInvoke(1000, out execThreadId, CallBack, sd);
            this.Visible = false;

            //Write registry
            MyRegistry oRegistry = new MyRegistry();
            // The iTunes choice is written right after the work is queued, so it is saved whether
            // or not the scan succeeds.
            if (chkMyItunes.Checked == false)
                oRegistry.Write("AnalyzeItunes", false);
            else
                oRegistry.Write("AnalyzeItunes", true);
        }

        public void SearchAsyncCallback(IAsyncResult ar)
        {
            Int32 execThreadId;
            SearchDelegate sd = (SearchDelegate)ar.AsyncState;
            AsyncCallback CallBack = new AsyncCallback(SearchAsyncCallback);
            // EndInvoke completes the call and returns the worker's thread id string; any
            // exception that escaped SearchMusicFiles would be rethrown here.
            string sRet = sd.EndInvoke(out execThreadId, ar);
            if (ar.IsCompleted)
            {
            }
        }

        /// <summary>
        /// Runs each enabled source in a fixed order: My documents, My music, My office, iTunes,
        /// folders checked in the tree, then the music pack. The check boxes and tree are read from
        /// this worker thread, not from the UI thread.
        /// </summary>
        private string SearchMusicFiles(Int32 iCallTime, out Int32 iExecThread)
        {
            try
            {
                // Resets the shared progress fields before scanning. Status is "S" while the work
                // runs and "SC" once it stops, on either path.
                Program.Step=0;
                Program.IsDone = false;
                Program.Status="Content of files is being analysing";
                Program.Status = "S";

                if (chkMyDoc.Checked==true)
                {
                    oSearch.InMyDocuments();
                }
                if (chkMyMusic.Checked==true)
                {
                    oSearch.InMyMusic();
                }
                if (chkMyOffice.Checked == true)
                    oSearch.InMyOffice();
                if (chkMyItunes.Checked == true)
                    oSearch.InMyItunesLibrary();
                oSearch.InOtherFolders(trwFileExplorer);
                oSearch.InMusicPack();
                Program.Status="SC";
                Program.searchFormLoadFlag = true;
                Program.IsLogged = true;
            }
            catch (Exception ex)
            {
                // On failure IsDone is set to true, while the success path leaves it false;
                // IsLogged is set only on success. The cause is logged.
                Logger.Log(ex.ToString());
                Program.Status="SC";
                Program.IsDone = true;
            }
            // The return value is the id that AppDomain.GetCurrentThreadId reports for the worker
            // thread, as a string.
            iExecThread = AppDomain.GetCurrentThreadId();
            return iExecThread.ToString();
        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            MusicDetails oMD = new MusicDetails();
            oMD.Show();
        }

        /// <summary>
        /// An empty first child marks a node whose folders have not been read yet, so
        /// EnumerateDirectory is called before populate fills it. The node must already hold at
        /// least one child, or Nodes[0] throws.
        /// </summary>
        private void trwFileExplorer_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Nodes[0].Text == "")
            {
                TreeNode dummyNode = fe.EnumerateDirectory(e.Node);
            }
            fe.populate(e.Node);
            // Clearing the flag makes later node clicks skip CheckNode until AfterCheck sets it
            // back.
            clickFlag = false;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Applies this form's culture-specific resources to each control by name, and recurses
        /// into child controls so nested ones are localized too.
        /// </summary>
        private void LocalizeControls(Control.ControlCollection cts)
        {

            foreach (System.Windows.Forms.Control ctl in cts)
            {
                string culture = System.Globalization.CultureInfo.CurrentCulture.Name;
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MusicalSearch));
                resources.ApplyResources(ctl, ctl.Name, new System.Globalization.CultureInfo(culture));

                if (ctl.Controls.Count > 0)
                    LocalizeControls(ctl.Controls);
            }
        }

        /// <summary>
        /// Reads ResourceName from the TaggOffline.MusicalSearch resources. A missing or empty
        /// entry falls back to DefaultMessage, and a failure is logged with the resource name.
        /// </summary>
        public string GetValueFromResource(string ResourceName, string DefaultMessage)
        {
            string str = DefaultMessage;
            try
            {
                Assembly myAssembly = this.GetType().Assembly;
                // GetString follows the thread's UI culture, so the UI culture is first set to the
                // regional culture.
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;
                ResourceManager rm = new ResourceManager("TaggOffline.MusicalSearch", myAssembly);
                str = rm.GetString(ResourceName);
                if (str == null || str == "")
                    str = DefaultMessage;
            }
            catch (Exception ex)
            {
                Logger.Log("error while accessing " + ResourceName);
            }
            return Regex.Replace(str, @"\\n", "\n");
        }

        /// <summary>
        /// While clickFlag is false, clicks skip CheckNode; a click on a node's own check box still
        /// raises AfterCheck, which sets the flag again.
        /// </summary>
        private void trwFileExplorer_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if(clickFlag==true)
                fe.CheckNode(e.Node);
        }

        /// <summary>
        /// Caps the form at 383 by 473 pixels; smaller sizes pass through unchanged.
        /// </summary>
        private void MusicalSearch_Resize(object sender, EventArgs e)
        {
            if(this.Width>383)
                this.Width = 383;
            if (this.Height > 473)
                this.Height = 473;
        }

        /// <summary>
        /// Any completed check, whether by click or by code, re-enables CheckNode for the next node
        /// click.
        /// </summary>
        private void trwFileExplorer_AfterCheck(object sender, TreeViewEventArgs e)
        {
            clickFlag = true;
        }
    }
}
