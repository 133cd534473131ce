extern alias updater;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using updater::AutoUpdate;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Ellelia-Update against the stand-in servers (CheckNewVersion answers updateid 2, the
    /// FTP update folder holds ReleaseNotes.txt and Help/Update.txt, see stubs/servers.sh setup) with
    /// installed version 1. In-process the installed folder is tests/bin: the update's two text files
    /// are removed and the database is reset afterwards. Ellelia.exe itself is never started.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        static readonly string Notes = Path.Combine(TestSupport.Dir, "ReleaseNotes.txt"), Help = Path.Combine(TestSupport.Dir, "Help");
        readonly string inst = Path.Combine(Path.GetTempPath(), "ellelia-update-" + Guid.NewGuid().ToString("N"));

        public UpdaterTests() { TestSupport.ResetDatabase(); }

        public void Dispose()
        {
            File.Delete(Notes);
            foreach (string d in new[] { Help, inst }) if (Directory.Exists(d)) Directory.Delete(d, true);
            TestSupport.ResetDatabase();
        }

        [Fact]
        public void UpdateReplacesFilesAndRecordsTheVersion()
        {
            File.WriteAllText(Notes, "Ellelia 1.1.0 release notes");
            // as Program.Main: the form's Load runs CheckAndDownLoadLatestVersion and the form closes when it ends
            SplashScreen frm = new SplashScreen();
            Assert.False(frm.IsThisLatestVersion());
            Application.Run(frm);

            Assert.True((bool)typeof(SplashScreen).Assembly.GetType("AutoUpdate.Program").GetField("IsFilesDownloaded").GetValue(null)); // Main now starts Ellelia.exe
            Assert.Equal("Ellelia 1.2.0 release notes", File.ReadAllText(Notes).Trim());
            Assert.True(File.Exists(Path.Combine(Help, "Update.txt")));
            Assert.False(Directory.Exists(Path.Combine(TestSupport.Dir, "TempCurrentVersion")) || Directory.Exists(Path.Combine(TestSupport.Dir, "TempVersionFolder")));
            Assert.Equal("2|1.2.0|update/2", TestSupport.Sqlite("SELECT VersionNo, CurrentVersion, DownloadFrom FROM ApplicationInfo WHERE VersionNo = 2"));
            Assert.True(frm.IsThisLatestVersion());
        }

        [Theory]
        [InlineData(1, true, false)] // the server's updateid 2 is newer
        [InlineData(2, true, true)]  // same version
        [InlineData(1, false, true)] // the server does not answer: nothing to update
        public void IsThisLatestVersion(int installed, bool serverAnswers, bool latest)
        {
            if (installed == 2) TestSupport.Sqlite("INSERT INTO ApplicationInfo VALUES (2,'1.2.0','update/2','','');");
            // a new updater process holds no earlier server answer
            typeof(SplashScreen).GetField("Server_VersionNo", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            // the settings Mono's ConfigurationManager.AppSettings is read from
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (System.Configuration.Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            KeyValueConfigurationElement setting = config.AppSettings.Settings["CheckNewVersion"];
            string url = setting.Value;
            try
            {
                if (!serverAnswers) setting.Value = "http://127.0.0.1:9/webservices/CheckNewVersion.php";
                Assert.Equal(latest, new SplashScreen().IsThisLatestVersion());
            }
            finally { setting.Value = url; }
        }

        /// <summary>
        /// The update's Help folder can't be made where the installed folder holds a file named Help.
        /// Run as its own process in a copy of the programs without Ellelia.exe: the restore rewrites every
        /// installed file, which in-process would be the runner's loaded assemblies in tests/bin.
        /// </summary>
        [Fact]
        public void FailedCopyLeavesTheInstalledFilesAsTheyWere()
        {
            Directory.CreateDirectory(inst);
            foreach (string f in Directory.GetFiles(TestSupport.Dir).Where(f => Path.GetFileName(f) != "Ellelia.exe"))
                File.Copy(f, Path.Combine(inst, Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(inst, "ReleaseNotes.txt"), "Ellelia 1.1.0 release notes");
            File.WriteAllText(Path.Combine(inst, "Help"), "installed help");
            string[] names = { "ReleaseNotes.txt", "Help" };
            var before = names.Select(n => File.ReadAllBytes(Path.Combine(inst, n))).ToList();

            ProcessStartInfo info = new ProcessStartInfo("mono", "Ellelia-Update.exe") { WorkingDirectory = inst, UseShellExecute = false };
            using (Process p = Process.Start(info)) Assert.True(p.WaitForExit(60000));

            for (int i = 0; i < names.Length; i++) Assert.Equal(before[i], File.ReadAllBytes(Path.Combine(inst, names[i])));
            Assert.Empty(Directory.GetDirectories(inst));
            // not updated, so not recorded: the next run tries again
            Assert.Equal("1", TestSupport.Sqlite("SELECT max(VersionNo) FROM ApplicationInfo", inst));
        }
    }
}
