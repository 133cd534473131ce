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
        public static string Dir { get { return Application.StartupPath; } }

        public static void ResetDatabase()
        {
            string db = Path.Combine(Dir, "TAGOfflineDB.db");
            File.Delete(db);
            Sqlite(File.ReadAllText(Path.Combine(Dir, "TAGOfflineDB.sql")));
        }

        /// <summary>Runs SQL on the test database with Debian's sqlite3 and returns its output.</summary>
        public static string Sqlite(string sql)
        {
            ProcessStartInfo info = new ProcessStartInfo("sqlite3", "\"" + Path.Combine(Dir, "TAGOfflineDB.db") + "\"");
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
