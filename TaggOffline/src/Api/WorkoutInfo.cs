/*
 * Fetches workout, vocal and song data from a web service and sends genre and MP3-status updates
 * to it. Each method builds a request URL from a fixed address or an appSettings entry, adding
 * query values escaped by EncodeQueryValue. Read methods return the reply as a DataSet, loaded
 * either through XmlDataDocument.DataSet.ReadXml or through ApiFunctions.GetXML. Update methods
 * return true only when the reply parsed into at least one table. Every method catches all
 * exceptions, logs only the message and returns null or false, so callers must check the result
 * instead of expecting an exception.
 */
using System;
using System.Data;
using System.Xml;
using TaggOffline.Common;
using System.Configuration;

namespace TaggOffline.Api
{
    /// <summary>
    /// Class to consume web-api request about workout information.
    /// </summary>
    #region WorkoutInfo
    public class WorkoutInfo
    {

        /// <summary>
        /// Api request to get workout information on the background.
        /// </summary>
        #region GetWorkoutInfoByQueueId

        /// <summary>
        /// Api request to get workout by queue id.
        /// </summary>
        /// <param name="queueID"></param>
        /// <returns></returns>
        #region GetWorkoutInfoByQueueId
        public DataSet GetWorkoutInfoByQueueId(string queueID)
        {
            // Stays null when the request or the parse fails, and that null is what the caller
            // receives.
            DataSet dataSet = null;
            try
            {
                string api = "http://www.workouts.example/webservices/GetWorkoutByQueueId.php";
                XmlDataDocument xmld = new XmlDataDocument();
                // ReadXml given a string treats it as a URL, downloads the reply and infers tables
                // from its elements; the queue id is escaped, so "a b" is sent as "a%20b".
                xmld.DataSet.ReadXml(api + "?queueID=" + EncodeQueryValue(queueID));
                dataSet = new DataSet("dsWorkouts");
                // The caller receives the DataSet bound to the XmlDataDocument, holding whatever
                // tables ReadXml inferred from the reply.
                dataSet = xmld.DataSet;
            }
            catch (Exception ex)
            {
                // Only the message is logged and the stack trace is dropped; the method then
                // returns the null set.
                Logger.Log(ex.Message);
            }
            return dataSet;
        }
        #endregion GetWorkoutInfoByQueueId

        #endregion GetWorkoutInfoByQueueId

