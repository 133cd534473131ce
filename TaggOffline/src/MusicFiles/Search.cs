/*
 * Finds music files to analyze and keeps the in-memory and stored music library in step with later
 * disk changes. ScanSelectedFolders reads the search-folder rows from MusicSystem. For each row it
 * either reads the iTunes library through AnalyzeItunesLibrary and GetTracks, or walks the folder
 * recursively with IterateFiles. Accepted file paths are appended to Program._files, and visited
 * folders are recorded as UserSelectedFolders entries. It also attaches FileSystemWatcher
 * instances whose Created, Renamed and Deleted handlers look up rows in Program.dsMusicLibrary by
 * FilePath and write changes through the shared oMusic instance. The In* methods and
 * FindInTreeView only record folders to search and do not scan them; Program.stopAnalyzeFlag is
 * polled throughout so a cancel ends the walk early.
 */
using System;
using System.Data;
using System.IO;
using TaggOffline.MusicFiles;
using TaggOffline.Common;
using System.Windows.Forms;
using System.Management;
using ID3.MP3ID3TAG;
using TaggOffline.BusinessFacade;
using iTunesLib;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Text.RegularExpressions;

namespace TaggOffline.MusicFiles
{
    /// <summary>
    /// This is the main class which does all the search functionalities
    /// </summary>
    public class Search
    {
        private DirScan browse = new DirScan();   // To scan the files in the selected folders
        /// <summary>
        /// Shared by the three watcher handlers for their writes. ScanSelectedFolders and
        /// IterateFiles create their own MusicSystem instances instead.
        /// </summary>
        private TaggOffline.BusinessFacade.MusicSystem oMusic = new TaggOffline.BusinessFacade.MusicSystem(); // instance contains all MusicSystem methods

        #region ScanSelectedFolders()

