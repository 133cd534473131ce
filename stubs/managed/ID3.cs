// Stand-in for the ID3 tag library (namespaces ID3.MP3ID3TAG, ID3.MP3, ID3.ID3v1Frame,
// ID3.ID3v2Frames.TextFrames): ID3Info with the ID3v2 text frames and the ID3v1 fields of a file.
// Reading and writing the tags is handed on to TagLibSharp.
using System.Collections.Generic;
using ID3.ID3v1Frame;
using ID3.ID3v2Frames.TextFrames;
using ID3.MP3;
using TagLib;

namespace ID3.MP3ID3TAG
{
    // 0 = ISO-8859-1, 1 = UTF-16, as the ID3v2 encoding byte.
    public enum TextEncodings { Ascii = 0, ISO88591 = 0, UTF_16 = 1, Unicode = 1 }

    public enum FrameFlags { None = 0, NA = 0 }

    public class ID3Info
    {
        static ID3Info() { TagLib.Mpeg.AudioFile.CreateID3Tags = false; }

        public ID3Info(string FilePath, bool LoadData)
        {
            this.FilePath = FilePath;
            FileName = FilePath.Substring(FilePath.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            ID3v2Info = new ID3v2(FilePath);
            ID3v1Info = new ID3v1(FilePath);
            if (!LoadData) return;
            using (TagLib.File f = Open(FilePath))
            {
                ID3v2Info.Read(f);
                ID3v1Info.Read(f);
            }
        }

        public string FilePath { get; private set; }
        public string FileName { get; private set; }
        public ID3v2 ID3v2Info { get; private set; }
        public ID3v1 ID3v1Info { get; private set; }

        // Tags only: the audio itself is not checked, so any file (mp3, m4a, wma) opens.
        internal static TagLib.File Open(string path)
        {
            return new TagLib.Mpeg.AudioFile(path, ReadStyle.None);
        }
    }
}

namespace ID3.ID3v2Frames.TextFrames
{
    public class TextFrame
    {
        public TextFrame(string FrameID, ID3.MP3ID3TAG.FrameFlags Flags, string Text, ID3.MP3ID3TAG.TextEncodings TextEncoding, int Ver)
        {
            this.FrameID = FrameID;
            this.Text = Text;
            this.TextEncoding = TextEncoding;
        }

        public string FrameID { get; private set; }
        public string Text { get; set; }
        public ID3.MP3ID3TAG.TextEncodings TextEncoding { get; set; }
    }
}

namespace ID3.MP3
{
    public class ID3v2
    {
        readonly string path;
        int saved; // frames before this index are already in the file

        internal ID3v2(string path)
        {
            this.path = path;
            TextFrames = new List<TextFrame>();
        }

        public List<TextFrame> TextFrames { get; private set; }
        public bool HaveTag { get; set; }

        internal void Read(TagLib.File f)
        {
            HaveTag = (f.TagTypesOnDisk & TagTypes.Id3v2) != 0;
            var tag = (TagLib.Id3v2.Tag)f.GetTag(TagTypes.Id3v2, false);
            if (tag != null)
                foreach (var fr in tag.GetFrames<TagLib.Id3v2.TextInformationFrame>())
                    if (!(fr is TagLib.Id3v2.UserTextInformationFrame))
                        TextFrames.Add(new TextFrame(fr.FrameId.ToString(), ID3.MP3ID3TAG.FrameFlags.None, string.Join("/", fr.Text),
                            fr.TextEncoding == StringType.Latin1 ? ID3.MP3ID3TAG.TextEncodings.ISO88591 : ID3.MP3ID3TAG.TextEncodings.UTF_16, tag.Version));
            saved = TextFrames.Count;
        }

        // The text of the frame, "" when the file has none.
        public string GetTextFrame(string FrameID)
        {
            TextFrame fr = TextFrames.FindLast(t => t.FrameID == FrameID);
            // TagLibSharp reads an ID3v2.3 year (TYER) as TDRC.
            if (fr == null && FrameID == "TYER") fr = TextFrames.FindLast(t => t.FrameID == "TDRC");
            return fr == null ? "" : fr.Text;
        }

        // Writes the frames added since the last read or save; a frame replaces one with the same id.
        public void Save()
        {
            using (TagLib.File f = ID3.MP3ID3TAG.ID3Info.Open(path))
            {
                var tag = (TagLib.Id3v2.Tag)f.GetTag(TagTypes.Id3v2, true);
                for (int i = saved; i < TextFrames.Count; i++)
                {
                    var fr = TagLib.Id3v2.TextInformationFrame.Get(tag, TextFrames[i].FrameID, true);
                    fr.TextEncoding = TextFrames[i].TextEncoding == ID3.MP3ID3TAG.TextEncodings.UTF_16 ? StringType.UTF16 : StringType.Latin1;
                    fr.Text = new[] { TextFrames[i].Text };
                }
                f.Save();
            }
            saved = TextFrames.Count;
            HaveTag = true;
        }
    }
}

namespace ID3.ID3v1Frame
{
    public class ID3v1
    {
        readonly string path;

        internal ID3v1(string path)
        {
            this.path = path;
            Title = Artist = Album = Year = "";
            Genre = 255;
        }

        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Year { get; set; }
        public byte Genre { get; set; } // 255 = no genre

        internal void Read(TagLib.File f)
        {
            if ((f.TagTypesOnDisk & TagTypes.Id3v1) == 0) return;
            var t = (TagLib.Id3v1.Tag)f.GetTag(TagTypes.Id3v1, false);
            Title = t.Title ?? "";
            Artist = t.FirstPerformer ?? "";
            Album = t.Album ?? "";
            Year = t.Year == 0 ? "" : t.Year.ToString();
            Genre = t.FirstGenre == null ? (byte)255 : Genres.AudioToIndex(t.FirstGenre);
        }

        public void Save()
        {
            using (TagLib.File f = ID3.MP3ID3TAG.ID3Info.Open(path))
            {
                var t = (TagLib.Id3v1.Tag)f.GetTag(TagTypes.Id3v1, true);
                uint year;
                uint.TryParse(Year, out year);
                string genre = Genres.IndexToAudio(Genre);
                t.Title = Title;
                t.Performers = new[] { Artist };
                t.Album = Album;
                t.Year = year;
                t.Genres = genre == null ? new string[0] : new[] { genre };
                f.Save();
            }
        }
    }
}

// Program.AddNewFile names the class "MP3ID3TAG.ID3Info" under "using ID3;", which C# looks up from
// the global namespace (a using imports no nested namespaces): the same class under that name.
namespace MP3ID3TAG
{
    public class ID3Info : ID3.MP3ID3TAG.ID3Info
    {
        public ID3Info(string FilePath, bool LoadData) : base(FilePath, LoadData) { }
    }
}
