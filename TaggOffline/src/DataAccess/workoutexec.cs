/*
 * Loads a workout as a DataSet through WorkoutInfo, copies its key values into static Program
 * fields, and flattens its per-element child tables into simple song and vocal tables.
 * LoadWorkoutInfo fetches by the user's credentials when Program.queue_id is empty and by that
 * queue id otherwise. It then sets the queue id, vocal type, genre list, localized names, number,
 * music style, ids and time on Program. GetSongElements and GetVocalElements take the same workout
 * DataSet and join tables such as startPos and duration to each element on element_Id.
 * GetVocalElements filters on Program.VocalType, which LoadWorkoutInfo sets, so it should run
 * after it. Failures are logged and whatever was built so far is returned rather than thrown.
 */
using System;
using System.Text;
using System.Data;
using TaggOffline.Api;
using TaggOffline.Common;
using System.Resources;
using System.Reflection;
using System.Threading;

namespace TaggOffline.DataAccess
{
    public class WorkoutExec
    {
        /// <summary>
        /// Holds the last DataSet fetched by LoadWorkoutInfo, which is returned on every path,
        /// including the error path. The element methods take a parameter of the same name that
        /// hides this field.
        /// </summary>
        DataSet dsWorkout = null;
        /// <summary>
        /// Vocal reference list, refetched on each GetVocalElements call and looked up by id to
        /// read each vocal's vocal_type; it may be null, which is handled below.
        /// </summary>
        DataSet dsVocals = null;
        /// <summary>
        /// Song reference list, refetched on each GetSongElements call; its song rows are matched
        /// by id against each element's origineforce value to fill spfile.
        /// </summary>
        DataSet dsSpSongs = null;

        /// <summary>
        /// One WorkoutInfo instance serves every remote fetch in this class.
        /// </summary>
        WorkoutInfo workout = new WorkoutInfo();