        /// <summary>
        /// Api request to get workout information.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        #region GetWorkoutInfo
        public DataSet GetWorkoutInfo(string userName, string password)
        {
            DataSet dataSet = null;
            try
            {
                // A missing appSettings key gives null here, so ToString throws; the catch logs it
                // and the method returns null.
                string api = ConfigurationManager.AppSettings["GetWorkoutInQueue_api"].ToString();
                XmlDataDocument xmld = new XmlDataDocument();
                // Both credentials are escaped, so an & or = inside them cannot split the query; a
                // password "a&b" is sent as "a%26b".
                xmld.DataSet.ReadXml(api + "?username=" + EncodeQueryValue(userName) + "&password=" + EncodeQueryValue(password));
                dataSet = new DataSet("dsWorkouts");
                dataSet = xmld.DataSet;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
            return dataSet;
        }
        #endregion

        /// <summary>
        /// Api request to get all workout information.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="langId"></param>
        /// <returns></returns>
        #region GetAllWorkouts
        public DataSet GetAllWorkouts(string userName, string langId)

        {
            DataSet dataSet = null;
            try
            {
                string api = "http://www.workouts.example/webservices/GetAllWorkoutInQueue.php";
                XmlDataDocument xmld = new XmlDataDocument();
                // The language id is passed as an opaque string under the lang_id parameter; a
                // null langId is sent as an empty value rather than failing.
                xmld.DataSet.ReadXml(api + "?username=" + EncodeQueryValue(userName) + "&lang_id=" + EncodeQueryValue(langId));
                dataSet = new DataSet("dsWorkouts");
                dataSet = xmld.DataSet;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
            return dataSet;
        }
        #endregion

        /// <summary>
        /// Api request to get vocal information.
        /// </summary>
        /// <returns></returns>
        #region GetVocalInfo
        public DataSet GetVocalInfo()
        {
            DataSet dataSet = null;
            try
            {
                // The configured address is requested as it stands, with no query values added.
                string api = ConfigurationManager.AppSettings["GetVocalInfo_api"].ToString();
                TaggOffline.Common.ApiFunctions obAPI = new ApiFunctions();
                // ApiFunctions does the download and the parse; any exception it throws ends in
                // the catch below, and null is returned.
                dataSet = obAPI.GetXML(api);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
            return dataSet;
        }
        #endregion

        /// <summary>
        /// Api request to get specific song information.
        /// </summary>
        /// <returns></returns>
        #region GetSpecificSongInfo
        public DataSet GetSpecificSongInfo()
        {
            DataSet dataSet = null;
            try
            {
                // Like GetVocalInfo, this takes no arguments, so any song selection must already
                // be part of the configured address.
                string api = ConfigurationManager.AppSettings["GetSpecificSongInfo_api"].ToString();
                TaggOffline.Common.ApiFunctions obAPI = new ApiFunctions();
                dataSet = obAPI.GetXML(api);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
            return dataSet;
        }
        #endregion

        /// <summary>
        /// Api request to delete user tag detetcted genre by username.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        #region DeleteUserTagDetectedGenre
        public bool DeleteUserTagDetectedGenre(string userName)
        {
            DataSet dataSet = null;
            try
            {
                string api = ConfigurationManager.AppSettings["DeleteUserTagDetectedGenre_api"].ToString();
                TaggOffline.Common.ApiFunctions obAPI = new ApiFunctions();
                // The username is appended after a "?", so the configured address must not carry
                // its own query string, or the URL would hold two.
                dataSet = obAPI.GetXML(api + "?username=" + EncodeQueryValue(userName));
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
            // A failed request or an unreadable reply is reported as a failure.
            return dataSet != null && dataSet.Tables.Count > 0;
        }
        #endregion

        /// <summary>
        /// Api request to update MP3 generation status by queue id.
        /// </summary>
        /// <param name="queue_id"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        #region UpdateMP3GenerationStatus
        public bool UpdateMP3GenerationStatus(string queue_id, string status)
        {
            DataSet dataSet = null;
            try
            {
                string api = ConfigurationManager.AppSettings["UpdateMP3GenerationStatus_api"].ToString();
                TaggOffline.Common.ApiFunctions obAPI = new ApiFunctions();
                // Both the queue id and the status are escaped, so a status such as "done ok" is
                // sent as "done%20ok".
                dataSet = obAPI.GetXML(api + "?queue_id=" + EncodeQueryValue(queue_id) + "&status=" + EncodeQueryValue(status));
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
            // A failed request or an unreadable reply is reported as a failure.
            return dataSet != null && dataSet.Tables.Count > 0;
        }
        #endregion

        /// <summary>
        /// Api request to update tag detected genre by username and genre.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="genre"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        #region UpdateTagDetectedGenre
        public bool UpdateTagDetectedGenre(string username, string genre, int count)
        {
            DataSet dataSet = null;
            try
            {
                string api = ConfigurationManager.AppSettings["UpdateTagDetectedGenre_api"].ToString();
                TaggOffline.Common.ApiFunctions obAPI = new ApiFunctions();
                // The count is an int and goes through its default ToString without escaping, so 3
                // gives "&count=3" and -3 gives "&count=-3".
                dataSet = obAPI.GetXML(api + "?username=" + EncodeQueryValue(username) + "&genre=" + EncodeQueryValue(genre) + "&count=" + count);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }
            // A failed request or an unreadable reply is reported as a failure.
            return dataSet != null && dataSet.Tables.Count > 0;
        }
        #endregion

        /// <summary>
        /// Escapes one query value and maps null to an empty string, so every request builder can
        /// pass arguments through without its own null checks.
        /// </summary>
        private static string EncodeQueryValue(string value)
        {
            // Uri.EscapeDataString throws ArgumentNullException on null, so a null argument is
            // sent as an empty parameter such as "username=" instead.
            if (value == null)
            {
                return string.Empty;
            }
            // Percent-encodes everything except unreserved characters, so "rock & roll" becomes
            // "rock%20%26%20roll".
            return Uri.EscapeDataString(value);
        }
    }
    #endregion
}
