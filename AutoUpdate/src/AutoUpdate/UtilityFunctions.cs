/*
 * Gives the updater its helpers: Internet checks through the wininet connection-state call and
 * host-name lookups, FTP listing and download of update files, and small string utilities for
 * escaping, cleaning and digit extraction. The FTP listing methods read Program.IsLogged to decide
 * whether to contact the server at all, and the FTP methods push progress to Program.frm and
 * Program.iProgressPercentage as they work. DownloadFileUsingFTP keeps its request in the reqFTP
 * field for the length of the call. That lets StopDownLoading abort it while the download runs,
 * which makes the download return false. GetFileList and GetFolderList share GetLastName and split
 * the same kind of listing into names with and without a dot.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.IO;
using System.Data;
using System.Xml;
using System.Windows.Forms;


namespace AutoUpdate
{
    public class UtilityFunctions
    {

        /// <summary>
        /// Reports whether wininet marks the connection as going through a proxy by testing the 0x4
        /// bit in the flags it writes. The call's own true/false result is not consulted, and any
        /// exception, such as a missing wininet.dll, yields false.
        /// </summary>
        public bool IsInternetThroughProxy()
        {
            try
            {
                bool flag = false;
                ConnectionState lpdwFlags = 0;
                InternetGetConnectedState(ref lpdwFlags, 0);
                if ((lpdwFlags & ConnectionState.INTERNET_CONNECTION_PROXY) == ConnectionState.INTERNET_CONNECTION_PROXY)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// The outcome depends only on whether a lookup of the fixed host name succeeds. When
        /// wininet reports a connection, isConnectionAvailable tries the lookup first. Whenever
        /// that gives false, or wininet reports no connection, GetHostEntry tries again and either
        /// returns true or throws into the catch that yields false.
        /// </summary>
        public bool IsInternetAvailable()
        {
            try
            {
                bool check = false;
                ConnectionState lpdwFlags = 0;
                if (InternetGetConnectedState(ref lpdwFlags, 0))
                    check = isConnectionAvailable();

                if (!check)
                {
                    // The lookup's result is not read; reaching the next line is the success
                    // signal.
                    System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry("www.google.com");
                    return true;
                }
                return check;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Name resolution is the whole test: a resolved name returns true and any exception from
        /// the lookup returns false. No connection to the host itself is opened.
        /// </summary>
        public bool isConnectionAvailable()
        {
            try
            {
                IPHostEntry hostEntry = System.Net.Dns.GetHostByName("www.google.com");
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Win32 call from wininet.dll that fills lpdwFlags with ConnectionState bits; dwReserved
        /// is passed as 0.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(ref ConnectionState lpdwFlags, int dwReserved);

        /// <summary>
        /// The values are single bits that combine with bitwise OR, so LAN behind a proxy reads 0x2
        /// | 0x4 = 0x6 and is tested one bit at a time with &amp;.
        /// </summary>
        [Flags]
        enum ConnectionState
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        };

        /// <summary>
        /// Parses an XML string into a new DataSet with DTDs prohibited and no resolver, so no
        /// external entity or document is fetched while reading. Any failure is rethrown as a plain
        /// Exception carrying only the original message plus the method name.
        /// </summary>
        private DataSet Deserialize(string mystring)
        {
            DataSet ds = null;
            try
            {
                //Converting XML string to the Dataset

                StringReader sr = new StringReader(mystring);

                ds = new DataSet();

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader xr = XmlReader.Create(sr, settings))
                    ds.ReadXml(xr);


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " :method name=Deserialize");

            }

            return ds;

        }


        /// <summary>
        /// Replaces each character that char.IsSymbol accepts (math, currency, modifier and other
        /// symbols) with a space, keeping length and positions, so "a+b$" becomes "a b ".
        /// Punctuation such as '.' or '-' is not a symbol and stays. Null and empty strings come
        /// back unchanged.
        /// </summary>
        public static string CleanString(string s)
        {
            if (s != null && s.Length > 0)
            {
                StringBuilder sb = new StringBuilder(s.Length);

                foreach (char c in s)
                    sb.Append(char.IsSymbol(c) ? ' ' : c);
                s = sb.ToString();
            }

            return (s);
        }

        public string[] GetFileList(string url)
        {
            StringBuilder result = new StringBuilder();

            FtpWebRequest ftp = null;
            WebResponse response = null;
            StreamReader reader = null;
            // Without a login no request is made, and splitting an empty string returns one empty
            // element rather than an empty array, so callers see a single "" entry.
            if (global::AutoUpdate.Program.IsLogged == false)
            {
                return result.ToString().Split('\n');

            }
            else
            {

                try
                {
                    ftp = (FtpWebRequest)WebRequest.Create(new Uri(url));
                    ftp.UseBinary = true;
                    ftp.KeepAlive = false;
                    ftp.Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>");
                    ftp.Method = WebRequestMethods.Ftp.ListDirectory;

                    response = ftp.GetResponse();

                    reader = new StreamReader(response.GetResponseStream());

                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        // Each listing line is cut down to its last path segment, and a name
                        // containing a dot is taken as a file. So "updates/app.exe" adds "app.exe"
                        // while "updates/data" is skipped, and every kept name also advances the
                        // form's progress by 2.
                        line = GetLastName(line);
                        if (line.IndexOf('.') > -1)
                        {
                            Program.frm.AddProgress(2);
                            result.Append(line);
                            result.Append("\n");
                        }
                        line = reader.ReadLine();
                    }
                    // Drops the trailing separator so Split gives no empty last element. When
                    // nothing was kept, LastIndexOf returns -1, Remove throws, and the catch turns
                    // that into a null result.
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);

                    reader.Close();
                    response.Close();

                    return result.ToString().Split('\n');
                }
                catch (Exception)
                {
                    // Any network, credential or parsing failure gives null, unlike the
                    // not-logged-in case, so callers must test for both.
                    return null;

                }
                finally
                {
                    // Repeats the closes so the reader and response are also released when an
                    // exception leaves the try before the explicit Close calls.
                    if (reader != null) reader.Close();
                    if (response != null) response.Close();
                }
            }

        }

        /// <summary>
        /// Holds the request of the download in progress so StopDownLoading can abort it. It is set
        /// in DownloadFileUsingFTP and cleared in that method's finally, so it is null between
        /// downloads.
        /// </summary>
        FtpWebRequest reqFTP = null;
        public bool DownloadFileUsingFTP(string CompleteFTPPath, string CompleteLocalPath)
        {
            FtpWebResponse response = null;
            Stream reader = null;
            FileStream outputStream = null;
            try
            {
                // The local file is created, or truncated if it exists, before any request is
                // made, so a failed or aborted download leaves an empty or partial file at
                // CompleteLocalPath.
                outputStream = new FileStream(CompleteLocalPath, FileMode.Create);
               
                reqFTP = (FtpWebRequest)WebRequest.Create(new Uri(CompleteFTPPath));
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                reqFTP.UseBinary = true;
                reqFTP.Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>");
                reqFTP.KeepAlive = false;

                response = (FtpWebResponse)reqFTP.GetResponse();

                reader = response.GetResponseStream();
                // ContentLength, the size the server reports for the file, is the divisor for the
                // percentage computed in the loop.
                long totalLength = response.ContentLength;
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];
                readCount = reader.Read(buffer, 0, bufferSize);
                long totalbytes = readCount;
                // Advances the form once per file, after the first block has arrived, separately
                // from the percentage.
                Program.frm.AddProgress(2);
                while (readCount > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                    readCount = reader.Read(buffer, 0, bufferSize);
                    // The count added after each read includes the final read of 0, so the last
                    // value equals the bytes received. With an 8192-byte file read in 2048-byte
                    // blocks, after the second read totalbytes is 4096 and iProgressPercentage
                    // becomes 4096 / 8192 * 100 = 50.
                    totalbytes += readCount;
                    double progress = totalbytes;
                    double max = totalLength;
                    double percentage = (progress / max);
                    Program.iProgressPercentage = (int)(percentage * 100);
                  

                }
               
               

                reader.Close();
                outputStream.Close();
                response.Close();
               
            }
            catch (Exception)
            {
                

                // Any failure returns false, including the exception a read throws after
                // StopDownLoading aborts the request; true is returned only when the read loop
                // ends normally.
                return false;
            }
            finally
            {
                if (outputStream != null)
                    outputStream.Close();
                // Clears the shared request so a later StopDownLoading call has nothing to abort.
                if (reqFTP != null)
                    reqFTP = null;
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
            return true;
        }
       
        /// <summary>
        /// Doubles each backslash by recursion: the text before the first backslash is kept, two
        /// backslashes are emitted, and the rest after it is processed the same way, so a\b becomes
        /// a\\b. Strings without a backslash, empty strings and null come back unchanged.
        /// </summary>
        public string SpecialCharRep(string strToChk)
        {
            int markPos = 0, strLength = 0;
            bool found = false;
            string remaining = strToChk;
            string escaped = "";
            if (!string.IsNullOrEmpty(strToChk))
            {
                markPos = remaining.IndexOf("\\");
                strLength = remaining.Length;
                if (markPos > -1)
                {
                    found = true;
                    escaped += remaining.Substring(0, markPos);
                    if (strLength != markPos)
                    {
                        remaining = remaining.Substring(markPos, strLength - markPos);
                    }
                    else
                    {
                        remaining = "";
                    }
                }
            }
            if (found)
            {
                if (remaining.Length > 0)
                {
                    // The literal "\\\\" is two backslash characters. A backslash at the very end
                    // still reaches this line, since remaining then holds that one character, and
                    // the recursive call on "" returns "".
                    return escaped = escaped + "\\\\" + SpecialCharRep(remaining.Substring(1));
                }
            }
            return strToChk;
        }
        /// <summary>
        /// Doubles every single quote by looping over what is left after each match, so "it's"
        /// becomes "it''s" and "''" becomes "''''". Empty strings and strings without quotes are
        /// returned as given, and a null input fails inside the try so null is returned.
        /// </summary>
        public string SpecialCharChk(string strToChk)
        {
            try
            {
                string escaped = null;
                string remaining = null;
                int markPos = 0, strLength = 0;
                bool done = false;
                bool found = false;
                if (strToChk != "")
                {
                    remaining = strToChk;
                    strLength = strToChk.Length;

                    while (done == false)
                    {
                        markPos = remaining.IndexOf("'");
                        strLength = remaining.Length;

                        if (markPos > -1)
                        {
                            found = true;
                            // Keeps the text up to and including the quote and adds a second quote
                            // after it.
                            escaped += remaining.Substring(0, markPos + 1) + "'";
                            if (strLength != markPos + 1)
                            {

                                remaining = remaining.Substring(markPos + 1, strLength - markPos - 1);
                            }
                            else
                            {
                                remaining = "";

                            }
                        }
                        else
                        {
                            done = true;
                        }
                    }

                    if (found)
                    {
                        return escaped = escaped + remaining;
                    }

                }
            }
#pragma warning disable CS0168 // The variable 'ex' is declared but never used
            catch (Exception ex)
#pragma warning restore CS0168 // The variable 'ex' is declared but never used
            {
            }
            return strToChk;
        }

        /// <summary>
        /// Joins every character that Char.IsNumber accepts, wherever it sits, and parses the
        /// result, so "v1.2.3" gives 123 and "abc" gives -1. Numeric characters that int.Parse
        /// rejects, or a digit run above int.MaxValue, make int.Parse throw, and that exception is
        /// not caught. A null input throws too.
        /// </summary>
        public int DigitsToNumber(string input)
        {
            string myresult = "";

            int result = -1;
            for (int i = 0; i < input.Length; i++)
            {
                if (Char.IsNumber(input[i]))
                {
                    myresult += input[i];

                }
            }
            if (myresult != "")
                result = int.Parse(myresult);
            return result;
        }

        /// <summary>
        /// Has an effect only while DownloadFileUsingFTP is running, because that method clears
        /// reqFTP when it finishes. The abort makes its pending read fail, so the download returns
        /// false.
        /// </summary>
        public void StopDownLoading()
        {
            if (reqFTP != null)
            {
                reqFTP.Abort();
                try { reqFTP.GetResponse().Close(); }
                catch (WebException) { } // an aborted request has no response to close
            }
        }
        /// <summary>
        /// Works like GetFileList but keeps the listing names without a dot, treating them as
        /// folders. The not-logged-in result, the progress steps and the null on failure behave the
        /// same.
        /// </summary>
        public string[] GetFolderList(string url)
        {
            StringBuilder result = new StringBuilder();

            FtpWebRequest ftp = null;
            WebResponse response = null;
            StreamReader reader = null;
            if (Program.IsLogged == false)
            {
                return result.ToString().Split('\n');

            }
            else
            {

                try
                {
                    ftp = (FtpWebRequest)WebRequest.Create(new Uri(url));
                    ftp.UseBinary = true;
                    ftp.KeepAlive = false;
                    ftp.Credentials = new NetworkCredential("<FTP_USER>", "<FTP_PASSWORD>");
                    ftp.Method = WebRequestMethods.Ftp.ListDirectory;

                    response = ftp.GetResponse();

                    reader = new StreamReader(response.GetResponseStream());

                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        line = GetLastName(line);
                        if (line.IndexOf('.') == -1)
                        {
                            Program.frm.AddProgress(2);
                            result.Append(line);
                            result.Append("\n");
                        }
                        line = reader.ReadLine();
                    }
                    // With no dot-free names, the removal throws on index -1 and the method
                    // returns null.
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);

                    reader.Close();
                    response.Close();

                    return result.ToString().Split('\n');
                }
                catch (Exception)
                {
                    return null;
                }
                finally
                {
                    if (reader != null) reader.Close();
                    if (response != null) response.Close();
                }
            }
        }

        /// <summary>
        /// Static genre-name tables shared by all instances; _Genre ends with an empty string
        /// entry.
        /// </summary>
        static string[] _ElleliaGenre = { "Pop-rock", "Funk -disco - soul", "Rnb", "Rap", "Techno - rave", "World music", "house - electro" };


        static string[] _Genre = {"Blues","Classic Rock","Country","Dance","Disco","Funk","Grunge","Hip-Hop","Jazz",
                                              "Metal","New Age","Oldies","Other","Pop","R&B","Rap","Reggae","Rock","Techno","Industrial","Alternative",
                                              "Ska","Death Metal","Pranks","Soundtrack","Euro-Techno","Ambient","Trip-Hop","Vocal","Jazz+Funk","Fusion","Trance",
                                              "Classical","Instrumental","Acid","House","Game","Sound Clip","Gospel","Noise","AlternRock","Bass","Soul","Punk","Space","Meditative",
                                              "Instrumental Pop","Instrumental Rock","Ethnic","Gothic","Darkwave","Techno-Industrial","Electronic","Pop-Folk",
                                              "Eurodance","Dream","Southern Rock","Comedy","Cult","Gangsta","Top 40","Christian Rap",
                                              "Pop/Funk","Jungle","Native American","Cabaret","New Wave","Psychadelic","Rave","Showtunes","Trailer","Lo-Fi","Tribal",
                                              "Acid Punk","Acid Jazz","Polka","Retro","Musical","Rock & Roll","Hard Rock","" };

        /// <summary>
        /// Returns the last segment of a path split on both backslash and forward slash, ignoring
        /// the empty pieces that doubled or trailing separators leave. So "a/b/" yields "b", and
        /// "/" or "" yields "".
        /// </summary>
        string GetLastName(string FileName)
        {
            string[] splitter;

            string[] splitAttr = { @"\", "/" };

            splitter = FileName.Split(splitAttr, StringSplitOptions.RemoveEmptyEntries);
            if (splitter.Length > 0)
                return splitter[splitter.Length-1];
            else
                return "";
        }
    }
}