        public DataSet LoadWorkoutInfo()
        {
            // load workout info
            string sUsername;
            string sPassword;
            try
            {
                sUsername = Program.UserName;
                sPassword = Program.Password;
                if (Program.queue_id == "" || Program.queue_id == null)
                    dsWorkout = workout.GetWorkoutInfo(sUsername, sPassword);
                else
                    dsWorkout = workout.GetWorkoutInfoByQueueId(Program.queue_id);

                // A missing root table makes the Select below throw, which lands in the catch and
                // returns the fetched DataSet with no Program fields changed.
                if (dsWorkout != null)
                {


                    //No worklouts for user   
                    if (dsWorkout.Tables["root"].Select("queue_id > 0").Length < 1)
                    {
                        // With no root row whose queue_id is above 0, every Program workout field
                        // keeps its earlier value and the raw DataSet is returned.
                        return dsWorkout;
                    }
                    // Only the first root row is read, here and for order and musicstyle below,
                    // even when several rows have a queue_id above 0.
                    Program.queue_id = dsWorkout.Tables["root"].Rows[0]["queue_id"].ToString();
                    // The vocal_type column may be absent; the swallowed exception then leaves
                    // Program.VocalType at its previous value.
                    try
                    {
                        Program.VocalType = dsWorkout.Tables["root"].Rows[0]["vocal_type"].ToString();
                    }
                    catch(Exception exvt)
                    {
                    }

                   

                    // Genres are built only while UserLikes is empty. Example: genre rows Pop and
                    // Rock make UserLikes "'Pop','Rock'", which is then kept on later loads.
                    if (Program.UserLikes == "")
                        Program.UserLikes = GetUserGenres(dsWorkout);
                    DataRow[] drTitleNumber = null;
                    DataRow[] drTitleName = null;

                    // Rows with detail_Id 0 carry the workout's own title id and rows with
                    // training_program_Id 0 carry the program title; user type "3" skips the
                    // program title. Without a title table drTitleNumber stays null and indexing
                    // it below throws into the catch.
                    if (dsWorkout.Tables["title"] != null)
                    {
                        drTitleNumber = dsWorkout.Tables["title"].Select("detail_Id=0");

                        if (Program.UserType != "3")
                            drTitleName = dsWorkout.Tables["title"].Select("training_program_Id=0");

                    }
                    DataRow[] drLangString;
                    // For user type "3" sWorkoutAlbum stays empty, so workoutName ends in the
                    // underscore alone, for example "workout3_".
                    string sWorkoutName = "";
                    string sWorkoutAlbum = "";
                    // The language test ignores case; any value other than french, including an
                    // empty one, reads the english table and the english_text column.
                    if (Program.UserLanguage.ToLower() == "french")
                    {
                        drLangString = dsWorkout.Tables["french"].Select("title_Id=" + drTitleNumber[0]["title_id"].ToString());
                        sWorkoutName = drLangString[0]["french_text"].ToString();
                        if (Program.UserType != "3")
                        {
                            if (sWorkoutAlbum == "")
                            {
                                // The album name comes from the language row tied to the training
                                // program id rather than the workout title id, and it is stripped
                                // with RemoveSpecialChar because it is joined into workoutName
                                // below.
                                drLangString = dsWorkout.Tables["french"].Select("title_Id=" + drTitleName[0]["training_program_Id"].ToString() + "and Id=2");
                                sWorkoutAlbum = RemoveSpecialChar(drLangString[0]["french_text"].ToString());
                            }
                        }
                    }
                    else
                    {
                        drLangString = dsWorkout.Tables["english"].Select("title_Id=" + drTitleNumber[0]["title_id"].ToString());
                        sWorkoutName = drLangString[0]["english_text"].ToString();
                        if (Program.UserType != "3")
                        {
                            if (sWorkoutAlbum == "")
                            {
                                drLangString = dsWorkout.Tables["english"].Select("title_Id=" + drTitleName[0]["training_program_Id"].ToString() + "and Id=1");
                                sWorkoutAlbum = RemoveSpecialChar(drLangString[0]["english_text"].ToString());
                            }
                        }
                    }

                    // Example: with no msgWorkout resource, order 3 and album "Cardio_Plus",
                    // workoutName becomes "workout3_Cardio_Plus". workoutTitle uses the unstripped
                    // name, so a title "Cardio Plus" gives "workout3_Cardio Plus".
                    Program.workoutName = GetValueFromResource("msgWorkout", "workout") + dsWorkout.Tables["root"].Rows[0]["order"].ToString() + "_" + sWorkoutAlbum;
                    Program.workoutName = RemoveSpecialChar(Program.workoutName);
                    Program.workoutNumber = dsWorkout.Tables["root"].Rows[0]["order"].ToString();
                    Program.workoutTitle = GetValueFromResource("msgWorkout", "workout") + Program.workoutNumber + "_" + sWorkoutName;
                    Program.workoutAlbum = sWorkoutAlbum;
                    Program.musicstyle = dsWorkout.Tables["root"].Rows[0]["musicstyle"].ToString();
                    // The workout, nextworkout and Training_program tables are optional; when one
                    // is missing its Program id keeps the value from an earlier load.
                    if (dsWorkout.Tables["workout"] != null)
                        Program.workoutId = dsWorkout.Tables["workout"].Rows[0]["id"].ToString();

                    if (dsWorkout.Tables["nextworkout"] != null)
                        Program.nextWorkoutId = dsWorkout.Tables["nextworkout"].Rows[0]["id"].ToString();

                    if (dsWorkout.Tables["Training_program"] != null)
                        Program.Training_program_id = dsWorkout.Tables["Training_program"].Rows[0]["id"].ToString();

                    // Detail is required: if it is missing, this line throws after all the fields
                    // above were already set, and the catch returns with them left in place.
                    Program.workoutTime = dsWorkout.Tables["Detail"].Rows[0]["time"].ToString();

                }
                else
                {
                    return dsWorkout;

                }

            }
            catch (Exception ex)
            {
                // The catch logs and returns the current dsWorkout; any Program fields assigned
                // before the failing line stay changed.
                Logger.Log("\n\n*******************Error**************************:\n");
                Logger.Log("\n Error in LoadWorkoutInfo :\n");
                Logger.Log("\n Error:" + ex.ToString());
                Logger.Log("\n*******************Error**************************:\n\n");
                return dsWorkout;
            }

            // This summary is logged only when the load got all the way through the Detail line.
            Logger.Log("\n\n*******************workout info**************************:\n");
            Logger.Log("\nqueue_id=" + Program.queue_id + ":\n");
            Logger.Log("\nworkoutId =" + Program.workoutId + ":\n");
            Logger.Log("\nUserName =" + Program.UserName + ":\n");
            Logger.Log("\nUserLikes=" + Program.UserLikes + ":\n");
            Logger.Log("\nUserType=" + Program.UserType + ":\n");
            Logger.Log("\n ");
            Logger.Log("\n*******************workout info**************************:\n\n");
            
            return dsWorkout;
        }

