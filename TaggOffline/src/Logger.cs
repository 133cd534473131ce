/*
 * Appends each message, prefixed with ">>", to log.txt in the startup folder, with one static lock
 * serialising writers.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace TaggOffline
{
    public sealed class Logger
    {
        private static object syncRoot = new Object();
        public static void Log(string message) 
        {
            lock (syncRoot)
            {
                string logFilePath = Application.StartupPath + "/log.txt";
                // The append flag keeps earlier entries.
                StreamWriter m_log = new StreamWriter(logFilePath, true);
                m_log.WriteLine(">>" + message);
                m_log.Flush();
                m_log.Close();
            }
        }
    } 
}
