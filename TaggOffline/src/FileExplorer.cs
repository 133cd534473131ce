using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Threading;
using TaggOffline.BusinessFacade;
using System.Text.RegularExpressions;
using TaggOffline.Common;

namespace TaggOffline
{
    //This Class is used to explore the file system.
    class FileExplorer
    {
        #region Class Level Variables
        //Object of Music System class
        MusicSystem oMusic = new MusicSystem();
        //Contains desktop text
        string desktopText = string.Empty;
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public FileExplorer()
        {
        }
        #region GetValueFromResource
        /// <summary>
        /// Retrieves a string value from the resource file.
        /// </summary>
        /// <param name="resourceName">Name of the resource</param>
        /// <param name="defaultMessage">Message to be displayed (in case of no resource value found)</param>
        /// <returns>String value</returns>
        private string GetValueFromResource(string ResourceName, string DefaultMessage)
        {
            string value = DefaultMessage;
            try
            {
                Assembly assembly = GetType().Assembly; 
                
                // The UI culture is set to the current culture for the whole thread before lookup,
                // which also affects later resource lookups on that thread.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture; 

                ResourceManager resources = new ResourceManager("TaggOffline.MusicDetails", assembly);

                value = resources.GetString(ResourceName);

                // A missing or empty resource falls back to the default text.
                if (value == "" || value == null)
                    value = DefaultMessage;

            }
            catch (Exception) { }
            // Literal "\n" sequences stored in the resource text become real line breaks.
            return Regex.Replace(value, @"\\n", "\n");
        }
        #endregion

