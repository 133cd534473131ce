using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ID3.ID3v2Frames.TextFrames;
using ID3.MP3ID3TAG;
using TaggOffline;
using TaggOffline.BusinessFacade;
using TaggOffline.Common;
using TaggOffline.MusicFiles;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The workout folder the main window stores (MP3PATH), then Workout.Generate as its
    /// button runs it, against the stand-ins of stubs/servers (runner's queued workout 7: 2 minutes,
    /// song elements of 45-55 bpm, filled from the library, and 95-100 bpm, filled from the Superspeed
    /// pack). The packs are where the first start leaves them; vocals are fetched on demand by FTP.
    /// </summary>
    public class WorkoutTests : IDisposable
    {
        static readonly string Run = Path.GetFullPath(Path.Combine(TestSupport.Dir, "../../stubs/run"));
        static readonly string StatusLog = Run + "/recorded/UpdateMP3GenerationStatus.log";
        readonly string dir = Path.Combine(Path.GetTempPath(), "ellelia-workout-" + Guid.NewGuid().ToString("N"));
        readonly string mp3Path = new MyRegistry().Read("MP3PATH");
        readonly string iTunes = Environment.GetEnvironmentVariable("ITUNES_LIBRARY");
        readonly int statusLines = StatusLines().Length;

        public WorkoutTests()
        {
            TestSupport.ResetDatabase();
            Directory.CreateDirectory(dir + "/music");
            foreach (string f in Directory.GetFiles(Run + "/ftp/SpecificSongs", "*.mp3", SearchOption.AllDirectories))
            {
                string to = TestSupport.Dir + f.Substring(Run.Length + 4);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to, true);
            }
            // As Login and the main window leave it; the folder as btnWorkoutFolder_Click writes it.
            foreach (var v in new (string, object)[] { ("IsLogged", true), ("UserName", "runner@example.org"), ("Password", "run2024"),
                ("UserLanguage", "french"), ("UserType", "1"), ("UserLikes", ""), ("queue_id", ""), ("workoutStatus", ""),
                ("_Tags", new System.Collections.Hashtable()), ("_files", new System.Collections.Generic.List<string>()) })
                StartTests.Set(v.Item1, v.Item2);
            new MyRegistry().Write("MP3PATH", dir + "/out");
            LoadLibrary();
        }

        public void Dispose()
        {
            // The server as found: the status-3 reports made here are taken back.
            string[] lines = StatusLines();
            File.WriteAllLines(StatusLog, lines.Take(statusLines).Concat(lines.Skip(statusLines).Where(l => !l.EndsWith("\tqueue_id=7\tstatus=3"))));
            new MyRegistry().Write("MP3PATH", mp3Path ?? "");
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", iTunes);
            Directory.Delete(dir, true);
            string temp = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Ellelia/BgSongs/temp";
            if (Directory.Exists(temp)) Directory.Delete(temp, true); // left by a song element picked alone
        }

        [Theory]
        [InlineData("0", "workout3_Course_debutant.mp3")]
        [InlineData("1", "workout3_Course_debutant_no_comments.mp3")] // queued without comments
        public void GenerateQueuedWorkout(string vocalType, string name)
        {
            Song("run1.mp3", 25, 100, "Rock");
            Song("run2.mp3", 25, 110, "Rock");
            Song("run3.mp3", 25, 118, "House");
            Song("slow.mp3", 20, 70, "Rock");
            // MusicDetails.Analyze on the folder MusicalSearch registered, then the window reloads.
            new UtilityFunctions().System_Create();
            TreeView tree = new TreeView();
            tree.Nodes.Add(dir).Nodes.Add("music").Checked = true;
            Search search = new Search();
            search.InOtherFolders(tree);
            search.ScanSelectedFolders();
            new Library().Create(((System.Collections.Generic.List<string>)Static("_files")).ToArray());
            new Library().ProcessTemporaryMusicDatabase();
            LoadLibrary();
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", dir + "/itunes.txt");

            string queue = Path.Combine(Run, "../servers/data/queue.csv"), queued = File.ReadAllText(queue);
            File.WriteAllText(queue, queued.Replace("7,runner@example.org,3,pop-rock,0,", "7,runner@example.org,3,pop-rock," + vocalType + ","));
            try { Generate(); }
            finally { File.WriteAllText(queue, queued); }

            string mp3 = dir + "/out/" + name;
            // one minute of intro, the workout's 2 minutes, one minute of outro
            Assert.InRange(new UtilityFunctions().getDuration(mp3), 239000, 243000);
            ID3Info tag = new ID3Info(mp3, true);
            Assert.Equal("Ellelia|workout3_Séance 3 : fractionné|Course_debutant",
                string.Join("|", new[] { "TPE1", "TIT2", "TALB" }.Select(tag.ID3v2Info.GetTextFrame)));
            Assert.Equal(new[] { "queue_id=7\tstatus=3", "queue_id=7\tstatus=3" }, StatusLines().Skip(statusLines).Select(l => l.Split(new[] { '\t' }, 2)[1]));
            Assert.Equal("0", new WorkoutSystem().LoadWorkoutInfo().Tables["root"].Rows[0]["queue_id"]);
            Assert.Equal(mp3, File.ReadAllText(dir + "/itunes.txt").Trim().Replace('\\', '/'));
            // the songs placed in the workout are marked as just used, then every song counts one more workout
            Assert.Equal("run1.mp3|1\nrun2.mp3|1\nrun3.mp3|1\nslow.mp3|2", TestSupport.Sqlite("select FileName, Usage from MusicFiles order by FileName"));
        }

        [Theory]
        [InlineData("walker@example.org", "walk2024", "1", "Currently there is no workout generation in progress.Please invoke the workout generation via your Ellelia web account. ")]
        [InlineData("runner@example.org", "run2024", "0", "")] // queued, but IsAnalyzeEnoughSongs is false
        public void GenerateStopsBeforeAnyAudio(string user, string password, string songs, string status)
        {
            TestSupport.Sqlite("insert into MusicFiles (Active, FileName, BPM, Duration, Usage) select 'false', 'a.mp3', '100', '20000', '1' where " + songs);
            StartTests.Set("UserName", user);
            StartTests.Set("Password", password);
            Generate();
            Assert.Equal(status, Static("workoutStatus"));
            Assert.True((bool)Static("workoutIdleFlag"));
            Assert.False(Directory.Exists(dir + "/out"));
            Assert.Equal(statusLines, StatusLines().Length);
        }

        [Theory]
        [InlineData("0", "101|5|101.mp3 102|55|102.mp3 103|-1|103.mp3 104|100|104.mp3")]
        [InlineData("1", "104|100|104.mp3")] // a workout without comments keeps the vocals of type 1
        public void ServerWorkoutGivesElements(string vocalType, string vocals)
        {
            WorkoutSystem ws = new WorkoutSystem();
            DataSet workout = ws.LoadWorkoutInfo();
            Assert.Equal("7|workout3_Course_debutant|workout3_Séance 3 : fractionné|Course_debutant|2|12|13|4|'pop-rock','house-electro'",
                string.Join("|", new[] { "queue_id", "workoutName", "workoutTitle", "workoutAlbum", "workoutTime", "workoutId", "nextWorkoutId", "Training_program_id", "UserLikes" }.Select(Static)));
            Assert.Equal("1|60000|45|55 2|60000|95|100", Rows(ws.GetSongElements(workout), "place", "Duration", "bpmMin", "bpmMax"));
            StartTests.Set("VocalType", vocalType);
            Assert.Equal(vocals, Rows(ws.GetVocalElements(workout), "vocid", "startpos", "vocfile"));
        }

        [Theory]
        [InlineData(45, 55, "mid.mp3")]       // 41-60: library songs of 80-119 bpm first
        [InlineData(76, 92, "house.mp3")]     // 76-92: 120-140 bpm of the dance genres, whatever the likes
        [InlineData(95, 100, "Superspeed")]   // 90-100: the Superspeed pack only
        [InlineData(40, 40, "Ambiant")]       // 40: the Ambiant pack
        [InlineData(150, 160, "rock.mp3")]    // no band: any 40-180 bpm song liked, the longest unused first
        public void SongElementBandPicksBackground(int min, int max, string picked)
        {
            foreach (string s in new[] { "slow.mp3|70|pop-rock|1", "mid.mp3|100|pop-rock|1", "rock.mp3|125|pop-rock|5", "house.mp3|128|house-electro|1" })
            {
                string[] v = s.Split('|');
                TestSupport.Sqlite(string.Format("insert into MusicFiles (Active, FileName, FilePath, BPM, Duration, ElleliaGenre, Selected, Usage) values ('false', '{0}', '{1}', '{2}', '2000', '{3}', 'false', '{4}');",
                    v[0], Song(v[0], 2, 60, "Rock"), v[1], v[2], v[3]));
            }
            Assert.Contains(@"temp\" + picked, Band(min, max));
        }

        [Fact]
        public void EmptySpecificSongPackEndsTheElement()
        {
            // the Superspeed folder is there but holds no song (a failed download)
            foreach (string f in Directory.GetFiles(TestSupport.Dir + "/SpecificSongs/Superspeed")) File.Delete(f);
            LoadLibrary();
            Assert.DoesNotContain("Superspeed", Band(95, 100));
        }

        /// <summary>GetBgSongsFromDB for one song element of a second; the background songs it picked.</summary>
        static string Band(int min, int max)
        {
            StartTests.Set("workoutIdleFlag", false);
            Workout w = new Workout();
            foreach (var f in new (string, object)[] { ("dsMusicT", new MusicSystem().GetMusicData()), ("bpmMin", min), ("bpmMax", max), ("bgTotDuration", 1000) })
                typeof(Workout).GetField(f.Item1, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(w, f.Item2);
            AnsweringYes(() => typeof(Workout).GetMethod("GetBgSongsFromDB", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, new object[] { "'pop-rock'" }));
            return StartTests.Field<string>(w, "selBgSong");
        }

        static string[] StatusLines() { return File.Exists(StatusLog) ? File.ReadAllLines(StatusLog) : new string[0]; }

        static object Static(string field) { return StartTests.Program.GetField(field).GetValue(null); }

        static string Rows(DataSet ds, params string[] columns)
        {
            return string.Join(" ", ds.Tables[0].Rows.Cast<DataRow>().Select(r => string.Join("|", columns.Select(c => r[c].ToString()))));
        }

        /// <summary>MusicDetails_Load's LoadLibrary: the library and the specific songs the workout picks from.</summary>
        static void LoadLibrary()
        {
            using (MusicDetails window = new MusicDetails())
                typeof(MusicDetails).GetMethod("LoadLibrary", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);
        }

        /// <summary>btnWorkout_Click's run of Workout.Generate.</summary>
        static void Generate()
        {
            StartTests.Set("workoutIdleFlag", false);
            AnsweringYes(new Workout().Generate);
        }

        /// <summary>Runs the code, answering yes to the message boxes it shows (add to iTunes?).</summary>
        static void AnsweringYes(Action run)
        {
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        box.DialogResult = DialogResult.Yes;
                };
                timer.Start();
                run();
            }
        }

        /// <summary>An mp3 of clicks at the given tempo, tagged with artist, title, genre and tempo.</summary>
        string Song(string name, int seconds, int bpm, string genre)
        {
            string path = Path.Combine(dir, "music", name);
            Process.Start("sox", string.Format(System.Globalization.CultureInfo.InvariantCulture, "-n -r 44100 -c 2 \"{0}\" synth 0.05 sine 1200 pad 0 {1} repeat {2}",
                path, 60.0 / bpm - 0.05, seconds * bpm / 60 - 1)).WaitForExit();
            ID3Info tag = new ID3Info(path, true);
            foreach (string frame in new[] { "TPE1=Band " + bpm, "TIT2=Song " + name, "TCON=" + genre, "TBPM=" + bpm })
                tag.ID3v2Info.TextFrames.Add(new TextFrame(frame.Substring(0, 4), FrameFlags.NA, frame.Substring(5), TextEncodings.Ascii, 3));
            tag.ID3v2Info.Save();
            return path;
        }
    }
}
