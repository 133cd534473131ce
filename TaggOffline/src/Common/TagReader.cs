/*
 * Turns tag data from MP3 and M4A files into DataSet and DataTable rows, and writes edited MP3
 * text frames back to the file. GetTagInfo builds a single twelve-column MetaTag row for one file,
 * preferring ID3v2 frames and falling back to ID3v1 fields. LoadDataset builds a lighter
 * three-column table over many files, reusing ID3Info objects already held in Program._Tags. Each
 * Update method acts only when the type is ".mp3". It adds one ID3v2 text frame and saves the tag.
 * UpdateArtist, and UpdateTitle for titles under 30 characters, also write the ID3v1 field.
 */
using System;
using System.Text;
using ID3.MP3;
using ID3.ID3v1Frame;
using System.Data;
using System.Globalization;
using ID3.ID3v2Frames.TextFrames;
using ID3.MP3ID3TAG;
using System.IO;
using System.Windows.Forms;


namespace TaggOffline.Common
{
    /// <summary>
    /// Builds tag tables for the grid from ID3 tags (MP3) or FaadWrapper (M4A); the reading methods
    /// swallow their own exceptions, so failures show up only as missing or partial data, while
    /// the Update methods pass a failure (such as a failed save) on to the caller.
    /// </summary>
    public class TagReader
    {
        /// <summary>
        /// Shared helper used here only for the FMOD duration lookup; the genre parsing below
        /// creates its own instance.
        /// </summary>
        UtilityFunctions util = new UtilityFunctions();
        /// <summary>
        /// Returns a DataSet whose MetaTag table holds at most one row. The type comparisons are
        /// exact, so type must be the lowercase extension with its dot; any value other than
        /// ".mp3", ".m4a" or ".wma" leaves the row null and yields an empty table. Exceptions never
        /// leave this method.
        /// </summary>
        public DataSet GetTagInfo(ID3.MP3ID3TAG.ID3Info tagInfo, string type)
        {
            DataSet objetDataSet = null;
            try
            {
                string Title;
                string Artist;
                string Album;
                string Year;
                string Composer;
                string Genre;
                string TrackNo;
                string Lyrics;
                string BPM;
                // Artist is preset because the filter after the branches reads it, and only the
                // MP3 branch assigns it, so that filter can drop MP3 rows alone.
                Artist = "";
                objetDataSet = new DataSet();
                // Tables.Add() creates an unnamed table, so the name is set next; callers can look
                // it up as "MetaTag".
                DataTable _objetDataTable = objetDataSet.Tables.Add();
                _objetDataTable.TableName = "MetaTag";
                _objetDataTable.Columns.Add("Title", typeof(System.String));
                _objetDataTable.Columns.Add("Artist", typeof(System.String));
                _objetDataTable.Columns.Add("Album", typeof(System.String));
                _objetDataTable.Columns.Add("Year", typeof(System.String));
                _objetDataTable.Columns.Add("Composer", typeof(System.String));
                _objetDataTable.Columns.Add("Genre", typeof(System.String));
                _objetDataTable.Columns.Add("TrackNo", typeof(System.String));
                _objetDataTable.Columns.Add("Lyrics", typeof(System.String));
                _objetDataTable.Columns.Add("BPM", typeof(System.String));
                _objetDataTable.Columns.Add("FileName", typeof(System.String));
                _objetDataTable.Columns.Add("FilePath", typeof(System.String));
                _objetDataTable.Columns.Add("Duration", typeof(System.String));
                DataRow objetDataRow = null;
                if (type == ".mp3")
                {
                    // A null tagInfo leaves objetDataRow null; the Rows.Add below then throws
                    // and the outer catch returns the DataSet with an empty table.
                    if (tagInfo != null)
                    {
                        // Any exception thrown while filling this row reaches the outer catch
                        // before Rows.Add, so the table comes back empty rather than partly
                        // filled.
                        objetDataRow = _objetDataTable.NewRow();
                        // Title, Artist, Album and Year use the ID3v1 value only when the ID3v2
                        // frame yields an empty string. Composer, TrackNo, Lyrics and BPM have no
                        // ID3v1 fallback.
                        Title = tagInfo.ID3v2Info.GetTextFrame("TIT2");
                        if (Title == "") Title = tagInfo.ID3v1Info.Title;
                        objetDataRow["Title"] = Title;
                        Artist = tagInfo.ID3v2Info.GetTextFrame("TPE1");
                        if (Artist == "") Artist = tagInfo.ID3v1Info.Artist;
                        objetDataRow["Artist"] = Artist;
                        Album = tagInfo.ID3v2Info.GetTextFrame("TALB");
                        if (Album == "") Album = tagInfo.ID3v1Info.Album;
                        objetDataRow["Album"] = Album;
                        Year = tagInfo.ID3v2Info.GetTextFrame("TYER");
                        if (Year == "") Year = tagInfo.ID3v1Info.Year;
                        objetDataRow["Year"] = Year;
                        Composer = tagInfo.ID3v2Info.GetTextFrame("TCOM");
                        objetDataRow["Composer"] = Composer;
                        Genre = tagInfo.ID3v2Info.GetTextFrame("TCON");
                        // An ID3v1 genre of 255 skips the lookup; any other byte indexes the
                        // GetGenre list directly, e.g. a byte of 17 takes entry 17.
                        if (Genre == "" && tagInfo.ID3v1Info.Genre != 255) Genre = UtilityFunctions.GetGenre()[System.Convert.ToInt32(tagInfo.ID3v1Info.Genre)];
                        int position = 0;
                        UtilityFunctions f = new UtilityFunctions();
                        // The DigitsToNumber result decides the final genre text. An index in
                        // range is replaced by that GetGenre entry. Otherwise, text containing ')'
                        // keeps only what follows the last ')', e.g. "(x)Pop" becomes "Pop". Other
                        // text is kept as it is.
                        position = f.DigitsToNumber(Genre);
                        // The bound 126 limits indexing to the first 126 entries; a negative
                        // result from DigitsToNumber falls through to the parenthesis handling.
                        if (position >= 0 && position < 126)
                        {
                            Genre = UtilityFunctions.GetGenre()[position];
                        }
                        else if (Genre.Contains(")")) Genre = Genre.Substring(Genre.LastIndexOf(')') + 1);

                        objetDataRow["Genre"] = Genre;
                        TrackNo = tagInfo.ID3v2Info.GetTextFrame("TRCK");
                        objetDataRow["TrackNo"] = TrackNo;
                        Lyrics = tagInfo.ID3v2Info.GetTextFrame("USLT");
                        objetDataRow["Lyrics"] = Lyrics;
                        string culture;
                        culture = System.Globalization.CultureInfo.CurrentCulture.Name;
                        // An empty TBPM frame stores "0". Otherwise the decimal separator is
                        // switched to a comma for fr-FR and to a dot for every other culture, e.g.
                        // "120.5" is stored as "120,5" under fr-FR.
                        if (tagInfo.ID3v2Info.GetTextFrame("TBPM") == "") objetDataRow["BPM"] = "0";
                        else
                        {
                            if (culture == "fr-FR") objetDataRow["BPM"] = tagInfo.ID3v2Info.GetTextFrame("TBPM").Replace('.', ',');
                            else objetDataRow["BPM"] = tagInfo.ID3v2Info.GetTextFrame("TBPM").Replace(',', '.');
                        }
                        
                        objetDataRow["FileName"] = tagInfo.FileName;
                        objetDataRow["FilePath"] = tagInfo.FilePath;
                        // Duration is computed from the file on disk, not from the tag. If this
                        // call throws, the row is lost through the outer catch.
                        objetDataRow["Duration"] = util.getDurationUsingFmod(tagInfo.FilePath);
                    }
                }
                if (type == ".m4a")
                {
                    // Unlike the MP3 path, each getter has its own try, so a failing field leaves
                    // only that column empty and the row is still added. tagInfo must still be
                    // non-null here, because its FilePath and FileName are read.
                    objetDataRow = _objetDataTable.NewRow();
                    FaadWrapper faad;
                    faad = new FaadWrapper();
                    int tempo;
                    // This call reads the file once for the getters below; its return value is
                    // the tempo tag (0 when there is none), which fills the BPM column.
                    tempo = faad.GetFaadEntryInfo(tagInfo.FilePath);
                    try
                    {
                        objetDataRow["Title"] = faad.GetFaadTitle();

                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        objetDataRow["Artist"] = faad.GetFaadArtist();

                    }
                    catch (Exception ex)
                    {
                    }
                    // Album and Year are not read from M4A files; they are stored as empty
                    // strings.
                    objetDataRow["Album"] = "";
                    objetDataRow["Year"] = "";
                    try
                    {
                        objetDataRow["Genre"] = faad.GetFaadGenre();
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        objetDataRow["TrackNo"] = faad.GetFaadTrack();
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        // BPM is the tempo returned by the GetFaadEntryInfo call above, so the
                        // file is not parsed again.
                        objetDataRow["BPM"] = tempo;
                    }
                    catch (Exception ex)
                    {
                    }
                    objetDataRow["FileName"] = tagInfo.FileName;
                    objetDataRow["FilePath"] = tagInfo.FilePath;
                    // The duration is scaled by 1000 and converted to an integer, e.g. 215.5 is
                    // stored as 215500. This differs from the MP3 path, which stores the FMOD
                    // helper's result.
                    objetDataRow["Duration"] = System.Convert.ToInt32(faad.GetFaadDuration() * 1000);

                }
                if (type == ".wma")
                {
                    // A .wma file gets a fresh row with no values set, so it is added with every
                    // column null.
                    objetDataRow = _objetDataTable.NewRow();
                }
                // Rows whose artist equals "ellelia" in any letter case are dropped; rows with no
                // artist are always added.
                if (Artist != "" && Artist != null)
                {
                    if (Artist.ToLower() != "ellelia") _objetDataTable.Rows.Add(objetDataRow);
                }
                else _objetDataTable.Rows.Add(objetDataRow);
                Title = "";
                Artist = "";
                Album = "";
                Year = "";
                Composer = "";
                Genre = "";
                TrackNo = "";
                Lyrics = "";
                BPM = "";
            }
            catch (Exception ex)
            {
            }
            return objetDataSet;
        }