        #region Create Tree
        /// <summary>
        /// This method is used to enumerate the tree.
        /// At initial it loads all the drives in the tree.
        /// </summary>
        /// <param name="treeView">Tree to be loaded</param>
        /// <returns>true/false depending upon the sucess/failure of the operation</returns>
        public bool CreateTree(TreeView treeView)
        {
            bool retSt = false;
            try
            {
                //Create the "Desktop" node, add to tree
                TreeNode DesktopNode = new TreeNode();
                //Get text from resource file
                desktopText = GetValueFromSearchResource("desktopText", "Desktop");
                DesktopNode.Text = desktopText;
                DesktopNode.Tag = desktopText;

                //Add an empty node so that the user can expand the tree.
                TreeNode DesktopEmptyNode = new TreeNode();
                // The placeholder's Tag "~" marks it as not being a real folder; its presence is
                // what lets the node show an expand sign before its subfolders are read.
                DesktopEmptyNode.Text = "";
                DesktopEmptyNode.Tag = "~";
                DesktopNode.Nodes.Add(DesktopEmptyNode);

                treeView.Nodes.Add(DesktopNode);

                //Enumerate through the drives in the computer and enter only the drives that are ready
                DriveInfo[] drives = DriveInfo.GetDrives();

                for (int i = 0; i < drives.Length; i++)
                {
                    DriveInfo drive = drives[i];

                    TreeNode trnd = new TreeNode();

                    // Drives that are not ready, such as an empty optical drive, are skipped so
                    // that reading them cannot throw.
                    if (drive.IsReady)
                    {
                        // Image 1 is used for optical drives and 0 for fixed drives; other drive
                        // types keep the tree's default image.
                        if (drive.DriveType == DriveType.CDRom)
                        {
                            trnd.ImageIndex = 1;
                            trnd.SelectedImageIndex = 1;
                        }
                        else if (drive.DriveType == DriveType.Fixed)
                        {
                            trnd.ImageIndex = 0;
                            trnd.SelectedImageIndex = 0;
                        }
                        
                        trnd.Text = drive.Name;
                        //Add an empty node so that the user can expand the tree.
                        TreeNode childNode = new TreeNode();
                        childNode.Text = "";
                        childNode.Tag = "~";
                        trnd.Nodes.Add(childNode);
                        
                        treeView.Nodes.Add(trnd);
                        // The result is true once at least one ready drive was added; the desktop
                        // node alone does not count.
                        retSt = true;
                    }
                }

            }
            catch (Exception)
            {
                // A failure part-way leaves any nodes already added in the tree while still
                // returning false.
                retSt = false;
            }
            return retSt;
        }
        #endregion
        #region CheckNode
        public void CheckNode(TreeNode parentNode)
        {
            try
            {
                DataSet dsSearchFolders = oMusic.GetSearchSelectedFolders();
                string desktopName = string.Empty;
                string selCond = string.Empty;
                desktopName = GetValueFromSearchResource("desktopText", "Desktop");

                // A checked parent checks every child; an unchecked parent sets each child from
                // whether its path is among the saved search folders.
                if (parentNode.Checked)
                {
                    foreach (TreeNode chk in parentNode.Nodes)
                    {
                        chk.Checked = true;
                    }
                }
                else
                {
                    foreach (TreeNode chk in parentNode.Nodes)
                    {
                        // The localized desktop label leading a path under the desktop node is
                        // swapped for the real desktop directory so the filter matches stored
                        // paths. Paths under a drive are kept as they are.
                        if (chk.FullPath.StartsWith(desktopName + "\\"))
                            selCond = "Path='" + (Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + chk.FullPath.Substring(desktopName.Length)).Replace(@"\\", @"\").Replace("'", "''") + "'";
                        else
                            selCond = "Path='" + chk.FullPath.Replace(@"\\", @"\").Replace("'", "''") + "'";
                        DataRow[] dr = null;

                        // With no data set or no table, every child ends up unchecked.
                        if (dsSearchFolders != null)
                        {
                            if (dsSearchFolders.Tables.Count > 0)
                            {
                                dr = dsSearchFolders.Tables[0].Select(selCond);
                                if (dr.Length > 0)
                                {
                                    chk.Checked = true;
                                }
                                else
                                    chk.Checked = false;
                            }
                            else
                                chk.Checked = false;
                        }
                        else
                            chk.Checked = false;
                    }
                }
            }
            catch (Exception)
            { }
        }
        #endregion
        #region Populate
        /// <summary>
        /// This method creates Tree with selected folder
        /// </summary>
        /// <param name="parentNode">Node to be added</param>
        public void populate(TreeNode parentNode)
        {
            try
            {
                DataSet dsSearchFolders = oMusic.GetSearchSelectedFolders();
                DataSet dsUserPath = oMusic.GetUserSelectedFolders();
                string desktopName = string.Empty;
                string selCond = string.Empty;
                desktopName = GetValueFromSearchResource("desktopText", "Desktop");

                /// when ever the parent node has been selected most of the times the node will be in indeterminate mode(hue V),
                /// which means the node is not checked and not unchecked some of the children of that node has been checked.
                /// when the parent node is checked it should check all its child, to do that we have this condition.
                if (parentNode.Checked)
                {
                    foreach (TreeNode chk in parentNode.Nodes)
                    {
                        if (chk.FullPath.StartsWith(desktopName + "\\"))
                            selCond = "Path='" + (Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + chk.FullPath.Substring(desktopName.Length)).Replace(@"\\", @"\").Replace("'", "''") + "'";
                        else
                            selCond = "Path='" + chk.FullPath.Replace(@"\\", @"\").Replace("'", "''") + "'";
                        DataRow[] dr = null;

                        if (dsUserPath != null)
                        {
                            if (dsUserPath.Tables.Count > 0)
                            {
                                dr = dsUserPath.Tables[0].Select(selCond);
                                if (dr.Length > 0)
                                {
                                    chk.Checked = true;
                                }
                                else
                                    chk.Checked = false;
                            }
                            else
                                chk.Checked = false;
                        }
                        else
                            chk.Checked = false;
                    }
                }
                else
                {
                    foreach (TreeNode chk in parentNode.Nodes)
                    {
                        // Under the desktop node the leading label is swapped for the desktop
                        // directory, at any depth; paths under a drive are kept as they are.
                        if (chk.FullPath.StartsWith(desktopName + "\\"))
                            selCond = "Path='" + (Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + chk.FullPath.Substring(desktopName.Length)).Replace("'", "''") + "'";
                        else
                            selCond = "Path='" + chk.FullPath.Replace(@"\\", @"\").Replace("'", "''") + "'";
                        DataRow[] dr = null;

                        if (dsUserPath != null)
                        {
                            if (dsUserPath.Tables.Count > 0)
                            {
                                dr = dsUserPath.Tables[0].Select(selCond);
                                if (dr.Length > 0)
                                {
                                    chk.Checked = true;
                                }
                                else
                                    chk.Checked = false;
                            }
                            else
                                chk.Checked = false;
                        }
                        else
                            chk.Checked = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region EnumerateDirectory
        /// <summary>
        /// Enumerates the node that is expanded.
        /// </summary>
        /// <param name="parentNode">Node expanded</param>
        /// <returns>Node</returns>
        public TreeNode EnumerateDirectory(TreeNode parentNode)
        {
            DirectoryInfo rootDir;
            try
            {
                Logger.Log("\n ......parentNode = " + parentNode.FullPath + "..... \n");
                //Split the node and enumerate the directory.
                char[] delimiter = { '\\' };
                // FullPath joins node texts with the tree's path separator, which is a backslash
                // by default; splitting on it relies on that default.
                string[] nameList = parentNode.FullPath.Split(delimiter);
                string desktopPath = string.Empty;

                //Get desktop text from resource file.
                desktopText = GetValueFromSearchResource("desktopText", "Desktop");
                //Check for desktop
                Logger.Log("\n............ nameList.GetValue(0)=" + nameList.GetValue(0).ToString() + "...............\n");
                // The first segment is compared with the localized desktop label, not a path,
                // because the desktop root node shows that label as its text.
                if (nameList.GetValue(0).ToString() == desktopText)
                {
                    desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\";
                    for (int i = 1; i < nameList.Length; i++)
                    {
                        desktopPath = desktopPath + nameList[i] + "\\";
                    }

                    Logger.Log("\n............ Desktop Path=" + desktopPath + "...............\n");

                    rootDir = new DirectoryInfo(desktopPath);
                }
                else
                {
                    rootDir = new DirectoryInfo(parentNode.FullPath + "\\");
                }
                //remove the empty node and populate a new node with text
                parentNode.Nodes[0].Remove();

                DirectoryInfo[] dirNames = rootDir.GetDirectories();

                Logger.Log("\n............ rootDir.GetDirectories()=" + dirNames.Length + "...............\n");

                List<string> dirList = new List<string>();

                try
                {
                    foreach (DirectoryInfo dir in dirNames)
                    {
                        Logger.Log("\n ................dir.Name="+dir.Name+"............\n");
                        dirList.Add(dir.Name);
                       
                    }
                    
                    // Names are sorted ordinally by the current culture so the tree lists folders
                    // alphabetically whatever order the file system returns.
                    dirList.Sort();
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message);
                }
                foreach (string dir in dirList)
                {
                    // System, recycle-bin and recovered-file folders are hidden; the match is
                    // case-sensitive, so a differently cased name still shows.
                    if (dir != "RECYCLER" && dir != "System Volume Information" && dir != "FOUND.001" && dir != "FOUND.000" && dir != "Recycled")
                    {
                        TreeNode child = new TreeNode();
                        child.Text = dir;
                        // Each child gets an empty child so the tree draws an expand sign; opening
                        // it later calls this method, which removes that entry.
                        child.Nodes.Add("");
                        Logger.Log("\n ................ node.Text="+child.Text+"............\n");
                        parentNode.Nodes.Add(child);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log("\n ************ Error in EnumerateDirectory ************ \n");
                Logger.Log("Error Details " + exc.ToString());
                Logger.Log("\n ************ Error in EnumerateDirectory ************ \n");
            }
            return parentNode;
        }
        //This function is used to show directory tree with Subfolder 
        public TreeNode EnumerateDirectory(TreeNode parentNode, string FullPath)
        {
            // "itunesLibrary" marks a node that has no folder behind it, so null is returned
            // instead of the node and the caller must allow for that.
            if (FullPath == "itunesLibrary") return null;
            try
            {
                // An empty path leaves the node unchanged, including its placeholder child.
                if (FullPath != "")
                {
                    DirectoryInfo rootDir;

                    ////Split the node and enumerate the directory.
                    char[] delimiter = { '\\' };
                    string[] nameList = FullPath.Split(delimiter);
                    // A desktop path is rebuilt on the real desktop folder: for
                    // "Desktop\Music\Rock" this gives the desktop directory followed by
                    // "\Music\Rock\", one trailing separator per segment.
                    string desktopPath = string.Empty;

                    //Get desktop text from resource file.
                    desktopText = GetValueFromSearchResource("desktopText", "Desktop");
                    //Check for desktop
                    if (nameList.GetValue(0).ToString() == desktopText)
                    {
                        desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\";
                        for (int i = 1; i < nameList.Length; i++)
                        {
                            desktopPath = desktopPath + nameList[i] + "\\";
                        }
                        Logger.Log("\n............ Desktop Path=" + desktopPath + "...............\n");
                        rootDir = new DirectoryInfo(desktopPath);
                        Logger.Log("\n............ rootDir=" + rootDir.Name + "...............\n");
                    }
                    else
                    {
                        rootDir = new DirectoryInfo(FullPath + "\\");
                    }

                    ////remove the empty node and populate a new node with text
                    parentNode.Nodes[0].Remove();
                    MusicSystem os = new MusicSystem();
                    DataSet ds = new DataSet();
                    ds = os.GetUserSelectedFolders();
                    DataRow[] dr = null;
                    bool notSelected = true;
                    // Only subfolders that appear in the user-selected folders table are added,
                    // and each one is added already checked, so this overload shows the chosen
                    // folders rather than the whole drive.
                    foreach (DirectoryInfo dir in rootDir.GetDirectories())
                    {
                        if (ds != null)
                        {
                            if (ds.Tables.Count > 0)
                            {
                                // A name holding an apostrophe is passed through SpecialCharChk
                                // before it goes into the Select filter, because a bare quote
                                // would end the string literal in the filter expression.
                                if (dir.FullName.Contains("'"))
                                {
                                    string st = new UtilityFunctions().SpecialCharChk(dir.FullName);
                                    dr = ds.Tables[0].Select("Path='" + st.Replace(@"\\", @"\") + "'");
                                }
                                else
                                    dr = ds.Tables[0].Select("Path='" + dir.FullName.Replace(@"\\", @"\") + "'");
                            }
                        }
                        // dr stays null when the data set is null or has no tables, and then no
                        // folder is added.
                        if (dr != null && dr.Length > 0)
                        {
                            foreach (DataRow dr1 in dr)
                            {
                                // Any matching row clears notSelected, which is reset to true after every
                                // folder so one match does not carry over to the next.
                                notSelected = false;
                            }
                        }
                        if (!notSelected)
                        {
                            if (dir.Name != "TEMP" && dir.Name != "RECYCLER" && dir.Name != "System Volume Information" && dir.Name != "FOUND.001" && dir.Name != "FOUND.000" && dir.Name != "Recycled")
                            {
                                TreeNode child = new TreeNode();
                                child.Text = dir.Name;
                                child.Checked = true;
                                child.Name = dir.FullName;
                                child.Nodes.Add("");
                                parentNode.Nodes.Add(child);
                            }
                        }

                        notSelected = true;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log("\n ************ Error in EnumerateDirectory ************ \n");
                Logger.Log("Error Details " + exc.ToString());
                Logger.Log("\n ************ Error in EnumerateDirectory ************ \n");
            }
            return parentNode;
        }
        #endregion
        /// <summary>
        /// Retrieves a string value from the Musical Search resource file.
        /// </summary>
        /// <param name="resourceName">Name of the resource</param>
        /// <param name="defaultMessage">Message to be displayed (in case of no resource value found)</param>
        /// <returns>String value</returns>
        public string GetValueFromSearchResource(string ResourceName, string DefaultMessage)
        {
            string value = DefaultMessage;
            try
            {
                Assembly assembly = GetType().Assembly;
                // This sets the thread's UI culture as a side effect each time a label is read.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

                ResourceManager resources = new ResourceManager("TaggOffline.MusicalSearch", assembly);

                value = resources.GetString(ResourceName);

                // A missing or empty resource falls back to the default text; lookup failures are
                // logged and the default is returned.
                if (value == null || value == "")
                    value = DefaultMessage;

            }
            catch (Exception ex) 
            {
                Logger.Log(ex.Message);
            }
            return value;
        }
    }
}