        /// <summary>
        /// Remove sSpl char from title
        /// </summary>
        /// <param name="Title"></param>
        /// <returns></returns>
        public string RemoveSpecialChar(string Title)
        {
            // Spaces become underscores before the removals below, so "Rock & Roll" becomes
            // "Rock_&_Roll" and then "Rock__Roll". A null Title throws on the first Replace.
            Title = Title.Replace("é", "e");
            Title = Title.Replace(" ", "_");

            Title = Title.Replace("é", "e");
            Title = Title.Replace("à", "a");
            Title = Title.Replace("î", "i");
            Title = Title.Replace("è", "e");

            //Remove new line character
            Title = Title.Replace("\n", "");

            //Remove sSpl chars
            Title = Title.Replace("�", "");
            Title = Title.Replace(",", "");

            Title = Title.Replace("~", "");

            Title = Title.Replace("#", "");

            Title = Title.Replace("%", "");

            Title = Title.Replace("&", "");

            Title = Title.Replace("*", "");

            Title = Title.Replace("{", "");

            Title = Title.Replace("}", "");

            Title = Title.Replace("<", "");

            Title = Title.Replace(">", "");

            Title = Title.Replace("?", "");

            Title = Title.Replace("|", "");

            // Removing periods turns "No. 1" into "No_1" once the space is replaced.
            Title = Title.Replace(".", "");

            Title = Title.Replace(":", "");

            // Only the two-character sequence "//" is removed, so "a//b" becomes "ab" while "a/b"
            // is kept; backslashes, on the next line, are removed one by one.
            Title = Title.Replace(@"//", "");

            Title = Title.Replace(@"\", "");

            return Title;
        }

        ///Get String from Global  Resources
        public string GetValueFromResource(string ResourceName, string DefaultMessage)
        {
            // Starting from the default means it is returned when the lookup throws, finds no
            // entry or finds an empty string.
            string sMsg = DefaultMessage;
            try
            {

                Assembly assmbly = this.GetType().Assembly;
                //Setting the current culture info to the default.
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;

                // GetString resolves against the thread's UI culture, which the line above has
                // just set to the current culture; that change stays in effect on the calling
                // thread. If no resource with this base name is embedded, the exception is
                // swallowed and the default is returned.
                ResourceManager rm = new ResourceManager("TaggOffline.MusicDetails", assmbly);
                sMsg = rm.GetString(ResourceName);

                if (sMsg == null || sMsg == "")
                    sMsg = DefaultMessage;

            }
            catch (Exception ex)
            {

            }
            return sMsg;

        }

        /// <summary>
        /// Takes genre names from the first of the genre, MusicLikes and Genres tables that exists,
        /// in that order, and uses Program.UserLikes as a scratch comma list while doing so. A
        /// genre table with zero rows still wins, so the other two tables are not tried.
        /// </summary>
        private string GetUserGenres(DataSet workout)
        {
            string sGenres = "";
            Program.UserLikes = "";




            if (workout != null)
            {
                if (workout.Tables["genre"] != null)
                {
                    if (workout.Tables["genre"].Rows.Count > 0)
                    {
                        DataRow[] drs = workout.Tables["genre"].Select();
                        foreach (DataRow d in drs)
                        {
                            if (d["genre_Text"].ToString() != "")
                                Program.UserLikes += d["genre_Text"].ToString() + ",";
                        }
                    }
                }
                else if (workout.Tables["MusicLikes"] != null)
                {
                    DataRow[] drs = workout.Tables["MusicLikes"].Select();
                    foreach (DataRow d in drs)
                    {
                        if (d["genre"].ToString() != "")
                            Program.UserLikes += d["genre"].ToString() + ",";
                    }
                }
                else if (workout.Tables["Genres"] != null)
                {
                    DataRow[] drs = workout.Tables["Genres"].Select();
                    foreach (DataRow d in drs)
                    {
                        if (d["genre"].ToString() != "")
                            Program.UserLikes += d["genre"].ToString() + ",";
                    }
                }
            }

            // Example: UserLikes "Pop,Rock," splits into "Pop", "Rock" and "", which builds
            // "'Pop','Rock',"; the empty piece then trims the final comma. With no genres the
            // result is "", so the caller tries again on the next load.
            if (Program.UserLikes != "")
            {
                string[] sGenre = Program.UserLikes.Split(',');
                for (int i = 0; i < sGenre.Length; i++)
                {
                    if (sGenre[i] == "")
                    {
                        if (sGenres != "")
                        {
                            // Each collected name is followed by a comma, so the last split piece
                            // is empty and this is where the trailing comma is dropped.
                            sGenres = sGenres.Substring(0, sGenres.Length - 1);
                            break;
                        }
                    }
                    sGenres += "'" + sGenre[i] + "',";

                }
            }
            return sGenres;
        }

        /// <summary>
        /// Get SONGS in workout
        /// </summary>
        /// <returns></returns>
        public DataSet GetSongElements(DataSet dsWorkout)
        {
            // This fetch sits outside the try, so an exception from GetSpecificSongInfo reaches
            // the caller instead of being logged here.
            dsSpSongs = workout.GetSpecificSongInfo();
            DataTable dtElements = null;
            DataSet dsSongElements = null;
            try
            {
                // A null dsWorkout throws before the result DataSet is created, so the method then
                // returns null; other failures return the table as built so far.
                dtElements = dsWorkout.Tables["element"];

                dsSongElements = new DataSet();
                // One SongElement row is built per element: Duration, bpmMin, bpmMax and place are
                // ints, and every other column is a string.
                DataTable dtSongElement = dsSongElements.Tables.Add();
                dtSongElement.TableName = "SongElement";
                dtSongElement.Columns.Add("elementid",typeof(string));
                dtSongElement.Columns.Add("startpos",typeof(string));
                dtSongElement.Columns.Add("Duration",typeof(int));
                dtSongElement.Columns.Add("EffectIn", typeof(string));
                dtSongElement.Columns.Add("EffectOut",typeof(string));
                dtSongElement.Columns.Add("bpmMin", typeof(int));
                dtSongElement.Columns.Add("bpmMax", typeof(int));
                dtSongElement.Columns.Add("place", typeof(int));
                dtSongElement.Columns.Add("origineforce", typeof(string));
                dtSongElement.Columns.Add("spfile", typeof(string));
                                
                // Only elements whose song_elements_Id is 0 become songs; GetVocalElements picks
                // its elements through voc_elements_Id in the same way.
                DataRow[] drElements = dtElements.Select("song_elements_Id=0");
                if (drElements != null)
                {
                    
                    foreach (DataRow dr in drElements)
                    {
                        
                        string stElementId = dr["element_Id"].ToString();
                        DataRow drNewSong = dtSongElement.NewRow();
                        drNewSong["elementid"] = stElementId;
                        // DataTable.Select returns an empty array when nothing matches, so an
                        // element without a startPos row reaches the [0] index, throws, and the
                        // catch stops the loop.
                        DataRow[] drStartPosition = dsWorkout.Tables["startPos"].Select("element_Id=" + stElementId);
                        if (drStartPosition != null)
                        {
                            drNewSong["startpos"] = drStartPosition[0]["value"].ToString();

                        }
                        DataRow[] drDurationPosition = dsWorkout.Tables["duration"].Select("element_Id=" + stElementId);
                        if (drDurationPosition != null)
                        {
                            // The duration text must be a whole number: "180" gives 180, while
                            // "180.5" throws, unlike the bpm values below.
                            drNewSong["Duration"] = Convert.ToInt32(drDurationPosition[0]["value"]);

                        }
                        DataRow[] drEffectInPosition = dsWorkout.Tables["effectIn"].Select("element_Id=" + stElementId);
                        if (drEffectInPosition != null)
                        {
                            drNewSong["EffectIn"] = drEffectInPosition[0]["value"].ToString();

                        }

                        DataRow[] drEffectOutPosition = dsWorkout.Tables["effectout"].Select("element_Id=" + stElementId);
                        if (drEffectInPosition != null)
                        {
                            drNewSong["EffectOut"] = drEffectOutPosition[0]["value"].ToString();

                        }

                        DataRow[] drbpmMin = dsWorkout.Tables["bpmMin"].Select("element_Id=" + stElementId);
                        if (drbpmMin != null)
                        {
                            // bpm values go through double so decimal text is accepted;
                            // Convert.ToInt32 rounds to nearest with ties to even, so "127.6"
                            // gives 128 and "120.5" gives 120.
                            double dvalue = Convert.ToDouble(drbpmMin[0]["value"]);
                            drNewSong["bpmMin"] = Convert.ToInt32(dvalue);

                        }

                        DataRow[] drbpmMax = dsWorkout.Tables["bpmMax"].Select("element_Id=" + stElementId);
                        if (drbpmMax != null)
                        {
                            double dvalue = Convert.ToDouble(drbpmMax[0]["value"]);
                            drNewSong["bpmMax"] = Convert.ToInt32(dvalue);

                        }

                        // Here an empty result is checked, so an element without a place leaves
                        // the column as DBNull instead of throwing.
                        DataRow[] drplace = dsWorkout.Tables["element"].Select("element_Id=" + stElementId);
                        if(drplace.Length>0)
                        {
                          drNewSong["place"] = Convert.ToInt32(drplace[0]["place"]);
                        }

                        DataRow[] dforigine = dsWorkout.Tables["origineforce"].Select("element_Id=" + stElementId);
                        if (dforigine != null)
                        {
                            DataRow drOrigineForce = dforigine[0];
                            drNewSong["origineforce"] = drOrigineForce["value"].ToString();
                            // spfile stays DBNull when no song in the reference list has this
                            // origineforce id. A missing song table in dsSpSongs throws into the
                            // catch.
                            DataRow[] dfsongs = dsSpSongs.Tables["song"].Select("id='" + drOrigineForce["value"].ToString() + "'");
                            if (dfsongs.Length > 0)
                            {
                                drNewSong["spfile"] = dfsongs[0]["file"].ToString();
                            }
                        }
                        

                        // A row is added only after all of its lookups succeed, so an element that
                        // throws is left out together with every element after it.
                        dtSongElement.Rows.Add(drNewSong);

                    }

                }
            }
            catch (Exception ex)
            {
                // The error is logged and the SongElement rows collected before the failure are
                // still returned.
                Logger.Log("\n\n*******************Error**************************:\n");
                Logger.Log("\n Error in Getting Song Elements :\n");
                Logger.Log("\n Error:" + ex.ToString());
                Logger.Log("\n*******************Error**************************:\n\n");
            }
            return dsSongElements;
        }

        /// <summary>
        /// Get VOCAL in workout
        /// </summary>
        /// <param name="dsWorkout"></param>
        /// <returns></returns>
        public DataSet GetVocalElements(DataSet dsWorkout)
        {
            // Refreshed on every call; a null result skips the vocal_type filter below instead of
            // failing.
            dsVocals = workout.GetVocalInfo();
            DataTable dtElements = null;
            DataSet dsVocalElements = null;
            try
            {
                dtElements = dsWorkout.Tables["element"];

                dsVocalElements = new DataSet();
                DataTable dtVocalElement = dsVocalElements.Tables.Add();
                dtVocalElement.TableName = "VocalElement";
                dtVocalElement.Columns.Add("elementid", typeof(string));
                dtVocalElement.Columns.Add("startpos", typeof(string));
                dtVocalElement.Columns.Add("Duration", typeof(int));
                dtVocalElement.Columns.Add("vocid", typeof(string));
                dtVocalElement.Columns.Add("text2speech", typeof(string));
                dtVocalElement.Columns.Add("place", typeof(int));
                dtVocalElement.Columns.Add("vocfile", typeof(string));

             
                // With no matching elements the method returns the empty VocalElement table.
                DataRow[] drElements = dtElements.Select("voc_elements_Id=0");
                if (drElements == null)
                    return dsVocalElements;
                if (drElements.Length > 0)
                {
                    foreach (DataRow dr in drElements)
                    {
                        string stElementId = dr["element_Id"].ToString();
                        DataRow drNewVoc = dtVocalElement.NewRow();
                        drNewVoc["elementid"] = stElementId;
                        // Without a vocid row the element is still added, with vocid and vocfile
                        // left as DBNull and no vocal_type check.
                        DataRow[] drVoc = dsWorkout.Tables["vocid"].Select("element_Id=" + stElementId);
                        if (drVoc.Length > 0)
                        {
                            DataRow drvoc = drVoc[0];
                            drNewVoc["vocid"] = drvoc["value"].ToString();
                            // The file name is the vocal id with ".mp3" appended, so a vocid of 42
                            // gives "42.mp3".
                            drNewVoc["vocfile"] = drvoc["value"] + ".mp3";
                            // When Program.VocalType is "1", a vocal whose reference entry has a
                            // vocal_type other than "1" is skipped before it is added. Vocals
                            // missing from the reference list are kept.
                            if (Program.VocalType == "1")
                            {

                                DataRow[] drV = null;
                                if (dsVocals != null)
                                    drV=dsVocals.Tables["voc"].Select("id='" + drNewVoc["vocid"].ToString() + "'");

                                if (drV != null)
                                {
                                    if (drV.Length > 0)
                                    {
                                        if (drV[0]["vocal_type"].ToString() != "1")
                                        {
                                            continue;
                                        }
                                    
                                    }
                                }
                            }
                        }

                        // Unlike songs, the start position is optional here, and a missing one
                        // leaves startpos as DBNull.
                        DataRow[] drStart = dsWorkout.Tables["startPos"].Select("element_Id=" + stElementId);
                        if (drStart.Length > 0)
                        {
                            drNewVoc["startpos"] = drStart[0]["value"].ToString();

                        }

                        // Vocal rows always get a Duration of 0; only their start position and
                        // place come from the data.
                        drNewVoc["Duration"] = 0;

                        DataRow[] drplace = dsWorkout.Tables["element"].Select("element_Id=" + stElementId);
                        if (drplace.Length > 0)
                        {
                            drNewVoc["place"] = Convert.ToInt32(drplace[0]["place"]);
                        }
                        dtVocalElement.Rows.Add(drNewVoc);

                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Log("\n\n*******************Error**************************:\n");
                Logger.Log("\n Error in Getting Vocal Info :\n");
                Logger.Log("\n Error:" + ex.ToString());
                Logger.Log("\n*******************Error**************************:\n\n");
            }
            return dsVocalElements;
        }

        /// <summary>
        /// Reads the workout XML from a fixed local file instead of going through WorkoutInfo. It
        /// adds a workout column to the detail table and fills only the first detail row with the
        /// id of the workout row whose workout_id matches. If anything fails before the detail
        /// table is assigned, null is returned.
        /// </summary>
        public DataTable GetWorkoutDetails()
        {
            DataSet dsWork;
            DataSet dsWorkout;
            DataTable dtDetail = null;
            try
            {
                dsWork = new DataSet();

                dsWork.ReadXml(@"D:\DevUser(Do not Delete)\Projects\Tagg offline\DOC\ELLELIA.xml");

                dsWorkout = dsWork;

                DataTable dtWork = dsWorkout.Tables["workout"];
                dtDetail = dsWorkout.Tables["detail"];
                dtDetail.Columns.Add("workout");
                DataRow[] drDetails = dtDetail.Select();
                DataRow dDetail = drDetails[0];
                // Example: a detail row with workout_id 0 selects the workout rows matching
                // "workout_id=0", and the first of them supplies the id.
                DataRow[] drWorks = dtWork.Select("workout_id=" + dDetail["workout_id"]);
                DataRow drdWork = drWorks[0];
                dDetail["workout"] = drdWork["id"].ToString();


            }
            catch (Exception ex)
            {
                Logger.Log("\n\n*******************Error**************************:\n");
                Logger.Log("\n Error in GetWorkoutDetails() :\n");
                Logger.Log("\n Error:" + ex.ToString());
                Logger.Log("\n*******************Error**************************:\n\n");
            }
            return dtDetail;
        }
        /// <summary>
        /// Writes a DataSet as XML through a StringWriter into a local string; failures are logged
        /// rather than thrown.
        /// </summary>
        private void Serialize()
        {
            string sSongs;
            try
            {
                DataSet ds = new DataSet();
                System.IO.StringWriter sw = new System.IO.StringWriter();
                ds.WriteXml(sw);
                sSongs = sw.ToString();
            }
            catch (Exception ex)
            {
                Logger.Log("\n\n*******************Error**************************:\n");
                Logger.Log("\n Error in Serialize() :\n");
                Logger.Log("\n Error:" + ex.ToString());
                Logger.Log("\n*******************Error**************************:\n\n");
            }

        }
        /// <summary>
        /// Parses XML text into a local DataSet through a StringReader; malformed XML is logged by
        /// the catch instead of thrown.
        /// </summary>
        private void Deserialize(string mystring)
        {
            try
            {
                System.IO.StringReader  sr = new System.IO.StringReader(mystring);
                DataSet d = new DataSet();
                d.ReadXml(sr);
            }
            catch (Exception ex)
            {
                Logger.Log("\n\n*******************Error**************************:\n");
                Logger.Log("\n Error in DeSerialize() :\n");
                Logger.Log("\n Error:" + ex.ToString());
                Logger.Log("\n*******************Error**************************:\n\n");
            }
        }

    }
}