        /// <summary>
        /// Builds a FileName/Artist/Album table with the MP3 rows first and then the M4A rows, each
        /// in array order. arrFaad may be null. A null arrMp3 makes the first foreach throw, and
        /// the outer catch then returns the table with its columns but no rows.
        /// </summary>
        public DataTable LoadDataset(FileSystemInfo[] arrMp3, FileSystemInfo[] arrFaad)
        {
            DataTable fileTable = new DataTable();
            DataRow dr = null;
            try
            {

                fileTable.Columns.Add("FileName");
                fileTable.Columns.Add("Artist");
                fileTable.Columns.Add("Album");
                foreach (FileSystemInfo fInfo1 in arrMp3)
                {
                    ID3.MP3ID3TAG.ID3Info tagInfo = null;

                    try
                    {

                        // Program._Tags is checked first by full path, so tags already loaded are
                        // not parsed again. A null entry makes a fresh ID3Info be built from the
                        // file. A failure here skips only this file's row.
                        tagInfo = (ID3.MP3ID3TAG.ID3Info)Program._Tags[fInfo1.FullName];

                        if (tagInfo == null)
                            tagInfo = new ID3.MP3ID3TAG.ID3Info(fInfo1.FullName, true);

                        dr = fileTable.NewRow();
                        dr["FileName"] = fInfo1.Name;
                        // Only ID3v2 frames are read, with no ID3v1 fallback. A file whose frames
                        // are empty therefore shows blank Artist and Album here, while GetTagInfo
                        // would use its ID3v1 values.
                        dr["Artist"] = tagInfo.ID3v2Info.GetTextFrame("TPE1");
                        dr["Album"] = tagInfo.ID3v2Info.GetTextFrame("TALB");

                        fileTable.Rows.Add(dr);

                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        // This clears only the local reference; the object stored in Program._Tags
                        // stays in place.
                        tagInfo = null;
                    }

                }
                if (arrFaad != null)
                {
                    foreach (FileSystemInfo fInfo in arrFaad)
                    {

                        FaadWrapper faad;
                        faad = new FaadWrapper();
                        double tempo;
                        // As in GetTagInfo, GetFaadEntryInfo is called before the getter. No try
                        // surrounds this call or Rows.Add, so an exception from either ends the
                        // whole M4A loop through the outer catch, and later files get no rows.
                        tempo = faad.GetFaadEntryInfo(fInfo.FullName);
                        dr = fileTable.NewRow();
                        dr["FileName"] = fInfo.Name;
                        try
                        {
                            dr["Artist"] = faad.GetFaadArtist();
                        }
                        catch (Exception ex)
                        {

                        }
                        dr["Album"] = "";
                        fileTable.Rows.Add(dr);
                    }
                }

            }
            catch (Exception e)
            {
            }
            return fileTable;

        }

