/*
 * Checks the scan and analysis path end to end on a temporary folder of generated songs. Each test
 * makes mp3s with sox, tags them through ID3Info, registers folders through a TreeView as the
 * folder tree does, scans, runs the library analysis and reads rows back with sqlite, columns
 * joined by '|' and rows by newlines. The constructor resets the database and, by reflection, the
 * Program's static fields the scan and analysis share (_files, _Tags, the music data sets, the
 * flags), so each test starts alike. Dispose deletes the temporary folder with all its songs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ID3.ID3v2Frames.TextFrames;
using ID3.MP3ID3TAG;
using TaggOffline.BusinessFacade;
using TaggOffline.MusicFiles;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A folder chosen in MusicalSearch's tree is registered (Search.InOtherFolders), scanned
    /// (Search.ScanSelectedFolders) and analysed (Library.Create, then ProcessTemporaryMusicDatabase), as
    /// MusicDetails.Analyze joins them. Songs are made with sox and tagged through the ID3 stand-in; the
    /// Last.fm and fingerprint answers come from stubs/data (LASTFM_TAGS, LASTFMFP_DATA, set by run.sh).
    /// </summary>
    public class AnalysisTests : IDisposable
    {
        /// <summary>
        /// Looked up by name; the tests reach its static fields only through Get and Set.
        /// </summary>
        static readonly Type Program = typeof(Library).Assembly.GetType("TaggOffline.Program");
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each test instance has its own
        /// folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ellelia-analysis-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The folders registered by Scan stay on this instance, so a later ScanSelectedFolders
        /// call scans them again.
        /// </summary>
        readonly Search search = new Search();

        public AnalysisTests()
        {
            // As Program.Main, Login and MusicDetails_Load leave it.
            TestSupport.ResetDatabase();
            Directory.CreateDirectory(Path.Combine(dir, "music"));
            Set("_Tags", new Hashtable());
            Set("_files", new List<string>());
            Set("IsLogged", true);
            Set("stopAnalyzeFlag", false);
            // Loaded after ResetDatabase, so both data sets match the empty database.
            Set("dsMusicLibrary", new MusicSystem().GetMusicData());
            Set("dsTempMusicLibrary", new MusicSystem().GetTempMusicData());
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AnalyzeChosenFolder()
        {
            Song("music/rock.mp3", "TPE1=Stone Band", "TIT2=Hard Road", "TALB=Roads", "TCON=Rock", "TBPM=128");
            Song("music/placed.mp3", "TPE1=Dance Crew", "TIT2=Floor Filler", "TALB=Nights", "TBPM=118");
            // A wav the user owns beside an mp3 of the same name; the analysis must leave it.
            File.WriteAllText(Path.Combine(dir, "music/placed.wav"), "the user's own wav");
            Scan();
            Analyze();
            // placed.mp3 has no genre: the temp pass places it from its Last.fm tags, once.
            Assert.Equal("placed.mp3|dance|house-electro|118\nrock.mp3|Rock|pop-rock|128",
                TestSupport.Sqlite("select FileName, Genre, ElleliaGenre, BPM from MusicFiles order by FileName"));
            // An empty result means no row is left in the temp table.
            Assert.Equal("", TestSupport.Sqlite("select FileName from MusicFilesTemp"));
            // only an m4a's wav is the temp pass's own
            Assert.True(File.Exists(Path.Combine(dir, "music/placed.wav")));
        }

        [Fact]
        public void RescanFindsNewSubfolderPastAMissingFolder()
        {
            // "gone" is registered first and deleted before the scan
            Directory.CreateDirectory(Path.Combine(dir, "gone"));
            // Both folders are registered and scanned while "gone" still exists.
            Scan("gone", "music");
            Directory.Delete(Path.Combine(dir, "gone"));
            string old = Song("music/old.mp3", "TPE1=Old Band");
            search.ScanSelectedFolders();
            // The rescan replaces the list: only the one song, and the deleted folder stops
            // nothing.
            Assert.Equal(new[] { old }, Get<List<string>>("_files"));
            string added = Song("music/new/added.mp3", "TPE1=New Band");
            // Subfolders are walked again on each scan, so one made after registering is found.
            search.ScanSelectedFolders();
            Assert.Contains(added, Get<List<string>>("_files"));
        }

        /// <summary>
        /// Each row gives the table the song ends in and its training genre; for "Rock/Pop" the
        /// expected row is that of "Rock".
        /// </summary>
        [Theory]
        [InlineData("Rock", "MusicFiles|pop-rock")]
        [InlineData("Rock/Pop", "MusicFiles|pop-rock")]
        [InlineData("Classical", "MusicFilesTemp|save no use")]
        [InlineData("Polka", "MusicFilesTemp|")]
        public void GenreMapsToTrainingGenre(string genre, string stored)
        {
            Song("music/song.mp3", "TPE1=Nobody", "TCON=" + genre, "TBPM=128");
            Scan();
            Analyze();
            Assert.Equal(stored, Stored("ElleliaGenre"));
        }

        [Theory]
        [InlineData(true, "MusicFiles|1")]
        [InlineData(false, "MusicFilesTemp|0")] // no audio sox can read: no tempo
        public void MissingTempoIsComputed(bool audio, string stored)
        {
            string path = Path.Combine(dir, "music/notempo.mp3");
            // Without audio the file is 20000 zero bytes, tagged all the same.
            if (audio) Song("music/notempo.mp3"); else File.WriteAllBytes(path, new byte[20000]);
            Tag(path, "TPE1=Pulse", "TCON=Techno");
            Scan();
            Analyze();
            // The comparison gives 1 or 0, so the row shows whether a tempo near 125 was computed.
            Assert.Equal(stored, Stored("cast(BPM as real) between 120 and 130"));
        }

        [Fact]
        public void ScanSkipsElleliaArtistAndLargeMp3()
        {
            string ok = Song("music/ok.mp3", "TPE1=Stone Band");
            Song("music/sub/workout.mp3", "TPE1=Ellelia");
            using (FileStream f = File.OpenWrite(Song("music/big.mp3", "TPE1=Long Band")))
                f.SetLength(15 * 1024 * 1024);
            Scan();
            // Neither the song in the subfolder, whose artist the scan skips, nor the large one is
            // listed.
            Assert.Equal(new[] { ok }, Get<List<string>>("_files"));
        }

        [Theory]
        [InlineData("fingerprint.mp3", "TBPM=100", "MusicFiles|Island Singer|Sun Song|world music")]
        [InlineData("unknown.mp3", "TBPM=100", "MusicFilesTemp|||")]
        [InlineData("noalbum.mp3", "TBPM=100;TPE1=Quiet Artist;TIT2=Whisper", "MusicFiles|Quiet Artist|Whisper|funk-disco-soul")]
        public void TempPassPlacesSongWithoutGenre(string name, string frames, string stored)
        {
            // Frames are joined with ';' in the row, so "TBPM=100;TPE1=Quiet Artist" gives two
            // frames.
            Song("music/" + name, frames.Split(';'));
            Scan();
            Analyze();
            // Three empty columns mean the song stayed in the temp table with no artist, title or
            // genre.
            Assert.Equal(stored, Stored("Artist, Title, ElleliaGenre"));
        }

        [Fact]
        public void WatchedFolderFollowsCreateRenameDelete()
        {
            // In a subfolder of the watched folder; no BPM tag, so the tempo is computed.
            Directory.CreateDirectory(Path.Combine(dir, "music/sub"));
            Scan();
            string path = Path.Combine(dir, "music/sub/new.mp3"), renamed = Path.Combine(dir, "music/sub/renamed.mp3");
            // Made outside the watched folder and moved in whole, so the watcher sees one
            // finished, tagged file arrive.
            File.Move(Song("new.mp3", "TPE1=New Act", "TCON=Disco"), path);
            // The last column is 1 only if the computed tempo falls between 120 and 130.
            string added = path + "|funk-disco-soul|1";
            Assert.Equal(added, Poll("select FilePath, ElleliaGenre, cast(BPM as real) between 120 and 130 from MusicFiles", added));
            // Mono's File.Move links and unlinks (created, deleted); mv renames.
            Process.Start("mv", "\"" + path + "\" \"" + renamed + "\"").WaitForExit();
            // A rename must update both the file name and the path of the same row.
            Assert.Equal("renamed.mp3|" + renamed, Poll("select FileName, FilePath from MusicFiles", "renamed.mp3|" + renamed));
            File.Delete(renamed);
            Assert.Equal("0", Poll("select count(*) from MusicFiles", "0"));
        }

        /// <summary>Registers dir\music (or the given folders) as MusicalSearch's tree does when they are checked, and scans.</summary>
        void Scan(params string[] folders)
        {
            TreeView tree = new TreeView();
            // The root's text is the folder's full path, each child the name of a folder under it.
            TreeNode root = tree.Nodes.Add(dir);
            foreach (string folder in folders.Length == 0 ? new[] { "music" } : folders)
                root.Nodes.Add(folder).Checked = true;
            search.InOtherFolders(tree);
            search.ScanSelectedFolders();
        }

        void Analyze()
        {
            Library library = new Library();
            // Create takes the files the scan left in _files; the temp pass then places the songs
            // Create left in MusicFilesTemp.
            library.Create(Get<List<string>>("_files").ToArray());
            library.ProcessTemporaryMusicDatabase();
        }

        /// <summary>The table holding the one song, with the given columns.</summary>
        static string Stored(string columns)
        {
            // Each row is tagged with its table, so one song gives "MusicFiles|…" or
            // "MusicFilesTemp|…".
            return TestSupport.Sqlite("select 'MusicFiles', " + columns + " from MusicFiles union all select 'MusicFilesTemp', " + columns + " from MusicFilesTemp");
        }

        static string Poll(string sql, string expected)
        {
            // At most 50 tries 200 ms apart, about 10 seconds; the last result is returned either
            // way, so a failed assertion shows it.
            for (int i = 0; i < 50 && TestSupport.Sqlite(sql) != expected; i++) Thread.Sleep(200);
            return TestSupport.Sqlite(sql);
        }

        /// <summary>An mp3 of 20 beats at 125 per minute, with the given ID3v2 frames ("TCON=Rock").</summary>
        string Song(string name, params string[] frames)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each beat is a 0.06 s tone padded by 0.42 s of silence, 0.48 s in all, and 60 / 0.48
            // = 125 beats a minute.
            Process.Start("sox", "-n -r 44100 -c 2 \"" + path + "\" synth 0.06 sine 880 pad 0 0.42 repeat 20").WaitForExit();
            Tag(path, frames);
            return path;
        }

        static void Tag(string path, params string[] frames)
        {
            // Loading first marks the frames already in the file as saved, so Save writes only the
            // frames added below.
            ID3Info tag = new ID3Info(path, true);
            foreach (string frame in frames)
                tag.ID3v2Info.TextFrames.Add(new TextFrame(frame.Substring(0, 4), FrameFlags.NA, frame.Substring(5), TextEncodings.Ascii, 3));
            tag.ID3v2Info.Save();
        }

        /// <summary>
        /// Static fields, so the target object is null.
        /// </summary>
        static T Get<T>(string field) { return (T)Program.GetField(field).GetValue(null); }
        static void Set(string field, object value) { Program.GetField(field).SetValue(null, value); }
    }
}