        /// <summary>
        /// This will scan the selected folders
        /// </summary>
        public  void ScanSelectedFolders()
        {
            string dirToScan = "";
            // Index into the FSWatcher array. It advances once per folder row that reaches the end
            // of the loop body, whether or not a watcher was created for that row, so skipped rows
            // leave empty slots.
            int fswCounter = 0;
            DataRow[] dr = null;
            DirectoryInfo dirname = null;
            try
            {
                MusicSystem myMusic = new MusicSystem();
                DataSet ds = myMusic.GetSearchSelectedFolders(); // get folders from database

                // Nothing is done when no data set comes back or its first table has no rows;
                // Tables[0] is assumed to exist whenever ds is not null.
                if (ds == null || ds.Tables[0].Rows.Count < 1) return;

                // Sized to the row count, so fswCounter, which grows by at most one per row,
                // cannot run past the end.
                FileSystemWatcher[] FSWatcher = new FileSystemWatcher[ds.Tables[0].Rows.Count];

                // Select() with no filter returns every row of the table as an array.
                dr = ds.Tables[0].Select();
                foreach (DataRow row in dr) // Checking each folder from database and selecting the folder and filing all files from the selected folder
                {
                    // Program.stopAnalyzeFlag is true when the user cancelled, so the loop stops
                    // before the next folder.
                    if (Program.stopAnalyzeFlag) // if user tries to cancel the file scanning
                        break;

                    // The iTunes library is stored as a row whose Path is the literal
                    // "itunesLibrary" rather than a directory. When iTunes is not available, the
                    // row falls through to the directory handling below with that literal as its
                    // path.
                    if (row["Path"].ToString() == "itunesLibrary")
                    {
                        UtilityFunctions u = new UtilityFunctions();
                        if (u.IsiTunesAvailable() == true)
                        {
                            
                                try
                                {
                                    AnalyzeItunesLibrary();                               
                                    // Both this continue and the one in the catch skip the rest of
                                    // the body. The iTunes row therefore gets no watcher, its
                                    // Selected flag is not saved and fswCounter does not advance.
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    continue;
                                }                            
                        }
                    }

                    char[] splitChar = { '\\' }; // get the folder path using the split character
                    string[] dirSplit = row["Path"].ToString().Split(splitChar);
                    // Paths taken from the folder tree begin with the localized display name of
                    // the desktop, read from the MusicalSearch resources. Example: with the
                    // resource value "Desktop", the stored path "Desktop\Music\Rock" becomes the
                    // real desktop directory + "\Music\Rock\", with a trailing backslash added
                    // after every segment. Any other path is used as stored.
                    string desktopValue = GetValueFromSearchResource("desktopText", "Desktop"); 
                    if (dirSplit.GetValue(0).ToString() == desktopValue) // if locale is french for windows
                    {
                        dirToScan = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + @"\";
                        for (int i = 1; i < dirSplit.Length; i++)
                            dirToScan = dirToScan + dirSplit[i] + "\\";
                    }
                    else dirToScan = row["Path"].ToString();

                    // No watcher is attached to the BgSongs folder or to My Documents. Both
                    // comparisons are exact string matches, so a trailing backslash or a different
                    // case will not match. An empty path gets no watcher either.
                    if (dirToScan.Length != 0 && dirToScan != Application.StartupPath + @"\BgSongs" && dirToScan != Environment.GetFolderPath(Environment.SpecialFolder.Personal))
                    {
                        // The same system-folder name list appears in FindInTreeView and
                        // IterateFiles; all three must be changed together.
                        dirname = new DirectoryInfo(dirToScan);
                        // System and recovery folders are excluded by exact, case-sensitive name.
                        // The same list is repeated in FindInTreeView and IterateFiles and must be
                        // kept in step with them. A folder that no longer exists gets no watcher.
                        if (dirname.Exists && dirname.Name != "Program Files" && dirname.Name != "WINDOWS" && dirname.Name != "$Recycle.Bin" && dirname.Name != "TEMP" && dirname.Name != "RECYCLER" && dirname.Name != "System Volume Information" && dirname.Name != "FOUND.001" && dirname.Name != "FOUND.000" && dirname.Name != "Recycled")
                        {
                            FSWatcher[fswCounter] = new FileSystemWatcher();
                            // Watches the resolved full path, so a relative row path is watched
                            // relative to the current directory at this moment.
                            FSWatcher[fswCounter].Path = dirname.FullName;
                            FSWatcher[fswCounter].Filter = "*.mp3";
                            FSWatcher[fswCounter].EnableRaisingEvents = true;
                            // Only a path exactly equal to the startup BgSongs path with a
                            // trailing backslash is watched without its subfolders; every other
                            // watched folder also reports changes in subdirectories.
                            if (dirToScan == Application.StartupPath + @"\BgSongs\") FSWatcher[fswCounter].IncludeSubdirectories = false; else FSWatcher[fswCounter].IncludeSubdirectories = true;
                            // Only name, last-write and creation changes are reported, and the
                            // *.mp3 filter limits events to names matching that pattern.
                            FSWatcher[fswCounter].NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                            // The watcher raises these events on thread-pool threads, so the
                            // handlers can run while the scan loop is still walking folders.
                            FSWatcher[fswCounter].Created += new FileSystemEventHandler(Search_Created);
                            FSWatcher[fswCounter].Renamed += new RenamedEventHandler(Search_Renamed);
                            FSWatcher[fswCounter].Deleted += new FileSystemEventHandler(Search_Deleted);
                        }
                    }

                    // An empty path scans the application startup folder instead.
                    if (dirToScan.Length == 0) dirname = new DirectoryInfo(Application.StartupPath);
                    else
                    {
                        // A trailing double-quote character (code 34) is removed before the
                        // directory is opened.
                        if (dirToScan[dirToScan.Length - 1] == Convert.ToChar(34))
                            dirToScan = dirToScan.Substring(0, dirToScan.Length - 1);
                        dirname = new DirectoryInfo(dirToScan);
                    }
                    // Selected is false on a folder's first scan. IterateFiles then records every
                    // visited folder without checking for existing UserSelectedFolders rows. The
                    // row is set to true and saved afterwards, so later scans do check.
                    bool isSelected = Convert.ToBoolean(row["Selected"]);
                    IterateFiles(dirname, isSelected);
                    if (!isSelected)
                        row["Selected"] = true;
                    // The row is saved on every scan, even when Selected was already true.
                    myMusic.UpdateSearchSelectedFolders(row);
                    fswCounter++;
                }
                // Reached after the loop completes or breaks on cancel; an exception thrown inside
                // the loop skips this reset.
                Program.startSearchAgain = false;
            }
            catch (Exception ex)
            {
                // Any failure ends the scan of the remaining folders and is only logged, not
                // rethrown.
                Logger.Log("\n ***************************************** Error in ScanSelectedFolders **************************\n");
                Logger.Log("\n" + ex.ToString() + "\n");
                Logger.Log("\n ***************************************** Error in ScanSelectedFolders **************************\n");
            }

        }
        /// <summary>
        /// ANalyzes the itunes library for adding files chosen in the itunes to TuneIn Tagger.
        /// </summary>
        private void AnalyzeItunesLibrary()
        {
            try
            {

                string itunesLibraryPath = @"Music"; // path of the itunes library

                // Creating the COM application object connects to iTunes, which is required before
                // the library playlist can be read.
                iTunesLib.iTunesApp _iTunes = new iTunesAppClass();


                _iTunes.BrowserWindow.Minimized = true; 
                Logger.Log("Itunes version:" + _iTunes.Version);
                Logger.Log(_iTunes.LibraryPlaylist.Source.Name);
               
                // Every analysis records the iTunes library as a UserSelectedFolders entry whose
                // name and path are both "itunesLibrary".
                SelectedFolders obj = new SelectedFolders();
                obj.DocType = "UserSelectedFolders";
                obj.Offset = "-22";
                obj.InsertData("itunesLibrary", "itunesLibrary");

                IITLibraryPlaylist iTunesPlaylist = _iTunes.LibraryPlaylist;
                // Walks the whole library playlist rather than any user playlist.
                GetTracks(iTunesPlaylist);
            }
            catch (Exception serr)
            {
                Logger.Log("\n Itunes error:Details:" + serr.ToString());
                // The user is told through a message box as well as the log; the caller then moves
                // on to its next folder row.
                MessageBox.Show("Error in accessing itunes library.Please uninstall iTunes, then install iTunes again.Thank you.");
            }
        }


        /// <summary>
        /// Gets the tracks from itunes library.
        /// </summary>
        /// <param name="playlist">The playlist.</param>
        private void GetTracks(IITPlaylist playlist)
        {
            try
            {
                IITTrackCollection trackCollection = playlist.Tracks;

                // The iTunes track collection is 1-based, so the loop runs from 1 to Count
                // inclusive.
                int playlistsTrackCount = trackCollection.Count;

                for (int i = 1; i <= playlistsTrackCount; i++)
                {
                    if (Program.stopAnalyzeFlag == true) // if user tries to cancel the file scanning
                    {
                        break;
                    }
                    IITTrack track = trackCollection[i];
                    // Only file tracks are cast to IITFileOrCDTrack to read Location; every other
                    // kind of track is skipped.
                    if (track.Kind == ITTrackKind.ITTrackKindFile)
                    {
                        IITFileOrCDTrack fileOrCdTrack = (IITFileOrCDTrack)track;
                        if (fileOrCdTrack.Location != null && fileOrCdTrack.Location!="") // to see if itunes library has no files
                        {
                            // A track with no location, or one whose file no longer exists, is
                            // skipped.
                            FileInfo browseSelectedFile = new FileInfo(fileOrCdTrack.Location);

                            if (browseSelectedFile.Exists == true) //to see if file exists
                            {
                                // Unlike IterateFiles, this accepts .wma as well and applies no
                                // size limit; the extension test ignores case.
                                if (browseSelectedFile.Extension.ToLower() == ".mp3" || browseSelectedFile.Extension.ToLower() == ".wma" || browseSelectedFile.Extension.ToLower() == ".m4a") // accept the file if it mp3/wma/m4a type
                                {
                                    // The path is appended to Program._files only when
                                    // Program.AddNewFile returns true.
                                    if (Program.AddNewFile(browseSelectedFile.FullName) == true)
                                    {
                                        Program._files.Add(browseSelectedFile.FullName);

                                        char[] splitChar = { '\\' };
                                        string[] filenamesplit = browseSelectedFile.FullName.Split(splitChar);
                                        // Program.FileName holds the last segment of the most
                                        // recently added path, e.g. "C:\Music\a.mp3" gives
                                        // "a.mp3".
                                        Program.FileName = filenamesplit[filenamesplit.Length - 1].ToString();
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception err)
            {
                // An error stops processing of the remaining tracks and is only logged.
                Logger.Log("\n********************************* Error in GetTracks ********************\n");
                Logger.Log("\n " + err.ToString() + "\n");
                Logger.Log("\n********************************* Error in GetTracks **********************\n");
            }
        }

        #endregion
        #region Search_Renamed(object sender, RenamedEventArgs e)

        /// <summary>
        /// Etries to Search_Renamed(object sender, RenamedEventArgs e)
        /// </summary>
        private void Search_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                // Renames to or from any path containing ~TEMP are ignored.
                if (e.OldFullPath.Contains("~TEMP")) return;
                if (e.FullPath.Contains("~TEMP")) return;

                DataSet ds = null;
                DataRow[] dr = null;
                string specialFileName = "";
                UtilityFunctions functions = new UtilityFunctions();
                Library lib = new Library();

                // Doubled backslashes are collapsed so the path matches the FilePath values kept
                // in Program.dsMusicLibrary.
                string filepath = e.OldFullPath.Replace("\\\\", "\\");
                // An apostrophe would end the quoted literal in the DataTable filter expression,
                // so such paths go through SpecialCharChk first. That converted string is also
                // what DeleteMusicFiles receives below.
                if (filepath.Contains("'"))
                {
                    specialFileName = functions.SpecialCharChk(filepath);
                    dr = Program.dsMusicLibrary.Tables[0].Select("FilePath='" + specialFileName + "'");
                }
                else
                {
                    specialFileName = filepath;
                    dr = Program.dsMusicLibrary.Tables[0].Select("FilePath='" + filepath + "'");
                }
                //update here
                if (dr.Length < 1) return;
                // Every row stored under the old path takes the new file name and the normalized
                // new path, and is saved with UpdateMusicData.
                foreach (DataRow row in dr)
                {
                    row["FileName"] = Path.GetFileName(e.FullPath);
                    row["FilePath"] = e.FullPath.Replace("\\\\", "\\");
                    oMusic.UpdateMusicData(row);
                }
                // Runs after the rows have been moved to the new path and is given the old path,
                // in the same form that was used for the lookup.
                oMusic.DeleteMusicFiles(specialFileName);

            }
            catch (Exception exc)
            {
                Logger.Log("\n ***************************************** Error in SearchRenamed **************************\n");
                Logger.Log("\n" + exc.ToString() + "\n");
                Logger.Log("\n ***************************************** Error in SearchRenamed **************************\n");
            }
        }

        #endregion
        #region Search_Deleted(object sender, FileSystemEventArgs e)

        /// <summary>
        /// Tries to Search_Deleted(object sender, FileSystemEventArgs e)
        /// </summary>
        private void Search_Deleted(object sender, FileSystemEventArgs e)
        {
            // A delete event is ignored when a file exists at that path again by the time the
            // handler runs.
            if (e.FullPath.Contains("~TEMP")) return;
            if (File.Exists(e.FullPath) == true) return;
            try
            {
                string specialFileName = "";
                if (e.FullPath.Contains("'"))
                {
                    UtilityFunctions functions = new UtilityFunctions();
                    specialFileName = functions.SpecialCharChk(e.FullPath);
                }
                else
                    specialFileName = e.FullPath;

                // Only the first matching row is deleted from the in-memory table. DataRow.Delete
                // marks the row as deleted, and DeleteMusicFiles then receives the path with
                // doubled backslashes collapsed.
                if (Program.dsMusicLibrary.Tables.Count > 0)
                {
                    DataRow[] dr = Program.dsMusicLibrary.Tables[0].Select("FilePath='" + specialFileName.Replace("\\\\", "\\") + "'");
                    if (dr.Length < 1) return;
                    dr[0].Delete();
                    oMusic.DeleteMusicFiles(specialFileName.Replace("\\\\", "\\"));
                }
            }
            catch (Exception exc)
            {
                Logger.Log("\n ***************************************** Error in Search_Deleted **************************\n");
                Logger.Log("\n" + exc.ToString() + "\n");
                Logger.Log("\n ***************************************** Error in Search_Deleted **************************\n");
            }
        }

        #endregion
        #region Search_Created(object sender, FileSystemEventArgs e)

        /// <summary>
        /// Tries to Search_Created(object sender, FileSystemEventArgs e)
        /// </summary>
        private void Search_Created(object sender, FileSystemEventArgs e)
        {
            // Ignores ~TEMP paths and any file that no longer exists when the handler runs.
            if (e.FullPath.Contains("~TEMP")) return;
            if (File.Exists(e.FullPath) == false) return;
            string specialFileName = "";
            ID3Info TagInfo = null;
            try
            {
                Library lib = new Library();
                UtilityFunctions functions = new UtilityFunctions();
                DataRow[] dr = null;
                // Program._Tags is consulted first, keyed by the normalized path. When it yields
                // nothing, the file is read into a new ID3Info.
                TagInfo = (ID3Info)Program._Tags[e.FullPath.Replace("\\\\", "\\")];
                if (TagInfo == null) TagInfo = new ID3Info(e.FullPath.Replace("\\\\", "\\"), true);

                // The extension is taken from the last dot of TagInfo.FileName and compared
                // case-sensitively. A name with no dot makes Substring throw, and the exception is
                // caught and logged.
                if (TagInfo.FileName.Substring(TagInfo.FileName.LastIndexOf('.')) == ".mp3")
                {
                    // Reads the tag fields before the row lookup.
                    lib.ReadMetaTag(TagInfo, ".mp3"); //according to the extenesion ReadMetatag is ccalled

                    if (TagInfo.FilePath.Contains("'"))
                    {
                        specialFileName = functions.SpecialCharChk(TagInfo.FilePath);
                        dr = Program.dsMusicLibrary.Tables[0].Select("FilePath='" + specialFileName + "'");
                    }
                    else
                    {
                        specialFileName = TagInfo.FilePath;
                        dr = Program.dsMusicLibrary.Tables[0].Select("FilePath='" + TagInfo.FilePath + "'");
                    }
                    // A row already in the main library is passed to UpdateMusicData as it stands.
                    if (dr.Length > 0)
                    {
                        //update
                        oMusic.UpdateMusicData(dr[0]);
                    }
                    else //may be see in temp music table
                    {
                        // If the path is not in the main library, the temporary library is
                        // searched with the same converted path. A file found in neither table is
                        // not added.
                        dr = Program.dsTempMusicLibrary.Tables[0].Select("FilePath='" + specialFileName + "'");
                        if (dr.Length > 0)
                        {
                            //update
                            oMusic.UpdateTempMusicData(dr[0]);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log("\n ***************************************** Error in Search_Created **************************\n");
                Logger.Log("\n" + exc.ToString() + "\n");
                Logger.Log("\n ***************************************** Error in Search_Created **************************\n");
            }
            finally
            {
                if (TagInfo != null)
                {
                    TagInfo = null;
                }
            }

        }
        #endregion

        #region GetValueFromResource Function(string ResourceName, string DefaultMessage) 

        /// <summary>
        /// Getting the value from the resource file
        /// </summary>
        string GetValueFromResource(string ResourceName, string DefaultMessage)
        {
            // Starts from DefaultMessage, so a failed lookup returns the default text with the
            // same newline conversion applied.
            string msg = DefaultMessage;
            try
            {

                Assembly myAssembly = this.GetType().Assembly;

                // Sets the calling thread's UI culture to its current culture as a side effect.
                // ResourceManager.GetString uses the UI culture to choose localized resources.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

                ResourceManager rm = new ResourceManager("TaggOffline.MusicDetails", myAssembly);

                msg = rm.GetString(ResourceName);
                // A missing or empty resource string falls back to DefaultMessage.
                if (msg == "" || msg == null) msg = DefaultMessage;
            }
            catch (Exception ex)
            {
                Logger.Log("\n ***************************************** Error in GetValueFromResource **************************\n");
                Logger.Log("\n" + ex.ToString() + "\n");
                Logger.Log("\n ***************************************** Error in GetValueFromResource **************************\n");
            }
            // The pattern matches a literal backslash followed by n. A resource text of
            // "Line1\nLine2" written with a real backslash becomes two lines.
            return Regex.Replace(msg, @"\\n", "\n");
        }
        #endregion
        #region InMusicPack()

        /// <summary>
        /// Selecting the inbuilt Musicpack folder for Scanning files
        /// </summary>
        public void InMusicPack()
        {
            try
            {
                // The folder is created if it is missing, so the entry recorded below names an
                // existing directory.
                if (!Directory.Exists(Application.StartupPath + "/BgSongs/"))
                    Directory.CreateDirectory(Application.StartupPath + "/BgSongs/");
                // Stored without a trailing backslash, the same form that the watcher exclusion in
                // ScanSelectedFolders compares against.
                string ePath = Application.StartupPath + @"\BgSongs";

                SelectedFolders obj = new SelectedFolders();
                obj.DocType = "SearchSelectedFolders";
                obj.Offset = "-24";
                // Each In* method writes one SearchSelectedFolders entry with offset "-24" through
                // InsertData(name, path).
                obj.InsertData("BgSongs", ePath);
            }
            catch (Exception ex)
            {
                Logger.Log("\n ***************************************** Error in InMusicPack **************************\n");
                Logger.Log("\n" + ex.ToString() + "\n");
                Logger.Log("\n ***************************************** Error in InMusicPack **************************\n");
            }
        }

        #endregion

        #region InMyDocuments()

        /// <summary>
        /// Selecting My Documents folder for Scanning files
        /// </summary>
        public void InMyDocuments()
        {
            try
            {
                string ePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                SelectedFolders obj = new SelectedFolders();
                obj.DocType = "SearchSelectedFolders";
                obj.Offset = "-24";
                // The enum member's name is stored as the entry name. Any failure is ignored
                // without logging.
                obj.InsertData(Environment.SpecialFolder.Personal.ToString(), ePath);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region InMyMusic()

        /// <summary>
        /// Selecting My Music folder for Scanning files
        /// </summary>
        public void InMyMusic()
        {
            try
            {
                string ePath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                SelectedFolders obj = new SelectedFolders();
                obj.DocType = "SearchSelectedFolders";
                obj.Offset = "-24";
                // Stores the My Music path under the enum member's name; failures are ignored
                // without logging.
                obj.InsertData(Environment.SpecialFolder.MyMusic.ToString(), ePath);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region InMyOffice()

        /// <summary>
        /// Selecting My Documents folder for Scanning files
        /// </summary>
        public void InMyOffice()
        {
            try
            {
                string ePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                SelectedFolders obj = new SelectedFolders();
                obj.DocType = "SearchSelectedFolders";
                obj.Offset = "-24";
                // Writes the same entry as InMyDocuments, using the Personal folder path and name.
                obj.InsertData(Environment.SpecialFolder.Personal.ToString(), ePath);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion


        #region InMyItunesLibrary()

        /// <summary>
        /// Selecting the iTunes library for Scanning files
        /// </summary>
        public void InMyItunesLibrary()
        {
            try
            {
                string ePath = "itunesLibrary";
                SelectedFolders obj = new SelectedFolders();
                obj.DocType = "SearchSelectedFolders";
                obj.Offset = "-24";
                // Stores the literal marker in place of a path. ScanSelectedFolders recognises a
                // Path of "itunesLibrary" and reads the library through iTunes instead of the file
                // system.
                obj.InsertData("itunesLibrary", "itunesLibrary");
            }
            catch (Exception ex)
            {

                Logger.Log("\n ***************************************** Error in InMyItunesLibrary **************************\n");
                Logger.Log("\n" + ex.ToString() + "\n");
                Logger.Log("\n ***************************************** Error in InMyItunesLibrary **************************\n");
            }
        }
        #endregion

        #region InOtherFolders()

        /// <summary>
        /// Selecting User defined folders for Scanning files
        /// </summary>
        public void InOtherFolders(TreeView trwFileExplorer)
        {
            try
            {
                // parentFlag is passed by value, so a true value set while walking one root does
                // not carry over to the next root.
                bool parentFlag = false;

                foreach (TreeNode childNode in trwFileExplorer.Nodes)
                {
                    // Only each root's children are walked. A checked root is still recorded when
                    // the parent check in FindInTreeView reaches it through one of its children.
                    FindInTreeView(childNode.Nodes, parentFlag);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("\n ***************************************** Error in InOtherFolders **************************\n");
                Logger.Log("\n" + ex.ToString() + "\n");
                Logger.Log("\n ***************************************** Error in InOtherFolders **************************\n");
            }
        }

        #region FindInTreeView(TreeNodeCollection nodeCol, bool parentFlag)

        /// <summary>
        /// Searches in TreeView and gets the details of the nodes like checked,parent,fullpath,name
        /// </summary>
        private void FindInTreeView(TreeNodeCollection nodeCol, bool parentFlag)
        {
            try
            {
                foreach (TreeNode childNode in nodeCol) // Iterating each node in the treeview object
                {
                    bool isPlaceholder = false;
                    bool folderChecked = false;
                    TreeNode par = childNode;
                    // A node tagged "~" stands in for its parent. The parent is examined in its
                    // place, and the walk does not descend below it.
                    if (Convert.ToString(par.Tag) == "~")
                    {
                        isPlaceholder = true;
                        par = par.Parent;
                    }

                    // For a real node whose parent is checked, the parent is recorded instead and
                    // parentFlag becomes true. The loop then breaks after this node. Example: with
                    // Music checked and children Rock and Pop, visiting Rock records Music and
                    // stops, so Pop is never visited.
                    if (isPlaceholder == false && (par.Parent.Checked == true))
                    {
                        par = par.Parent; //if checked
                        parentFlag = true;
                    }

                    if (par.Checked == true) //if node is selected
                    {
                        folderChecked = true;
                        char[] splitChar = { '\\' };
                        string fullpath = "";
                        string[] dirSplit = par.FullPath.ToString().Split(splitChar);
                        String desktopValue = GetValueFromSearchResource("desktopText", "Desktop");
                        // Same desktop translation as in ScanSelectedFolders, except that no
                        // trailing backslash follows the last segment. Example: "Desktop\Music"
                        // becomes the desktop directory + "\Music".
                        if (dirSplit.GetValue(0).ToString() == desktopValue) // check windows locale is french and get new path
                        {
                            fullpath = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + @"\";
                            for (int i = 1; i < dirSplit.Length; i++)
                            {
                                if (i == (dirSplit.Length - 1))
                                    fullpath = fullpath + dirSplit[i];
                                else
                                    fullpath = fullpath + dirSplit[i] + "\\";
                            }
                        }
                        else fullpath = par.FullPath;

                        DirectoryInfo dirname = new DirectoryInfo(fullpath);
                        if (dirname.Name != "Program Files" && dirname.Name != "WINDOWS" && dirname.Name != "$Recycle.Bin" && dirname.Name != "TEMP" && dirname.Name != "RECYCLER" && dirname.Name != "System Volume Information" && dirname.Name != "FOUND.001" && dirname.Name != "FOUND.000" && dirname.Name != "Recycled")
                        {
                            SelectedFolders obj = new SelectedFolders();
                            obj.DocType = "SearchSelectedFolders";
                            obj.Offset = "-24";
                            // The node's Name becomes the entry name. TreeView.FullPath joins node
                            // texts with a backslash, and any doubled backslashes this produces
                            // are collapsed before storing.
                            obj.InsertData(par.Name, fullpath.Replace("\\\\", "\\"));
                        }

                    }

                    if (isPlaceholder == true) continue; // if node is a placeholder then loop continues to next node

                    if (parentFlag) break; // checked node is selected folders.No scanning of files further can be done other than these folders
                    // Here par is the node itself, because placeholders and nodes with a checked
                    // parent have already left the loop. The current parentFlag is passed down.
                    FindInTreeView(par.Nodes, parentFlag);
                }

            }
            catch (Exception ex)
            {
                Logger.Log("\n ***************************************** Error in FindInTreeView **************************\n");
                Logger.Log("\n" + ex.ToString() + "\n");
                Logger.Log("\n ***************************************** Error in FindInTreeView **************************\n");
            }
        }
        #endregion
        #region IterateFiles(DirectoryInfo dir)

        /// <summary>
        /// Loop through the folder Structure to see for fiies
        /// </summary>
        /// <param name="dir"></param>
        private void IterateFiles(DirectoryInfo dir, bool selected)
        {

            try
            {
                if (dir.FullName == Application.StartupPath + @"\SpecificSongs" || dir.FullName == Application.StartupPath + @"\Vocals") return; //no scanning in specific songs and vocals folders here,trailer samples are copied there.So donot want to analyze that folders

                // Folders matching the system-name list are skipped together with their entire
                // subtree.
                if (dir.Name != "Program Files" && dir.Name != "WINDOWS" && dir.Name != "$Recycle.Bin" && dir.Name != "TEMP" && dir.Name != "RECYCLER" && dir.Name != "System Volume Information" && dir.Name != "FOUND.001" && dir.Name != "FOUND.000" && dir.Name != "Recycled")
                {
                    bool fileAdded = false;
                    // Directories whose attributes include ReparsePoint, such as junctions and
                    // symbolic links, are not entered. This keeps the walk from following links
                    // into other trees or back into itself.
                    if (!((dir.Attributes).ToString().Contains(FileAttributes.ReparsePoint.ToString()))) //this is to get the getfilessytem details on  the exception "Access denied" files and folders.
                    {
                        // After its first full scan, a folder whose exact directory path is
                        // already in the UserSelectedFolders table is not recorded again, but its
                        // files and subfolders are still visited, so new ones are found.
                        bool doNotAdd = false;
                        if (selected == true)
                        {
                            if (Program.stopAnalyzeFlag == true) return; // if user tries to cancel the file scanning

                            MusicSystem myMusic = new MusicSystem();
                            // On a rescan, the UserSelectedFolders list is read from the database
                            // again for each directory visited.
                            DataSet ds = myMusic.GetUserSelectedFolders();
                            DataRow[] dr = null;

                            if (ds != null)
                            {
                                if (ds.Tables.Count > 0)
                                {
                                    // Apostrophes are handled as in the watcher handlers, so the
                                    // Path filter literal stays intact.
                                    if (dir.FullName.Contains("'"))
                                    {
                                        UtilityFunctions functions = new UtilityFunctions();
                                        string specialDirectory = functions.SpecialCharChk(dir.FullName);
                                        dr = ds.Tables[0].Select("Path='" + specialDirectory.Replace("\\\\", "\\") + "'");
                                    }
                                    else
                                        dr = ds.Tables[0].Select("Path='" + dir.FullName.Replace("\\\\", "\\") + "'");
                                }
                            }
                            if (dr.Length > 0) //if it exists on db 
                            {
                                foreach (DataRow row in dr)
                                {
                                    doNotAdd = true;
                                }
                            }

                        }

                        // Every directory that reaches this point and is not yet recorded is
                        // recorded in UserSelectedFolders with offset "-22".
                        SelectedFolders obj = new SelectedFolders();
                        obj.DocType = "UserSelectedFolders";
                        obj.Offset = "-22";
                        if (!doNotAdd)	//avoid storing already present "user selected folder" on db 
                            obj.InsertData(dir.Name, dir.FullName);


                        //iterate though all the files and directories in startup dir 
                        FileSystemInfo[] fileOrDirEntries = dir.GetFileSystemInfos();

                        //iterate the directory entries 
                        foreach (FileSystemInfo fsi in fileOrDirEntries)
                        {
                            // Checked before each entry so a cancel takes effect within a large
                            // folder.
                            if (Program.stopAnalyzeFlag == true) return; // if user tries to cancel the file scanning

                            if (fsi is System.IO.FileInfo)
                            {
                                FileInfo browseSelectedFile = (FileInfo)fsi;
                                long length = browseSelectedFile.Length;
                                // 15728640 bytes is 15 × 1024 × 1024. The extension test ignores
                                // case, and .wma files accepted by GetTracks are not taken here.
                                if (((browseSelectedFile.Extension.ToLower() == ".mp3" && length < 15728640) || browseSelectedFile.Extension.ToLower() == ".m4a")) // accept the file if it is an mp3 under 15 MB or an m4a
                                {
                                    if (Program.AddNewFile(browseSelectedFile.FullName) == true)
                                    {
                                        // The inner try keeps a failure to add one file from
                                        // abandoning the rest of the folder.
                                        try
                                        {
                                            fileAdded = true;
                                            Program._files.Add(browseSelectedFile.FullName); // file path added to program.cs object
                                            
                                            //Recording files added from browse folder
                                            char[] splitChar = { '\\' };
                                            string[] filenamesplit = browseSelectedFile.FullName.Split(splitChar);
                                            // Program.FileName ends up holding the file name of
                                            // the last file accepted anywhere in the walk.
                                            Program.FileName = filenamesplit[filenamesplit.Length - 1].ToString();
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Log("Program._files.count=" + Program._files.Count + ":error=" + ex.Message);
                                        }

                                    }
                                }
                            }
                            else
                            {
                                if (fsi is System.IO.DirectoryInfo)
                                {
                                    // The recursion passes the same selected flag down, so on a
                                    // rescan a subfolder not yet in UserSelectedFolders is recorded.
                                    // The same system-folder name filter applies at every depth.
                                    IterateFiles((DirectoryInfo)fsi, selected); //recursive call 
                                }
                            }

                        }
                        if (Program.stopAnalyzeFlag == true) return; // if user tries to cancel the file scanning
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is not rethrown, so the parent's loop continues with its next
                // entry.
                Logger.Log("\n ***************************************** Error in IterateFiles **************************\n");
                Logger.Log("\n" + dir.Name + "\n Details=" + exc.ToString() + "\n");
                Logger.Log("\n ***************************************** Error in IterateFiles **************************\n");
            }
        }

        #endregion



        #region GetValueFromSearchResource Function(string ResourceName, string DefaultMessage) 

        /// <summary>
        /// Getting the value present in  the desktoptextResource file.
        /// </summary>
        public string GetValueFromSearchResource(string ResourceName, string DefaultMessage)
        {
            // The same lookup as GetValueFromResource, but from TaggOffline.MusicalSearch, with no
            // newline conversion and with errors discarded silently.
            string msg = DefaultMessage;
            try
            {

                Assembly myAssembly = this.GetType().Assembly;

                // Changes the calling thread's UI culture as a side effect, exactly as
                // GetValueFromResource does.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

                ResourceManager rm = new ResourceManager("TaggOffline.MusicalSearch", myAssembly);

                msg = rm.GetString(ResourceName);
                if (msg == null || msg == "") msg = DefaultMessage;
            }
            catch (Exception ex)
            {

            }
            return msg;
        }
        #endregion
        #endregion

    }
}
