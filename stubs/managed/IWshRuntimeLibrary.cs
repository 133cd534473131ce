// Stand-in for Windows Script Host's COM library (IWshRuntimeLibrary): special folders map to
// folders under the user's home, and a shortcut is saved as a small text file naming its target.
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshCollection { object Item(ref object Index); }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        void Save();
    }

    public interface IWshShell3
    {
        IWshCollection SpecialFolders { get; }
        object CreateShortcut(string PathLink);
    }

    public interface WshShell : IWshShell3 { }

    public class WshShellClass : WshShell, IWshCollection
    {
        public IWshCollection SpecialFolders { get { return this; } }

        // Unknown names give "", as in Windows Script Host.
        public object Item(ref object Index)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string folder;
            switch (Index.ToString())
            {
                case "Desktop":
                case "AllUsersDesktop": folder = Path.Combine(home, "Desktop"); break;
                case "AppData": folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); break;
                default: return "";
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        public object CreateShortcut(string PathLink) { return new Shortcut(PathLink); }
    }

    class Shortcut : IWshShortcut
    {
        internal Shortcut(string fullName) { FullName = fullName; TargetPath = Description = ""; }

        public string FullName { get; private set; }
        public string TargetPath { get; set; }
        public string Description { get; set; }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FullName)));
            File.WriteAllText(FullName, "TargetPath=" + TargetPath + "\nDescription=" + Description + "\n");
        }
    }
}
