// Stand-in for LastFmLib, the Last.fm web service client. Last.fm can't be reached: the top tags
// come from a data file named by the environment variable LASTFM_TAGS, lines
// "artist<TAB>title<TAB>tag1,tag2" where an empty title holds the artist's own tags.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LastFmLib
{
    public class MD5Hash
    {
        public MD5Hash(string value, bool isHashed) { Value = value; }
        public string Value { get; private set; }
    }

    public class Session
    {
        public MD5Hash SessionKey { get; set; }
    }

    public class AuthData
    {
        public AuthData(MD5Hash apiKey, MD5Hash secret, string userName) { }
        public Session Session { get; set; }
    }

    public static class Settings
    {
        public static AuthData AuthData { get; set; }

        // The tags listed for artist and title (title "" = the artist's tags); null when not listed.
        internal static string[] TopTags(string artist, string title)
        {
            string file = Environment.GetEnvironmentVariable("LASTFM_TAGS");
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return null;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split('\t');
                if (f.Length == 3 && string.Equals(f[0].Trim(), (artist ?? "").Trim(), StringComparison.OrdinalIgnoreCase)
                    && string.Equals(f[1].Trim(), (title ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                    return f[2].Split(',').Select(t => t.Trim()).Where(t => t != "").ToArray();
            }
            return null;
        }
    }
}

namespace LastFmLib.API20
{
    public static class modEnums
    {
        public enum RequestMode { }
    }
}

namespace LastFmLib.API20.Types
{
    public class ArtistInfo { public string Name { get; set; } }

    public class Track
    {
        public ArtistInfo Artist { get; set; }
        public string Title { get; set; }
    }

    public class TagInfo { public string Name { get; set; } }
}

namespace LastFmLib.API20.Tracks
{
    public class TrackGetTopTags
    {
        readonly Types.Track track;

        public TrackGetTopTags(Types.Track track) { this.track = track; Result = new List<Types.TagInfo>(); }

        public bool succeeded { get; private set; }
        public List<Types.TagInfo> Result { get; private set; }

        public void Start()
        {
            string[] tags = Settings.TopTags(track.Artist == null ? "" : track.Artist.Name, track.Title);
            succeeded = tags != null && (track.Title ?? "") != "";
            Result = succeeded ? tags.Select(t => new Types.TagInfo { Name = t }).ToList() : new List<Types.TagInfo>();
        }
    }
}

namespace LastFmLib.API20.Artist
{
    public class ArtistGetTopTags
    {
        readonly string artist;

        public ArtistGetTopTags(string artist) { this.artist = artist; Result = new Dictionary<string, Uri>(); }

        public bool succeeded { get; private set; }
        // Tag name -> its Last.fm tag page.
        public Dictionary<string, Uri> Result { get; private set; }

        public void Start()
        {
            string[] tags = Settings.TopTags(artist, "");
            succeeded = tags != null;
            Result = new Dictionary<string, Uri>();
            if (succeeded)
                foreach (string t in tags)
                    Result[t] = new Uri("https://www.last.fm/tag/" + Uri.EscapeDataString(t));
        }
    }
}