        /// <summary>
        /// Any type other than ".mp3" returns without change. The TCON frame is added and the ID3v2
        /// tag saved; no ID3v1 genre is written. The catch only rethrows, so save errors reach the
        /// caller.
        /// </summary>
        public void UpdateGenre(string type, ID3.MP3ID3TAG.ID3Info tagInfo, string Genre)
        {
            try
            {
                if (type == ".mp3")
                {
                    ID3.MP3ID3TAG.TextEncodings enc = ID3.MP3ID3TAG.TextEncodings.Ascii;
                    
                    // Text that Program.IsAscii accepts is stored as ASCII and anything else as
                    // UTF-16. The other Update methods choose their encoding in the same way.
                    enc = Program.IsAscii(Genre) ? ID3.MP3ID3TAG.TextEncodings.Ascii : ID3.MP3ID3TAG.TextEncodings.UTF_16;
                    TextFrame objetTextFrame1 = new TextFrame("TCON", ID3.MP3ID3TAG.FrameFlags.NA, Genre, enc, 2);
                    tagInfo.ID3v2Info.TextFrames.Add(objetTextFrame1);
                    tagInfo.ID3v2Info.Save();
                }
            }catch(Exception){throw;}
        }
        /// <summary>
        /// The ID3v2 tag is saved before the ID3v1 field is set. If that first save throws, the
        /// ID3v1 artist is left unchanged and the exception propagates.
        /// </summary>
        public void UpdateArtist(string type, ID3.MP3ID3TAG.ID3Info tagInfo, string Artist)
        {
            try
            {
                if (type == ".mp3")
                {
                    ID3.MP3ID3TAG.TextEncodings enc = ID3.MP3ID3TAG.TextEncodings.Ascii;

                    enc = Program.IsAscii(Artist) ? ID3.MP3ID3TAG.TextEncodings.Ascii : ID3.MP3ID3TAG.TextEncodings.UTF_16;
                    TextFrame objetTextFrame1 = new TextFrame("TPE1", ID3.MP3ID3TAG.FrameFlags.NA, Artist, enc, 2);
                    tagInfo.ID3v2Info.TextFrames.Add(objetTextFrame1);
                    tagInfo.ID3v2Info.Save();
                    // GetTagInfo falls back to the ID3v1 artist when TPE1 is empty.
                    tagInfo.ID3v1Info.Artist = Artist;
                    tagInfo.ID3v1Info.Save();
                }
            }
            catch (Exception) { throw; }
        }
        /// <summary>
        /// Only the ID3v2 TALB frame is written; the ID3v1 album keeps its old value.
        /// </summary>
        public void UpdateAlbum(string type, ID3.MP3ID3TAG.ID3Info tagInfo, string Album)
        {
            try
            {
                if (type == ".mp3")
                {
                    ID3.MP3ID3TAG.TextEncodings enc = ID3.MP3ID3TAG.TextEncodings.Ascii;

                    enc = Program.IsAscii(Album) ? ID3.MP3ID3TAG.TextEncodings.Ascii : ID3.MP3ID3TAG.TextEncodings.UTF_16;
                    TextFrame objetTextFrame1 = new TextFrame("TALB", ID3.MP3ID3TAG.FrameFlags.NA, Album, enc, 2);
                    tagInfo.ID3v2Info.TextFrames.Add(objetTextFrame1);
                    tagInfo.ID3v2Info.Save();
                }
            }
            catch (Exception) { throw; }
        }
        public void UpdateTitle(string type, ID3.MP3ID3TAG.ID3Info tagInfo, string Title)
        {
            try
            {
                if (type == ".mp3")
                {
                    ID3.MP3ID3TAG.TextEncodings enc = ID3.MP3ID3TAG.TextEncodings.Ascii;
                    enc = Program.IsAscii(Title) ? ID3.MP3ID3TAG.TextEncodings.Ascii : ID3.MP3ID3TAG.TextEncodings.UTF_16;
                    TextFrame objetTextFrame1 = new TextFrame("TIT2", ID3.MP3ID3TAG.FrameFlags.NA, Title, enc, 2);
                    tagInfo.ID3v2Info.TextFrames.Add(objetTextFrame1);
                    tagInfo.ID3v2Info.Save();
                    // The ID3v1 title is written only for titles under 30 characters. A longer
                    // title, e.g. one of 35 characters, changes ID3v2 alone and leaves the old
                    // ID3v1 title in place.
                    if (Title.Length < 30)
                    {
                        tagInfo.ID3v1Info.Title = Title;
                        tagInfo.ID3v1Info.Save();
                    }
                }
            }
            catch (Exception) { throw; }
        }
    }
}
