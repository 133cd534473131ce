/*
 * Runs ShortcutsInstaller's Install and Commit, then Uninstall or Rollback, with setup-style
 * parameters parsed into its Context, against a fresh temp folder holding copies of the files
 * beside the test assembly. The field initializers snapshot the values under two HKCU keys before
 * each test. Dispose writes those values back, deletes the folder and deletes any Tasks file that
 * names it. Install also waits for the program it launches from the folder and kills it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using TaggOffline;
using TaggOffline.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ShortcutsInstaller called as a setup calls it (a Context with the setup's parameters,
    /// Install then Commit, Uninstall, Rollback) on a throw-away install folder holding a copy of
    /// the programs. The registry keys it touches are put back afterwards.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        const string Key = @"SOFTWARE\ELLELIA", RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        static readonly string Desktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Ellelia.lnk");
        static readonly string QuickLaunch = Path.Combine(AppData, "Microsoft/Internet Explorer/Quick Launch/Ellelia.lnk");
        /// <summary>
        /// Ends in "/" so file names can be appended by concatenation, and so it equals the
        /// InstallLoc value read back in InstallThenUninstall.
        /// </summary>
        readonly string loc = Path.Combine(Path.GetTempPath(), "ellelia-install-" + Guid.NewGuid().ToString("N")) + "/";
        /// <summary>
        /// A null snapshot means the key did not exist, so Restore deletes it and does not recreate
        /// it.
        /// </summary>
        readonly Dictionary<string, object> saved = Values(Key), savedRun = Values(RunKey);

        public InstallerTests()
        {
            Directory.CreateDirectory(loc);
            // Copies only top-level files; subfolders of the test directory are not copied.
            foreach (string f in Directory.GetFiles(TestSupport.Dir)) File.Copy(f, loc + Path.GetFileName(f));
        }

        public void Dispose()
        {
            Restore(Key, saved);
            Restore(RunKey, savedRun);
            if (Directory.Exists(loc)) Directory.Delete(loc, true);
            // Only Tasks files whose text contains this run's folder are deleted, so other jobs
            // stay.
            string tasks = Path.Combine(AppData, "Tasks");
            foreach (string job in Directory.Exists(tasks) ? Directory.GetFiles(tasks) : new string[0])
                if (File.ReadAllText(job).Contains(loc)) File.Delete(job);
        }

        [Fact]
        public void InstallThenUninstall()
        {
            Registry.CurrentUser.CreateSubKey(Key).Close(); // made by the setup; the installer only opens it
            Install("DESKTOP_SHORTCUT=1 QUICKLAUNCH_SHORTCUT=1 VERSION=1.1.0");
            Assert.True(File.Exists(Desktop) && File.Exists(QuickLaunch));
            Assert.Equal("1.1.0", new MyRegistry().Read("Version"));
            Assert.Equal(loc, new MyRegistry().Read("InstallLoc"));

            // Installer("") still passes InstallLoc, which is the only parameter Uninstall gets
            // here.
            Installer("").Uninstall(new Hashtable());
            Assert.False(File.Exists(Desktop) || File.Exists(QuickLaunch) || Directory.Exists(loc));
            Assert.Null(Registry.CurrentUser.OpenSubKey(Key));
        }

        [Theory]
        [InlineData("DESKTOP_SHORTCUT= QUICKLAUNCH_SHORTCUT=1", false, true)] // desktop box left unticked
        [InlineData("ALLUSERS=1 DESKTOP_SHORTCUT=1", true, false)]           // the all-users desktop
        public void ShortcutsFollowTheParametersAndRollbackDeletesThem(string parameters, bool desktop, bool quickLaunch)
        {
            Install(parameters);
            Assert.Equal(desktop, File.Exists(Desktop));
            Assert.Equal(quickLaunch, File.Exists(QuickLaunch));

            Installer("").Rollback(new Hashtable());
            Assert.False(File.Exists(Desktop) || File.Exists(QuickLaunch));
        }

        ShortcutsInstaller Installer(string parameters)
        {
            var installer = new ShortcutsInstaller { Context = new InstallContext() };
            // Splits on spaces and then on '=', so no value, loc included, may contain a space.
            // For example, "InstallLoc=/tmp/x/ DESKTOP_SHORTCUT=" gives InstallLoc "/tmp/x/" and
            // DESKTOP_SHORTCUT "" (unticked). A token without '=' throws IndexOutOfRangeException.
            foreach (string p in ("InstallLoc=" + loc + " " + parameters).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                installer.Context.Parameters[p.Split('=')[0]] = p.Split('=')[1];
            return installer;
        }

        // Install launches Ellelia from the install folder. Under Mono every program's process name is
        // mono-sgen, so Uninstall's KillProcess can't find it: the test ends it, before its folder goes.
        void Install(string parameters)
        {
            IDictionary state = new Hashtable();
            ShortcutsInstaller installer = Installer(parameters);
            installer.Install(state);
            // Commit gets the same state dictionary that Install filled.
            installer.Commit(state);
            Process ellelia = null;
            // Polls up to 100 times at 100 ms, so about 10 s. The sleep sits in the iterator, so
            // one more 100 ms passes after the process is found.
            for (int i = 0; i < 100 && ellelia == null; i++, Thread.Sleep(100))
                ellelia = Process.GetProcesses().FirstOrDefault(p => CommandLine(p.Id).Contains(loc + "Ellelia.exe"));
            Assert.NotNull(ellelia);
            ellelia.Kill();
            ellelia.WaitForExit();
        }

        static string CommandLine(int pid)
        {
            // Unreadable entries, such as processes that exited after being listed, give "" and so
            // never match.
            try { return File.ReadAllText("/proc/" + pid + "/cmdline"); } catch { return ""; }
        }

        static Dictionary<string, object> Values(string key)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                return k == null ? null : k.GetValueNames().ToDictionary(n => n, n => k.GetValue(n));
        }

        static void Restore(string key, Dictionary<string, object> values)
        {
            // Passing false means a missing key raises no error. Deleting before recreating also
            // drops values the test added that were not in the snapshot.
            Registry.CurrentUser.DeleteSubKey(key, false);
            if (values != null)
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                    foreach (var v in values) k.SetValue(v.Key, v.Value);
        }
    }
}
