// Stand-in for iTunes' COM library (iTunesLib). The iTunes library is a plain text file, one track
// path a line, named by the environment variable ITUNES_LIBRARY; without it the application object
// can't be created, as when iTunes isn't installed.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    public enum ITTrackKind { ITTrackKindUnknown = 0, ITTrackKindFile = 1 }

    public interface IITBrowserWindow { bool Minimized { get; set; } }

    public interface IITSource { string Name { get; } }

    public interface IITTrack { ITTrackKind Kind { get; } }

    public interface IITFileOrCDTrack : IITTrack { string Location { get; } }

    public interface IITTrackCollection
    {
        int Count { get; }
        IITTrack this[int index] { get; } // 1-based
    }

    public interface IITPlaylist
    {
        IITSource Source { get; }
        IITTrackCollection Tracks { get; }
    }

    public interface IITLibraryPlaylist : IITPlaylist { void AddFile(string filePath); }

    public interface IiTunes
    {
        IITBrowserWindow BrowserWindow { get; }
        string Version { get; }
        IITLibraryPlaylist LibraryPlaylist { get; }
    }

    public interface iTunesApp : IiTunes { }

    public class iTunesAppClass : iTunesApp, IITBrowserWindow
    {
        readonly Library library;

        public iTunesAppClass()
        {
            string file = Environment.GetEnvironmentVariable("ITUNES_LIBRARY");
            if (string.IsNullOrEmpty(file))
                throw new COMException("Retrieving the COM class factory for component iTunesApp failed: class not registered", unchecked((int)0x80040154));
            library = new Library(file);
        }

        public IITBrowserWindow BrowserWindow { get { return this; } }
        /// <summary>
        /// Only the flag is kept; no window is minimized, as iTunes would do.
        /// </summary>
        public bool Minimized { get; set; }
        /// <summary>
        /// Gives this stub assembly's version, where iTunes gives the version of the installed
        /// iTunes.
        /// </summary>
        public string Version { get { return typeof(iTunesAppClass).Assembly.GetName().Version.ToString(); } }
        public IITLibraryPlaylist LibraryPlaylist { get { return library; } }
    }

    class Library : IITLibraryPlaylist, IITSource, IITTrackCollection
    {
        readonly string file;

        internal Library(string file) { this.file = file; }

        string[] Paths
        {
            get { return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Trim() != "").ToArray() : new string[0]; }
        }

        public IITSource Source { get { return this; } }
        public string Name { get { return Path.GetFileNameWithoutExtension(file); } }
        public IITTrackCollection Tracks { get { return this; } }
        public int Count { get { return Paths.Length; } }
        public IITTrack this[int index] { get { return new Track(Paths[index - 1]); } }

        public void AddFile(string filePath)
        {
            if (!File.Exists(filePath)) throw new FileNotFoundException("Not added to the iTunes library", filePath);
            if (!Paths.Contains(filePath)) File.AppendAllText(file, filePath + Environment.NewLine);
        }
    }

    class Track : IITFileOrCDTrack
    {
        readonly string path;

        internal Track(string path) { this.path = path; }

        public ITTrackKind Kind { get { return ITTrackKind.ITTrackKindFile; } }
        // Like iTunes, a track whose file is gone has no location.
        public string Location { get { return File.Exists(path) ? path : ""; } }
    }
}
