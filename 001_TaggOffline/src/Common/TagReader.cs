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
        UtilityFunctions util = new UtilityFunctions();
        /// <summary>
        /// Returns a one-table DataSet named "MetaTag" holding at most one row; type is compared
        /// exactly, so ".MP3" or "mp3" matches no branch.
        /// </summary>
        public DataSet GetTagInfo(ID3.MP3ID3TAG.ID3Info fileStream, string type)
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
                string FileName;
                string FilePath;
                // Artist is set before the branches because the filter below reads it even for M4A
                // and WMA files, where it stays empty.
                Artist = "";
                objetDataSet = new DataSet();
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
                    // A null fileStream leaves objetDataRow null; the Rows.Add below then throws
                    // and the outer catch returns the DataSet with an empty table.
                    if (fileStream != null)
                    {
                        objetDataRow = _objetDataTable.NewRow();
                        // Each field prefers the ID3v2 frame and falls back to ID3v1 only when the
                        // frame comes back as an empty string.
                        Title = fileStream.ID3v2Info.GetTextFrame("TIT2");
                        if (Title == "") Title = fileStream.ID3v1Info.Title;
                        objetDataRow["Title"] = Title;
                        Artist = fileStream.ID3v2Info.GetTextFrame("TPE1");
                        if (Artist == "") Artist = fileStream.ID3v1Info.Artist;
                        objetDataRow["Artist"] = Artist;
                        Album = fileStream.ID3v2Info.GetTextFrame("TALB");
                        if (Album == "") Album = fileStream.ID3v1Info.Album;
                        objetDataRow["Album"] = Album;
                        Year = fileStream.ID3v2Info.GetTextFrame("TYER");
                        if (Year == "") Year = fileStream.ID3v1Info.Year;
                        objetDataRow["Year"] = Year;
                        Composer = fileStream.ID3v2Info.GetTextFrame("TCOM");
                        objetDataRow["Composer"] = Composer;
                        Genre = fileStream.ID3v2Info.GetTextFrame("TCON");
                        // 255 marks an unset ID3v1 genre, so the lookup is skipped for it.
                        if (Genre == "" && fileStream.ID3v1Info.Genre != 255) Genre = UtilityFunctions.GetGenre()[System.Convert.ToInt32(fileStream.ID3v1Info.Genre)];
                        int position = 0;
                        UtilityFunctions f = new UtilityFunctions();
                        // A numeric TCON such as "17" maps through the genre list; any other text
                        // like "(17)Rock" keeps what follows the last ')', giving "Rock".
                        position = f.DigitsToNumber(Genre);
                        // The bound 126 limits indexing to the first 126 entries; a negative
                        // result from DigitsToNumber falls through to the parenthesis handling.
                        if (position >= 0 && position < 126)
                        {
                            Genre = UtilityFunctions.GetGenre()[position];
                        }
                        else if (Genre.Contains(")")) Genre = Genre.Substring(Genre.LastIndexOf(')') + 1);

                        objetDataRow["Genre"] = Genre;
                        TrackNo = fileStream.ID3v2Info.GetTextFrame("TRCK");
                        objetDataRow["TrackNo"] = TrackNo;
                        Lyrics = fileStream.ID3v2Info.GetTextFrame("USLT");
                        objetDataRow["Lyrics"] = Lyrics;
                        string culture;
                        culture = System.Globalization.CultureInfo.CurrentCulture.Name;
                        // A missing tempo is stored as "0" so the column always holds a
                        // number-like string.
                        if (fileStream.ID3v2Info.GetTextFrame("TBPM") == "") objetDataRow["BPM"] = "0";
                        else
                        {
                            // The decimal separator is swapped to match the current culture, so
                            // "120.5" becomes "120,5" under fr-FR and the reverse elsewhere.
                            if (culture == "fr-FR") objetDataRow["BPM"] = fileStream.ID3v2Info.GetTextFrame("TBPM").Replace('.', ',');
                            else objetDataRow["BPM"] = fileStream.ID3v2Info.GetTextFrame("TBPM").Replace(',', '.');
                        }
                        
                        FileName = fileStream.FileName;
                        objetDataRow["FileName"] = FileName;
                        FilePath = fileStream.FilePath;
                        objetDataRow["FilePath"] = FilePath;
                        objetDataRow["Duration"] = util.getDurationUsingFmod(fileStream.FilePath);
                    }
                }
                if (type == ".m4a")
                {
                    objetDataRow = _objetDataTable.NewRow();
                    FaadWrapper ft1;
                    ft1 = new FaadWrapper();
                    int i;
                    // This call reads the file once for the getters below; its return value is
                    // the tempo tag (0 when there is none), which fills the BPM column.
                    i = ft1.GetFaadEntryInfo(fileStream.FilePath);
                    // Each M4A field is read in its own try so one failing getter leaves that
                    // column empty without losing the rest of the row.
                    try
                    {
                        objetDataRow["Title"] = ft1.GetFaadTitle();

                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        objetDataRow["Artist"] = ft1.GetFaadArtist();

                    }
                    catch (Exception ex)
                    {
                    }
                    objetDataRow["Album"] = "";
                    objetDataRow["Year"] = "";
                    try
                    {
                        objetDataRow["Genre"] = ft1.GetFaadGenre();
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        objetDataRow["TrackNo"] = ft1.GetFaadTrack();
                    }
                    catch (Exception ex)
                    {
                    }
                    try
                    {
                        // BPM is the tempo returned by the GetFaadEntryInfo call above, so the
                        // file is not parsed again.
                        objetDataRow["BPM"] = i;
                    }
                    catch (Exception ex)
                    {
                    }
                    objetDataRow["FileName"] = fileStream.FileName;
                    objetDataRow["FilePath"] = fileStream.FilePath;
                    int intDuration;
                    // GetFaadDuration is scaled by 1000 and rounded, so 215.4 becomes 215400; MP3
                    // rows get their Duration from getDurationUsingFmod instead.
                    intDuration = System.Convert.ToInt32(ft1.GetFaadDuration() * 1000);
                    objetDataRow["Duration"] = intDuration;

                }
                if (type == ".wma")
                {
                    // WMA files get a row with every column empty.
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
        /// Builds a FileName/Artist/Album table from MP3 files first, then M4A files; arrMp3 must
        /// not be null, while a null arrFaad is skipped.
        /// </summary>
        public DataTable LoadDataset(FileSystemInfo[] arrMp3, FileSystemInfo[] arrFaad)
        {
            DataTable DTTEST = new DataTable();
            DataRow dr = null;
            try
            {

                DTTEST.Columns.Add("FileName");
                DTTEST.Columns.Add("Artist");
                DTTEST.Columns.Add("Album");
                foreach (FileSystemInfo fInfo1 in arrMp3)
                {
                    ID3.MP3ID3TAG.ID3Info m_ID3TAG = null;

                    // An MP3 whose tag cannot be read is skipped without a row, so the table can
                    // hold fewer rows than files.
                    try
                    {

                        // Reuses a tag object cached in Program._Tags under the full path and
                        // parses the file only when none is cached.
                        m_ID3TAG = (ID3.MP3ID3TAG.ID3Info)Program._Tags[fInfo1.FullName];

                        if (m_ID3TAG == null)
                            m_ID3TAG = new ID3.MP3ID3TAG.ID3Info(fInfo1.FullName, true);

                        dr = DTTEST.NewRow();
                        dr["FileName"] = fInfo1.Name;
                        dr["Artist"] = m_ID3TAG.ID3v2Info.GetTextFrame("TPE1");
                        dr["Album"] = m_ID3TAG.ID3v2Info.GetTextFrame("TALB");

                        DTTEST.Rows.Add(dr);

                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        m_ID3TAG = null;
                    }

                }
                if (arrFaad != null)
                {
                    foreach (FileSystemInfo fInfo in arrFaad)
                    {

                        FaadWrapper fw1;
                        fw1 = new FaadWrapper();
                        double intDuration;
                        // The value is unused; the call is made before GetFaadArtist is read.
                        intDuration = fw1.GetFaadEntryInfo(fInfo.FullName);
                        dr = DTTEST.NewRow();
                        dr["FileName"] = fInfo.Name;
                        try
                        {
                            dr["Artist"] = fw1.GetFaadArtist();
                        }
                        catch (Exception ex)
                        {

                        }
                        // Album is always left empty for M4A files.
                        dr["Album"] = "";
                        DTTEST.Rows.Add(dr);
                    }
                }

            }
            catch (Exception e)
            {
            }
            return DTTEST;

        }

        /// <summary>
        /// These Update methods act only on ".mp3"; ASCII text is written as Ascii, anything else
        /// as UTF-16, and the frame is added and the ID3v2 tag saved straight to the file.
        /// </summary>
        public void UpdateGenre(string type, ID3.MP3ID3TAG.ID3Info Filestream, string Genre)
        {
            try
            {
                if (type == ".mp3")
                {
                    ID3.MP3ID3TAG.TextEncodings enc = ID3.MP3ID3TAG.TextEncodings.Ascii;
                    
                    enc = Program.IsAscii(Genre) ? ID3.MP3ID3TAG.TextEncodings.Ascii : ID3.MP3ID3TAG.TextEncodings.UTF_16;
                    TextFrame objetTextFrame1 = new TextFrame("TCON", ID3.MP3ID3TAG.FrameFlags.NA, Genre, enc, 2);
                    Filestream.ID3v2Info.TextFrames.Add(objetTextFrame1);
                    Filestream.ID3v2Info.Save();
                }
            }catch(Exception){throw;}
        }
        public void UpdateArtist(string type, ID3.MP3ID3TAG.ID3Info Filestream, string Artist)
        {
            try
            {
                if (type == ".mp3")
                {
                    ID3.MP3ID3TAG.TextEncodings enc = ID3.MP3ID3TAG.TextEncodings.Ascii;

                    enc = Program.IsAscii(Artist) ? ID3.MP3ID3TAG.TextEncodings.Ascii : ID3.MP3ID3TAG.TextEncodings.UTF_16;
                    TextFrame objetTextFrame1 = new TextFrame("TPE1", ID3.MP3ID3TAG.FrameFlags.NA, Artist, enc, 2);
                    Filestream.ID3v2Info.TextFrames.Add(objetTextFrame1);
                    Filestream.ID3v2Info.Save();
                    // GetTagInfo falls back to the ID3v1 artist when TPE1 is empty.
                    Filestream.ID3v1Info.Artist = Artist;
                    Filestream.ID3v1Info.Save();
                }
            }
            catch (Exception) { throw; }
        }
        public void UpdateAlbum(string type, ID3.MP3ID3TAG.ID3Info Filestream, string Album)
        {
            try
            {
                if (type == ".mp3")
                {
                    ID3.MP3ID3TAG.TextEncodings enc = ID3.MP3ID3TAG.TextEncodings.Ascii;

                    enc = Program.IsAscii(Album) ? ID3.MP3ID3TAG.TextEncodings.Ascii : ID3.MP3ID3TAG.TextEncodings.UTF_16;
                    TextFrame objetTextFrame1 = new TextFrame("TALB", ID3.MP3ID3TAG.FrameFlags.NA, Album, enc, 2);
                    Filestream.ID3v2Info.TextFrames.Add(objetTextFrame1);
                    Filestream.ID3v2Info.Save();
                }
            }
            catch (Exception) { throw; }
        }
        public void UpdateTitle(string type, ID3.MP3ID3TAG.ID3Info Filestream, string Title)
        {
            try
            {
                if (type == ".mp3")
                {
                    ID3.MP3ID3TAG.TextEncodings enc = ID3.MP3ID3TAG.TextEncodings.Ascii;
                    enc = Program.IsAscii(Title) ? ID3.MP3ID3TAG.TextEncodings.Ascii : ID3.MP3ID3TAG.TextEncodings.UTF_16;
                    TextFrame objetTextFrame1 = new TextFrame("TIT2", ID3.MP3ID3TAG.FrameFlags.NA, Title, enc, 2);
                    Filestream.ID3v2Info.TextFrames.Add(objetTextFrame1);
                    Filestream.ID3v2Info.Save();
                    // The ID3v1 title is updated only when the title is under 30 characters;
                    // longer titles leave the old ID3v1 title in place.
                    if (Title.Length < 30)
                    {
                        Filestream.ID3v1Info.Title = Title;
                        Filestream.ID3v1Info.Save();
                    }
                }
            }
            catch (Exception) { throw; }
        }
    }
}
