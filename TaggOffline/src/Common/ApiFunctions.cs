/*
 * Fetches XML over HTTP and turns it into a DataSet. GetXML sends a direct request, reads the
 * whole body as a string and hands it to Deserialize, which parses it with DTDs prohibited. Each
 * failure along the way ends in a null return rather than an exception, so callers must check for
 * null. GetValueFromResource supplies localized message text from the TaggOffline.Login resources
 * and falls back to a built-in default.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Data;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Xml;
using System.Windows.Forms;

namespace TaggOffline.Common
{
    public class ApiFunctions
    {
        /// <summary>
        /// Returns the parsed reply, or null when creating the request, getting the response,
        /// reading or parsing fails; exceptions are swallowed here.
        /// </summary>
        public DataSet GetXML(string endPoint)
        {
            DataSet xmlDataSet = null;
            try
            {
                HttpWebRequest httpWebRequest = WebRequest.Create(endPoint) as HttpWebRequest;
                // An empty proxy sends the request straight to the host and ignores any proxy
                // configured on the machine.
                httpWebRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    String responseString = null;

                    // A status other than OK that reaches this point only shows a message box; the
                    // body is still read and parsed below.
                    if (httpWebResponse.StatusCode != HttpStatusCode.OK)
                    {
                        MessageBox.Show(GetValueFromResource("mconnectedToServer", "Ellelia encountered problem in connecting to server.The internet connectivity has been lost OR may be the website is temporarily unavailable."), "Ellelia");
                    }

                    using (var dataStream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(dataStream))
                        {
                            responseString = reader.ReadToEnd();
                        }
                    }
                    xmlDataSet = Deserialize(responseString);
                }
            }
            catch (Exception ex)
            {
            }
            return xmlDataSet;
        }



        /// <summary>
        /// Looks up ResourceName in the TaggOffline.Login resources; a missing, empty or failing
        /// lookup yields DefaultMessage.
        /// </summary>
        private string GetValueFromResource(string ResourceName, string DefaultMessage)
        {
            string str = DefaultMessage;
            try
            {
                Assembly myAssembly = this.GetType().Assembly;
                // ResourceManager.GetString uses the thread's UI culture, so copying the regional
                // culture into it makes the lookup follow the user's regional settings.
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;
                ResourceManager rm = new ResourceManager("TaggOffline.Login", myAssembly);
                str = rm.GetString(ResourceName);
                if (str == "" || str==null)
                    str = DefaultMessage;
            }
            catch (Exception ex)
            {
            }
            // Turns each literal backslash-n pair in the text into a real line break, so "line
            // one\nline two" becomes two lines.
            return Regex.Replace(str, @"\\n", "\n");
        }

        /// <summary>
        /// Builds a GET request with keep-alive turned off, and returns null if WebRequest.Create
        /// throws, for example on a malformed URI.
        /// </summary>
        private HttpWebRequest CreateWebRequest(string endPoint)
        {
            HttpWebRequest httpWebRequest = null;
            try
            {

                httpWebRequest = (HttpWebRequest)WebRequest.Create(endPoint);
                httpWebRequest.Method = "GET";
                httpWebRequest.KeepAlive = false;
                httpWebRequest.ContentType = "application/text/xml";
            }
            catch (Exception ex)
            {
            }
            return httpWebRequest;
        }

        private void Serialize()
        {
            try
            {
                DataSet dtSet = new DataSet();
                StringWriter sw = new StringWriter();
                dtSet.WriteXml(sw);
                string mystring = sw.ToString();
            }
            catch (Exception e)
            {
            }
        }

        public DataSet Deserialize(string mystring)
        {
            DataSet dtSet = null;
            try
            {
                StringReader sr = new StringReader(mystring);
                dtSet = new DataSet();
                XmlReaderSettings settings = new XmlReaderSettings();
                // A document that carries a DTD makes ReadXml throw, and the catch below turns
                // that into a null result; with no resolver, no external entity or schema is
                // fetched.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader xmlReader = XmlReader.Create(sr, settings))
                {
                    dtSet.ReadXml(xmlReader);
                }
            }
            catch (Exception e)
            {
                dtSet = null;
            }
            // On a parse error, or a null input, this returns null, as GetXML does on a failed
            // request, so a partly filled DataSet is never taken as a valid reply.
            return dtSet;
        }
    }
}
