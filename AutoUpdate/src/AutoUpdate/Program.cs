/*
 * Shows the SplashScreen form only when its version check reports an out-of-date copy and
 * SplashScreen.ImmediatlyClose is false. CloseAlreadyRunningTagoffline sets IsFilesDownloaded and
 * ends any running Ellelia processes. Once the form closes, Main starts Ellelia.exe from the
 * application folder if that flag is set.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;


namespace AutoUpdate
{
    static class Program
    {

        public static bool IsLogged=false;
        public static int iProgressPercentage=0; 
        public static SplashScreen frm = new SplashScreen();
        static UtilityFunctions util = new UtilityFunctions();
        public static bool IsFilesDownloaded=false;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Process p;
            
            // The && short-circuits, so ImmediatlyClose is read only after IsThisLatestVersion has
            // run and returned false.
            if (frm.IsThisLatestVersion() == false && SplashScreen.ImmediatlyClose==false)
            {                          
                Application.Run(frm);
            }
            else
            {
                IsFilesDownloaded=false;
            }
            // The else branch clears the flag, so it can only be true if
            // CloseAlreadyRunningTagoffline ran while the form was open.
            if (IsFilesDownloaded == true)
            {
                IsFilesDownloaded = false;
                p = new Process();

                p.StartInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "\\Ellelia.exe";
                p.Start();


            }

        }
        
        public static void CloseAlreadyRunningTagoffline()
        {
           
            // The flag is set before any process is looked up, so Main relaunches even when no
            // Ellelia process was running.
            IsFilesDownloaded = true;
            Process[] myProcesses = Process.GetProcessesByName("Ellelia");
            if (myProcesses.Length > 0)
            {
                for (int i = 0; i < myProcesses.Length; i++)
                {
                    myProcesses[i].Kill();
                    myProcesses[i].Close();
                    myProcesses[i].Dispose();
                }
            }
        }

        
    }
}
