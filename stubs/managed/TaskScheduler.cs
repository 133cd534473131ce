// Stand-in for the Windows Task Scheduler wrapper (TaskScheduler): a task is saved as a small text
// file under the user's application data ("Tasks/<name>.job") and Run starts its application.
using System;
using System.Diagnostics;
using System.IO;

namespace TaskScheduler
{
    [Flags]
    public enum TaskFlags { RunOnlyIfLoggedOn = 0x2000 }

    public class ScheduledTasks
    {
        internal static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tasks");

        // ArgumentException when a task of that name exists.
        public Task CreateTask(string name)
        {
            if (File.Exists(Path.Combine(Folder, name + ".job"))) throw new ArgumentException("The task already exists: " + name);
            return new Task(name);
        }
    }

    public class Task
    {
        readonly string name;
        string account = "";

        internal Task(string name) { this.name = name; Priority = ProcessPriorityClass.Normal; }

        public string ApplicationName { get; set; }
        public TaskFlags Flags { get; set; }
        public bool MaxRunTimeLimited { get; set; }
        public ProcessPriorityClass Priority { get; set; }

        public void SetAccountInformation(string accountName, string password) { account = accountName; }

        public void Save()
        {
            Directory.CreateDirectory(ScheduledTasks.Folder);
            File.WriteAllText(Path.Combine(ScheduledTasks.Folder, name + ".job"),
                "ApplicationName=" + ApplicationName + "\nAccount=" + account + "\nFlags=" + Flags +
                "\nMaxRunTimeLimited=" + MaxRunTimeLimited + "\nPriority=" + Priority + "\n");
        }

        public void Run()
        {
            Process.Start(new ProcessStartInfo(ApplicationName) { UseShellExecute = false });
        }
    }
}
