/*
 * Drives parts of Ellelia's start-up through reflection on TaggOffline.Program: Set writes its
 * public static fields, Call invokes its non-public parameterless static methods, and Field reads
 * form fields. DownloadScreen runs in its own message loop until it closes itself. The update
 * check runs in a separate AppDomain and reports back through SetData and GetData. Setting swaps
 * one Mono AppSettings value for the length of a using block. The constructor calls Dispose, so
 * leftover pack folders and the database are cleared before and after every test.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using TaggOffline;
using TaggOffline.Common;
using TaggOffline.Pages;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The first start's DownloadScreen against the FTP stand-in (stubs/run/ftp), and the
    /// start-up steps of Program.Main (update check, log reset) called as Main calls them.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Looked up by name, and shared with WorkoutTests through Set and Static.
        /// </summary>
        internal static readonly Type Program = typeof(Login).Assembly.GetType("TaggOffline.Program");
        /// <summary>
        /// The served tree, which mirrors the layout expected under TestSupport.Dir.
        /// </summary>
        static readonly string Ftp = Path.GetFullPath(Path.Combine(TestSupport.Dir, "../../stubs/run/ftp"));
        const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public StartTests() { Dispose(); }

        public void Dispose()
        {
            foreach (string d in new[] { "Vocals", "SpecificSongs" })
                if (Directory.Exists(Path.Combine(TestSupport.Dir, d))) Directory.Delete(Path.Combine(TestSupport.Dir, d), true);
            TestSupport.ResetDatabase();
        }

        /// <summary>
        /// GetField(string) finds public fields only; any other name makes GetField return null and
        /// the call throws.
        /// </summary>
        internal static void Set(string field, object value) { Program.GetField(field).SetValue(null, value); }

        internal static T Field<T>(object o, string name)
        {
            // Reads public or private instance fields of the object's runtime type, such as a
            // form's controls.
            return (T)o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static void Call(string method) { Program.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null); }

        [Theory]
        [InlineData(false)]
        [InlineData(true)] // a song folder with nothing in it: its listing is one empty name
        public void FirstStartDownloadsThePacks(bool emptySongFolder)
        {
            // A file already present before the download; the test checks that it keeps its
            // contents.
            string kept = Path.Combine(TestSupport.Dir, "Vocals/french/Jingle.mp3"), empty = Ftp + "/SpecificSongs/Empty";
            Directory.CreateDirectory(Path.GetDirectoryName(kept));
            File.WriteAllText(kept, "already here");
            // Created on the served side, and removed in the finally block even when the screen
            // throws.
            if (emptySongFolder) Directory.CreateDirectory(empty);
            Set("DownloadPackFlag", true);
            DownloadScreen screen = new DownloadScreen();
            try { Application.Run(screen); } // as Main: the screen closes itself when the packs are down
            finally { if (emptySongFolder) Directory.Delete(empty); }

            string[] served = Directory.GetFiles(Ftp + "/Vocals/french").Concat(Directory.GetFiles(Ftp + "/SpecificSongs", "*", SearchOption.AllDirectories)).ToArray();
            // f.Substring(Ftp.Length) yields a relative path like "/Vocals/french/x.mp3", which is
            // appended to Dir to find the downloaded copy.
            foreach (string f in served.Where(f => !f.EndsWith("french/Jingle.mp3")))
                Assert.Equal(File.ReadAllBytes(f), File.ReadAllBytes(TestSupport.Dir + f.Substring(Ftp.Length)));
            Assert.Equal("already here", File.ReadAllText(kept));
            // Ten steps per served file, Jingle.mp3 included, plus one for the empty name an empty
            // folder lists. For example, 3 served files plus the empty folder give (3 + 1) * 10 =
            // 40.
            Assert.Equal((served.Length + (emptySongFolder ? 1 : 0)) * 10, Field<ProgressBar>(screen, "pbDownLoad").Maximum);
            Assert.Equal("Downloading specificsong pack.", Field<Label>(screen, "lblStatus").Text);
        }

        [Fact]
        public void UnreachableServerStillClosesTheScreen()
        {
            // Nothing listens on port 9, so both downloads fail. The screen must still close and
            // leave no Vocals folder.
            using (new Setting("Download_Vocal_Path", "ftp://127.0.0.1:9/Vocals/"))
            using (new Setting("Download_SpecificSong_Path", "ftp://127.0.0.1:9/SpecificSongs/"))
                Application.Run(new DownloadScreen());
            Assert.False(Directory.Exists(Path.Combine(TestSupport.Dir, "Vocals")));
        }

        [Theory]
        [InlineData(1, true, true)]   // the server's updateid 2 is newer: Ellelia-Update starts
        [InlineData(2, true, false)]  // current
        [InlineData(1, false, false)] // the web service does not answer
        public void StartUpUpdateCheck(int installed, bool serverAnswers, bool starts)
        {
            // VersionNo 2 equals the server's updateid, so the installed copy counts as current.
            if (installed == 2) TestSupport.Sqlite("INSERT INTO ApplicationInfo VALUES (2,'1.2.0','update/2','','');");
            // Main's own domain: its BaseDirectory ends in '/' as Ellelia.exe's does (xunit's has none)
            AppDomain main = AppDomain.CreateDomain("Main", null, new AppDomainSetup { ApplicationBase = TestSupport.Dir + "/", ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile });
            // Null keeps the configured CheckNewVersion; otherwise the setting points at a closed
            // port.
            main.SetData("url", serverAnswers ? null : "http://127.0.0.1:9/");
            // A static method, so no instance has to cross the domain boundary.
            main.DoCallBack(CheckForLaterVersion);
            // the started updater is ended as soon as it shows, before it reads anything
            int[] updaters = new int[0];
            // Polls /proc up to 10 times at 50 ms, about half a second, matching the literal
            // command-line form "Dir/\Ellelia-Update.exe".
            for (int i = 0; i < 10 && updaters.Length == 0; i++, System.Threading.Thread.Sleep(50))
                updaters = Directory.GetDirectories("/proc").Where(d => Cmdline(d).Contains(TestSupport.Dir + "/\\Ellelia-Update.exe")).Select(d => int.Parse(Path.GetFileName(d))).ToArray();
            foreach (int pid in updaters) Process.GetProcessById(pid).Kill();
            // Exactly one updater is expected when one should start, and none otherwise.
            Assert.Equal(starts, updaters.Length == 1);
            // GetData returns the bool stored by the callback, whether the ElleliaAutoUpdate Run
            // value appeared.
            Assert.Equal(starts, main.GetData("marker"));
            AppDomain.Unload(main);
        }

        [Theory]
        [InlineData(null, true)] // not stored: on
        [InlineData("False", false)]
        public void AutoStartWritesTheRunEntry(string autoStart, bool written)
        {
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELLELIA"))
            {
                run.DeleteValue("Ellelia", false);
                // A missing AutoStart counts as on, so the Run entry is expected; "False" means no
                // entry.
                if (autoStart == null) k.DeleteValue("AutoStart", false); else k.SetValue("AutoStart", autoStart);
                Call("AddInStartUp");
                Assert.Equal(written, run.GetValue("Ellelia") != null);
                // Removes both values again, so the user's Run key and settings are left without
                // them.
                run.DeleteValue("Ellelia", false);
                k.DeleteValue("AutoStart", false);
            }
        }

        static void CheckForLaterVersion()
        {
            string url = (string)AppDomain.CurrentDomain.GetData("url");
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                // Cleared first, so only a value written by this check sets the marker.
                run.DeleteValue("ElleliaAutoUpdate", false);
                // A using over null is allowed in C#: nothing is swapped and nothing is disposed.
                using (url == null ? null : new Setting("CheckNewVersion", url))
                    Call("CheckForLaterVersion");
                AppDomain.CurrentDomain.SetData("marker", run.GetValue("ElleliaAutoUpdate") != null);
                run.DeleteValue("ElleliaAutoUpdate", false);
            }
        }

        static string Cmdline(string proc)
        {
            // Unreadable /proc entries give "" and never match.
            try { return File.ReadAllText(proc + "/cmdline"); }
            catch (Exception) { return ""; }
        }

        [Theory]
        [InlineData(4, true)]     // more than three days past: emptied, and LogDate moves to today
        [InlineData(3, false)]
        [InlineData(null, false)] // first run: only today is stored
        public void LogResetByLogDate(int? daysAgo, bool reset)
        {
            string log = Path.Combine(TestSupport.Dir, "log.txt");
            File.WriteAllText(log, "old lines\n");
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELLELIA"))
                if (daysAgo == null) k.DeleteValue("LogDate", false); else k.SetValue("LogDate", DateTime.Today.AddDays(-daysAgo.Value).ToString());
            Call("manageLogFile");
            Assert.Equal(reset ? Environment.NewLine : "old lines\n", File.ReadAllText(log));
            // Only the 3-day case keeps the old date; a reset and a first run both store today.
            Assert.Equal(daysAgo == 3 ? DateTime.Today.AddDays(-3) : DateTime.Today, Convert.ToDateTime(new MyRegistry().Read("LogDate")));
        }
    }

    /// <summary>
    /// Changes one of the settings ConfigurationManager.AppSettings reads (Mono's), until disposed.
    /// </summary>
    sealed class Setting : IDisposable
    {
        /// <summary>
        /// The live element, so a change is seen by later AppSettings reads without reloading.
        /// </summary>
        readonly KeyValueConfigurationElement setting;
        readonly string old;

        public Setting(string key, string value)
        {
            // Reaches Mono's private configSystem field and its non-public Configuration property
            // to get at the loaded configuration.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (System.Configuration.Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            // The key must already exist in the configuration; otherwise setting is null and the
            // next line throws.
            setting = config.AppSettings.Settings[key];
            old = setting.Value;
            setting.Value = value;
        }

        public void Dispose() { setting.Value = old; }
    }
}
