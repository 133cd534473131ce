/*
 * Acts as the setup's custom action. On install it reads the options the setup passes in, creates
 * desktop and Quick Launch shortcuts to the assembly holding this class, records version, install
 * time and install folder under HKCU\SOFTWARE\ELLELIA, and starts Ellelia.exe from the install
 * folder. On Windows major version 5 the program starts directly; on other versions a Task
 * Scheduler task runs it as the interactively logged-on user. Uninstall removes shortcuts, kills
 * running Ellelia processes, deletes the install folder recorded in the registry and removes the
 * registry entries. Rollback removes only the shortcuts.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

using Microsoft.Win32;
using System.ComponentModel;
using System.Management;
using System.Diagnostics;

using System.Configuration.Install;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using TaskScheduler;
using Finisar.SQLite;
using TaggOffline.Common;


namespace TaggOffline
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil and setup custom actions find
    /// this class and call Install, Uninstall and Rollback on it.
    /// </summary>
    [RunInstaller(true)]
    public class ShortcutsInstaller : Installer
    {
        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Gets the path of the quick launch folder for the currently logged in user.
        /// </summary>
        // --------------------------------------------------------------------------------
        private string QuickLaunchFolder
        {
            // Resolves under the roaming Application Data folder of whoever runs the installer,
            // for example <AppData>\Microsoft\Internet Explorer\Quick Launch.
            get
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return String.Format(@"{0}\Microsoft\Internet Explorer\Quick Launch", folder);
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Gets the target of any shortcuts created by this installer.
        /// </summary> 
        // --------------------------------------------------------------------------------
        private string _location = null;
        /// <summary>
        /// Location of the assembly that contains this installer class, read once and cached in
        /// _location; every shortcut points at that file.
        /// </summary>
        private string ShortcutTarget
        {
            get
            {
                if (_location == null) _location = Assembly.GetExecutingAssembly().Location;
                return _location;
            }
        }

        private string instalLoc;

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Gets the name of any shortcuts created by this installer.
        /// </summary> 
        // --------------------------------------------------------------------------------
        private string _name = "Ellelia";
        /// <summary>
        /// _name starts as "Ellelia", so the attribute lookup runs only if the field is null. It
        /// then tries AssemblyTitle and falls back to the assembly's simple name.
        /// </summary>
        private string ShortcutName
        {
            get
            {
                if (_name == null)
                {
                    Assembly asm = Assembly.GetExecutingAssembly();
                    try
                    {
                        // With no AssemblyTitle attribute, attrs is empty and attrs[0] throws; the
                        // empty catch absorbs that, and the check below supplies the assembly name
                        // instead.
                        object[] attrs = asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                        _name = ((AssemblyTitleAttribute)attrs[0]).Title;
                    }
                    catch { }
                    if ((_name == null) || (_name.Trim() == String.Empty)) _name = asm.GetName().Name;
                }
                return _name;
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Gets the description of any shortcuts created by this installer.
        /// </summary>
        // --------------------------------------------------------------------------------
        private string _description = "Ellelia Coach";
        /// <summary>
        /// Same pattern as ShortcutName: "Ellelia Coach" unless the field is null, then
        /// AssemblyDescription, then "Launch " plus the shortcut name, for example "Launch
        /// Ellelia".
        /// </summary>
        private string ShortcutDescription
        {
            get
            {
                if (_description == null)
                {
                    Assembly asm = Assembly.GetExecutingAssembly();
                    try
                    {
                        object[] attrs = asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                        _description = ((AssemblyDescriptionAttribute)attrs[0]).Description;
                    }
                    catch { }
                    if ((_description == null) ||
                        (_description.Trim() == String.Empty)) _description = "Launch " + ShortcutName;
                }
                return _description;
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// This method executes as part of the installation process.
        /// </summary>
        // --------------------------------------------------------------------------------
        public override void Install(IDictionary savedState)
        {
            // First call the InstallerClass's Install. This is CRITICAL
            base.Install(savedState);

            // Get values from the key-value pairs passed from the setup project
          
            String instalLoc=Context.Parameters["InstallLoc"];
            // Defaults when the setup passes nothing: per-user install, no shortcuts, version
            // "1.0.0".
            bool allusers = false;
            bool desktop = false;
            bool quicklaunch = false;
            string ver = "1.0.0";




              // The key ALLUSERS will be in there if the user rans setup.exe using "Install for All Users"
              if (Context.Parameters.ContainsKey("ALLUSERS"))
                  allusers = (Context.Parameters["ALLUSERS"] != String.Empty);
              // Context.Parameters gives null for a missing key, and null is not String.Empty, so
              // without ContainsKey a missing key would count as set. Any non-empty value, even
              // "0", turns a flag on.
              if (Context.Parameters.ContainsKey("DESKTOP_SHORTCUT"))
                  desktop = Context.Parameters["DESKTOP_SHORTCUT"] != string.Empty;
              if (Context.Parameters.ContainsKey("QUICKLAUNCH_SHORTCUT"))
                  quicklaunch = Context.Parameters["QUICKLAUNCH_SHORTCUT"] != string.Empty;
              if (Context.Parameters.ContainsKey("VERSION"))
                  ver = Context.Parameters["VERSION"].ToString();
              // For all-users installs the shared desktop path is requested from Windows Script
              // Host. If that fails, or the install is per-user, folder stays null and the current
              // user's desktop is used.
              if (desktop)
              {
                  string folder = null;
                  if (allusers)
                  {
                      try
                      {
                          object folderName = "AllUsersDesktop";
                          IWshRuntimeLibrary.WshShell WshShell = new IWshRuntimeLibrary.WshShellClass();
                          folder = ((IWshRuntimeLibrary.IWshShell3)WshShell).SpecialFolders.Item(ref folderName).ToString();
                      }
                      catch
                      { 
                      }

                  }
                  if (folder == null) folder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                  CreateShortcut(folder, ShortcutName, ShortcutTarget, ShortcutDescription);
              }

              // Quick Launch has no all-users variant here; the shortcut always goes to the
              // installing user's folder.
              if (quicklaunch)
              {
                  CreateShortcut(QuickLaunchFolder, ShortcutName, ShortcutTarget, ShortcutDescription);
              }
              // The registry is written only if HKCU\SOFTWARE\ELLELIA already exists, because that
              // method opens the key but never creates it.
              UpdateVersionInRegistry(ver);
              // Launch the project!

              String fname = Context.Parameters["InstallLoc"] + "Ellelia.exe";
              // fname appends "Ellelia.exe" straight onto InstallLoc, so InstallLoc must end in a
              // path separator; if InstallLoc is absent, null concatenates as empty and only
              // "Ellelia.exe" remains. Major version 5 covers Windows 2000, XP and Server 2003,
              // where the program starts as a child of the installer; elsewhere LaunchApplication
              // starts it through Task Scheduler.
              if(System.Environment.OSVersion.Version.Major == 5)
              {
                  Process process = new Process();
                  process = new Process();
                
                  process.StartInfo.FileName = fname;

                  process.Start();
              }
              else
              {
                  LaunchApplication(fname);
              }
        }

        /// <summary>
        /// Finds the account logged on interactively and runs exePath as that account through a
        /// one-off scheduled task, or starts the program directly when no such account is found.
        /// </summary>
        void LaunchApplication(String exePath)
        {
            ManagementScope scope = new ManagementScope(ManagementPath.DefaultPath);
            SelectQuery query_obj = new SelectQuery("Win32_LoggedOnUser");
            ManagementObjectSearcher mgmt_obj_searcher = new ManagementObjectSearcher(scope, query_obj);
            ManagementObjectCollection mgmt_objcollection = mgmt_obj_searcher.Get();
            string domName = "";
            string usrName = "";
            // Each Win32_LoggedOnUser links a logon session (Dependent) to an account (Antecedent)
            // by WMI object path. Only sessions with LogonType 2, interactive logons, are used,
            // and the account's Caption (domain\name) is kept; with several such sessions, the
            // last one enumerated wins.
            foreach (ManagementObject loggedOnUser in mgmt_objcollection)
            {
                ManagementObject mgmtobj = new ManagementObject(loggedOnUser["Dependent"].ToString());
                String logonType = mgmtobj["LogonType"].ToString();
                if (mgmtobj["LogonType"].ToString() == "2")
                {
                    mgmtobj = new ManagementObject(loggedOnUser["Antecedent"].ToString());
                    usrName = mgmtobj["Caption"].ToString();
                }
            }
            // An empty usrName means no interactive session was found.
            if (usrName != "")
            {
                ScheduledTasks scheduledTasks = new ScheduledTasks();
                Task newtask;
                try
                {
                    // A fresh GUID gives each run its own task name; if CreateTask still throws
                    // ArgumentException, the method returns without launching anything.
                    newtask = scheduledTasks.CreateTask(Guid.NewGuid().ToString());
                }
                catch (ArgumentException)
                {
                    return;
                }
                newtask.ApplicationName = exePath;
                // RunOnlyIfLoggedOn is what allows the null password below: the task runs only
                // inside that user's existing logon.
                newtask.Flags = TaskFlags.RunOnlyIfLoggedOn;
                newtask.SetAccountInformation(usrName, null);
                // Removes the scheduler's run-time cap, so the program is not stopped after a time
                // limit.
                newtask.MaxRunTimeLimited = false;
                newtask.Priority = ProcessPriorityClass.Normal;
                newtask.Save();
                newtask.Run();
            }
            else
            {
                // Fallback: the program starts as a child of the installer process, under the
                // installer's account.
                Process process = new Process();
                process = new Process();
                process.StartInfo.FileName = exePath;
                process.Start();
            }
        }


        /// --------------------------------------------------------------------------------
        /// <summary>
        /// This method executes when the project is being installed / afterwards
        /// </summary>
        // --------------------------------------------------------------------------------
        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);

            

        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// This method executes when the project is being uninstalled
        /// </summary>
        // --------------------------------------------------------------------------------
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            // Order matters: the install path is read from the registry before ClearRegistry
            // removes it. The process is killed before its files are deleted, so none stay locked.
            DeleteShortcuts();
            KillProcess();
            DeleteInstallCreatedFiles();
            ClearRegistry();

        }

        private static SQLiteConnection sql_con;
        private static SQLiteCommand sql_cmd;
        /// <summary>
        /// Kills only the first process named iTunes, so any further instances keep running; every
        /// error, such as access denied, is swallowed.
        /// </summary>
        private void KilliTunes()
        {
            {
                try
                {
                    Process[] TransProc = Process.GetProcessesByName("iTunes");

                    if (TransProc.Length > 0)
                    {
                        TransProc[0].Kill();
                        TransProc[0].Close();
                        TransProc[0].Dispose();
                    }
                }
                catch (Exception ex)
                {
                }
            }

        }

        /// <summary>
        /// GetProcessesByName takes the name without ".exe". The try wraps the whole loop, so an
        /// exception from one Kill ends the loop and is swallowed, and any later processes are left
        /// running.
        /// </summary>
        private void KillProcess()
        {
            {
                try
                {
                    Process[] TransProc = Process.GetProcessesByName("Ellelia");

                    // Every matching process is killed.
                    foreach (Process proc in TransProc)
                    {
                        proc.Kill();
                        proc.Close();
                        proc.Dispose();
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// This method executes when a project install fails (i.e. the install is rolled back)
        /// </summary>
        // --------------------------------------------------------------------------------
        public override void Rollback(IDictionary savedState)
        {
            // Only shortcuts are removed on rollback; the registry values written by Install are
            // left as they are.
            base.Rollback(savedState);
            DeleteShortcuts();
        }

        /// <summary>
        /// Opens the key for writing; OpenSubKey returns null when the key is absent. InstallDate
        /// comes from DateTime.Now.ToString(), so its format follows the installing machine's
        /// culture. At uninstall, a value named InstallLoc is read back through MyRegistry to find
        /// the folder to delete.
        /// </summary>
        private void UpdateVersionInRegistry(string versionNo)
        {
            try
            {
                RegistryKey HKCU = Microsoft.Win32.Registry.CurrentUser;
                HKCU = HKCU.OpenSubKey(@"SOFTWARE\ELLELIA", true);

                if (HKCU != null)
                {
                    HKCU.SetValue(@"Version", versionNo);
                    HKCU.SetValue(@"InstallDate", DateTime.Now.ToString());
                    HKCU.SetValue(@"InstallLoc", Context.Parameters["InstallLoc"]);
                    HKCU.Close();
                }
            }
            catch (Exception ex)
            {
                // Logging failures are swallowed too, so neither a registry error nor a logging
                // error stops the install.
                try
                {
                    Logger.Log("\n\n*********Error in updating the version in registry*****************\n");
                    Logger.Log(ex.Message);
                    Logger.Log("\n**********Error in updating the version in registry*****************\n\n");
                }
                catch (Exception)
                {
                }
                    
            }
        }

        /// <summary>
        /// Reads InstallLoc through MyRegistry and deletes that folder recursively. Each try
        /// swallows every exception, including any from reading the value, so the uninstall carries
        /// on.
        /// </summary>
        private void DeleteInstallCreatedFiles()
        {
            MyRegistry CurrentRegistry = new MyRegistry();

            #region Deleting Installed Folders

            try
            {
                if (Directory.Exists(CurrentRegistry.Read("InstallLoc").ToString()))
                    Directory.Delete(CurrentRegistry.Read("InstallLoc").ToString(), true);
            }
            catch (Exception ex)
            {
            }

            // The subfolder names are appended without a separator, so InstallLoc must end with
            // one. These folders can only still exist if the recursive delete above failed, and
            // within this try a failure on one skips the ones after it.
            try
            {
                
                if (Directory.Exists(CurrentRegistry.Read("InstallLoc").ToString() + "SpecificSongs"))
                    Directory.Delete(CurrentRegistry.Read("InstallLoc").ToString() + "SpecificSongs", true);

                
                if (Directory.Exists(CurrentRegistry.Read("InstallLoc").ToString() + "Vocals"))
                    Directory.Delete(CurrentRegistry.Read("InstallLoc").ToString() + "Vocals", true);

                
                if (Directory.Exists(CurrentRegistry.Read("InstallLoc").ToString() + "workout"))
                    Directory.Delete(CurrentRegistry.Read("InstallLoc").ToString() + "workout", true);
            }
            catch (Exception ex)
            {
            }

            #endregion
        }

        /// <summary>
        /// Removes the Ellelia value from the current user's Run key (which starts programs at
        /// logon), then HKCU\SOFTWARE\ELLELIA, then HKEY_USERS\.DEFAULT\SOFTWARE\Ellelia. All three
        /// steps share one try: if the Run key is missing, GetValue on the null OpenSubKey result
        /// throws, the later removals are skipped, and the error is only logged.
        /// </summary>
        private void ClearRegistry()
        {
            try
            {
                #region To Remove Startup Registry Key Value
                if (Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true).GetValue("Ellelia") != null)
                    Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true).DeleteValue("Ellelia");
                #endregion

                #region To Remove Current User Registry Key
                RegistryKey rootKey = Microsoft.Win32.Registry.CurrentUser;
                // DeleteSubKey removes only a key with no subkeys and throws otherwise, which also
                // skips the .DEFAULT step below.
                if (rootKey.OpenSubKey(@"SOFTWARE\ELLELIA") != null)
                    rootKey.DeleteSubKey(@"SOFTWARE\ELLELIA");
                #endregion

                #region To Remove Registry Key of ALL User
                RegistryKey rootKeyUserRegistry = Microsoft.Win32.Registry.Users;
                // Registry key names ignore case, so "Ellelia" here and "ELLELIA" above match the
                // same name.
                if (rootKeyUserRegistry.OpenSubKey(@".DEFAULT\SOFTWARE\Ellelia") != null)
                    rootKeyUserRegistry.DeleteSubKey(@".DEFAULT\SOFTWARE\Ellelia");
                #endregion
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Given a folder and the name of a shortcut (.lnk) file to create this
        /// method uses the Windows Script Host to do so.
        /// </summary>
        /// <param name="folder">The folder in which to create the shortcut.</param>
        /// <param name="name">The name of the shortcut.</param>
        /// <param name="target">The target of the shortcut.</param>
        /// <param name="description">The description of the shortcut.</param>
        // --------------------------------------------------------------------------------
        private void CreateShortcut(string folder, string name, string target, string description)
        {
            // For example, folder "<Desktop>" and name "Ellelia" give "<Desktop>\Ellelia.lnk".
            string linkFile = Path.Combine(folder, name + ".lnk");
            try
            {
                IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShellClass();
                // CreateShortcut only builds the shortcut object in memory; nothing is written to
                // disk until Save.
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)((IWshRuntimeLibrary.IWshShell3)wsh).CreateShortcut(linkFile);
                shortcut.TargetPath = target;
                shortcut.Description = description;
                shortcut.Save();
            }
            catch (Exception ex)
            {
                // The failure is shown to the user in a message box and not rethrown, so the
                // install continues without that shortcut.
                string message = String.Format("The shortcut \"{0}\" could not be created.\n\n{1}", linkFile, ex.ToString());
                MessageBox.Show(message, "Create Shortcut", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// The all-users desktop is always tried, whatever the install chose. A failed lookup is
        /// ignored, and the current user's desktop and Quick Launch folder are still cleaned.
        /// </summary>
        private void DeleteShortcuts()
        {
            try
            {
                object folderName = "AllUsersDesktop";
                IWshRuntimeLibrary.WshShell WshShell = new IWshRuntimeLibrary.WshShellClass();
                string folder = ((IWshRuntimeLibrary.IWshShell3)WshShell).SpecialFolders.Item(ref folderName).ToString();
                DeleteShortcut(folder, ShortcutName);
            }
            catch { }
            DeleteShortcut(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ShortcutName);
            DeleteShortcut(QuickLaunchFolder, ShortcutName);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>
        /// Deletes the shortcut with the given name from the given folder.
        /// </summary>
        /// <param name="folder">The folder containing the shortcut to delete.</param>
        /// <param name="name">The name of the shortcut to delete.</param>
        // --------------------------------------------------------------------------------
        private void DeleteShortcut(string folder, string name)
        {
            // A missing file is skipped; a failed delete is reported in a message box and the
            // uninstall continues.
            string linkFile = Path.Combine(folder, name + ".lnk");
            FileInfo fi = new FileInfo(linkFile);
            if (fi.Exists)
            {
                try
                {
                    fi.Delete();
                }
                catch (Exception ex)
                {
                    string message = String.Format("The shortcut \"{0}\" could not be deleted.\n\n{1}", linkFile, ex.ToString());
                    MessageBox.Show(message, "Delete Shortcut", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
    }
}
