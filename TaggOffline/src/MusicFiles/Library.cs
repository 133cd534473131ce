/*
 * Builds the in-memory music library from tags that were read earlier, and sorts each song into
 * the main or the temporary dataset held on Program. Create walks the given paths and hands each
 * tag to ReadMetaTag. ReadMetaTag maps the tag genre through the genre table and fills in a
 * missing tempo, then UpdateMusicLibrary or UpdateTempMusicLibrary copies the row in, and Create
 * saves both datasets through MusicSystem. ProcessTemporaryMusicDatabase later revisits temporary
 * rows, filling tempo, artist and genre from fingerprint and tag lookups, and moves matches into
 * the main library and database. The ellelia_genre field carries the matched category from the
 * lookup to whichever Update or Save method runs next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using ID3.MP3ID3TAG;
using MP3Class;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Net.NetworkInformation;
using System.Management;
using TaggOffline.Common;
using TaggOffline.BPM;
using TaggOffline.Api;
using TaggOffline.BusinessFacade;
namespace TaggOffline.MusicFiles
{
    public class Library
    {
        private string musicLibrayXmlPath = Application.StartupPath + "/MusicFiles.xml";//musiclibrary
        private string tempMusicLibrayXmlPath = Application.StartupPath + "/MusicFilesTemp.xml";
        private UtilityFunctions util = new UtilityFunctions();
        private MusicSystem oMusic = new MusicSystem();
        private WorkoutInfo oWorkoutInfo = new WorkoutInfo();
        /// <summary>
        /// Created by Create, and lazily by the BPM steps when still null, then reused for every
        /// later song handled by this Library instance.
        /// </summary>
        private BPMUtilWraper BPMUti = null;
        /// <summary>
        /// Category mapped from the current song's genre. It is set from checkInMusicalGenreTab
        /// results and read by the Update and Save methods, so it must be assigned before them and
        /// cleared between songs.
        /// </summary>
        private string ellelia_genre;
        /// <summary>
        /// Cached genre mapping table. Create reloads it on every run, and checkInMusicalGenreTab
        /// loads it on first use if it is still null.
        /// </summary>
        private DataSet dsMusicGenreTab;

        /// <summary>
        /// Analyzes the given paths in order, then writes both datasets to the database. Each song
        /// is wrapped in its own try, so one bad file does not stop the rest, and exceptions from a
        /// single song are dropped without logging. Program.FileName names the song being analyzed
        /// while the loop runs.
        /// </summary>
        public void Create(string[] fileArray)
        {
            try
            {
                // A fresh wrapper is made on every run and replaces any earlier one, so
                // ReadMetaTag never has to build it during Create.
                BPMUti = new BPMUtilWraper(); 
                // Tags must already be loaded into Program._Tags. The result has one slot per
                // path, in the same order, and Create skips null slots.
                ID3Info[] tagInfos = GetFromPaths(fileArray);
                dsMusicGenreTab = new DataSet();
                dsMusicGenreTab = oMusic.GetMusicalGenreTab();
                Logger.Log("*************************************************\n");
                Logger.Log("Analyzing starts.....\n \n fileArray=" + fileArray.Length + "\n"); 
                foreach (ID3Info oTagInfo in tagInfos)
                {
                    // When the stop flag is set the loop breaks, but the datasets are still saved
                    // below, so the songs analyzed so far persist.
                    if (Program.stopAnalyzeFlag == false)
                    {
                        DateTime dt = DateTime.Now;
                    // A logout returns at once and skips both saves below, so the analysis done so
                    // far stays only in the in-memory datasets.
                    if (Program.IsLogged == false) { return; }
                    if (oTagInfo != null)
                    {
                        try
                        {
                            Program.FileName = oTagInfo.FilePath;
                            string type = Getmp3Type(oTagInfo.FilePath);
                            ReadMetaTag(oTagInfo, type);
                        }
                        catch (Exception) { }
                    }
                    // Step advances for every entry, null tags included, so on a full run it
                    // reaches fileArray.Length.
                    Program.IsIncr = true;
                    Program.Step++;
                }

                else
                {
                    break;
                }
                }
                Logger.Log("Analyzing ends...../n");
                Logger.Log("*****************************************************\n");
                Logger.Log("....................................\n");
                Logger.Log("UpdateMusiclibrary (DB)");
                Logger.Log("starttime = " + DateTime.Now + " \n");
                DateTime st = DateTime.Now;
                // The main dataset is saved before the temporary one, and each save is timed only
                // for the log.
                oMusic.UpdateMusicData(Program.dsMusicLibrary);
                Logger.Log("endtime = " + DateTime.Now + " \n");
                DateTime en = DateTime.Now;
                Logger.Log("Time taken = " + (en - st) + " \n");

                Logger.Log("....................................\n");
                Logger.Log("UpdateTempMusiclibrary(DB)");
                Logger.Log("starttime = " + DateTime.Now + " \n");
                st = DateTime.Now;
                oMusic.UpdateTempMusicData(Program.dsTempMusicLibrary);
                Logger.Log("endtime = " + DateTime.Now + " \n");
                en = DateTime.Now;
                Logger.Log("Time taken = " + (en - st) + " \n");
            }
            catch (Exception ex)
            {
                // An exception outside a single song's try, for example from loading the genre
                // table, ends the whole run before the saves.
                Logger.Log("\n Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// Looks up each path in Program._Tags and casts the entry to ID3Info. If a lookup throws,
        /// the error is logged and the array is returned as filled so far, with null in the
        /// remaining slots. A null Paths gives a null result.
        /// </summary>
        private ID3Info[] GetFromPaths(string[] Paths)
        {
            ID3Info[] tagInfos = null;
            try
            {
                tagInfos = new ID3Info[Paths.Length];
                for (int i = 0; i < Paths.Length; i++)
                    tagInfos[i] = (ID3Info)Program._Tags[Paths[i]];
            }
            catch (System.Exception ex)
            {
                Logger.Log("\n Error:" + ex.ToString());
            }
            return tagInfos;
        }

        /// <summary>
        /// Handles only the first row of the metaTag table, because the loop returns during its
        /// first pass; with no rows the method returns null. The row goes to the main library when
        /// it has a mapped category and a tempo, and to the temporary library otherwise. Any
        /// exception is logged and null is returned.
        /// </summary>
        public DataRow ReadMetaTag(ID3Info tagInfo, string Type)
        {
            try
            {
                string genre = "";
                bool FindInEllelia = false;
                TagReader tagreader = new TagReader();
              
                Logger.Log("...................." + tagInfo.FilePath + ".........................\n");
                //###### ReadID3TAGInfo ######//
                Logger.Log("ReadID3TagInfo starts.....");
                Logger.Log("starttime = " + DateTime.Now + " \n");
                DateTime st = DateTime.Now;
                // The start and end times around each step only feed the log and do not affect the
                // result.
                DataRow[] rows = tagreader.GetTagInfo(tagInfo, Type).Tables["metaTag"].Select();
                Logger.Log("endtime = " + DateTime.Now + " \n");
                DateTime en = DateTime.Now;
                Logger.Log("Time taken = " + (en - st) + " \n");
                Logger.Log("ReadID3TagInfo ends.....");
                foreach (DataRow dr in rows)
                {
                    // After a logout the first row is returned untouched and is added to neither
                    // library.
                    if (Program.IsLogged == false) { return dr; }
                    // Empty genres, and "blues" or "other" in any case, skip the mapping and BPM
                    // steps, so FindInEllelia stays false and the song lands in the temporary
                    // library.
                    if ((dr["Genre"].ToString() != "" && dr["Genre"].ToString().ToLower() != "blues") && dr["Genre"].ToString().ToLower() != "other")
                    {
                        genre = dr["Genre"].ToString();
                        if ((genre.Contains("/") == true))
                        {
                            // Only the text before the first slash is looked up, so "Rock/Pop" is
                            // matched as "Rock".
                            genre = genre.Split('/')[0];
                        }
                        ellelia_genre = checkInMusicalGenreTab(genre);
                        // A category of "save no use" counts as no match, which keeps the song in
                        // the temporary library with whatever BPM the tag had.
                        if (ellelia_genre != "" && ellelia_genre.ToLower() != "save no use")
                        {
                            //###### GetBPM ######//
                            if (dr["BPM"].ToString() == "" || dr["BPM"].ToString() == "0")
                            {
                                Logger.Log("GetBPMValue if bpm not avialble in id3tag...");
                                Logger.Log("starttime = " + DateTime.Now + " \n");
                                Logger.Log("FileName = " + tagInfo.FilePath + " \n");
                                st = DateTime.Now;
                                // A tempo is computed only when the tag has none or has "0"; any
                                // other tag value is kept as it is and marks the song found.
                                float bpm = 0;
                                // The wrapper can still be null when ReadMetaTag is called
                                // directly instead of through Create.
                                if (BPMUti == null){BPMUti = new BPMUtilWraper();}
                                // The comparison is case-sensitive on the file name; any other
                                // name, including other formats, is passed straight to the BPM
                                // wrapper.
                                if (tagInfo.FileName.EndsWith(".m4a"))
                                { 
                                    try
                                    {
                                        FaadWrapper decoder = new FaadWrapper();
                                        if (File.Exists(tagInfo.FilePath) == true)
                                        {
                                            // The tempo is read from a .wav at the source path
                                            // with its extension swapped, so C:\Music\a.m4a gives
                                            // C:\Music\a.wav, and only if that file exists. The
                                            // .wav is deleted afterwards. A decode failure is
                                            // logged and leaves bpm at 0.
                                            decoder.ConvertFAADToWave(tagInfo.FilePath); 
                                            if (File.Exists(tagInfo.FilePath.Substring(0, tagInfo.FilePath.LastIndexOf('.')) + ".wav") == true)
                                                bpm = BPMUti.GetBPMValue(tagInfo.FilePath.Substring(0, tagInfo.FilePath.LastIndexOf('.')) + ".wav");
                                            Logger.Log("\nbpm=" + bpm + " \n");
                                            if (File.Exists(tagInfo.FilePath.Substring(0, tagInfo.FilePath.LastIndexOf('.')) + ".wav") == true)
                                                File.Delete(tagInfo.FilePath.Substring(0, tagInfo.FilePath.LastIndexOf('.')) + ".wav"); 
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log("\n Error:" + ex.ToString());
                                    }
 
                                }
                                else bpm = BPMUti.GetBPMValue(tagInfo.FilePath);
                                Logger.Log("endtime = " + DateTime.Now + " \n");
                                en = DateTime.Now;
                                Logger.Log("Time taken = " + (en - st) + " \n");
                                Logger.Log("BPM calculation ends...:" + bpm + "\n");
                                // A zero or negative result stores "0", so the song goes to the
                                // temporary library, where ProcessTemporaryMusicDatabase tries the
                                // tempo again.
                                if (bpm > 0)
                                {
                                    dr["BPM"] = bpm.ToString();
                                    FindInEllelia = true;

                                    Logger.Log("Time taken = " + (en - st) + " \n");
                                    Logger.Log("BPM updation ends.\n");

                                }
                                else
                                    dr["BPM"] = "0";
                            }
                            else
                                FindInEllelia = true;
                        }
                    }
                    // The row from the tag reader is passed on, and the Update methods copy its
                    // fields into rows of their own datasets.
                    if (FindInEllelia == true)
                    {
                        musicLibrayXmlPath = Application.StartupPath + "/MusicFiles.xml";

                        //####### Add as xml  ######//
                        Logger.Log("Add this song to musicdataset if genre and  bpm exists.\n");
                        Logger.Log("starttime = " + DateTime.Now + " \n");
                        st = DateTime.Now;
                        // Rows already marked Deleted are not copied, since reading their fields
                        // would throw.
                        if (dr.RowState != DataRowState.Deleted)
                            UpdateMusicLibrary(dr);
                        Logger.Log("endtime = " + DateTime.Now + " \n");
                        en = DateTime.Now;
                        Logger.Log("Time taken = " + (en - st) + " \n");
                        Logger.Log("Added to musicdataset.\n");
                    }
                    else
                    {
                        //####### Add as tempxml  ######//
                        Logger.Log("Add this song to musicTempdataset if genre or  bpm not exists.\n");
                        st = DateTime.Now;
                        if (dr.RowState != DataRowState.Deleted)
                            UpdateTempMusicLibrary(dr);
                        Logger.Log("endtime = " + DateTime.Now + " \n");
                        en = DateTime.Now;
                        Logger.Log("Time taken = " + (en - st) + " \n");
                        Logger.Log("Added to musicTempdataset.\n");

                    }
                    // ellelia_genre is a field shared with the Update methods, so it is cleared
                    // here to keep a match from carrying over to the next song.
                    ellelia_genre = "";
                    FindInEllelia = false;
                    return dr;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("\n Error:" + ex.ToString());
            }
            return null;

        }
        /// <summary>
        /// Inserts or updates the song in Program.dsTempMusicLibrary, keyed by FilePath. A row with
        /// that path is overwritten in place; otherwise a new row is built and added at the end.
        /// Errors are logged and the dataset keeps whatever was written before the failure.
        /// </summary>
        private void UpdateTempMusicLibrary(DataRow drMusicWithGenre)
        {
            try
            {
                DataRow[] rows = null;
                string FilePath = "";
                // Paths containing a quote go through SpecialCharChk before they are embedded in
                // the Select filter string.
                if (drMusicWithGenre["FilePath"].ToString().Contains("'") == true)
                {
                    UtilityFunctions utilFunctions = new UtilityFunctions();
                    FilePath = utilFunctions.SpecialCharChk(drMusicWithGenre["FilePath"].ToString());
                    rows = Program.dsTempMusicLibrary.Tables[0].Select("FilePath='" + FilePath + "'");
                }
                else
                    rows = Program.dsTempMusicLibrary.Tables[0].Select("FilePath='" + drMusicWithGenre["FilePath"].ToString() + "'");
                dsMusicLib.MusicLibRow dr = null;
                if (rows.Length > 0)
                {
                    dr = (dsMusicLib.MusicLibRow)rows[0];
                    dr.Active = true;
                }
                else
                {
                    dr = Program.dsTempMusicLibrary.MusicLib.NewMusicLibRow();
                }
                if (dr != null)
                {
                    // BPM is cleaned first; an empty result leaves the row's BPM column unchanged
                    // instead of failing the conversion.
                    string BPM = UtilityFunctions.CleanString(Convert.ToString(drMusicWithGenre["BPM"]));

                    dr["Artist"] = drMusicWithGenre["Artist"].ToString();
                    dr["Album"] = drMusicWithGenre["Album"].ToString();
                    dr["TrackNo"] = drMusicWithGenre["TrackNo"].ToString();
                    dr["Title"] = drMusicWithGenre["Title"].ToString();
                    dr["Genre"] = drMusicWithGenre["Genre"].ToString();

                    string LC = CultureInfo.CurrentCulture.Name;
                    if (BPM != "")
                    {
                        if (LC == "fr-FR")
                            dr["BPM"] = Convert.ToDouble(BPM.Replace('.', ','));
                        else
                            dr["BPM"] = Convert.ToDouble(BPM);
                    }
                    dr["FileName"] = drMusicWithGenre["FileName"].ToString();
                    dr["FilePath"] = drMusicWithGenre["FilePath"].ToString();
                    dr["Duration"] = drMusicWithGenre["Duration"].ToString();
                    // A source row without a Selected column throws on the lookup, and the copy
                    // then gets "false".
                    try
                    {
                        dr["Selected"] = drMusicWithGenre["Selected"].ToString();
                    }
                    catch (System.Exception)
                    {
                        dr["Selected"] = "false";
                    }

                    // The category comes from the shared field, not from the source row's
                    // ElleliaGenre column.
                    dr["ElleliaGenre"] = ellelia_genre;
                    // The stored row ends with Active "false" and Usage "1", whether it was new or
                    // already present.
                    dr["Active"] = "false";
                    dr["Usage"] = "1"; //Count
                    // Only a newly built row is detached; an existing row is already in the table
                    // and was edited in place.
                    if (dr.RowState == DataRowState.Detached)
                        Program.dsTempMusicLibrary.MusicLib.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("\n Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// Performs the same insert-or-update as UpdateTempMusicLibrary, but against
        /// Program.dsMusicLibrary. It does nothing after a logout and always resets Selected to
        /// "false".
        /// </summary>
        public void UpdateMusicLibrary(DataRow drMusicWithGenre)
        {
            try
            {
                if (Program.IsLogged == false)
                    return;
                string FilePath = "";
                if (drMusicWithGenre["FilePath"].ToString().Contains("'") == true)
                {
                    UtilityFunctions utilFunctions = new UtilityFunctions();
                    FilePath = utilFunctions.SpecialCharChk(drMusicWithGenre["FilePath"].ToString());
                }
                else
                    FilePath = drMusicWithGenre["FilePath"].ToString();

                // The filter runs on the typed MusicLib table; paths without a quote are used as
                // they are.
                DataRow[] rows = Program.dsMusicLibrary.MusicLib.Select("FilePath='" + FilePath + "'");
                dsMusicLib.MusicLibRow dr = null;
                if (rows.Length > 0)
                {
                    dr = (dsMusicLib.MusicLibRow)rows[0];
                    dr.Active = true;
                }
                else
                {
                    dr = Program.dsMusicLibrary.MusicLib.NewMusicLibRow();
                }
                if (dr != null)
                {
                    string BPM = UtilityFunctions.CleanString(Convert.ToString(drMusicWithGenre["BPM"]));
                    dr["Artist"] = drMusicWithGenre["Artist"].ToString();
                    dr["Album"] = drMusicWithGenre["Album"].ToString();
                    dr["TrackNo"] = drMusicWithGenre["TrackNo"].ToString();
                    dr["Title"] = drMusicWithGenre["Title"].ToString();
                    dr["Genre"] = drMusicWithGenre["Genre"].ToString();

                    if (CultureInfo.CurrentCulture.Name == "fr-FR")
                        dr["BPM"] = Convert.ToDouble(BPM.Replace('.', ','));
                    else
                        dr["BPM"] = Convert.ToDouble(BPM);

                    dr["FileName"] = drMusicWithGenre["FileName"].ToString();
                    dr["FilePath"] = drMusicWithGenre["FilePath"].ToString();
                    dr["Duration"] = drMusicWithGenre["Duration"].ToString();
                    dr["Selected"] = "false";
                    // The category comes from the shared ellelia_genre field, so callers must set
                    // it before calling this method.
                    dr["ElleliaGenre"] = ellelia_genre;
                    dr["Active"] = "false";
                    dr["Usage"] = "1";
                    if (dr.RowState == DataRowState.Detached)
                        Program.dsMusicLibrary.MusicLib.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("\n Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// Maps a tag genre to its category with a case-insensitive lookup on genre_name. Returns
        /// the first match's ellelia_genre, or an empty string when nothing matches or the lookup
        /// throws.
        /// </summary>
        private string checkInMusicalGenreTab(string Genere)
        {
            try
            {
                DataRow[] rows;
                if (dsMusicGenreTab == null)
                    dsMusicGenreTab = oMusic.GetMusicalGenreTab();
                dsMusicGenreTab.CaseSensitive = false;
                // Quotes are doubled for the filter syntax, so Rock 'n' Roll is searched as Rock
                // ''n'' Roll; a null genre is searched as an empty string.
                rows = dsMusicGenreTab.Tables[0].Select("genre_name='" + (Genere ?? "").Replace("'", "''") + "'");
                foreach (DataRow dr in rows)
                {
                    return dr["ellelia_genre"].ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("\n Error:" + ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// Makes a second pass over temporary rows whose Selected is "false". For each row it fills
        /// a missing tempo. When the tempo is positive, it fills missing artist data by fingerprint
        /// (online only) and asks for top tags. The first tag that maps to a category, with a tempo
        /// present, saves the song to the database and the main library and removes it from the
        /// temporary store. Returns false when logged out or stopped, otherwise true, even after a
        /// logged error.
        /// </summary>
        public bool ProcessTemporaryMusicDatabase()
        {
            bool sortlSts = false;
            bool anydata = false;
            string album = "";
            string artist = "";
            string genre = "";
            string type = "";
            // Scratch folder under the user's Personal folder for MP3 copies made for
            // fingerprinting. It is deleted with its contents after the loop.
            string webDIr = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\Ellelia\\temp\\";
            if (Program.IsLogged == false)
                return false;
            else
            {
                try
                {
                    DataRow[] TempdrwithoutGenre;
                    // Each visited row gets Selected set to true below, which marks it as handled
                    // in the dataset.
                    TempdrwithoutGenre = Program.dsTempMusicLibrary.Tables[0].Select("Selected='false'");
                    bool found = false;
                    bool connect = false;
                    // Connectivity is checked once for the whole pass, not once per song.
                    connect = util.IsInternetAvailable();

                    Program.TempMusicCount = TempdrwithoutGenre.Length;
                    // Progress fields are reset only when there is work, and Step then counts rows
                    // from zero.
                    if (Program.TempMusicCount > 0)
                    {
                        Program.StatusText = GetValueFromResource("msgTempProcess", "Processing music files which doesn't have genre");
                        Program.Step = 0;
                        Program.Status = "TD";
                        Program.IsDone = false;
                        Logger.Log("*************************************************\n");
                        Logger.Log("Processing temp musiclibrary starts.......\n");
                    }
                    foreach (DataRow currdr in TempdrwithoutGenre)
                    {

                        //if stop analyse flag is true return false

                        if (Program.stopAnalyzeFlag == true)
                            return false;

                        // Rows already marked "save no use" are skipped entirely and do not
                        // advance Step.
                        if (currdr["ElleliaGenre"].ToString() == "save no use")
                        {
                        }
                        else
                        {
                            type = Getmp3Type(currdr["FilePath"].ToString());
                            if (Program.IsLogged == false) { return false; }
                            try
                            {
                                // The tag is looked up by path and is used only for the M4A decode
                                // path.
                                ID3Info tagInfo = (ID3Info)Program._Tags[(currdr["FilePath"].ToString())];  //get tag details from hashtable
                                // Any stored tempo below 1, including 0, triggers a new
                                // calculation. BPM must parse as a float in the current culture,
                                // or the row falls through to the per-row catch.
                                float bpm = 0;
                                Logger.Log("......................" + currdr["FilePath"].ToString() + ".......................\n");
                                //###### GetBPM ######//
                                if (float.Parse(currdr["BPM"].ToString()) < 1)
                                {
                                    Logger.Log("If bpm not exists calculate bpm");
                                    DateTime st = DateTime.Now;
                                    Logger.Log("starttime=" + DateTime.Now);
                                    if (BPMUti == null){BPMUti = new BPMUtilWraper();}
                                    if (currdr["FilePath"].ToString().EndsWith(".m4a"))
                                    {
                                        FaadWrapper decoder = new FaadWrapper();  
                                        // The decoded .wav is kept here because the fingerprint
                                        // step below may convert it to MP3; later steps delete it.
                                        decoder.ConvertFAADToWave(tagInfo.FilePath);
                                        bpm = BPMUti.GetBPMValue(currdr["FilePath"].ToString().Substring(0, currdr["FilePath"].ToString().LastIndexOf('.')) + ".wav");
                                        
                                    }
                                    else
                                        bpm = BPMUti.GetBPMValue(currdr["FilePath"].ToString());
                                    Logger.Log("endtime=" + DateTime.Now);
                                    DateTime en = DateTime.Now;
                                    Logger.Log("Time Taken=" + (en - st));
                                    if (bpm > 0)
                                    {
                                        currdr["BPM"] = bpm.ToString();
                                        Logger.Log("update bpm in id3tag..");
                                        st = DateTime.Now;
                                        Logger.Log("starttime=" + DateTime.Now);
                                        Logger.Log("endtime=" + DateTime.Now);
                                        en = DateTime.Now;
                                        Logger.Log("Time Taken=" + (en - st));

                                    }

                                }
                                // anydata makes the temporary dataset save after the loop, and
                                // Selected true marks this row as handled.
                                anydata = true;
                                currdr["Selected"] = true;
                                Program.FileName = currdr["FileName"].ToString();
                                genre = currdr["Genre"].ToString();
                                //###### Fingerprint & last fm api ######//
                                if (float.Parse(currdr["BPM"].ToString()) > 0)
                                {
                                    // Fingerprinting runs only when artist or album is empty and
                                    // the machine was online at the start. When both are present,
                                    // the lookup below uses Artist and takes the Title column as
                                    // the album.
                                    if ((currdr["Artist"].ToString() == "") == true || (currdr["Album"].ToString() == "") == true)
                                    {
                                        if (connect == true)
                                        {
                                            Logger.Log("GetArtitst(fingerprint) if meta tag doesnot contain artist info");
                                            DateTime st = DateTime.Now;
                                            Logger.Log("starttime=" + DateTime.Now);                                            
                                            if (currdr["Artist"].ToString() == "")
                                            {
                                                if (currdr["FilePath"].ToString().EndsWith(".m4a"))
                                                {
                                                    if (!System.IO.Directory.Exists(webDIr))
                                                        System.IO.Directory.CreateDirectory(webDIr);
                                                    SoxFunctions sox = new SoxFunctions();
                                                    // The .wav decoded earlier is converted to an MP3 in
                                                    // the scratch folder, named after FileName, and that
                                                    // copy is what gets fingerprinted.
                                                    sox.ConvertToMp3(currdr["FilePath"].ToString().Substring(0, currdr["FilePath"].ToString().LastIndexOf('.')) + ".wav", webDIr + currdr["FileName"] + ".mp3");
                                                   
                                                    artist = util.GetArtitst(webDIr + currdr["FileName"] + ".mp3");

                                                    try
                                                    {
                                                        // Cleanup failures are ignored, so the fingerprint
                                                        // result is kept even if a file cannot be deleted.
                                                        if (File.Exists(webDIr + currdr["FileName"] + ".mp3") == true)
                                                            File.Delete(webDIr + currdr["FileName"] + ".mp3");
                                                        if (File.Exists(currdr["FilePath"].ToString().Substring(0, currdr["FilePath"].ToString().LastIndexOf('.')) + ".wav") == true)
                                                            File.Delete(currdr["FilePath"].ToString().Substring(0, currdr["FilePath"].ToString().LastIndexOf('.')) + ".wav");
                                                    }
                                                    catch (Exception) { }
                                                }
                                                else
                                                   artist = util.GetArtitst(currdr["FilePath"].ToString());
                                                // The fingerprint result is split on colons. The
                                                // first part becomes Artist, and the second is
                                                // written to Title and used as the album for the tag
                                                // lookup, so "X:Y" gives artist X and album Y. A
                                                // result without a colon has no second part and
                                                // throws into the per-row catch.
                                                if (artist != "")
                                                {
                                                    string[] arr = artist.Split(':');
                                                    if (arr[0] != null)
                                                        artist = arr[0].ToString();
                                                    if (arr[1] != null)
                                                        album = arr[1].ToString();
                                                    currdr["Artist"] = artist;
                                                    currdr["Title"] = album;
                                                }
                                            }
                                            else
                                            {
                                                // Only the album was missing, so the existing Artist
                                                // and Title are reused for the tag lookup.
                                                artist = currdr["Artist"].ToString();
                                                album = currdr["Title"].ToString();
                                            }
                                            Logger.Log("endtime=" + DateTime.Now);
                                            DateTime en = DateTime.Now;
                                            Logger.Log("Time Taken=" + (en - st));
                                        }                                        
                                    }
                                    else
                                    {
                                        artist = currdr["Artist"].ToString();
                                        album = currdr["Title"].ToString();
                                    }
                                    // The decoded .wav is removed before the tag lookup, whether
                                    // or not fingerprinting used it.
                                    if (currdr["FilePath"].ToString().EndsWith(".m4a") && System.IO.File.Exists(currdr["FilePath"].ToString().Substring(0, currdr["FilePath"].ToString().LastIndexOf('.')) + ".wav") == true)
                                        File.Delete(currdr["FilePath"].ToString().Substring(0, currdr["FilePath"].ToString().LastIndexOf('.')) + ".wav");
                                    // Without an artist the tag lookup is skipped and found is set
                                    // to false, so the row stays in the temporary library.
                                    if (artist != "")
                                    {
                                        Logger.Log("GetTopTag(last fm api)....");
                                        DateTime st = DateTime.Now;
                                        Logger.Log("starttime=" + DateTime.Now);
                                        List<string> GenreList = util.GetTopTag(artist, album);
                                        Logger.Log("endtime=" + DateTime.Now);
                                        DateTime en = DateTime.Now;
                                        Logger.Log("Time Taken=" + (en - st));
                                        // Tags are tried in list order. Empty tags and tags mapped
                                        // to "test" are skipped, and Genre and ElleliaGenre are
                                        // overwritten by each later match until the loop breaks.
                                        if (GenreList != null)
                                        {
                                            int matchedrcd = 0;
                                            foreach (string value in GenreList)
                                            {
                                                if (Program.IsLogged == false) { return false; }
                                                genre = value;
                                                if (genre != "")
                                                {
                                                    ellelia_genre = checkInMusicalGenreTab(genre);
                                                    if (ellelia_genre.ToLower() == "test")
                                                        continue;

                                                    if (ellelia_genre != "" && ellelia_genre.ToLower() != "test")
                                                    {
                                                        matchedrcd++;
                                                        currdr["Genre"] = genre;
                                                        currdr["ElleliaGenre"] = ellelia_genre;
                                                        // A tempo above 0 but below 1, such as 0.5, passes
                                                        // the outer check and is computed again here. A
                                                        // positive result marks the row found without
                                                        // calling SaveData.
                                                        if (float.Parse(currdr["BPM"].ToString()) < 1)
                                                        {
                                                            bpm = BPMUti.GetBPMValue(currdr["FilePath"].ToString());
                                                            if (bpm > 0)
                                                            {
                                                                currdr["BPM"] = bpm.ToString();
                                                                found = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Logger.Log("save to db....");
                                                            st = DateTime.Now;
                                                            Logger.Log("starttime=" + DateTime.Now);
                                                            // A matching tag with a tempo is written to the
                                                            // database right away and added to the main library.
                                                            // The loop stops at the first such match, so the row
                                                            // is saved once.
                                                            SaveData(currdr);
                                                            found = true;
                                                            // ellelia_genre still holds this tag's category,
                                                            // which UpdateMusicLibrary copies into the main row.
                                                            if (currdr.RowState != DataRowState.Deleted)
                                                                UpdateMusicLibrary(currdr);
                                                            Logger.Log("endtime=" + DateTime.Now);
                                                            en = DateTime.Now;
                                                            Logger.Log("Time Taken=" + (en - st));
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    else
                                    {
                                        found = false;
                                    }
                                    // A found row is deleted by path from the temporary data in
                                    // the database and marked Deleted in the dataset. The later
                                    // steps check RowState and leave it alone.
                                    if (found == true)
                                    {
                                        oMusic.DeleteTempMusicData(currdr["FilePath"].ToString());
                                        currdr.Delete();
                                    }
                                } // if (float.Parse(currdr["BPM"].ToString()) > 0)                          


                                // Rows still present get any leftover .wav removed, for example
                                // when the tempo was computed but fingerprinting was skipped.
                                if (currdr.RowState != DataRowState.Deleted)
                                {
                                    if (currdr["FilePath"].ToString().EndsWith(".m4a"))
                                    {
                                        if (File.Exists(currdr["FilePath"].ToString().Substring(0, currdr["FilePath"].ToString().LastIndexOf('.')) + ".wav") == true)
                                            File.Delete(currdr["FilePath"].ToString().Substring(0, currdr["FilePath"].ToString().LastIndexOf('.')) + ".wav");
                                    }
                                }
                                // The row is passed back into UpdateTempMusicLibrary, which finds
                                // it by FilePath and rewrites its fields, keeping Selected true
                                // and taking ElleliaGenre from the shared field.
                                if (currdr.RowState != DataRowState.Deleted)
                                    UpdateTempMusicLibrary(currdr);
                                tagInfo = null;
                                // Per-song state is reset so that the next row starts with no
                                // category, no found flag and no genre.
                                ellelia_genre = "";
                                found = false;
                                Program.IsIncr = true;
                                Program.Step++;
                                genre = "";

                            }
                            catch (Exception)
                            {
                                // A failing row still advances progress. Its Selected flag and any
                                // fields changed before the failure remain in the dataset.
                                Program.IsIncr = true;
                                Program.Step++;
                            }
                        } //if (currdr["ElleliaGenre"].ToString() == "save no use")
                    }  //THE END OF FOR STMT.                    

                    try
                    {
                        // Errors while removing the scratch folder are ignored.
                        if (Directory.Exists(webDIr) == true)
                            Directory.Delete(webDIr, true);
                    }
                    catch (Exception ex2)
                    {
                        ex2.ToString();
                    }
                    // The status fields are reset after the loop even when no row was processed.
                    Program.TempMusicCount = 0;
                    Program.IsDone = true;
                    Program.Status = "";

                    //if stop analyse flag is true return false
                    if (Program.stopAnalyzeFlag == true)
                        return false;

                    // The temporary dataset is saved only when at least one row was visited past
                    // the "save no use" check.
                    if (anydata == true)//*****************update db
                        oMusic.UpdateTempMusicData(Program.dsTempMusicLibrary);

                    if (sortlSts == true)
                        oMusic.UpdateMusicData(Program.dsMusicLibrary);
                }
                catch (Exception ex)
                {
                    Logger.Log("\n Error:" + ex.ToString());
                }
                return true;
            }
        }
        /// <summary>
        /// Returns the lower-case extension for .mp3, .m4a or .wma, matched case-insensitively, so
        /// Song.MP3 gives ".mp3"; any other name gives an empty string. A null name throws inside
        /// the try and also gives an empty string.
        /// </summary>
        private string Getmp3Type(string filename)
        {
            try
            {
                if (filename.ToLower().EndsWith(".mp3"))
                    return ".mp3";
                if (filename.ToLower().EndsWith(".m4a"))
                    return ".m4a";
                if (filename.ToLower().EndsWith(".wma"))
                    return ".wma";
            }
            catch (System.Exception)
            { }
            return "";
        }
        /// <summary>
        /// Looks up a localized string in the TaggOffline.MusicDetails resources. It falls back to
        /// DefaultMessage when the entry is missing or empty, or when the lookup throws.
        /// </summary>
        private string GetValueFromResource(string ResourceName, string DefaultMessage)
        {
            string Mesage = DefaultMessage;
            try
            {
                Assembly assembly = this.GetType().Assembly; 
                // This sets the UI culture of the calling thread for all later resource lookups on
                // that thread, not just this one.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture; 
                ResourceManager rm = new ResourceManager("TaggOffline.MusicDetails", assembly);
                Mesage = rm.GetString(ResourceName);
                if (!((Mesage != "") && (Mesage != null)))
                    Mesage = DefaultMessage;
            }
            catch (Exception)
            {
            }
            // A literal backslash followed by n in the text becomes a real line break, so
            // "One\nTwo" stored that way shows as two lines.
            return System.Text.RegularExpressions.Regex.Replace(Mesage, @"\\n", "\n");
        }
        /// <summary>
        /// Inserts the row into the temporary music data through MusicSystem, passing every field
        /// as a string. Selected and WorkoutGenreSelected are always "false". Any error is
        /// swallowed without logging.
        /// </summary>
        public void SaveTempMusicData(DataRow dr)
        {
            try
            {
                string name = dr["FileName"].ToString();
                string artist = dr["Artist"].ToString();
                string album = dr["Album"].ToString();
                string trackno = dr["TrackNo"].ToString();
                string title = dr["Title"].ToString();
                string genre = dr["Genre"].ToString();
                string bpm = dr["BPM"].ToString();
                string path = dr["FilePath"].ToString();
                string duration = dr["Duration"].ToString();
                string Selected = "false";
                // If the row has no ElleliaGenre column, the category falls back to the shared
                // ellelia_genre field.
                string jiwokgen;
                try
                {
                    jiwokgen = dr["ElleliaGenre"].ToString();
                }
                catch (Exception)
                {
                    jiwokgen = ellelia_genre;
                }
                string WorkoutGenreSelected = "false";
                oMusic.InsertTempMusicData(WorkoutGenreSelected, album, artist, bpm, duration, name, path, genre, jiwokgen, Selected, title, trackno);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like SaveTempMusicData but inserts into the main music files with a usage count of
        /// "1". ProcessTemporaryMusicDatabase calls it when a tag maps to a category and the row
        /// already has a tempo. Errors are swallowed without logging.
        /// </summary>
        public void SaveData(DataRow dr)
        {
            try
            {
                string name = dr["FileName"].ToString();
                string artist = dr["Artist"].ToString();
                string album = dr["Album"].ToString();
                string trackno = dr["TrackNo"].ToString();
                string title = dr["Title"].ToString();
                string genre = dr["Genre"].ToString();
                string bpm = dr["BPM"].ToString();
                string path = dr["FilePath"].ToString();
                string duration = dr["Duration"].ToString();
                string Selected = "false";
                string count = "1";
                string jiwokgen;
                try
                {
                    jiwokgen = dr["ElleliaGenre"].ToString();
                }
                catch (Exception)
                {
                    jiwokgen = ellelia_genre;
                }
                string WorkoutGenreSelected = "false";
                oMusic.InsertMusicFiles(count, WorkoutGenreSelected, album, artist, bpm, duration, name, path, genre, jiwokgen, Selected, title, trackno);
            }
            catch (Exception)
            {
            }
        }      
    }
}
