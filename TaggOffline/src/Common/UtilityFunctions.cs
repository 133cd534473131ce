using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Data;
using MP3Class.TaggOffline.Common;
using TaggOffline.Common;

namespace TaggOffline.Common
{
    /// <summary>
    /// This class contains generally used utility functions which are generic in nature.
    /// </summary>
    public class UtilityFunctions
    {
        /// <summary>
        /// Each call builds a new StringCollection, so callers may add to or remove from the result
        /// without changing the shared _ElleliaGenre array.
        /// </summary>
        public static System.Collections.Specialized.StringCollection GetElleliaGenre()
        {
            try
            {
                System.Collections.Specialized.StringCollection genres = new System.Collections.Specialized.StringCollection();
                genres.AddRange(_ElleliaGenre);
                return genres;
            }
            catch (Exception e)
            {
                // Rethrows to the caller; nothing is caught for good here.
                throw e;
            }
        }
        private static string[] _ElleliaGenre = { "pop-rock", "funk-disco-soul", "rnb", "Rap", "techno-rave", "world music", "house-electro" };

        
        /// <summary>
        /// This function returns collection of strings this consist of generic list of items
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Specialized.StringCollection GetGenre()
        {
            try
            {
                // The result is a new copy of _Genre, so changes made by the caller never reach
                // the array.
                System.Collections.Specialized.StringCollection sc = new System.Collections.Specialized.StringCollection();
                sc.AddRange(_Genre);
                return sc;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// The position of each name in this array is its ID3v1 genre code, so Blues is 0 and
        /// Classic Rock is 1. Insert or reorder entries only at the end, or every code after the
        /// change shifts. The final empty string comes after Dance Hall.
        /// </summary>
        private static string[] _Genre = { "Blues", "Classic Rock", "Country", "Dance", 
                                            "Disco", "Funk", "Grunge", "Hip-Hop", "Jazz", 
                                            "Metal", "New Age", "Oldies", "Other", "Pop", "R&B", "Rap", "Reggae", "Rock", "Techno", "Industrial", 
                                            "Alternative", "Ska", "Death Metal", "Pranks", "Soundtrack", "Euro-Techno", "Ambient", 
                                            "Trip-Hop", "Vocal", "Jazz+Funk", "Fusion", "Trance", "Classical", "Instrumental", "Acid", "House", 
                                            "Game", "Sound Clip", "Gospel", "Noise", "AlternRock", "Bass", "Soul", "Punk", "Space", "Meditative", 
                                            "Instrumental Pop", "Instrumental Rock", "Ethnic", "Gothic", "Darkwave", "Techno-Industrial", "Electronic", 
                                            "Pop-Folk", "Eurodance", "Dream", "Southern Rock", "Comedy", "Cult", "Gangsta", "Top 40", "Christian Rap", 
                                            "Pop/Funk", "Jungle", "Native American", "Cabaret", "New Wave", "Psychadelic", "Rave", "Showtunes", "Trailer", 
                                            "Lo-Fi", "Tribal", "Acid Punk", "Acid Jazz", "Polka", "Retro", "Musical", "Rock & Roll", "Hard Rock", "Folk", 
                                            "Folk-Rock", "National Folk", "Swing", "Fast Fusion", "Bebob", "Latin", "Revival", "Celtic", "Bluegrass", "Avantgarde", 
                                            "Gothic Rock", "Progressive Rock", "Psychedelic Rock", "Symphonic Rock", "Slow Rock", "Big Band", "Chorus", "Easy Listening", 
                                            "Acoustic", "Humour", "Speech", "Chanson", "Opera", "Chamber Music", "Sonata", "Symphony", "Booty Bass", "Primus", 
                                            "Porn Groove", "Satire", "Slow Jam", "Club", "Tango", "Samba", "Folklore", "Ballad", "Power Ballad", "Rhythmic Soul", 
                                            "Freestyle", "Duet", "Punk Rock", "Drum Solo", "Acapella", "Euro-House", "Dance Hall" ,""};
       

        /// <summary>
        /// Returns true or false, depending upon whether iTunes is installed on machine
        /// </summary>
        public bool IsiTunesAvailable()
        {
            try
            {
                Itunes objItunes = new Itunes();
                // The registry lookup is tried only when the COM check reports no iTunes.
                if (!objItunes.IsiTunesAvailable())
                {//If not by COM Invocation, try to check the value of Registry Key
                    string reg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Computer, Inc.\iTunes";
                    // Registry.GetValue returns null when the key itself is missing, and returns
                    // the "" default when only the ProgramFolder value is missing. Both cases end
                    // as false.
                    if (Microsoft.Win32.Registry.GetValue(reg, "ProgramFolder", "") != null)
                    {
                        string path_itunes = Microsoft.Win32.Registry.GetValue(reg, "ProgramFolder", "").ToString();
                        return !string.IsNullOrEmpty(path_itunes);
                    }
                    return false;
                }
                return true;
            }
            catch(Exception)
            {
                //If not by COM Invocation, try to check the value of Registry Key
                string reg = @"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Computer, Inc.\iTunes";                
                string path_itunes = Convert.ToString(Microsoft.Win32.Registry.GetValue(reg, "ProgramFolder", ""));
                return !string.IsNullOrEmpty(path_itunes);
            }
        }
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(ref ConnectionState lpdwFlags, int dwReserved);

        [Flags]
        private enum ConnectionState : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }
        
        /// <summary>
        /// Indicates whether the internet is through proxy or not.
        /// </summary>
        /// <returns>returns true if through proxy else false.</returns>
        public bool IsInternetThroughProxy()
        {
            try
            {
                // The flags start at zero, so when the wininet call fails, no proxy bit is set and
                // the method returns false.
                ConnectionState Conn = 0;
                InternetGetConnectedState(ref Conn, 0);
                // Conn is a [Flags] value, so the proxy bit is tested on its own. A connection
                // that is both LAN and proxy still counts as proxy.
                if ((Conn & ConnectionState.INTERNET_CONNECTION_PROXY) == ConnectionState.INTERNET_CONNECTION_PROXY)                           
                    return true;
                else 
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether internet connection is available or not on PC.
        /// </summary>
        /// <returns>returns true if available else false</returns>
        public bool IsInternetAvailable()
        {
            try
            {
                bool ret = false;
                ConnectionState Conn = 0;
                // Only a true result from wininet leads to the ping check.
                if (InternetGetConnectedState(ref Conn, 0))
                    ret = isConnectionAvailable();
                // When the ping check fails or is skipped, a DNS lookup is the fallback. If the
                // name resolves, the result is true. A lookup failure throws and lands in the
                // catch as false.
                if (ret == false)
                {
                    IPHostEntry hst = Dns.GetHostEntry("www.google.com");
                    return true;
                }
                else
                    return ret;
            }
            catch
            {
                return false;
            }
        }

        public bool isConnectionAvailable()
        {
            bool isConnection = false;
            string[] Host = new string[]{    "www.google.com", 
                                            "www.microsoft.com"
                                        };
            int down = 0;
            Ping pingSender = null;
            try
            {
                pingSender = new Ping();
                // The result is recomputed after each host. After the loop it is true when at
                // least one of the two hosts replied with Success.
                for (int i = 0; i <= Host.Length - 1; i++)
                {
                    // The timeout is 10 ms, so a slow but working link can count as down. Any
                    // exception from Send makes the whole check false.
                    PingReply reply = pingSender.Send(Host[i], 10);
                    if (reply.Status != IPStatus.Success)
                        down++;
                    if (down == Host.Length)
                        isConnection = false;
                    else
                        isConnection = true;
                }
            }
            catch (Exception)
            {
                isConnection = false;
            }
            finally
            {
                // The Ping is disposed on every path, including after an exception.
                if (pingSender != null)
                    pingSender.Dispose();
            }
            return isConnection;
        }

        /// <summary>
        /// Converts the string into data set of valid XML.
        /// </summary>
        /// <param name="mystring"></param>
        /// <returns></returns>
        private DataSet Deserialize(string mystring)
        {
            // ds is created before ReadXml. A parse failure therefore still returns a DataSet,
            // possibly empty or partly filled, and never null.
            DataSet ds = null;
            try
            {
                System.IO.StringReader strmXML = new StringReader(mystring);
                ds = new System.Data.DataSet();
                ds.ReadXml(strmXML);
            }
            catch (Exception ex)
            {
                Logger.Log("\n" + ex.Message);
            }
            return ds;
        }

        /// <summary>
        /// Runs the fingerprint client on the file and reads the XML it prints. Returns
        /// "artist:title", which is ":" when neither was found, and "" after any exception.
        /// </summary>
        public string GetArtitst(string FilePath)
        {
            XmlTextReader xmlReader = null;
            Process process = null;
            try
            {
                string xml = "";
                string artist = "";
                string title = "";
                process = new Process();
                process.StartInfo.FileName = "lastfmfpclient";
                // The path is wrapped in quotes so spaces in it stay one argument.
                process.StartInfo.Arguments = " \"" + FilePath + "\"";
                process.StartInfo.UseShellExecute = false;
                process.EnableRaisingEvents = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = false;
                process.Start();
                // Standard output is read to the end before Close, so the whole XML is in hand
                // before the process is released.
                xml = process.StandardOutput.ReadToEnd();
                xml = CleanUpXml(xml);
                process.Close();
                if (xml != null && xml != "")
                {
                    xmlReader = new XmlTextReader(new StringReader(xml));
                    // A null resolver stops the reader from fetching any external DTD or entity.
                    xmlReader.XmlResolver = null;
                    string CurrentNodeName = "";
                    string CurrentNode_URL = "";
                    if (xmlReader != null)
                    {
                        while (xmlReader.Read())
                        {
                            // Reading stops at the end of the first track element, so only the
                            // first match is used.
                            if (xmlReader.NodeType == XmlNodeType.EndElement)
                                if (xmlReader.Name == "track") break;

                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                CurrentNodeName = xmlReader.Name;
                            }
                            if (xmlReader.NodeType == XmlNodeType.Text)
                            {
                                // Text belongs to the element that was opened most recently. Text
                                // nested under any other element name is ignored.
                                switch (CurrentNodeName)
                                {
                                    case "artist": artist = xmlReader.Value; break;
                                    case "title": title = xmlReader.Value; break;
                                    case "url": CurrentNode_URL = xmlReader.Value; break;
                                }
                            }
                        }
                    }
                    xmlReader.Close();
                }
                return artist + ":" + title;
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
                if (process != null)
                    process.Dispose();
            }
            return "";
        }

        private string CleanUpXml(string rawXml)
        {
            try
            {

                // Every '&' is removed, so stray entity references in the client output cannot
                // make XmlTextReader throw.
                rawXml = rawXml.Replace("&", "");
                rawXml = rawXml.Replace("\u0010\u0010", "");
                rawXml = rawXml.Replace("&B;", "");
                rawXml = rawXml.Replace("&nbsp;", "");
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
            }
            return rawXml;
        }

        /// <summary>
        /// Returns the top tags for the given artist and track.
        /// The track's top tags are requested first; the artist's top tags are added when fewer than two were found.
        /// </summary>
        /// <param name="artist">Artist name as a parameter</param>
        /// <param name="title">Track name as aparameter</param>
        public List<string> GetTopTag(string artist, string title)
        {
            // The list comes back empty, never null, when both requests fail or throw.
            List<string> TopTags = new List<string>();
            try
            {
                LastFmLib.API20.modEnums.RequestMode requestmode = default(LastFmLib.API20.modEnums.RequestMode);
                LastFmLib.API20.Artist.ArtistGetTopTags artistgettoptags = new LastFmLib.API20.Artist.ArtistGetTopTags(artist);
                LastFmLib.API20.Types.Track track = new LastFmLib.API20.Types.Track();
                LastFmLib.API20.Types.ArtistInfo aInfo = new LastFmLib.API20.Types.ArtistInfo();
                aInfo.Name = artist;
                track.Artist = aInfo;
                track.Title = title;
                LastFmLib.API20.Tracks.TrackGetTopTags trackgettoptags = new LastFmLib.API20.Tracks.TrackGetTopTags(track);
                trackgettoptags.Start();
                if (trackgettoptags.succeeded)
                {
                    foreach (LastFmLib.API20.Types.TagInfo tag in trackgettoptags.Result)
                    {
                        TopTags.Add(tag.Name);
                    }
                }
                // The artist's tags are fetched only when the track gave fewer than two. They are
                // appended after the track tags, so duplicates may appear.
                if (TopTags.Count < 2)
                {
                    artistgettoptags.Start();
                    if (artistgettoptags.succeeded)
                    {
                        foreach (KeyValuePair<string, Uri> kvp in artistgettoptags.Result)
                        {
                            TopTags.Add(kvp.Key);
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return TopTags;
        }

        /// <summary>
        /// create resources to get file information.
        /// </summary>
        /// <returns></returns>
        public unsafe FMOD.RESULT System_Create()
        {
            FMOD.RESULT result = FMOD.RESULT.OK;
            try
            {
                // The FMOD system is created once and shared through Program.system. Later calls
                // reuse it until System_Close sets it back to null.
                if (Program.system == null)
                {
                    result = FMOD.Factory.System_Create(ref Program.system);
                    ERRCHECK(result);

                    uint version = 0;
                    result = Program.system.getVersion(ref version);
                    ERRCHECK(result);

                    // FMOD.VERSION.number is the lowest FMOD version accepted. An older version only produces
                    // a warning and initialisation continues.
                    if (version < FMOD.VERSION.number)
                    {
                        MessageBox.Show("Error!  You are using an old version of FMOD " + version.ToString("X") +
                            ".  This program requires " + FMOD.VERSION.number.ToString("X") + ".");
                    }

                    // Starts the system with 32 channels and default flags.
                    result = Program.system.init(32, FMOD.INITFLAG.NORMAL, IntPtr.Zero);
                    ERRCHECK(result);
                }
                // Invalid handle and channel stolen are treated the same as OK.
                if (result == FMOD.RESULT.OK || result == FMOD.RESULT.ERR_INVALID_HANDLE || result == FMOD.RESULT.ERR_CHANNEL_STOLEN)
                    ;
                else ERRCHECK(result);
            }
            catch (Exception e)
            {
            }
            return result;
        }

        /// <summary>
        /// Release all the file resources acquired while gettng files meta info.
        /// </summary>
        /// <returns></returns>
        public FMOD.RESULT System_Close()
        {
            FMOD.RESULT result = FMOD.RESULT.OK;
            try
            {
                if (Program.system != null)
                {

                    result = Program.system.close();
                    result = Program.system.release();

                }
                // The reference is cleared even when close or release throws first, so the next
                // System_Create builds a new system.
                Program.system = null;
            }
            catch (Exception e)
            {
            }
            return result;
        }

        /// <summary>
        /// This function is used to get the duration of the track.
        /// This function returns the file duration in the "Int" format.
        /// This function uses the "Fmod.dll".
        /// </summary>
        /// <param name="FilePath">Complete path of the file.</param>
        /// <returns>Returns the file duration in the "Int" format.</returns>
        public int getDuration(string FilePath)
        {
            FMOD.RESULT result = FMOD.RESULT.OK;
            FMOD.Sound sound = null;
            int duration = 0;
            try
            {
                // The extension test is case sensitive. A file named ".MP3" goes through FMOD
                // instead of Mp3Class.
                if (FilePath.EndsWith(".mp3"))
                {
                    Mp3Class mp = new Mp3Class(FilePath);
                    duration = mp.GetDuration();
                }
                else
                {
                    // Needs System_Create to have run first. With Program.system null, the call
                    // throws and the duration stays 0.
                    result = Program.system.createSound(FilePath, FMOD.MODE.SOFTWARE, ref sound);
                    ERRCHECK(result);
                    uint lenms = 0;
                    sound.getLength(ref lenms, FMOD.TIMEUNIT.MS);
                    TimeSpan durationms = TimeSpan.FromMilliseconds(lenms);
                    // The length is in milliseconds; for example, 245000 is 4 min 5 s.
                    // Convert.ToInt32 throws past int.MaxValue, roughly 24.8 days, and that also
                    // yields 0.
                    duration = Convert.ToInt32(durationms.TotalMilliseconds);
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (sound != null)
                {
                    // The sound is released in finally, so a failure after createSound does not
                    // keep the file open in FMOD.
                    result = sound.release();
                }
            }
            return duration;
        }

        /// <summary>
        /// This function is used to get the duration of the track.
        /// This function returns the file duration in the "Int" format.
        /// This function uses the "Fmod.dll".
        /// </summary>
        /// <param name="FilePath">Complete path of the file.</param>
        /// <returns>Returns the file duration in the "Int" format.</returns>
        public int getDurationUsingFmod(string FilePath)
        {
            FMOD.RESULT result = FMOD.RESULT.OK;
            FMOD.Sound sound = null;
            int duration = 0;
            try
            {
                // Unlike getDuration, every format, mp3 included, is measured by FMOD here.
                result = Program.system.createSound(FilePath, FMOD.MODE.SOFTWARE, ref sound);
                ERRCHECK(result);
                uint lenms = 0;
                sound.getLength(ref lenms, FMOD.TIMEUNIT.MS);
                TimeSpan durationms = TimeSpan.FromMilliseconds(lenms);
                duration = Convert.ToInt32(durationms.TotalMilliseconds);
            }
            catch (Exception e)
            {

            }
            finally
            {
                if (sound != null)
                {
                    result = sound.release();
                }
            }
            return duration;
        }

        /// <summary>
        /// This function is used to replace every symbol character with a space.
        /// </summary>
        /// <param name="s">The input string. which contains the orignal text.</param>
        /// <returns>Returns the string with replaced character.</returns>
        public static string CleanString(string s)
        {
            // Null and empty input come back as they were.
            if (s != null && s.Length > 0)
            {
                StringBuilder sb = new StringBuilder(s.Length);
                foreach (char c in s)
                    sb.Append(Char.IsSymbol(c) ? ' ' : c);
                s = sb.ToString();
            }
            return s;
        }

        /// <summary>
        /// This function is used to get the duration of the track.
        /// This function is used for deccected mp3 tracks not played in the foobar because of the duration mismatch.
        /// </summary>
        /// <param name="FilePath">Path of the track.</param>
        /// <returns>Returns the duration in terms of seconds.</returns>
        public int getDurationInSeconds(string FilePath)
        {
            int duration = 0;
            try
            {
                Mp3Class mp = new Mp3Class(FilePath);
                // Mp3Class reports milliseconds, and integer division drops the remainder, so
                // 245999 ms gives 245 s. Any failure returns 0.
                duration = mp.GetDuration() / 1000;
            }
            catch (Exception e)
            {

            }
            return duration;
        }

        /// <summary>
        /// This function is used to verify whether the FMOD result value is correct or not.
        /// </summary>
        /// <param name="result">FMOD result value.</param>
        private void ERRCHECK(FMOD.RESULT result)
        {
        }

        #region FTP DOWNLOAD FUNCTIONS

        /// <summary>
        /// The request is kept in a field so StopDownLoading can abort the download in progress.
        /// </summary>
        private FtpWebRequest reqFTP = null;

        /// <summary>
        /// Gets list of directories under the givn url path.
        /// </summary>
        /// <param name="url">full path of the directory.</param>
        /// <returns></returns>
        public string[] GetFileList(string url)
        {
            StringBuilder fileLists = new StringBuilder();
            FtpWebRequest ftpRequest = null;
            WebResponse response = null;
            StreamReader reader = null;
            // With DownloadPackFlag off, the method returns an array holding one empty string, not
            // null. Null is returned only after a WebException.
            if (!Program.DownloadPackFlag)
                if (!Program.DownloadPackFlag)
                    return fileLists.ToString().Split('\n');
                else
                    if (!Program.IsLogged)
                        return fileLists.ToString().Split('\n');
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(url));
                // A directory listing is text, so ASCII mode is used. Passive mode is set, and
                // KeepAlive off closes the control connection after each listing.
                ftpRequest.UseBinary = false;
                ftpRequest.KeepAlive = false;
                ftpRequest.UsePassive = true;
                ftpRequest.Credentials = new NetworkCredential("<ftp-user>", "<ftp-password>");
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                response = ftpRequest.GetResponse();
                reader = new StreamReader(response.GetResponseStream());
                string line = reader.ReadLine();
                while (line != null)
                {
                    fileLists.Append(line);
                    fileLists.Append("\n");
                    line = reader.ReadLine();
                }
                // Drops the last newline so Split does not add an empty last entry. An empty
                // listing has none and comes back as one empty string.
                if (fileLists.Length > 0)
                    fileLists.Remove(fileLists.ToString().LastIndexOf('\n'), 1);
                reader.Close();
                response.Close();
                try
                {
                    Logger.Log("\n" + fileLists.ToString().Split('\n'));
                }
                catch (Exception ex)
                {
                }
                // Entries come back in the order the server listed them. No sorting or filtering
                // is done.
                return fileLists.ToString().Split('\n');
            }
            catch (WebException ex)
            {
                String status = ex.Response != null ? ((FtpWebResponse)ex.Response).StatusDescription : null;
                return null;
            }
            finally
            {
                // The listing connection is released on every path, also when reading fails.
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// This function is used to download the file.
        /// </summary>
        /// <param name="CompleteFTPPath">Complete server name and the file name to be downloaded.</param> 
        /// <param name="CompleteLocalPath">Complete Path of the local machine.</param>
        public void DownloadFileUsingFTP(string CompleteFTPPath, string CompleteLocalPath)
        {
            FtpWebResponse response = null;
            Stream strResponse = null;
            FileStream fs = null;
            try
            {
                // Clearing DownloadPackFlag stops a download before it starts, and the loop below
                // checks it again between 2 KB blocks.
                if (!Program.DownloadPackFlag)
                    return;
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(CompleteFTPPath));
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                // Binary mode keeps the pack bytes unchanged.
                reqFTP.UseBinary = true;
                reqFTP.Credentials = new NetworkCredential("<ftp-user>", "<ftp-password>");
                reqFTP.KeepAlive = false;
                response = (FtpWebResponse)reqFTP.GetResponse();
                strResponse = response.GetResponseStream();
                // FileMode.Create overwrites any existing file at the local path. A transfer that
                // is stopped or fails is closed and its partial file deleted in finally, because
                // callers take an existing file as downloaded.
                fs = new FileStream(CompleteLocalPath, FileMode.Create);
                // 2048-byte blocks are copied until Read returns 0 at end of stream.
                long totalLength = response.ContentLength;
                int buffSize = 1024 * 2;
                Byte[] buffer = new Byte[buffSize];
                int readCount = strResponse.Read(buffer, 0, buffSize);
                long iteration = 0;
                while (readCount > 0)
                {
                    if (!Program.DownloadPackFlag)
                        return;
                    fs.Write(buffer, 0, readCount);
                    readCount = strResponse.Read(buffer, 0, buffSize);
                }
                strResponse.Close();
                fs.Close();
                fs = null;
                response.Close();
            }
            catch (Exception e)
            {
            }
            finally
            {
                // The field is cleared so StopDownLoading does nothing once this download has
                // finished.
                if (reqFTP != null)
                    reqFTP = null;
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
                if (strResponse != null)
                {
                    strResponse.Close();
                    strResponse.Dispose();
                }
                if (fs != null)
                {
                    fs.Close();
                    File.Delete(CompleteLocalPath);
                }
            }
        }
        #endregion

        public string SpecialCharRep(string strToChk)
        {
            int indx = 0;
            int strLength = 0;
            bool stage = false;
            string mysubstr = "";
            string newstr = "";

            // Doubles each backslash of strToChk, so "a\b\c" gives "a\\b\\c"; a string
            // without one comes back as it is.
            if (!string.IsNullOrEmpty(strToChk))
            {
                mysubstr = strToChk;
                strLength = strToChk.Length;
                indx = mysubstr.IndexOf("\\");
                if (indx > -1)
                {
                    stage = true;
                    newstr += mysubstr.Substring(0, indx);
                    if (strLength != indx)
                    {
                        mysubstr = mysubstr.Substring(indx, (strLength - indx));
                    }
                    else
                    {
                        mysubstr = "";
                    }
                }
            }
            if (stage == true)
            {
                if (mysubstr.Length > 0)
                {
                    return newstr = newstr + "\\\\" + SpecialCharRep(mysubstr.Substring(1));
                }
            }
            return strToChk;
        }

        /// <summary>
        /// Replace the single quotes with the double quotes.
        /// </summary>
        /// <param name="strToChk"></param>
        /// <returns></returns>
        public string SpecialCharChk(string strToChk)
        {
            try
            {
                // Doubles each single quote as SQL string literals require, so O'Neil becomes
                // O''Neil. Null input is caught and returned as null.
                strToChk = strToChk.Replace("'", "''");
            }
            catch (Exception e)
            {
            }
            return strToChk;
        }

        /// <summary>
        /// Joins every digit in the string into one number, for example "Track 12 of 3" gives 123.
        /// Returns -1 when there are no digits. More than ten digits overflow int.Parse, which
        /// throws.
        /// </summary>
        public int DigitsToNumber(string input)
        {
            string numstr = "";
            int chno = -1;
            for (int i = 0; i < input.Length; i++)
            {
                if (char.IsNumber(input[i]))
                {
                    numstr += input[i].ToString();
                }
            }
            if (numstr != "")
                chno = int.Parse(numstr);
            return chno;
        }

        /// <summary>
        /// Stops the downloading responce and request.
        /// </summary>
        public void StopDownLoading()
        {
            if (reqFTP != null)
            {
                // Abort cancels the request held in reqFTP by DownloadFileUsingFTP; an aborted
                // request has no response to close.
                reqFTP.Abort();
                try { reqFTP.GetResponse().Close(); }
                catch (WebException) { }
            }
        }

        /// <summary>
        /// The list is shared by every caller and filled on first use by ReplaceInvalidChars.
        /// </summary>
        public static List<char> charList = new List<char>();

        /// <summary>
        /// Each call appends all 29 codes again, so call it only while the list is empty.
        /// </summary>
        public static void NonPrintableCharacters()
        {
            charList.Add(Convert.ToChar(Convert.ToInt16("0x01", 16))); // 0x01  drop-down symbol in circle
            charList.Add(Convert.ToChar(Convert.ToInt16("0x02", 16))); // 0x02  up-down symbol
            charList.Add(Convert.ToChar(Convert.ToInt16("0x03", 16))); // 0x03  heart symbol
            charList.Add(Convert.ToChar(Convert.ToInt16("0x04", 16))); // 0x04  diamond symbol
            charList.Add(Convert.ToChar(Convert.ToInt16("0x05", 16))); // 0x05  club symbol
            charList.Add(Convert.ToChar(Convert.ToInt16("0x06", 16))); // 0x06  spade symbol
            charList.Add(Convert.ToChar(Convert.ToInt16("0x07", 16))); // 0x07  solid round bullet
            charList.Add(Convert.ToChar(Convert.ToInt16("0x08", 16))); // 0x08  inverse solid round bullet
            charList.Add(Convert.ToChar(Convert.ToInt16("0x0B", 16))); // 0x0B  male symbol
            charList.Add(Convert.ToChar(Convert.ToInt16("0x0C", 16))); // 0x0C  female symbol
            charList.Add(Convert.ToChar(Convert.ToInt16("0x0E", 16))); // 0x0E  double music notes
            charList.Add(Convert.ToChar(Convert.ToInt16("0x0F", 16))); // 0x0F  sun symbol with rays
            charList.Add(Convert.ToChar(Convert.ToInt16("0x10", 16))); // 0x10  right pointer
            charList.Add(Convert.ToChar(Convert.ToInt16("0x11", 16))); // 0x11  left pointer
            charList.Add(Convert.ToChar(Convert.ToInt16("0x12", 16))); // 0x12  up-down arrows
            charList.Add(Convert.ToChar(Convert.ToInt16("0x13", 16))); // 0x13  double exclamation mark
            charList.Add(Convert.ToChar(Convert.ToInt16("0x14", 16))); // 0x14  paragraph symbol
            charList.Add(Convert.ToChar(Convert.ToInt16("0x15", 16))); // 0x15  section symbol
            charList.Add(Convert.ToChar(Convert.ToInt16("0x16", 16))); // 0x16  solid rectangle
            charList.Add(Convert.ToChar(Convert.ToInt16("0x17", 16))); // 0x17  up-down arrow with base
            charList.Add(Convert.ToChar(Convert.ToInt16("0x18", 16))); // 0x18  up arrow
            charList.Add(Convert.ToChar(Convert.ToInt16("0x19", 16))); // 0x19  down arrow
            charList.Add(Convert.ToChar(Convert.ToInt16("0x1A", 16))); // 0x1A  right arrow
            charList.Add(Convert.ToChar(Convert.ToInt16("0x1B", 16))); // 0x1B  left arrow
            charList.Add(Convert.ToChar(Convert.ToInt16("0x1C", 16))); // 0x1C  right angle
            charList.Add(Convert.ToChar(Convert.ToInt16("0x1D", 16))); // 0x1D  left-right arrow
            charList.Add(Convert.ToChar(Convert.ToInt16("0x1E", 16))); // 0x1E  up-pointing triangle
            charList.Add(Convert.ToChar(Convert.ToInt16("0x1F", 16))); // 0x1F  down-pointing triangle
            charList.Add(Convert.ToChar(Convert.ToInt16("0x7F", 16))); // 0x7F  house symbol
        }

        public static string ReplaceInvalidChars(string mystring, char newChar)
        {
            // The table is filled lazily the first time it is needed.
            if (charList.Count == 0)
                NonPrintableCharacters();
            foreach (char c in charList)
            {
                mystring = mystring.Replace(c, newChar);
            }
            return mystring;
        }
    }
}
