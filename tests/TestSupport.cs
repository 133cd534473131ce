using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Lays out what the programs find beside their executable: a fresh TAGOfflineDB.db made from
    /// the schema that ships with Ellelia.
    /// </summary>
    static class TestSupport
    {
        // Mono's scheduler may hold a new request until an idle connection's idle time (100 s) ends.
        static TestSupport() { System.Net.ServicePointManager.MaxServicePointIdleTime = 1000; }

        public static string Dir { get { return Application.StartupPath; } }

        public static void ResetDatabase()
        {
            string db = Path.Combine(Dir, "TAGOfflineDB.db");
            File.Delete(db);
            Sqlite(File.ReadAllText(Path.Combine(Dir, "TAGOfflineDB.sql")));
        }

        /// <summary>Runs SQL on the test database (or the one in dir) with Debian's sqlite3 and returns its output.</summary>
        public static string Sqlite(string sql, string dir = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("sqlite3", "-cmd \".timeout 5000\" \"" + Path.Combine(dir ?? Dir, "TAGOfflineDB.db") + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Write(sql);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
        }
    }
}
