/*
 * Fetches XML from an HTTP endpoint and loads it into a DataSet. GetXML sends the request without
 * any proxy, reads the whole body as text and hands it to Deserialize, which parses it with DTDs
 * prohibited. GetXML turns every failure into a null return, while the private helpers rethrow
 * errors as plain Exceptions carrying the original message and their method name.
 */
using System;

using System.Data;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Xml;


namespace TaggOffline.Common
{
   public class ApiFunctions
    {
        public DataSet GetXML(string endPoint)
        {
            DataSet result = null;

            try
            {
                HttpWebRequest request = WebRequest.Create(endPoint) as HttpWebRequest;
                
                // An empty proxy sends the request directly, so system proxy settings are ignored.
                request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    string data = null;
                    // A response that is not 200 OK throws here, and the catch below turns it into
                    // null, like every other failure in the method.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        string msg = String.Format("POST failed. Received HTTP {0}",
                        response.StatusCode);
                        throw new ApplicationException(msg);
                    }
                    using (Stream responseStream = response.GetResponseStream())
                      
                    using (StreamReader  sr = new StreamReader(responseStream))
                        data = sr.ReadToEnd();

                    result = Deserialize(data);

                }

            }
            catch (Exception)
            {
                return null;
            }
            return result;
        }
        /// <summary>
        /// Builds a GET request without keep-alive. A non-HTTP address makes the as cast give null,
        /// so the property assignment that follows throws, and that is rethrown with the method
        /// name.
        /// </summary>
        private HttpWebRequest CreateWebRequest(string endPoint)
        {
            HttpWebRequest result = null;

            try
            {
                result = WebRequest.Create(endPoint) as HttpWebRequest;
                result.Method = "GET";
                result.KeepAlive = false;
                result.ContentType = "application/text/xml";

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " :method name=CreateWebRequest");
            }

            return result;
        }

        private void Serialize()
        {
            try
            {
                //Converting Dataset to the XML string
                DataSet ds = new DataSet();
                StringWriter sw = new StringWriter();
                ds.WriteXml(sw);
                string result = sw.ToString();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " :method name=Serialize");
            }

        }

        /// <summary>
        /// With no resolver and DTDs prohibited, the reply cannot pull in external entities. A null
        /// string makes the StringReader constructor throw, which surfaces as the wrapped
        /// Exception.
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


    }
}
