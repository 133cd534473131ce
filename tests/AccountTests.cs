/*
 * Drives the login form, the main window's logout and the support message by invoking their
 * private click handlers through reflection, then reads the outcome from the registry, the form's
 * error provider, the recorded login-status log and the mail folder. The constructor puts the
 * shared static state into one known shape before each test: logged out, the iTunes question
 * answered, the login form shown, the database reset and a line appended to log.txt so a report
 * has a log to attach. Dispose closes every open form and clears the user name. The mail tests
 * compare the mail folder before and after a send, so messages left by earlier runs don't count.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using TaggOffline;
using TaggOffline.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Login against the web service stand-in (users in stubs/servers/data/users.csv, login
    /// status recorded in stubs/run/recorded), log out from the main window, and the support message through
    /// the mail stand-in (messages saved in stubs/run/mail).
    /// </summary>
    public class AccountTests : IDisposable
    {
        static readonly string Run = Path.GetFullPath(Path.Combine(TestSupport.Dir, "../../stubs/run"));
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own login
        /// form.
        /// </summary>
        readonly Login login = new Login();

        public AccountTests()
        {
            new MyRegistry().Write("AnalyzeItunes", false); // answered before, so MusicalSearch asks nothing
            StartTests.Set("IsLogged", false);
            login.Show(); // as MusicDetails shows it; its Load sets the error text
            TestSupport.ResetDatabase(); // the support report attaches it
            File.AppendAllText(Path.Combine(TestSupport.Dir, "log.txt"), "account test\n"); // Main has logged by now
        }

        public void Dispose()
        {
            // Copied with ToList first, because disposing a form takes it out of
            // Application.OpenForms while it is being enumerated.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
            // Clearing it keeps a user name set by a mail test from reaching the next test.
            StartTests.Set("UserName", "");
        }

        void LogIn(string user, string password)
        {
            StartTests.Field<TextBox>(login, "tbUsername").Text = user;
            StartTests.Field<TextBox>(login, "tbPassword").Text = password;
            // Called with a null sender, as a button click would run it.
            typeof(Login).GetMethod("bLogin_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(login, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// The last line split at its first tab only, so "x\tusername=u\tstatus=1" gives
        /// "username=u\tstatus=1".
        /// </summary>
        static string LastLoginStatus() { return File.ReadLines(Run + "/recorded/UpdateLoginStatus.log").Last().Split(new[] { '\t' }, 2)[1]; }

        [Fact]
        public void LogInAndOut()
        {
            // The stored credentials are removed first, so the next assertion proves this login
            // wrote them; false makes a missing value no error.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ELLELIA")) { k.DeleteValue("UserName", false); k.DeleteValue("Password", false); }
            LogIn("runner@example.org", "run2024");
            Assert.Equal("runner@example.org run2024", new MyRegistry().Read("UserName") + " " + new MyRegistry().Read("Password"));
            // Status 1 is recorded on login, and status 0 on logout below.
            Assert.Equal("username=runner@example.org\tstatus=1", LastLoginStatus());
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is MusicalSearch);

            // A new main window, logged out through its own button handler.
            typeof(MusicDetails).GetMethod("btnLogin_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new MusicDetails(), new object[] { null, EventArgs.Empty });
            Assert.Equal("username=runner@example.org\tstatus=0", LastLoginStatus());
        }

        [Theory]
        [InlineData("", "run2024", "tbUsername", "Enter user name")]
        [InlineData("runner@example.org", "", "tbPassword", "Enter password")]
        [InlineData("runner@example.org", "wrong", "btnLogin", "Please enter the correct Username / Password combination!")]
        public void LogInRefused(string user, string password, string marked, string error)
        {
            LogIn(user, password);
            Assert.Equal(error, StartTests.Field<ErrorProvider>(login, "errorProvider").GetError(StartTests.Field<Control>(login, marked)));
            // A refused login leaves the static IsLogged at the false the constructor set.
            Assert.False((bool)StartTests.Program.GetField("IsLogged").GetValue(null));
        }

        /// <summary>
        /// No folder yet gives an empty array, so the before and after comparisons still work.
        /// </summary>
        static string[] Mails() { return Directory.Exists(Run + "/mail") ? Directory.GetFiles(Run + "/mail") : new string[0]; }

        /// <summary>SendSupportInfo as the main window's button calls it; returns the message box's text.</summary>
        static string Send(string message)
        {
            // Stays null when no modal box appears, as when there is no user.
            string shown = null;
            // A Windows Forms timer ticks on the UI thread, so it runs inside the modal box's
            // message loop; closing the box lets SendSupportInfo return.
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        box.Close();
                    }
                };
                timer.Start();
                ElleliaSupport.SendSupportInfo(message, "Sent to support");
            }
            return shown;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)] // no log.txt yet: sent without it
        public void SupportMessageIsMailedWithLogAndDatabase(bool log)
        {
            StartTests.Set("UserName", "runner@example.org");
            if (!log) File.Delete(Path.Combine(TestSupport.Dir, "log.txt"));
            string[] before = Mails();
            Assert.Equal("Sent to support", Send("My workout is not generated"));

            string[] mails = Mails().Except(before).Select(File.ReadAllText).ToArray();
            // Two messages: the report to support and a copy to the user.
            Assert.Equal(2, mails.Length);
            string report = mails.Single(m => m.Contains("X-Envelope-To: support@ellelia.example"));
            foreach (string part in new[] { "User Email :runner@example.org", "Software Info", "System Info", "Antivirus Info", "Itunes Info", "My workout is not generated", "filename=TAGOfflineDB.db" })
                Assert.Contains(part, report);
            // The log is attached only when log.txt exists.
            Assert.Equal(log, report.Contains("filename=log.txt"));
            Assert.Contains(mails, m => m.Contains("X-Envelope-To: runner@example.org"));
        }

        [Fact]
        public void NoUserSendsNothing()
        {
            string[] before = Mails();
            // No user name is set, so no box is shown and no mail file appears.
            Assert.Null(Send("anything"));
            Assert.Equal(before, Mails());
        }

        [Fact]
        public void EachSendLeavesTheNextOneWorking()
        {
            StartTests.Set("UserName", "runner@example.org");
            using (HttpListener web = new HttpListener())
            {
                // mail settings naming a closed port
                web.Prefixes.Add("http://127.0.0.1:18765/");
                web.Start();
                // Declared first so the lambda can call itself to wait for the next request.
                AsyncCallback serve = null;
                serve = ar =>
                {
                    HttpListenerResponse r;
                    // EndGetContext throws once the listener is closed, which ends the loop.
                    try { r = web.EndGetContext(ar).Response; } catch (Exception) { return; }
                    web.BeginGetContext(serve, null); // the mail settings are asked for twice
                    // The settings name port 9 on localhost, where no mail server listens, so
                    // sending fails.
                    byte[] xml = Encoding.UTF8.GetBytes("<response><mail><host>localhost</host><username>u</username><password>p</password><port>9</port><from>support@ellelia.example</from></mail></response>");
                    r.OutputStream.Write(xml, 0, xml.Length);
                    r.Close();
                };
                web.BeginGetContext(serve, null);
                using (new Setting("GetMailDetails_api", "http://127.0.0.1:18765/"))
                    Assert.StartsWith("Send Mail Error:", Send("first"));
            }
            // With the listener gone and the setting block left, the next two sends must still
            // succeed, so the failed send left nothing broken.
            Assert.Equal("Sent to support", Send("second"));
            Assert.Equal("Sent to support", Send("third"));
        }
    }
}
