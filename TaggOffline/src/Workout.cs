/*
 * Builds one workout MP3 on the user's machine from a queued server job. Generate checks that a
 * job exists, that the target drive has room and that the song library passes its check, then runs
 * three stages in order. GenerateVocals places the spoken clips on a timeline built from their
 * start positions, with an intro and an outro around them, and writes Vocals\vocals.wav.
 * GenerateBgSongs fills each song element's duration from the user's library or from bundled song
 * packs, with ambient music for the intro and outro, and writes BgSongs\BgSongs.wav. GenerateMP3
 * mixes the two files, converts and tags the result and reports it to the server. The stages share
 * instance fields (durations, the selected-song list, the current element's BPM range) and the
 * static Program state, and each stops early when Program.IsLogged turns false or
 * Program.workoutIdleFlag turns true.
 */
using System;
using System.Collections;
using System.IO;
using System.Configuration;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace TaggOffline
{
	/// <summary>
	/// The workout class is called when the user clicks the generate button in the music analysis tab.
	/// THis class does all the tasks starting from reading the user selected values from the user Genre and vocal genre to
	/// generating the vocals and background songs and mixing them together to generate the workout MP3 file.
	/// </summary>
	public class Workout 
	{
		/// <summary>
		/// No code in this class assigns this field after its initializer. Generate loads a local
		/// DataSet of the same name and passes that down, so only GetUserGenres reads this one.
		/// </summary>
		DataSet dsWorkout = new DataSet();
		/// <summary>
		/// Song elements of the workout, loaded by GenerateBgSongs. Each row carries a BPM range, a
		/// duration to fill and optional origineforce and spfile names.
		/// </summary>
		DataSet dsSongElement = new DataSet();
		/// <summary>
		/// Vocal elements loaded by GenerateVocals. Each row carries vocid, vocfile and startPos in
		/// seconds; a startPos of -1 means the clip plays straight after the previous one.
		/// </summary>
		DataSet dsVocElement = new DataSet();
		/// <summary>
		/// Audio wrapper used for conversion, volume, padding, trimming, concatenation and mixing.
		/// Every call here works from file paths built in this class.
		/// </summary>
		Common.SoxFunctions oSox = new Common.SoxFunctions();
		BusinessFacade.WorkoutSystem oWorkout = new BusinessFacade.WorkoutSystem();
		BusinessFacade.MusicSystem oMusic = new BusinessFacade.MusicSystem();
		private string songType;
		/// <summary>
		/// BPM bounds of the song element being filled. GetBgSongsFromDB picks its library bands
		/// from them, and GenerateBgSongs picks its song-pack folder from them.
		/// </summary>
		private int bpmMax = 0;
		private int bpmMin = 0;
		/// <summary>
		/// Time still to fill for the current song element, in the same unit as the song durations.
		/// A whole song subtracts its length, a trim or a stop condition sets it to 0, and
		/// GetBgSongsFromDB repeats while it stays above 0.
		/// </summary>
		private int bgTotDuration =0;
		/// <summary>
		/// Counter added to temp file names so that the same song used twice in a run gets distinct
		/// wav files. It is never reset here; GenerateVocals uses its own local cnt instead.
		/// </summary>
		private int cnt = 0;
		/// <summary>
		/// Length of the song GenerateBgSongs considered last. When getDuration throws, it keeps
		/// the previous song's value.
		/// </summary>
		private int duration = 0;
		/// <summary>
		/// Total placed for the current element. It is reset to 0 for each element and is only
		/// added to after that.
		/// </summary>
		private int testduration = 0;
		/// <summary>
		/// Space-separated list of quoted background wav paths in play order: intro ambient, then
		/// each element's songs, then outro ambient. Nothing in this class clears it, and
		/// Concatenate receives it with the output path added at the end.
		/// </summary>
		private string selBgSong = "";
		/// <summary>
		/// Music library loaded by GenerateBgSongs. Rows get their Selected flag set as songs are
		/// used, so later searches pass over them.
		/// </summary>
		dsMusicLib dsMusicT=null;
		/// <summary>
		/// Set by GetBgSongsFromDB when an element must come from a bundled song pack instead of
		/// the library. GenerateBgSongs(DataRow[]) reads it and clears it at its start.
		/// </summary>
		bool selectSpecificFlag = false;
		/// <summary>
		/// Working folder under the user's Personal folder. The Vocals, BgSongs and workout
		/// subfolders and their temp folders are created under it when needed.
		/// </summary>
		private string tempFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Ellelia\";
		/// <summary>
		/// Intro and outro lengths in ms. GenerateIntroVocals and GenerateOutroVocals set them, and
		/// GenerateIntroBg and GenerateOutroBg read them, so the vocals must be generated before
		/// the background.
		/// </summary>
		int IntroDuration = 0;
		int OutroDuration = 0;
		/// <summary>
		/// Cached list of ambient mp3 FileInfo objects shared by GetRandomFileFromDir,
		/// GenerateIntroBg and GenerateOutroBg. A file that fails to convert is removed from it.
		/// </summary>
		private ArrayList ambientFiles = new ArrayList();
		/// <summary>
		/// Server API that receives the generation status for Program.queue_id.
		/// </summary>
		TaggOffline.Api.WorkoutInfo workout = new TaggOffline.Api.WorkoutInfo();
		/// <summary>
		/// Destination folder for the final file, read from the registry in Generate. GenerateMP3
		/// switches it to the default folder when conversion into the chosen folder leaves no file.
		/// </summary>
		string MP3PATH="";
		public Workout()
		{
		}

		/// <summary>
		/// The generate funciton introduces the workout, reads the wrokout information either from the web
		/// or from the database.Generates the vocals by calling the GenerateVocals function
		/// Generates the bg songs by calling the GenerateBgSongs function
		/// Generates the mp3 file by calling the GenerateMp3 file
		/// When any of the fucnitons return an error, the exception is logged in thelog file and 
		/// the respective sub flags are not set so the Processbar flags indicating the end of the job
		/// done by the individual functions wont be set and the msgs displaying the dialogs will be actiated.
		/// </summary>
		public void Generate()
		{
			// workoutExist starts false, so a failure while loading the workout info leaves the
			// run idle.
			bool workoutExist = false;
			BusinessFacade.WorkoutSystem ws=new BusinessFacade.WorkoutSystem();
			DateTime endTime;
			DateTime startTime = DateTime.Now;
			DataSet dsWorkout = null;
			try
			{
				// Loads the queued job. A row in table root with a queue_id above 0 means a
				// workout is waiting.
				dsWorkout = ws.LoadWorkoutInfo();

				// queue_id is cleared whenever no queued workout is found, whether the set came
				// back empty or null.
				if(dsWorkout!=null)
				{
					if (dsWorkout.Tables["root"].Select("queue_id>0").Length < 1)
					{
						workoutExist = false;
						Program.queue_id = "";
					}
					else
					{
						workoutExist = true;
					}
				}
				else
				{
					workoutExist = false;
					Program.queue_id = "";
				}
			}
			catch(Exception ex)
			{
				Logger.Log("\n Error in loading the workout info from the server :\n");
				Logger.Log("\n Error:" + ex.ToString());
			}

			// With no job, only the idle flag and the status text change; nothing is written to
			// disk.
			if(!workoutExist)
			{
				Program.workoutIdleFlag=true;
				Program.workoutStatus = "Currently there is no workout generation in progress.Please invoke the workout generation via your Ellelia web account. ";
			}
			else
			{
				try
				{
					// The registry value MP3PATH takes priority. An empty or null value falls back
					// to a fixed folder under the user's Personal folder. A failed read is only
					// logged, and MP3PATH keeps its previous value.
					Common.MyRegistry objMyReg=new Common.MyRegistry();
					MP3PATH = objMyReg.Read("MP3PATH");
					if(MP3PATH == "" || MP3PATH==null)
						MP3PATH = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Seance_Ellelia";
				}
				catch(Exception ex)
				{
					Logger.Log("\n Error in accessing the registry for getting the path for saving the workout mp3:\n");
					Logger.Log("\n Error:" + ex.ToString());
				}
				// IsEnoughDiskSpace is called outside any try, so an exception it throws ends
				// Generate.
				if(!IsEnoughDiskSpace())
				{
					Program.workoutIdleFlag = true;
					// MessageBox.Show blocks until the user dismisses it. The run then stays idle
					// and Program.Status is not changed.
					System.Windows.Forms.MessageBox.Show(GetValueFromResource("msgNotEnoughDiskSpace","You do not have enough space on your hard disk to generate a session mp3. You must free up space so that Ellelia can generate your session. Thank you"));	
				}
				else
				{
					Program.Status = "W";
					// This library check gates the whole run. On false, only a log line and the
					// idle flag are written.
					if(!oMusic.IsAnalyzeEnoughSongs())
					{
						Logger.Log("IsAnalyzeEnoughSongs ()  return false in Generate workout function \n");
						Program.workoutIdleFlag=true;
					}
					else
					{
						Logger.Log("********************************************************************************\n");
						Logger.Log("Workout MP3 generation starts.....\n ");
						Logger.Log("starttime = " + DateTime.Now + " \n");
						// startTime is reset before each stage, so each "Time taken" log line
						// measures a single stage.
						startTime = DateTime.Now;
						// Clearing the idle flag marks a run as in progress. Every stage polls
						// this flag and stops once it turns true.
						Program.workoutIdleFlag=false;
						Program.workoutPbStatus = "start";
						Program.workoutStatus = "Preparing to generate mp3 workout..";	
						try
						{
							Logger.Log("\n\n *************************************************************\n \n");
							Logger.Log("New workout mp3 generation starts...");
							Logger.Log("\n **********************Workout Information******************* \n");
							Logger.Log("Workout Name : " + Program.workoutName + "\n");
						}
						catch (Exception ex)
						{
						}
						//Generate the vocals
						try
						{
							// Vocals run first because GenerateIntroVocals sets IntroDuration,
							// which GenerateIntroBg later reads to size the ambient intro. An
							// exception from any stage is logged, and the next stage still runs
							// unless the flags stop it.
							GenerateVocals(dsWorkout);
						}
						catch (Exception ex)
						{
							Logger.Log("\n Error in  GenerateVocals():\n");
							Logger.Log("\n Error:" + ex.ToString());
						}
						try
						{
							Logger.Log("Generating background songs..... ");
							Logger.Log("starttime = " + DateTime.Now + " \n");
							startTime = DateTime.Now;
						}
						catch (Exception ex)
						{
						}
						//Generate the background songs
						try
						{
							// This return, like the others below it, skips the closing lines of
							// Generate, so UserLikes, workoutName and queue_id keep their values
							// after a logout or cancel.
							if (!Program.IsLogged || Program.workoutIdleFlag)
								return;
							GenerateBgSongs(dsWorkout);
						}
						catch (Exception ex)
						{
							Logger.Log("\n Error in  GenerateBgSongs():\n");
							Logger.Log("\n Error:" + ex.ToString());
						}
						if (Program.workoutIdleFlag)
							return;
						try
						{
							Logger.Log("endtime = " + DateTime.Now + " \n");
							endTime = DateTime.Now;
							Logger.Log("Time taken = " + (endTime - startTime) + " \n");
							Logger.Log("background song generation ends...");
						}
						catch (Exception ex)
						{
						}
						//Generate the mp3 by mixing bg songs and vocals
						try
						{
							// The flags are checked again because the background stage sets
							// bgTotDuration to 0 and returns when it sees a logout or cancel.
							if (!Program.IsLogged || Program.workoutIdleFlag)
								return;
							GenerateMP3();
						}
						catch (Exception ex)
						{
							Logger.Log("\n Error in  GenerateMP3():\n");
							Logger.Log("\n Error:" + ex.ToString());
						}
						try
						{
							Logger.Log("mp3 generation ends...");
							Logger.Log("\n **************************************************** \n");
						}
						catch (Exception ex)
						{
						}
						// These Program values are cleared only when the run reaches this point
						// without an early return.
						Program.UserLikes = "";
						Program.workoutName = "";
						Program.queue_id = "";
					}
				}
			}
		}

		
		/// <summary>
		/// As the workout generation is a heavy RAM job, it would be better to check if enough space 
		/// is there or not. If there is not enough space the process exit without further storage consumption
		/// And also if we have the duration in minutes we would be able to calculate the required disk space.
		/// </summary>
		bool IsEnoughDiskSpace()
		{
			// Takes the drive part of MP3PATH, for example "C:" from a path that starts with C:\,
			// and reads its FreeSpace through WMI's Win32_LogicalDisk. A path shorter than two
			// characters makes Substring throw.
			string drive=MP3PATH.Substring(0,2);
			System.Management.ManagementObject d=
				new System.Management.ManagementObject("win32_logicaldisk.deviceid='" + drive + "'");
			d.Get();
			// Allows 10 MiB per workout minute. A 45-minute workout needs 45 × 10 × 1,048,576 =
			// 471,859,200 bytes. The product is formed in int, which can hold it for workouts of
			// up to 204 minutes.
			int workoutdurationInMin=Convert.ToInt32(Program.workoutTime);
			ulong totalspaceRequired = Convert.ToUInt64((workoutdurationInMin) * 10 * 1048576);
			ulong FreeSpace=Convert.ToUInt64(d["FreeSpace"]);
			// The comparison is strict, so free space exactly equal to the requirement counts as
			// not enough.
			if (FreeSpace > totalspaceRequired)
				return true;
			else
				return false;
		}


		/// <summary>
		/// The GenerateMP3 function does the followign steps.
		/// Gets the user selected MP3 path from the database.
		/// Mix the generated vocals and bg songs into a wav file.
		/// Converts the wav file the the desired mp3 file
		/// Sets the ID3 tag info for the final mp3 file based on the user prefernce.
		/// Reteives the user preference to load the file in the itunes.
		/// Loads the file onto the itunes.
		/// </summary>
		private void GenerateMP3()
		{
			DateTime endTime = DateTime.Now;
			DateTime startTime = DateTime.Now;
			ID3.MP3ID3TAG.ID3Info id3Info = null;
			// The flags are checked again here because a logout or cancel can happen while the
			// background stage runs.
			if (!Program.IsLogged || Program.workoutIdleFlag)
				return;
			try
			{

				// The temp workout folder holds the mixed wav before MP3 conversion for every user
				// type except "3".
				if (!Directory.Exists(tempFolderPath + @"\workout\"))
					Directory.CreateDirectory(tempFolderPath + @"\workout\");
			}
			catch (Exception ex)
			{
				Logger.Log("\n Error in  creating folder --workout--:\n");
				Logger.Log("\n Error:" + ex.ToString());
			}
			try
			{
				// MP3PATH is created if it is missing. A failure is only logged, and the
				// conversion below then falls back to the default folder.
				if (!Directory.Exists(MP3PATH))
					Directory.CreateDirectory(MP3PATH);
			}
			catch (Exception ex)
			{
				Logger.Log("\n Error in creating the user selected path for saving the workout:\n");
				Logger.Log("\n Error:" + ex.ToString());
			}
			try
			{
				// The status text comes from the resources and falls back to the English default
				// when no resource string is found.
				Program.workoutStatus = GetValueFromResource("msgMixing", "Mixing vocals with background songs...");
				Logger.Log("mixing vocals with background songs..... ");
				Logger.Log("starttime = " + DateTime.Now + " \n");
				startTime = DateTime.Now;
			}
			catch (Exception ex)
			{
			}
			// Degree signs are removed from the name here, and every path below also replaces ':'
			// with a space.
			Program.workoutName = Program.workoutName.Replace("°", "");
			try
			{
				//The valiuos file are mixed to make up the workout. As codecs have inter-dependence we have to mix them
				if (!Program.IsLogged || Program.workoutIdleFlag)
					return;
				// UserType "3" renames the workout to workoutId_musicstyle and mixes straight into
				// MP3PATH as a wav, which is its final output. All other users mix into the temp
				// workout folder for MP3 conversion.
				if (Program.UserType == "3")
				{
					Program.workoutName = Program.workoutId + "_" + Program.musicstyle;
					oSox.Mix(tempFolderPath + @"\BgSongs\BgSongs.wav", tempFolderPath + @"\Vocals\vocals.wav", MP3PATH + @"\" + Program.workoutName.Replace(":", " ") + ".wav");
				}
				else
					oSox.Mix(tempFolderPath + @"\BgSongs\BgSongs.wav", tempFolderPath + @"\Vocals\vocals.wav", tempFolderPath + @"\workout\" + Program.workoutName.Replace(":", " ") + ".wav");
			}
			catch (Exception ex)
			{
				Logger.Log("\n Error in mixing vocals and bg - oSox.Mix :\n");
				Logger.Log("\n Error:" + ex.ToString());
			}
			try
			{
				Logger.Log("endtime = " + DateTime.Now + " \n");
				endTime = DateTime.Now;
				Logger.Log("Time taken = " + (endTime - startTime) + " \n");
				Logger.Log("mixing ends...");
			}
			catch (Exception ex)
			{
			}
			// Both stage outputs are deleted whether or not the mix succeeded, so a failed mix
			// cannot be redone from them.
			if (File.Exists(tempFolderPath + @"\BgSongs\BgSongs.wav"))
			{
				File.Delete(tempFolderPath + @"\BgSongs\BgSongs.wav");
			}
			if (File.Exists(tempFolderPath + @"\Vocals\vocals.wav"))
			{
				File.Delete(tempFolderPath + @"\Vocals\vocals.wav");
			}
			// For users other than UserType "3", the mixed wav is converted to mp3, tagged,
			// reported and offered to the user. UserType "3" only has the wav reported below.
			if (Program.UserType != "3")
			{
				Common.TagReader tr = new Common.TagReader();
				// VocalType "1" writes the mp3 with a "_no_comments" suffix; the lookups below use the
				// name actually written.
				string mp3Name = Program.workoutName.Replace(":", " ") + (Program.VocalType == "1" ? "_no_comments" : "") + ".mp3";
				Program.workoutStatus = GetValueFromResource("msgMp3conversion", "MP3 conversion in progress..");
				try
				{
					Logger.Log("mp3 conversion starts..... ");
					Logger.Log("starttime = " + DateTime.Now + " \n");
				}
				catch (Exception ex)
				{
				}
				startTime = DateTime.Now;
				try
				{
					// A logout or cancel stops the run here, as in the other stages.
					if (!Program.IsLogged || Program.workoutIdleFlag)
						return;
					// VocalType "1" gets a "_no_comments" suffix, which mp3Name carries for the
					// existence checks below.
					if (Program.VocalType == "1")
						oSox.ConvertToMp3(tempFolderPath + @"\workout\" + Program.workoutName.Replace(":", " ") + ".wav", MP3PATH + @"\" + Program.workoutName.Replace(":", " ") + "_no_comments.mp3");
					else
						oSox.ConvertToMp3(tempFolderPath + @"\workout\" + Program.workoutName.Replace(":", " ") + ".wav", MP3PATH + @"\" + Program.workoutName.Replace(":", " ") + ".mp3");

					// If the mp3 did not appear in the chosen folder, MP3PATH is switched to the
					// default folder and the conversion is run again. Because MP3PATH is a field,
					// tagging, the status report and the iTunes step all use the new folder from
					// here on.
					if (!File.Exists(MP3PATH + @"\" + mp3Name))
					{
						MP3PATH = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Seance_Ellelia";
						if (!Directory.Exists(MP3PATH))
							Directory.CreateDirectory(MP3PATH);
						if (Program.VocalType == "1")
							oSox.ConvertToMp3(tempFolderPath + @"\workout\" + Program.workoutName.Replace(":", " ") + ".wav", MP3PATH + @"\" + Program.workoutName.Replace(":", " ") + "_no_comments.mp3");
						else
							oSox.ConvertToMp3(tempFolderPath + @"\workout\" + Program.workoutName.Replace(":", " ") + ".wav", MP3PATH + @"\" + Program.workoutName.Replace(":", " ") + ".mp3");
					}

				}
				catch (Exception ex)
				{
					Logger.Log("\n Error in converting the .wav to .mp3:\n");
					Logger.Log("\n Error:" + ex.ToString());
				}
				try
				{
					Logger.Log("endtime = " + DateTime.Now + " \n");
					endTime = DateTime.Now;
					Logger.Log("Time taken = " + (endTime - startTime) + " \n");
					Logger.Log("mp3 conversion ends...");
				}
				catch (Exception ex)
				{
				}
				// The temp wav is removed once conversion has been tried, whether or not an mp3
				// came out of it.
				if (File.Exists(tempFolderPath + @"\workout\" + Program.workoutName.Replace(":", " ") + ".wav"))
					File.Delete(tempFolderPath + @"\workout\" + Program.workoutName.Replace(":", " ") + ".wav");
				try
				{
					if (File.Exists(MP3PATH + @"\" + mp3Name))
					{
						// Tags are written only when the mp3 exists, so the artist, title and
						// album fields are always filled together.
						id3Info = new ID3.MP3ID3TAG.ID3Info(MP3PATH + @"\" + mp3Name, true);
						// The artist is a fixed string, and the title and album come from Program.
						// The album loses its degree signs before it is written, just as the name
						// did.
						tr.UpdateArtist(".mp3", id3Info, "Ellelia");
						tr.UpdateTitle(".mp3", id3Info, Program.workoutTitle);
						Program.workoutAlbum = Program.workoutAlbum.Replace("°", "");
						tr.UpdateAlbum(".mp3", id3Info, Program.workoutAlbum);
					}
				}
				catch (Exception ex)
				{
					Logger.Log("\n Error in updating the ID3 tag info :\n");
					Logger.Log("\n Error:" + ex.ToString());
				}
				Program.workoutStatus = GetValueFromResource("msgMp3GenerationCompleted", "Workout MP3 generation is completed.");
				// The page flag and the idle flag are set before the server update, so the usage
				// update below depends only on the login.
				Program.showWorkoutPage = "true";
				Program.workoutIdleFlag = true;
				try
				{
					// The file on disk, not the conversion call, decides success. When the file
					// exists, status "3" is sent for Program.queue_id and, while the user is still
					// logged in, unselected-song usage is updated on the server.
					if (File.Exists(MP3PATH + @"\" + mp3Name))
					{

						Logger.Log("\n ************** Updating MP3 generation status.*********:\n");
						workout.UpdateMP3GenerationStatus(Program.queue_id, "3");
						workout.UpdateMP3GenerationStatus(Program.queue_id, "3");
						Logger.Log("\n ************** Updated MP3 generation status.*********:\n");
						if (Program.IsLogged)
						{
							Logger.Log("\n ************** Updating Unselected Song Usage Status.*********:\n");
							oMusic.UpdateUnselectedSongUsageStatus();
							Logger.Log("\n ************** Updated Unselected Song Usage Status.*********:\n");
						}
					}
					else
					{
						// Without the mp3 no server status is sent, and the method returns after
						// the message.
						System.Windows.Forms.MessageBox.Show(GetValueFromResource("msgGenerationFailed", "workout generation failed."), "Ellelia");
						return;
					}
				}
				catch (Exception ex)
				{
					Logger.Log("\n Error in updating the serevr with the MP3 generation status :\n");
					Logger.Log("\n Error:" + ex.ToString());
				}
				//Workout Generation is completed 
				Common.UtilityFunctions objUtils = new TaggOffline.Common.UtilityFunctions();
				// When iTunes is available, the user chooses between adding the file to the
				// library and opening its folder. Otherwise the folder opens after OK.
				// Process.Start with a folder path opens it in the shell.
				if (objUtils.IsiTunesAvailable())
				{
					try
					{
						// The iTunes COM object is created and its browser window is minimized
						// before the question is shown.
						iTunesLib.iTunesApp objiTunesApp = new iTunesLib.iTunesAppClass();
						objiTunesApp.BrowserWindow.Minimized = true;
						string ShowWorkoutGenCompleted = GetValueFromResource("msgWorkoutReady", "Your workout is ready.");
						ShowWorkoutGenCompleted += GetValueFromResource("msgTransferWorkoutToItunes", "Do you want Ellelia to transfer your workout MP3 to Itunes? ");

						// Yes adds the mp3 to the iTunes library playlist; No opens MP3PATH
						// instead. Any COM error is logged, and the run ends normally.
						DialogResult result = Common.TopMostMessageBox.Show(ShowWorkoutGenCompleted, "Workout", System.Windows.Forms.MessageBoxButtons.YesNo);
						if (result == DialogResult.Yes)
						{
							iTunesLib.IITLibraryPlaylist playlist = objiTunesApp.LibraryPlaylist;
							// The file added to iTunes is the mp3 as written, "_no_comments"
							// suffix included for VocalType "1".
							playlist.AddFile(MP3PATH + @"\" + mp3Name);
						}
						else
						{
							System.Diagnostics.Process p = new System.Diagnostics.Process();
							p.StartInfo.FileName = MP3PATH;
							p.Start();
						}
					}
					catch (Exception ex)
					{
						Logger.Log("\n Error in sending the mp3 to itunes library:\n");
						Logger.Log("\n Error:" + ex.ToString());
					}
				}
				else
				{
					// This uses the same resource key as the iTunes branch. The default text
					// differs, but it only shows when the resource lookup returns nothing.
					string ShowWorkoutGenCompleted = GetValueFromResource("msgWorkoutReady", "Your workout MP3 is ready.");
					ShowWorkoutGenCompleted += GetValueFromResource("msgClickOk", "Click Ok to locate your workout MP3.");
					DialogResult result = Common.TopMostMessageBox.Show(ShowWorkoutGenCompleted, "workout", System.Windows.Forms.MessageBoxButtons.OK);
					if (result == DialogResult.OK)
					{
						System.Diagnostics.Process p = new System.Diagnostics.Process();
						p.StartInfo.FileName = MP3PATH;
						p.Start();
					}

				}
			}
			else
			{
				try
				{
					// For UserType "3", success is judged by the mixed wav in MP3PATH. When the
					// wav is present, status "3" is sent and, if the user is logged in,
					// unselected-song usage is updated; the idle flag is only set to true after
					// that check.
					if (File.Exists(MP3PATH + @"\" + Program.workoutName.Replace(":", " ") + ".wav"))
					{
						workout.UpdateMP3GenerationStatus(Program.queue_id, "3");
						workout.UpdateMP3GenerationStatus(Program.queue_id, "3");
						if (Program.IsLogged && !Program.workoutIdleFlag)
							oMusic.UpdateUnselectedSongUsageStatus();
					}
					else
					{
						try
						{
							Logger.Log("\n \n***************** workout generation failed *********************************\n");
							Logger.Log("\n \n*****************" + Program.workoutId + "********************************\n");
							Logger.Log("\n workout generation failed.see the log for more details.\n");
							Logger.Log("\n \n***************** workout generation failed *********************************\n");
						}
						catch (Exception ex)
						{
						}
						// Status "4" is sent only on this missing-wav path. No dialog is shown for
						// UserType "3", and the failure appears only in the log.
						workout.UpdateMP3GenerationStatus(Program.queue_id, "4");
					}
					// The page flag and the idle flag are set on both paths, unless a server call
					// above throws first.
					Program.showWorkoutPage = "true";
					Program.workoutIdleFlag = true;
				}
				catch (Exception ex)
				{
					Logger.Log("\n Error in updating the server with the mp3 generation status in case of admin user: :\n");
					Logger.Log("\n Error:" + ex.ToString());
				}

			}


		}

		/// <summary>
		/// Used to Generate the Vocals
		/// Initially reteives the vocal info of the workout
		/// then it takes the intro vocal and then reads each vocal element and apply the required silence by calling
		/// bpad and Trim the vocals using sox.exe ConvertToWav,IncreaseVolume,PadSilence,getDuration and Concatenate
		/// functions
		/// The vocal is ended with the Outro vocals and again apply the required pads and Trim
		/// and generates the vocal.wav file under the "Vocals" folder.
		/// </summary>
		/// <param name="dsWorkout"></param>
		void GenerateVocals(DataSet dsWorkout)
		{
			// Collects the source path of every clip for a single log entry. It is never passed to
			// the audio wrapper.
			string vocaltxttemp = "";
			Logger.Log("Generating vocals..... ");
			Logger.Log("starttime = " + DateTime.Now + " \n");
			DateTime startTime = DateTime.Now;

			Program.workoutStatus = GetValueFromResource("msgProVocals","Processing vocals...");
			string userLangauge=Program.UserLanguage.ToLower();
			// Remote folder for this language's clips: the Download_Vocal_Path setting, then the
			// lower-case language and '/'. If the setting is missing, ToString throws before any
			// try block and the stage ends.
			string downloadvoafilepath= ConfigurationManager.AppSettings["Download_Vocal_Path"].ToString() + userLangauge + "/";
			try
			{

				// If loading fails, dsVocElement keeps its earlier contents. On a new instance
				// that is an empty DataSet, so dtVoc is null and Select throws; Generate logs this
				// and continues without vocals.wav.
				dsVocElement=oWorkout.GetVocalElements(dsWorkout);
			}
			catch (Exception ex)
			{
				Logger.Log("\n Error in  getting vocal info from the server:\n");
				Logger.Log("\n Error:" + ex.ToString());
			}
			DataTable dtVoc=dsVocElement.Tables["VocalElement"];
			DataRow[] drVoc=dtVoc.Select();
			// Argument list for Concatenate: each input as a quoted path after a space. Every
			// Concatenate call here passes its output as the last quoted path.
			string vocalFiles="";
			// Timeline state in ms. Add_Start_Pos is the start of the last placed clip, Duration
			// is the length of the previous clip, and Skip_Rounding is the error carried over from
			// rounding gaps to whole seconds. cnt numbers the temp files from 1.
			int Add_Start_Pos = 0;
			int cnt = 1;
			int Duration=0;
			int Remain=0;
			int padDuration=0;
			int Skip_Rounding=0;
			
			Common.UtilityFunctions objUtil=new Common.UtilityFunctions();
			try
			{
				// Vocals\temp must exist before GenerateIntroVocals, which writes its clips there.
				if(!Directory.Exists(tempFolderPath + @"\Vocals\temp\"))
					Directory.CreateDirectory(tempFolderPath + @"\Vocals\temp\");
			}
			catch(Exception ex)
			{
				Logger.Log("\n\n ******************Error***************************\n");
				Logger.Log("\n Error in creating directory : Vocals-temp:\n");
				Logger.Log("\n Error Details:" + ex.ToString());
				Logger.Log("\n ********************Error***************************\n\n");
			}
			try
			{
				/// In the workout intro section introduce the sport brand and the vocal experts who Have written
				/// the workout.
				if(!Directory.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage))
					Directory.CreateDirectory(Application.StartupPath + @"\Vocals\" + Program.UserLanguage);
				// The intro comes first in vocalFiles, so every startPos below is placed after it.
				// An empty return means no Intro.wav was made, and the vocal track then starts
				// with the first clip.
				string IntroVocalPath=GenerateIntroVocals();
				if(IntroVocalPath!="")
					 vocalFiles=vocalFiles+ " \"" + IntroVocalPath + " \"";

				/// <summary>
				/// /Read all the vocals present in the vocal element dataset and apply pads and trims accordingly
				/// </summary>
			}
			catch(Exception ex)
			{
				Logger.Log("\n Error in  GenerateIntroVocals():\n");
				Logger.Log("\n Error:" + ex.ToString());
			}
			// With no vocal rows, nothing after this block runs: there is no outro, no vocals.wav
			// and no temp-folder cleanup.
			if(drVoc.Length>0)
			{
				foreach (DataRow row in drVoc)
				{
					// A logout or cancel deletes the temp clips and returns without writing
					// vocals.wav. The same flags then make Generate skip the later stages.
					if (!Program.IsLogged || Program.workoutIdleFlag)
					{
					
						try
						{
							DeleteFilesFromTempFolder(@"\Vocals\temp\");
						}
						catch(Exception ex)
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in deleting directory if the user is logged out: Vocals-temp:\n");
							Logger.Log("\n Error Details:" + ex.ToString());
							Logger.Log("\n ********************Error***************************\n\n");
						}
						return;
					}
					// FIRSTNAME rows use the clip named after Program.UserName and are added
					// without padding. They move neither the timeline nor cnt.
					if (row["vocid"].ToString() != "FIRSTNAME")
					{
						// Only the file name of vocfile is kept. English clips carry an EN_ prefix
						// and every other language FR_, both in the local Vocals folder under the
						// startup path and on the server.
						row["vocfile"] = Path.GetFileName(row["vocfile"].ToString());
						if(!Directory.Exists(tempFolderPath + @"\Vocals\temp\"))
							Directory.CreateDirectory(tempFolderPath + @"\Vocals\temp\");
						if(Program.UserLanguage.ToLower()=="english")
						{
							// A clip is downloaded only when it is missing locally. If it is still
							// missing afterwards, it is logged and skipped without advancing cnt
							// or the timeline, so the next row is timed against the last clip that
							// was placed.
							if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\EN_" + row["vocfile"]))
							{
								objUtil.DownloadFileUsingFTP(downloadvoafilepath + "EN_" + row["vocfile"].ToString(),Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\EN_" + row["vocfile"]);
							}
							if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\EN_" + row["vocfile"]))
							{
								Logger.Log("\n\n ******************File Not Found***************************\n");
								Logger.Log("\n Vocal file not found.Tried to download but still this vocal is not present in the required location::\n");
								Logger.Log("\n File Name:" + Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\EN_" + row["vocfile"]);
								Logger.Log("\n ********************File not found***************************\n\n");
								continue;
							}
							vocaltxttemp=vocaltxttemp + Application.StartupPath+@"\Vocals\" + Program.UserLanguage + "\\EN_" + row["vocfile"];
							// Each clip goes from mp3 to wav, then through the volume step and the
							// resampling step into cnt_SR.wav. The first two intermediate files
							// are deleted right after.
							oSox.ConvertToWav(Application.StartupPath+@"\Vocals\" + Program.UserLanguage + "\\EN_" + row["vocfile"],tempFolderPath + @"\Vocals\temp\" + cnt + ".wav");
							oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + cnt + ".wav",tempFolderPath + @"\Vocals\temp\" + cnt + "_Temp.wav");
							oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + cnt + "_Temp.wav",tempFolderPath + @"\Vocals\temp\" + cnt + "_SR.wav");
						}
						else
						{
							if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\FR_" + row["vocfile"]))
							{
								objUtil.DownloadFileUsingFTP(downloadvoafilepath + "FR_" + row["vocfile"].ToString(),Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\FR_" + row["vocfile"]);
							}
							if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\FR_" + row["vocfile"]))
							{
								Logger.Log("\n\n ******************File Not Found***************************\n");
								Logger.Log("\n Vocal file not found.Tried to download but still this vocal is not present in the required location::\n");
								Logger.Log("\n File Name:" + Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\FR_" + row["vocfile"]);
								Logger.Log("\n ********************File not found***************************\n\n");
								continue;
							}
							vocaltxttemp=vocaltxttemp + Application.StartupPath+@"\Vocals\" + Program.UserLanguage + "\\FR_" + row["vocfile"];							
							oSox.ConvertToWav(Application.StartupPath+@"\Vocals\" + Program.UserLanguage + "\\FR_" + row["vocfile"],tempFolderPath + @"\Vocals\temp\" + cnt + ".wav");
							oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + cnt + ".wav",tempFolderPath + @"\Vocals\temp\" + cnt + "_Temp.wav");
							oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + cnt + "_Temp.wav",tempFolderPath + @"\Vocals\temp\" + cnt + "_SR.wav");
						}

						
						if(File.Exists(tempFolderPath + @"\Vocals\temp\" + cnt + ".wav"))
						{
							File.Delete(tempFolderPath + @"\Vocals\temp\" + cnt + ".wav");
						}
						if(File.Exists(tempFolderPath + @"\Vocals\temp\" + cnt + "_Temp.wav"))
						{
							File.Delete(tempFolderPath + @"\Vocals\temp\" + cnt + "_Temp.wav");
						}
						// A startPos of -1 means no gap: the clip follows the previous one
						// directly. Add_Start_Pos then advances by the previous clip's length, so
						// it marks the scheduled start of the clip just placed.
						if(row["startPos"].ToString()=="-1")
						{
							oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + cnt + "_SR.wav",tempFolderPath + @"\Vocals\temp\" + cnt + "_Pad.wav",0,0);
							Add_Start_Pos=Add_Start_Pos+Duration;
						}
						else
						{
							// After the first clip, the gap is the target start (startPos × 1000)
							// minus the previous clip's end (Add_Start_Pos + Duration), plus the
							// carry, rounded to whole seconds with ties to even. For example, a
							// clip at 120 s lasting 4,300 ms followed by one at 150 s gives
							// 25,700, so a 26 s pad and a carry of -300. A next clip at 180 s
							// after a 3,200 ms clip gives 26,500, rounded to 26 with a carry of
							// 500. The very first clip is padded by its startPos in seconds.
							if (Add_Start_Pos > 0 || cnt > 1)
							{
								Remain = Convert.ToInt32(row["startPos"])*1000-(Add_Start_Pos+Duration);
								Remain=Remain+Skip_Rounding;
								if(Remain>0)
								{
									Decimal Fraction=Convert.ToDecimal(Remain * 0.001);
									padDuration=Convert.ToInt32(Math.Round(Fraction,0));
									Skip_Rounding=Remain-(padDuration*1000);
								}
								else
								{
									// A target that has already passed gets no gap, and the carry
									// keeps its previous value.
									padDuration=0;
								}
								oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + cnt + "_SR.wav",tempFolderPath + @"\Vocals\temp\" + cnt + "_Pad.wav",padDuration,0);
							}
							else
								oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + cnt + "_SR.wav",tempFolderPath + @"\Vocals\temp\" + cnt + "_Pad.wav",Convert.ToInt32(row["startPos"]),0);
						}

						
						// Only a _Pad.wav that exists is added to the list, while the timeline
						// below still advances from the source mp3.
						if(File.Exists(tempFolderPath + @"\Vocals\temp\" + cnt + "_SR.wav"))
						{
							File.Delete(tempFolderPath + @"\Vocals\temp\" + cnt + "_SR.wav");
						}
						if(File.Exists(tempFolderPath + @"\Vocals\temp\" + cnt + "_Pad.wav"))
						{
							vocalFiles=vocalFiles +" \""+tempFolderPath + @"\Vocals\temp\" + cnt + "_Pad.wav\"";									
						}
						// Duration is read from the source mp3, not from the processed wav. If
						// getDuration throws, Duration keeps the previous clip's value.
						if(Program.UserLanguage.ToLower()=="english")
						{
							try
							{
								Duration = objUtil.getDuration(Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\EN_" + row["vocfile"]);
							}
							catch(Exception ex)
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in reading the duration of the vocal file :\n");
								Logger.Log("\n File Name:" + Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\EN_" + row["vocfile"]);
								Logger.Log("\n ********************Error***************************\n\n");
							}
						}
						else
						{
							try
							{
								Duration = objUtil.getDuration(Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\FR_" + row["vocfile"]);
							}
							catch(Exception ex)
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in reading the duration of the vocal file :\n");
								Logger.Log("\n File Name:" + Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\EN_" + row["vocfile"]);
								Logger.Log("\n ********************Error***************************\n\n");
							}
						}
						// Durations below 1 are raised to 1, so the next gap still subtracts a
						// positive length.
						if (Duration < 1)
							Duration = 1;
						// A timed clip becomes the new reference: Add_Start_Pos is set to startPos
						// × 1000, whatever pad was actually applied.
						if(row["startPos"].ToString()!="-1")
						{
							Add_Start_Pos = Convert.ToInt32(row["startPos"])*1000;
						}

						cnt++;
					}
					else
					{
						// The name clip is looked up by user name. Outside English, the local copy
						// gets an FR_ prefix while the download uses the bare name. This language
						// test compares without ToLower.
						string saveWholeVocalName = Program.UserName;
						string wholeFileMP3 = "";
						if(Program.UserLanguage == "english")
						{
							wholeFileMP3 = Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\" + saveWholeVocalName + ".mp3";
							if(!File.Exists(wholeFileMP3))
							{
								objUtil.DownloadFileUsingFTP(downloadvoafilepath + saveWholeVocalName + ".mp3",wholeFileMP3);
							}						
						}
						else
						{
							wholeFileMP3 = Application.StartupPath + @"\Vocals\" + Program.UserLanguage + "\\FR_" + saveWholeVocalName + ".mp3";
							if(!File.Exists(wholeFileMP3))
							{
								objUtil.DownloadFileUsingFTP(downloadvoafilepath + saveWholeVocalName + ".mp3",wholeFileMP3);
							}
						}

						// The path is logged even when the download failed. The missing file is
						// then skipped without changing the timeline.
						vocaltxttemp+=wholeFileMP3;
						if(!File.Exists(wholeFileMP3))
							continue;
						// The name clip goes through the same conversion, volume and resampling
						// steps but gets no pad. It joins the list only if the SR.wav exists.
						oSox.ConvertToWav(wholeFileMP3,tempFolderPath + @"\Vocals\temp\" + saveWholeVocalName + ".wav");
						oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + saveWholeVocalName + ".wav",tempFolderPath + @"\Vocals\temp\" + saveWholeVocalName + "temp.wav");
						oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + saveWholeVocalName + "temp.wav",tempFolderPath + @"\Vocals\temp\" + saveWholeVocalName + "SR.wav");
						if(File.Exists(tempFolderPath + @"\Vocals\temp\" + saveWholeVocalName + "SR.wav"))
						{
							vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + saveWholeVocalName + "SR.wav\"";									
						}

					}
				}

				try
				{
					Logger.Log("\n\n---------------------Vocal names starts here----------------------:\n");
					Logger.Log(vocaltxttemp);
					Logger.Log("\n-----------------------Vocal names ends here------------------------:\n\n");
				}
				catch (Exception ex)
				{
				}

				/// <summary>
				///  After running all the vocal element create a temp.wav file that consolidates all the vocals so far as well as the pads
				///  Use the time generated in the ouput of getDuration() to apply Pad after the outro vocal.
				/// </summary>
				int lastVocalStartPos=Add_Start_Pos;
				if(!Directory.Exists(tempFolderPath + @"\workout\"))
					Directory.CreateDirectory(tempFolderPath + @"\workout\");
				try
				{
					// The outro is timed from the end of the last scheduled vocal, passed as
					// lastVocalStartPos.
					string OutroVocalPath=GenerateOutroVocals(lastVocalStartPos);
					// An empty return means no Outro.wav. The vocal track then ends at the last
					// clip.
					if(OutroVocalPath!="")
						vocalFiles=vocalFiles+" \""+OutroVocalPath + " \"";
					try
					{
						Logger.Log("\n Outro Vocal names starts here :\n");
						Logger.Log(vocalFiles);
						Logger.Log("\n Outro Vocal names ends here :\n");
					}
					catch (Exception ex)
					{
					}
				}
				catch(Exception ex)
				{
					Logger.Log("\n Error in  GenerateOutroVocals():\n");
					Logger.Log("\n Error:" + ex.ToString());
				}
				// The output vocals.wav goes into the Vocals folder, one level above temp, so the
				// temp folder can be deleted afterwards.
				vocalFiles=vocalFiles+ " \""+tempFolderPath + @"\Vocals\vocals.wav""";
				try
				{
					/// <summary>
					/// using single function call we create the vocals.wav by concatenating the vocals together.
					/// </summary>
					oSox.Concatenate(vocalFiles);
					// A missing vocals.wav is only logged. GenerateMP3 then mixes without it and
					// reports failure when no mp3 appears.
					if(!File.Exists(tempFolderPath + @"\Vocals\vocals.wav"))
						Logger.Log("\n Vocals.wav not generated \n");
				}
				catch(Exception ex)
				{
					Logger.Log("\n Error in  Vocal Concatenate (oSox.Concatenate):\n");
					Logger.Log("\n Error:" + ex.ToString());
				}
				try
				{
					// Deleting Vocals\temp removes every intermediate file, including Intro.wav
					// and Outro.wav, once the concatenation has run.
					Directory.Delete(tempFolderPath + @"\Vocals\temp\", true);
				}
				catch (Exception ex)
				{
					Logger.Log("\n Error in  deleting the vocal temp folder:\n");
					Logger.Log("\n Error:" + ex.ToString());
				}
				try
				{
					Logger.Log("endtime = " + DateTime.Now + " \n");
					DateTime endTime = DateTime.Now;
					Logger.Log("Time taken = " + (endTime - startTime) + " \n");
					Logger.Log("Vocal generation ends....... ");
				}
				catch (Exception ex)
				{
				}
			}
		}


		/// <summary>
		/// Called from GenerateVocals method , used to prepare the Intro messages
		/// This popualtes the messages based on the workout selected and then calls the 
		/// soxwrapper dll functions to generate the required vocals
		/// </summary>
		/// <returns>Intro bg in string</returns>
		private string GenerateIntroVocals()
		{
			
			// Builds the intro as a fixed timeline: a 5 s pad with the jingle, the workout-number
			// clip aimed at 10 s, the workout intro, the training-program intro, the walking clip
			// and the ending clip aimed at 57 s. It returns the path of Intro.wav, or an empty
			// string when none was made.
			string vocalFiles="";
			string vocaltxttemp="";
			int clipDuration=0;
			int Remain=0;
			// Skip_Rounding is set once, from the first gap, and is used again by the ending clip.
			// padDuration holds a pending gap in seconds until some clip is padded with it.
			int Skip_Rounding=0;
			int padDuration=0;
			int TotalDuration = 0;
			Common.UtilityFunctions objUtil=new Common.UtilityFunctions();
			string userLangauge=Program.UserLanguage.ToLower();
			string downloadvoafilepath= ConfigurationManager.AppSettings["Download_Vocal_Path"].ToString() + userLangauge + "/";
			// Each clip is downloaded from the language folder only when the local copy is
			// missing. A clip that is still missing is skipped.
			if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle.mp3"))
			{
				objUtil.DownloadFileUsingFTP(downloadvoafilepath + "Jingle.mp3",Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle.mp3");
			}
			if(File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle.mp3"))
			{
				try
				{
					oSox.ConvertToWav(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle.mp3",tempFolderPath + @"\Vocals\temp\" + @"Jingle.mp3.wav");
					oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + @"Jingle.mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle.wav");
					vocaltxttemp=tempFolderPath + @"\Vocals\temp\" + @"Jingle.mp3.wav";
					clipDuration=objUtil.getDuration(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle.mp3");

					// The jingle is padded by 5 s, and the next gap aims the following clip at 10
					// s. For a 3,400 ms jingle, TotalDuration is 8,400 and Remain is 1,600, which
					// rounds to a 2 s pad with a carry of -400.
					oSox.PadSilence(tempFolderPath + @"\Vocals\temp\Jingle.wav",tempFolderPath + @"\Vocals\temp\Jingle_Pad.wav",5,0);
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Jingle.wav"))
						File.Delete(tempFolderPath + @"\Vocals\temp\" + @"Jingle.wav");
					TotalDuration=5000 + clipDuration;

					Remain=10000-(5000 + clipDuration);
					Remain=Remain+Skip_Rounding;
					Decimal Fraction=Convert.ToDecimal(Remain * 0.001);
					padDuration=Convert.ToInt32(Math.Round(Fraction,0));
					Skip_Rounding=Remain-(padDuration*1000);
					// The padded jingle is resampled back into Jingle.wav, which is the only
					// jingle file added to the list.
					oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\Jingle_Pad.wav",tempFolderPath + @"\Vocals\temp\Jingle.wav");
					if(File.Exists(tempFolderPath + @"\Vocals\temp\Jingle_Pad.wav"))
						File.Delete(tempFolderPath + @"\Vocals\temp\Jingle_Pad.wav");
					if(File.Exists(tempFolderPath + @"\Vocals\temp\Jingle.wav"))
						vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"Jingle.wav""";
				}
				catch(Exception ex)
				{
					Logger.Log("\n\n ----------Jingle mp3--------\n");
					Logger.Log("Error in processing jingle mp3 :" + ex.ToString() );
					Logger.Log("\n ----------jingle mp3--------\n\n");
				}
			}
			else
			{
				// Without a jingle, the 5 s lead-in becomes a pending 5 s gap (Remain 5,000, pad
				// 5, carry 0) for the next clip.
				TotalDuration=5000;
				Remain=5000;
				Remain=Remain+Skip_Rounding;
				Decimal Fraction=Convert.ToDecimal(Remain * 0.001);
				padDuration=Convert.ToInt32(Math.Round(Fraction,0));
				Skip_Rounding=Remain-(padDuration*1000);
			}
			// The workout-number clip is skipped for UserType "3" or an empty workoutNumber. When
			// used, it takes the pending gap. When skipped or missing, the gap is still counted in
			// TotalDuration but stays in padDuration for the next clip that exists.
			if(Program.workoutNumber!="" && Program.UserType != "3")
			{
				if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\workout"+Program.workoutNumber+".mp3"))
				{
					objUtil.DownloadFileUsingFTP(downloadvoafilepath + @"workout"+Program.workoutNumber+".mp3",Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\workout"+Program.workoutNumber+".mp3");
				}
				if(File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\workout"+Program.workoutNumber+".mp3"))
				{

					oSox.ConvertToWav(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\workout"+Program.workoutNumber+".mp3",tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+".mp3.wav");
					vocaltxttemp=tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+".mp3.wav";
					clipDuration=objUtil.getDuration(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\workout"+Program.workoutNumber+".mp3");
					oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+".mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+".wav");

					oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+".wav",tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+"_Pad.wav",padDuration,0);
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+".wav"))
						File.Delete(tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+".wav");
					// TotalDuration counts the pad as whole seconds × 1000, not the unrounded
					// Remain.
					TotalDuration=TotalDuration+clipDuration+(padDuration*1000);
					oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+"_Pad.wav",tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+".wav");
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"workout"+Program.workoutNumber+".wav"))
					{
						vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\workout"+Program.workoutNumber+".wav\"";									
					}
					// The gap has been used, so later clips in the intro are not padded.
					padDuration=0;
				}
				else
				{
					TotalDuration=TotalDuration+(padDuration*1000);
				}
			}
			else
				TotalDuration=TotalDuration+(padDuration*1000);


			// The workout intro's file name comes from GetWorkoutIntroMp3 and is downloaded from
			// the IntroWorkoutVocals_Path setting. An empty name skips the clip.
			string urlIntroVoc = ConfigurationManager.AppSettings["IntroWorkoutVocals_Path"].ToString() + "/" + Program.UserLanguage.ToLower() + "/";
			string tempvocfileName=GetWorkoutIntroMp3();
			if(tempvocfileName!="")
			{
				if(!File.Exists(Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + tempvocfileName))
				{
					objUtil.DownloadFileUsingFTP(urlIntroVoc + tempvocfileName,Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + tempvocfileName);
				}
				if(File.Exists(Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + tempvocfileName))
				{
					oSox.ConvertToWav(Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + tempvocfileName,tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".mp3.wav");
					oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".mp3.wav",tempFolderPath + @"\Vocals\temp\" + Program.workoutId + "IV.wav");
					vocaltxttemp=Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + tempvocfileName;
					clipDuration = objUtil.getDuration(Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + Program.workoutId + ".mp3");
					TotalDuration=TotalDuration+clipDuration;
					// Each later clip uses the pending gap only when it is above 0 and then clears
					// it, so at most one clip carries the gap.
					if(padDuration>0)
					{
						oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + Program.workoutId + "IV.wav",tempFolderPath + @"\Vocals\temp\" + Program.workoutId +"_Pad.wav",padDuration,0);
						if(File.Exists(tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".wav"))
							File.Delete(tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".wav");
						padDuration=0;
						oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + Program.workoutId+"_Pad.wav",tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".wav");
					}
					else
						oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + Program.workoutId+"IV.wav",tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".wav");
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".mp3.wav"))
						File.Delete(tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".mp3.wav");
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".IV.wav"))
						File.Delete(tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".IV.wav");			
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".wav"))
					{
						vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + Program.workoutId + ".wav\"";						}
				}
			}
			// The training-program intro applies only to users other than UserType "3" and to a
			// Training_program_id other than STATIC. Its file comes from GetTrainingIntroMp3 and
			// the IntroProgramVocals_Path setting.
			if(Program.UserType != "3")
			{
				string urlIntroProgVoc = ConfigurationManager.AppSettings["IntroProgramVocals_Path"].ToString() + "/" + Program.UserLanguage.ToLower() + "/";
				if(Program.Training_program_id != "STATIC")
				{
					string trainingvocfileName=GetTrainingIntroMp3();
					if(!File.Exists(Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + trainingvocfileName))
					{
						objUtil.DownloadFileUsingFTP(urlIntroProgVoc + trainingvocfileName,Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + trainingvocfileName);
					}
					if(File.Exists(Application.StartupPath + "\\Vocals\\" + Program.UserLanguage.ToLower() + "\\" + trainingvocfileName))
					{
						oSox.ConvertToWav(Application.StartupPath + "\\Vocals\\" + Program.UserLanguage.ToLower() + "\\" + trainingvocfileName,tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + ".wav");
						oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + ".wav",tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + "IV.wav");
						vocaltxttemp=tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + ".wav";
						clipDuration = objUtil.getDuration(Application.StartupPath + "\\Vocals\\" + Program.UserLanguage.ToLower() + "\\" + trainingvocfileName);
						TotalDuration=TotalDuration+clipDuration;
						if(padDuration>0)
						{
							oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + "IV.wav",tempFolderPath + @"\Vocals\temp\" + trainingvocfileName +"_Pad.wav",padDuration,0);
							if(File.Exists(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + ".wav"))
								File.Delete(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + ".wav");
							padDuration=0;
							oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName+"_Pad.wav",tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + "SR.wav");
						}
						else
							oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName+"IV.wav",tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + "SR.wav");


						if(File.Exists(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + ".wav"))
							File.Delete(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + ".wav");						
						if(File.Exists(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + "IV.wav"))
							File.Delete(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName  + "IV.wav");
						if(File.Exists(tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + "SR.wav"))
						{
							vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + trainingvocfileName + "SR.wav\"";					
						}
					}
				}
			}
			// The walking clip takes any pending gap and otherwise follows directly. It is not
			// aimed at a fixed time.
			if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\walking.mp3"))
			{
				objUtil.DownloadFileUsingFTP(downloadvoafilepath +"walking.mp3" ,Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\walking.mp3");
			}
			if(File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\walking.mp3"))
			{

				oSox.ConvertToWav(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\walking.mp3",tempFolderPath + @"\Vocals\temp\" + @"walking.mp3.wav");
				oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + @"walking.mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"walkingIV.wav");
				clipDuration=objUtil.getDuration(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\walking.mp3");
				TotalDuration=TotalDuration+clipDuration;
				// Its length is added to TotalDuration, which the ending clip's gap is computed
				// from.
				if(padDuration>0)
				{
					oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + @"walkingIV.wav",tempFolderPath + @"\Vocals\temp\" + @"walking_Pad.wav",padDuration,0);
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"walking.wav"))
						File.Delete(tempFolderPath + @"\Vocals\temp\" + @"walking.wav");
					padDuration=0;
					oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"walking_Pad.wav",tempFolderPath + @"\Vocals\temp\" + @"walking.wav");
				}
				else
					oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"walkingIV.wav",tempFolderPath + @"\Vocals\temp\" + @"walking.wav");
				
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"walking.mp3.wav"))
					File.Delete(tempFolderPath + @"\Vocals\temp\" + @"walking.mp3.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"walkingIV.wav"))
					File.Delete(tempFolderPath + @"\Vocals\temp\" + @"walkingIV.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"walking.wav"))
					vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"walking.wav""";					
				vocaltxttemp= tempFolderPath + @"\Vocals\temp\" + @"walking.wav";
			}

			if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Ending.mp3"))
			{
				objUtil.DownloadFileUsingFTP(downloadvoafilepath +"Ending.mp3" ,Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Ending.mp3");
			}
			if(File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Ending.mp3"))
			{
				oSox.ConvertToWav(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Ending.mp3",tempFolderPath + @"\Vocals\temp\" + @"Ending.mp3.wav");
				oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + @"Ending.mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"EndingIV.wav");

				vocaltxttemp=tempFolderPath + @"\Vocals\temp\" + @"Ending.mp3.wav";

				// The ending clip is aimed at 57 s: pad = round((57,000 − (TotalDuration +
				// Skip_Rounding)) / 1000). With TotalDuration 28,000 and a carry of -400, Remain
				// is 29,400 and the pad is 29 s.
				Remain=57000-(TotalDuration+Skip_Rounding);
				Decimal Fraction=Convert.ToDecimal(Remain * 0.001);
				padDuration=Convert.ToInt32(Math.Round(Fraction,0));
				oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + @"EndingIV.wav",tempFolderPath + @"\Vocals\temp\" + @"Ending_Pad.wav",padDuration,0);
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Ending.wav"))
					File.Delete(tempFolderPath + @"\Vocals\temp\" + @"Endingwav");
				oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"Ending_Pad.wav",tempFolderPath + @"\Vocals\temp\" + @"Ending.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Ending.mp3.wav"))
					File.Delete(tempFolderPath + @"\Vocals\temp\" + @"Ending.mp3.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Ending.wav"))
					vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"Ending.wav""";
				padDuration=0;
			}
			else
			{
				// Without the ending clip, the same gap is kept and added after the concatenated
				// intro instead, by going from IntroTemp.wav to Intro.wav.
				Remain=57000-(TotalDuration+Skip_Rounding);
				Decimal Fraction=Convert.ToDecimal(Remain * 0.001);
				padDuration=Convert.ToInt32(Math.Round(Fraction,0));
			}
			// Nothing is concatenated when no clip was produced. Intro.wav then does not exist,
			// and an empty path is returned.
			if(vocalFiles!="")
			{

				if(padDuration>0)
					vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"IntroTemp.wav""";
				else
					vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"Intro.wav""";
				try
				{
					Logger.Log("\n------------------Intro vocals---------------------:\n");
					Logger.Log(vocalFiles);
					Logger.Log("\n------------------Intro vocals----------------------\n");
				}
				catch (Exception ex)
				{
				}

				/// <summary>
				/// Use the concatenate funciton to concatenate all the Intro vocals
				/// and using PadSilence function insert the remaining messsages at the end
				/// </summary>
				oSox.Concatenate(vocalFiles);
				// With a remaining gap, the list was written to IntroTemp.wav, and padding it
				// produces Intro.wav.
				if(padDuration>0)
					oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + @"IntroTemp.wav",tempFolderPath + @"\Vocals\temp\" + @"Intro.wav",padDuration,0);
			}
			/// <summary>
			/// if the concatenated .wav is genearated, collect the IntroDuration to update do later operations
			/// </summary>
			if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Intro.wav"))
			{
				try
				{
					
					// The measured length is only logged. Whenever Intro.wav exists, IntroDuration
					// is then set to 60,000 ms, so GenerateIntroBg fills 60 s; otherwise it keeps
					// its earlier value, which is 0 on a new instance.
					IntroDuration=objUtil.getDuration(tempFolderPath + @"\Vocals\temp\" + @"Intro.wav");
					try
					{
						Logger.Log("\n------------------IntroDuration---------------------:\n");
						Logger.Log(IntroDuration.ToString());
					}
					catch (Exception ex)
					{
					}
				}
				catch (Exception ex)
				{
				}
				IntroDuration=60000;
				try
				{
					Logger.Log("\n" + IntroDuration.ToString() + "\n");
					Logger.Log("\n------------------IntroDuration----------------------\n");
				}
				catch (Exception ex)
				{
				}
				return tempFolderPath + @"\Vocals\temp\" + @"Intro.wav" ;
			}
			else
				return "";
		}

		/// <summary>
		/// Finds the training program's intro in the table from GetTraingIntro by Id =
		/// Training_program_id and returns only the file name from Mp3File. No matching row, or any
		/// exception, gives an empty string.
		/// </summary>
		string GetTrainingIntroMp3()
		{
			try
			{
				System.Data.DataSet dataSet= oMusic.GetTraingIntro();
				// The id is placed between quotes in the filter, so an id containing an apostrophe
				// makes Select throw and the method returns an empty string.
				DataRow[]  drRow=dataSet.Tables[0].Select("Id='" + Program.Training_program_id + "'");
				if(drRow.Length > 0)
				{
					return Path.GetFileName(drRow[0]["Mp3File"].ToString());
				}
				
			}
			catch(Exception ex)
			{
				Logger.Log("\n***********************  Error ************************************ \n");
				Logger.Log("\n Error Detais " + ex.ToString() + "\n");
				
			}
			return "";
		}

		/// <summary>
		/// Same lookup as GetTrainingIntroMp3, against the workout intro table by Id =
		/// Program.workoutId.
		/// </summary>
		string GetWorkoutIntroMp3()
		{
			try
			{
				System.Data.DataSet dataSet= oMusic.GetWorkoutIntro();
				DataRow[]  drRow=dataSet.Tables[0].Select("Id='" + Program.workoutId + "'");
				if(drRow.Length > 0)
				{
					return Path.GetFileName(drRow[0]["Mp3File"].ToString());
				}
				
			}
			catch(Exception ex)
			{
				Logger.Log("\n***********************  Error ************************************ \n");
				Logger.Log("\n Error Detais " + ex.ToString() + "\n");
				
			}
			return "";
		}

		/// <summary>
		/// Determines the closing vocals and generates the Outro.wav file
		/// </summary>
		/// <param name="lastVocalStartPos"></param>
		/// <returns></returns>
		private string GenerateOutroVocals(int lastVocalStartPos)
		{
			// Builds the outro from a pad covering the rest of the workout plus 5 s with
			// Jingle_End, then Jingle_End2, Jingle_End3 (not for UserType "3"), the clip for
			// workoutNumber + 1, the next workout's intro, and Ending_Next aimed 57 s later. It
			// returns the path of Outro.wav or an empty string.
			string vocalFiles="";
			string userLangauge=Program.UserLanguage.ToLower();
			string downloadvoafilepath= ConfigurationManager.AppSettings["Download_Vocal_Path"].ToString() + userLangauge + "/";


			Common.UtilityFunctions objUtil=new Common.UtilityFunctions();
			// The division is done in integers, so padDuration already
			// holds whole seconds before it is stored as a decimal, and the Math.Round below
			// leaves it unchanged. For example, a 45-minute workout with lastVocalStartPos = 2,642,500 ms
			// gives (2,700,000 - 2,642,500) / 1000 = 57, and the 500 ms remainder is dropped. The
			// result is the number of seconds between where the vocal track ends and the end of
			// the workout, and it becomes the silence padded after the closing jingle.
			decimal padDuration = ((Convert.ToInt32(Program.workoutTime)*60*1000)-lastVocalStartPos)/1000;
			// roundDuration holds the same whole-second value, and it is the figure the pads below
			// use.
			decimal roundDuration=Math.Round(padDuration);
			try
			{
				Logger.Log("\n------------------GenerateOutroVocals---------------------:\n");
				Logger.Log("\nworkoutTime=" + Program.workoutTime + " \n");
				Logger.Log("\naddtiitro=" + lastVocalStartPos + " \n");
				Logger.Log("\npadDuration=" + padDuration + " \n");
				Logger.Log("\nroundDuration=" + roundDuration + " \n");
			}
			catch (Exception ex)
			{
			}
			int clipDuration=0;
			int Remain=0;
			int Pad=0;
			// OutoPadDuration sums, in ms, the lead-in pad and the length of every outro clip. Pad
			// holds a pending gap in seconds for the next clip, like padDuration in the intro.
			int OutoPadDuration=0;
			if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End.mp3"))
				objUtil.DownloadFileUsingFTP(downloadvoafilepath +"Jingle_End.mp3" ,Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End.mp3");
			if(File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End.mp3"))
			{
				clipDuration=objUtil.getDuration(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End.mp3");
				oSox.ConvertToWav(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End.mp3",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End.mp3.wav");
				oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End.mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_EndIV.wav");
				// Jingle_End is padded by roundDuration + 5 s. With roundDuration at 57 that is 62
				// s, so OutoPadDuration becomes the clip length + 62,000.
				OutoPadDuration=OutoPadDuration+clipDuration+((Convert.ToInt32(roundDuration)+5)*1000);
				oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + @"Jingle_EndIV.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_EndPad.mp3.wav",Convert.ToInt32(roundDuration)+5,0);
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End.mp3.wav"))
					File.Delete(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End.mp3.wav");
				oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"Jingle_EndPad.mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Jingle_EndPad.mp3.wav"))
					File.Delete(tempFolderPath + @"\Vocals\temp\" + @"Jingle_EndPad.mp3.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End.wav"))
					vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"Jingle_End.wav""";					
			}
			else
				Pad = 5;
			// When Jingle_End is missing, only a 5 s gap is pending, and it goes to the next outro
			// clip that exists. The pad for the rest of the workout is then not inserted at all.
			if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End2.mp3"))
				objUtil.DownloadFileUsingFTP(downloadvoafilepath +"Jingle_End2.mp3" ,Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End2.mp3");
			if(File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End2.mp3"))
			{
				clipDuration=objUtil.getDuration(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End2.mp3");
				oSox.ConvertToWav(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End2.mp3",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2.mp3.wav");
				oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2.mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2IV.wav");
				OutoPadDuration=OutoPadDuration+clipDuration;
				// A pending gap is used by the first of the later clips that exists and is then
				// cleared. Each clip's length is added to OutoPadDuration.
				if(Pad > 0)
				{
					oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2IV.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2Pad.mp3.wav",Pad,0);
					Pad=0;
					oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2Pad.mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2.wav");
				}
				else
					oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2IV.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2.mp3.wav"))
					File.Delete(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2.mp3.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2Pad.mp3.wav"))
					File.Delete(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2Pad.mp3.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2.wav"))
					vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"Jingle_End2.wav""";				
			}
			// Jingle_End3 is added only for users other than UserType "3".
			if(Program.UserType != "3")
			{
				if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End3.mp3"))
					objUtil.DownloadFileUsingFTP(downloadvoafilepath +"Jingle_End3.mp3" ,Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End3.mp3");
				if(File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End3.mp3"))
				{
					clipDuration=objUtil.getDuration(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End3.mp3");
					oSox.ConvertToWav(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Jingle_End3.mp3",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3.mp3.wav");
					oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3.mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3IV.wav");
					OutoPadDuration=OutoPadDuration+clipDuration;
					if(Pad > 0)
					{
						oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3IV.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3Pad.mp3.wav",Pad,0);
						Pad=0;
						oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3Pad.mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3.wav");
					}
					else
						oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3IV.wav",tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3.wav");
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3.mp3.wav"))
						File.Delete(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3.mp3.wav");
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3Pad.mp3.wav"))
						File.Delete(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3Pad.mp3.wav");
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3.wav"))
						vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"Jingle_End3.wav""";				
				}
			}


			int number=0;
			if(Program.workoutNumber!="" && Program.UserType != "3")
			{
				// The clip announces workoutNumber + 1. Convert.ToInt32 throws on a non-numeric
				// workoutNumber, which ends this method; GenerateVocals logs the error and the
				// outro is left out.
				number=Convert.ToInt32(Program.workoutNumber)+1;
				if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\workout"+number+".mp3"))
				{
					objUtil.DownloadFileUsingFTP(downloadvoafilepath +"\\workout"+number+".mp3" ,Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\workout"+number+".mp3");
				}
				if(File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\workout"+number+".mp3"))
				{

					clipDuration=objUtil.getDuration(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\workout"+number+".mp3");
					oSox.ConvertToWav(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\workout"+number+".mp3",tempFolderPath + @"\Vocals\temp\" + @"workout"+number+".mp3.wav");
					oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + @"workout"+number+".mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"workout"+number+"IV.wav");
					OutoPadDuration=OutoPadDuration+clipDuration;
					if(Pad > 0)
					{
						oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + @"workout"+number+"IV.wav",tempFolderPath + @"\Vocals\temp\" + @"workout"+number+"_Pad.wav",Pad,0);
						Pad=0;
						oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"workout"+number+"_Pad.wav",tempFolderPath + @"\Vocals\temp\" + @"workout"+number+".wav");
					}
					else
						oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"workout"+number+"IV.wav",tempFolderPath + @"\Vocals\temp\" + @"workout"+number+".wav");
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"workout"+number+".mp3.wav"))
						File.Delete(tempFolderPath + @"\Vocals\temp\" + @"workout"+number+".mp3.wav");
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"workout"+number+".wav"))
					{
						vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\workout"+number+".wav\"";
					}
				}
			}
			// An empty nextWorkoutId skips the next workout's intro.
			if(Program.nextWorkoutId!="")
			{
				string urlIntroVoc = ConfigurationManager.AppSettings["IntroWorkoutVocals_Path"].ToString() + "/" + Program.UserLanguage.ToLower() + "/";
				if(!File.Exists(Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + Program.nextWorkoutId + ".mp3"))
				{
					objUtil.DownloadFileUsingFTP(urlIntroVoc + Program.nextWorkoutId + ".mp3",Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + Program.nextWorkoutId + ".mp3");
				}
				if(File.Exists(Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + Program.nextWorkoutId + ".mp3"))
				{
					clipDuration = objUtil.getDuration(Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + Program.nextWorkoutId + ".mp3");
					oSox.ConvertToWav(Application.StartupPath + "/Vocals/" + Program.UserLanguage.ToLower() + "/" + Program.nextWorkoutId + ".mp3",tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId + ".mp3.wav");
					oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId + ".mp3.wav",tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId + "IV.wav");
					OutoPadDuration=OutoPadDuration+clipDuration;
					if(Pad > 0)
					{
						oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId + "IV.wav",tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId +"_Pad.wav",Pad,0);
						Pad=0;
						oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId+"_Pad.wav",tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId + ".wav");
					}
					else
						oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId+"IV.wav",tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId + ".wav");

					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId + ".mp3.wav"))
						File.Delete(tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId + ".mp3.wav");			
					if(File.Exists(tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId + ".wav"))
					{
						vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + Program.nextWorkoutId + ".wav\"";
					}
				}
			}

			if(!File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Ending_Next.mp3"))
			{
				objUtil.DownloadFileUsingFTP(downloadvoafilepath +"Ending_Next.mp3" ,Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Ending_Next.mp3");
			}
			if(File.Exists(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Ending_Next.mp3"))
			{
				oSox.ConvertToWav(Application.StartupPath + @"\Vocals\" + Program.UserLanguage.ToLower() + @"\Ending_Next.mp3",tempFolderPath + @"\Vocals\temp\" + @"Ending_Next.mp3.wav");
				oSox.IncreaseVolume(tempFolderPath + @"\Vocals\temp\" + @"Ending_Next.mp3.wav",tempFolderPath + @"\Vocals\temp\" + @"Ending_NextIV.wav");
				
				// Ending_Next is aimed 57 s after the roundDuration part of the lead-in pad.
				// Subtracting roundDuration × 1000 leaves the 5 s plus the clips. For example,
				// OutoPadDuration 75,500 with roundDuration 57 gives Remain = 57,000 − 18,500 =
				// 38,500, and 38.5 rounds to the even value 38 s.
				Remain=57000-(OutoPadDuration-  Convert.ToInt32(roundDuration)*1000);
				Decimal Fraction=Convert.ToDecimal(Remain * 0.001);
				Pad= Convert.ToInt32(Math.Round(Fraction,0));
				oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + @"Ending_NextIV.wav",tempFolderPath + @"\Vocals\temp\" + @"Ending_Next_Pad.wav",Pad,0);
				oSox.ConvertingSamplerate(tempFolderPath + @"\Vocals\temp\" + @"Ending_Next_Pad.wav",tempFolderPath + @"\Vocals\temp\" + @"Ending_Next.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Ending_Next.mp3.wav"))
					File.Delete(tempFolderPath + @"\Vocals\temp\" + @"Ending_Next.mp3.wav");
				if(File.Exists(tempFolderPath + @"\Vocals\temp\" + @"Ending_Next.wav"))
					vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"Ending_Next.wav""";				
				Pad=0;
			}
			else
			{
				// Without Ending_Next, the gap is added after the concatenated outro instead, by
				// going from OutroTemp.wav to Outro.wav.
				Remain=57000-(OutoPadDuration-  Convert.ToInt32(roundDuration)*1000);
				Decimal Fraction=Convert.ToDecimal(Remain * 0.001);
				Pad= Convert.ToInt32(Math.Round(Fraction,0));
			}
			if(vocalFiles!="")
			{
				if(Pad>0)
					vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"OutroTemp.wav""";
				else
					vocalFiles=vocalFiles+" \""+tempFolderPath + @"\Vocals\temp\" + @"Outro.wav""";
				
				oSox.Concatenate(vocalFiles);
				if(Pad>0)
					oSox.PadSilence(tempFolderPath + @"\Vocals\temp\" + @"OutroTemp.wav",tempFolderPath + @"\Vocals\temp\" + @"Outro.wav",Pad,0);
				// The length is read after System_Create succeeds, and the system is closed
				// afterwards. If that did not give a value of at least 1, the length is read again
				// without it.
				FMOD.RESULT result;
				result = objUtil.System_Create();
				if (result==FMOD.RESULT.OK)
				{
					OutroDuration=objUtil.getDuration(tempFolderPath + @"\Vocals\temp\" + @"Outro.wav");
					objUtil.System_Close();
				}
				if (OutroDuration < 1)
					OutroDuration = objUtil.getDuration(tempFolderPath + @"\Vocals\temp\" + @"Outro.wav");
				// OutroDuration becomes the outro length minus the workout time left after
				// lastVocalStartPos. For example, a 116,500 ms outro in a 45-minute workout with
				// lastVocalStartPos 2,642,500 gives 116,500 − 57,500 = 59,000. GenerateOutroBg
				// starts from this value but replaces it with 60,000 before use.
				OutroDuration=OutroDuration-((Convert.ToInt32(Program.workoutTime)*60*1000)-lastVocalStartPos);
				try
				{
					Logger.Log("\nOutroDuration=" + OutroDuration + " \n");
					Logger.Log("\n------------------GenerateOutroVocals----------------------\n");
				}
				catch (Exception ex)
				{
				}
				return tempFolderPath + @"\Vocals\temp\"+"Outro.wav";
			}
			else
				return "";

		}

		/// <summary>
		/// Undertakes the clean up activities by deleting the BgSong, Vocals and Temp files
		/// </summary>
		private void DeleteFilesFromTempFolder(string folderPath)
		{
			// Deletes the folder under tempFolderPath, including its contents. Directory.Delete
			// throws if the folder is missing or a file is in use, and every caller here catches
			// that.
			Directory.Delete(tempFolderPath + folderPath,true);
		}

		/// <summary>
		/// Function to undertake following activities to generate background songs.
		/// Gets the Song element from the web, gets the background song Elements from the web.
		/// Generates the intro bg by calling GenerateIntroBg
		/// Iterartes the song elements and choose the woekout files by calling the GetBgSongsFromPackage()
		/// if thats not available calls the GetBgSongsFromDB()
		/// during that process for each song selected it will call the GenerateBgSongs(rows) function with the selected row.
		/// Generates the outro bg ny calling the GenerateOutroBg()
		/// </summary>
		/// <param name="dsWorkout">
		/// The variable will have the Original Force file name, minbpm, max bpm , duration required,
		///estimated duration, genre and the likes</param>
		private void GenerateBgSongs(DataSet dsWorkout)
		{
			// Status text for the UI, taken from the resources with an English default.
			Program.workoutStatus = GetValueFromResource("msgProcessingBg","Processing background music...");

			// Program.TrimDiffTot is added to the duration of the next element that has an
			// origineforce entry and is cleared right after that use.
			Program.TrimDiffTot = 0;
			/// <summary>
			/// Retreives the Song element list from the web.
			/// </summary>
			try
			{
				dsSongElement=oWorkout.GetSongElements(dsWorkout);
			}
			catch (Exception ex)
			{
				Logger.Log("\n Error in getting the songelements -- oWorkout.GetSongElements():\n");
				Logger.Log("\n Error:" + ex.ToString());
			}
			// The user's liked genres are passed unchanged to GetBgSongsFromDB as the body of an
			// IN filter.
			string likes=Program.UserLikes;
			try
			{
				Logger.Log("\n\n ----------User selected music likes--------\n");
				Logger.Log(likes);
				Logger.Log("\n ----------User selected music likes--------\n\n");
			}
			catch (Exception ex)
			{
			}

			/// <summary>
			/// gets the music library and store it in dsMusicT, which will be used to select the bg songs from. 
			/// </summary>
			try
			{
				// An empty library ends the stage here, with no intro, outro or BgSongs.wav. An
				// exception while loading is only logged, and dsMusicT keeps its earlier value.
				dsMusicT=oMusic.GetMusicData();
				if(dsMusicT.MusicLib.Rows.Count < 1)
					return;
			}
			catch (Exception ex)
			{
				Logger.Log("\n Error in reading the music data from database -- oMusic.GetMusicData():\n");
				Logger.Log("\n Error:" + ex.ToString());
			}
			string likestype=likes;
			// If GetSongElements failed, the table is absent, dt is null and Select throws.
			// Generate logs this and moves on to the mix without BgSongs.wav.
			DataTable dt=dsSongElement.Tables["SongElement"];
			DataRow[] drSongEle=dt.Select();

			/// <summary>
			/// Introduction applies to all types of workout. - generate bg
			/// </summary>
			try
			{
				// The ambient intro opens the background track, just as Intro.wav opens the vocal
				// track.
				selBgSong = selBgSong + " \"" + GenerateIntroBg() + "\"";
			}
			catch (Exception ex)
			{
				Logger.Log("\n Error in generating the into bg -- GenerateIntroBg():\n");
				Logger.Log("\n Error:" + ex.ToString());
			}
			/// <summary>
			/// Now the actual selection of songs for Bg starts
			/// </summary>
			if (drSongEle != null)
			{
				// Elements are filled in order, and each one appends its songs to selBgSong, so
				// the track follows the element sequence.
				foreach (DataRow row in drSongEle)
				{
					if (Program.workoutIdleFlag)
						return;
					if (!Program.IsLogged || Program.workoutIdleFlag)
					{

						try
						{
							DeleteFilesFromTempFolder(@"\BgSongs\temp\");
							return;
						}
						catch(Exception ex)
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in  delteing files from BgSongs\temp - when disconnected\n");
							Logger.Log("\n Error Details:" + ex.ToString());
							Logger.Log("\n ********************Error***************************\n\n");
						}
					}
					/// <summary>
					///if the song element does not contain origine force file name ,select it manually
					/// else select it from the orginefroce file
					/// </summary>
					if (row["origineforce"].ToString() == "")
					{
						/// <summary>
						/// These values will be used later to find the songs for background from the
						/// local intelligent database.
						/// </summary>
						bpmMax = Convert.ToInt32(row["bpmMax"]);
						// An element without an origineforce entry is filled from the library. Its
						// BPM bounds and duration go into the fields that GetBgSongsFromDB reads,
						// and testduration restarts at 0.
						bpmMin = Convert.ToInt32(row["bpmMin"]);
						bgTotDuration = Convert.ToInt32(row["Duration"]);
						Logger.Log("\n -------------------------------------------Song Elements-------------------------");
						Logger.Log("\nsong element duration =" + bgTotDuration);
						songType = "sp";
						testduration = 0;
						try
						{
							GetBgSongsFromDB(likestype);
						}
						catch(Exception ex)
						{
							Logger.Log("\n Error in selecting the bg songs based on rules --GetBgSongsFromDB():\n");
							Logger.Log("\n Error:" + ex.ToString());
						}
					}
					else
					{
						// With an origineforce entry, the spfile is fetched by
						// GetBgSongsFromPackage. That method returns false in every case, so the
						// element is then also filled from the library, with its duration adjusted
						// by TrimDiffTot.
						if(!GetBgSongsFromPackage(row["spfile"].ToString()))
						{
							bpmMax = Convert.ToInt32(row["bpmMax"]);
							bpmMin = Convert.ToInt32(row["bpmMin"]);
							bgTotDuration = Convert.ToInt32(row["Duration"]);
							if (Program.TrimDiffTot != 0)
								bgTotDuration = bgTotDuration + Program.TrimDiffTot;
							Program.TrimDiffTot = 0;
							songType = "sp";
							testduration = 0;
							GetBgSongsFromDB(likestype);
						}
					}
					Logger.Log("\n ------------------------------------------- End Song Elements-------------------------");
				}
			}
			// A cancel during the element loop returns before the outro and the concatenation, so
			// no BgSongs.wav is written. Generate then stops on the same flag.
			if (Program.workoutIdleFlag)
				return;
			try
			{
				//Generates the outro bg.(not dependent on the type of workout selected)
				if (!Directory.Exists(tempFolderPath + @"\workout\"))
					Directory.CreateDirectory(tempFolderPath + @"\workout\");
			}
			catch (Exception ex)
			{
				Logger.Log("\n Error in creating the 'workout' folder:\n");
				Logger.Log("\n Error:" + ex.ToString());
			}

			try
			{
				// The outro ambient always comes last. An exception is logged, and the track then
				// ends after the last element.
				selBgSong = selBgSong + " \"" + GenerateOutroBg() + "\"";
			}
			catch (Exception ex)
			{
				Logger.Log("\n Error in generating the outro bg:\n");
				Logger.Log("\n Error:" + ex.ToString());
			}


			/// <summary>
			/// Concatenate all the songs seconds into BgSongs.wav.
			/// </summary>
			oSox.Concatenate(selBgSong + " \"" + tempFolderPath + @"\BgSongs\BgSongs.wav"" ");
			// Concatenate above runs outside any try, so its exception would leave this method.
			// BgSongs\temp is removed next, which leaves only BgSongs.wav for GenerateMP3.
			try
			{
				if(!File.Exists(tempFolderPath + @"\BgSongs\BgSongs.wav"))
					Logger.Log("\n BgSongs.wav not generated \n");
				/// <summary>
				/// The bgSong.wav genearte will be used ot mix the final mp3
				/// </summary>
				Directory.Delete(tempFolderPath + @"\BgSongs\temp\", true);
			}
			catch(Exception ex)
			{
			}
			try
			{
				// A failure here is ignored; File.Delete does nothing when the file does not
				// exist.
				File.Delete(tempFolderPath + @"\workout\BgSongs.wav");
			}
			catch(Exception ex)
			{
			}
		}

		/// <summary>
		/// Used to generate the intro bg. THis will call the GetRndomFileFromDir to get a random file from proprietory 
		/// songs wiht ellelia and then generate the intro bg according to the needs.
		/// </summary>
		/// <returns>Intro bg as string</returns>
		private string GenerateIntroBg()
		{
			FileInfo requiredFile = null;
			Common.UtilityFunctions objUtil=new Common.UtilityFunctions();
			string songs = "";
			// Fills introDur ms with random ambient songs: whole songs while they fit, then one
			// song trimmed to the time left. For example, 60,000 ms with songs of 45,000 and
			// 30,000 uses the first whole, leaving 15,000, and trims the second to 15,000.
			int introDur = IntroDuration;
			int originalSongDur = 0;
			DirectoryInfo dirInfo = new DirectoryInfo(Application.StartupPath + @"\SpecificSongs\Ambiant\");
			if(!Directory.Exists(tempFolderPath + @"\BgSongs\temp\"))
			Directory.CreateDirectory(tempFolderPath + @"\BgSongs\temp\");
			try
			{
				Logger.Log("\n------------------GenerateIntroBg----------------------\n");
				Logger.Log("\nToDuration=" + introDur + " \n");
			}
			catch (Exception ex)
			{
			}
			string introBgFiles="";
			// When introDur is 0 (no Intro.wav was made on a new instance), the loop does not run
			// and the list holds only the output path.
			while (introDur > 0)
			{
				try
				{
					// If no ambient file can be found, requiredFile is null. The exception raised
					// when it is used below leaves this method, and the caller then leaves the
					// intro out of selBgSong.
					requiredFile=GetRandomFileFromDir("\\SpecificSongs\\Ambiant\\");
					songs = songs + requiredFile;
					originalSongDur=objUtil.getDuration(requiredFile.FullName);
				}
				catch(Exception ex)
				{
					try
					{
						Logger.Log("\n\n ******************Error***************************\n");
						Logger.Log("\n Error in reading the duration of the file :\n");
						Logger.Log("\n File Name:" + requiredFile.FullName);
						Logger.Log("\n Error Details:" + ex.ToString());
						Logger.Log("\n ********************Error***************************\n\n");
					}
					catch(Exception)
					{
					}
				}
				/// <summary>
				/// If duration of selected bg songs < required duration
				/// </summary>
				if (introDur >= originalSongDur)       
				{
					/// <summary>
					/// if image files are present in the mp3, it needs to copied to the path - else the conversion will fail
					/// </summary>
					File.Copy(requiredFile.FullName, tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name,true);
					// The song is copied to temp first, and mp3 gain is applied to the copy, so
					// this code does not change the library file.
					oSox.ChangeMp3gain(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name);
					oSox.ConvertToWav(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name,tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav");
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name))
						File.Delete(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name);

					// A missing wav is only logged here. The check after resampling decides
					// whether the song is dropped.
					if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav"))
					{
						try
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in converting the file to wav:\n");
							Logger.Log("\n File Name:" + requiredFile.FullName);
							Logger.Log("\n Error Details: The required intro bg file is not convereted to wav. ");
							Logger.Log("\n ********************Error***************************\n\n");
						}
						catch (Exception ex)
						{
						}
					}

					/// <summary>
					/// wav files converted into my required sampling rate
					/// </summary>
					oSox.ConvertingSamplerate(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav",tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgSR.wav");
					/// <summary>
					/// Cross checking the wav file
					/// </summary>

					if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgSR.wav"))
					{
						try
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in changing the sampling rate:\n");
							Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav");
							Logger.Log("\n ********************Error***************************\n\n");
						}
						catch (Exception ex)
						{
						}
					}

					/// <summary>
					/// /temp 2 files are deleted
					/// </summary>
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav"))
						File.Delete(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav");
					// A song whose conversion failed is dropped from the list and another random
					// song is tried; once none is left the intro ends.
					if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgSR.wav"))
					{
						ambientFiles.Remove(requiredFile);
						if(ambientFiles.Count < 1)
							break;
						continue;
					}
					/// <summary>
					/// The final intoBg file in wav format with required sampling rate
					/// </summary>
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgSR.wav"))
					{
						// Only a resampled file that exists is added. introDur then drops by the
						// song's full length.
						introBgFiles=introBgFiles+" \""+tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgSR.wav\"";				
					}
					/// <summary>
					/// /decrease the introduction need to be filled
					/// </summary>
					introDur-=originalSongDur;
					if(introDur < 1)
						break;
				}
				else
				{       
					/// <summary>
					/// if the selected song has more duration than required seconds, then trim it and apply it
					/// </summary>
					Decimal Fraction=Convert.ToDecimal(introDur * 0.001);
					int padDuration=Convert.ToInt32(Math.Round(Fraction,0));
					File.Copy(requiredFile.FullName, tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name,true);
					oSox.ChangeMp3gain(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name);
					oSox.ConvertToWav(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name,tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav");
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name))
						File.Delete(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name);

					if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav"))
					{
						try
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in converting the file to wav:\n");
							Logger.Log("\n File Name:" + requiredFile.FullName);
							Logger.Log("\n Error Details: The required intro bg file is not convereted to wav. ");
							Logger.Log("\n ********************Error***************************\n\n");
						}
						catch (Exception ex)
						{
						}
					}
					// TrimAudio is given start 0 and length introDur, so only the remaining time
					// is kept from this last song.
					oSox.TrimAudio(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav",tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgTrim.wav",0,introDur);
					if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgTrim.wav"))
					{
						try
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in trimming the file :\n");
							Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav");
							Logger.Log("\n ********************Error***************************\n\n");
						}
						catch (Exception ex)
						{
						}
					}
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav"))
						File.Delete(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav");
					// The trimmed file is resampled like the whole songs, and the loop ends
					// whether or not a file came out of it.
					oSox.ConvertingSamplerate(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgTrim.wav",tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgSR.wav");

					if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgSR.wav"))
					{
						try
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in changing the sampling rate:\n");
							Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgTrim.wav");
							Logger.Log("\n ********************Error***************************\n\n");
						}
						catch (Exception ex)
						{
						}
					}
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgTrim.wav"))
						File.Delete(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgTrim.wav");
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgSR.wav"))
					{
						introBgFiles=introBgFiles+" \""+tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBgSR.wav\" ";
					}
					introDur = 0;
					break;
				}
				if (introDur <= 0)
					break;
			}
			// The output path goes last. If no song was converted, the list holds only that path,
			// and the check below logs the failed concatenation.
			introBgFiles= introBgFiles+ " \""+tempFolderPath + @"\BgSongs\temp\introBg.wav"" ";
			try
			{
				Logger.Log("\n\n -----------------Songs used for intro bg--------------------\n");
				Logger.Log(songs);
				Logger.Log("\n -----------------Songs used for intro bg------------------------\n\n");
			}
			catch (Exception ex)
			{
			}
			oSox.Concatenate(introBgFiles);
			if(!File.Exists(tempFolderPath + @"\BgSongs\temp\introBg.wav"))
			{
				try
				{
					Logger.Log("\n\n ******************Error in intro bg concatenation*************\n");
					Logger.Log("\n Error in concatenation of intro bg:\n");
					Logger.Log("\n File Name:" + introBgFiles);
					Logger.Log("\n ********************Error in intro bg concatenation************\n\n");
				}
				catch (Exception ex)
				{
				}
			}
			Logger.Log("\n------------------GenerateIntroBg----------------------\n");
			// The path is returned even when the file is missing, and the caller puts it into
			// selBgSong as it is.
			return tempFolderPath + @"\BgSongs\temp\introBg.wav"  ;
		}

		/// <summary>
		/// Function to reteive a random file from any folder
		/// </summary>
		/// <param name="folderName">The folder to be get the random file from</param>
		/// <returns>FileInfo object</returns>
		FileInfo GetRandomFileFromDir(string folderName)
		{
			FileInfo requiredFile=null;
			try
			{
				// The list is filled only while it is empty: first from the mp3 files in the
				// startup folder, otherwise by downloading every file listed under the
				// Download_SpecificSong_Path setting plus \Ambiant\ and scanning again. Both
				// callers pass the Ambiant folder, and the cache serves every call after the
				// first.
				if(ambientFiles.Count < 1)
				{
					Common.UtilityFunctions objUtil=new Common.UtilityFunctions();

					string downloadsongpath="";
					if(ConfigurationManager.AppSettings["Download_SpecificSong_Path"] != null)
						downloadsongpath=ConfigurationManager.AppSettings["Download_SpecificSong_Path"].ToString();
					FileInfo[] bgFiles=null;
					DirectoryInfo dirElement=null;
					if(Directory.Exists(Application.StartupPath + folderName))
					{
						dirElement =new DirectoryInfo(Application.StartupPath + folderName);
						bgFiles=dirElement.GetFiles("*.mp3");
						foreach (FileInfo f in bgFiles)
							ambientFiles.Add(f);
					}
					// The download runs only when the local folder gave no mp3 at all. A partly
					// filled folder is used as it is.
					if(ambientFiles.Count < 1)
					{
						Directory.CreateDirectory(Application.StartupPath + folderName);
						string[] AmbiantFiles=objUtil.GetFileList(downloadsongpath + @"\Ambiant\");
						foreach(string AmbiantFile in AmbiantFiles)
						{
							objUtil.DownloadFileUsingFTP(downloadsongpath+"\\Ambiant\\" + AmbiantFile,Application.StartupPath + folderName + Path.GetFileName(AmbiantFile));
						}
						dirElement =new DirectoryInfo(Application.StartupPath + folderName);
						bgFiles=dirElement.GetFiles("*.mp3");
						foreach (FileInfo f in bgFiles)
							ambientFiles.Add(f);
					}
				}
				Random rand = new Random();
				// Random.Next(0, n) returns a value from 0 to n − 1. With an empty list the
				// indexer throws, the error is logged and null is returned.
				int index=rand.Next(0,ambientFiles.Count);
				requiredFile=(FileInfo)ambientFiles[index];
			}
			catch (Exception ex)
			{
				Logger.Log("\n------------------Error----------------------\n");
				Logger.Log("\nGetRandomFileFromDir" + ex.ToString() + "\n");
			}
			return requiredFile;
		}

		
		/// <summary>
		/// Function to generate Outro Bg.
		/// </summary>
		/// <returns>Outro bg in string</returns>
		private string GenerateOutroBg()
		{
			FileInfo requiredFile = null;
			Common.UtilityFunctions objUtil=new Common.UtilityFunctions();
			string songs = "";
			int outroDur = OutroDuration;
			int originalSongDur = 0;
			DirectoryInfo dirInfo = new DirectoryInfo(Application.StartupPath + @"\SpecificSongs\Ambiant\" );
			// outroDur is fixed at 60,000 ms, whatever OutroDuration held.
			outroDur = 60000;
			if(!Directory.Exists(tempFolderPath + @"\BgSongs\temp\"))
			Directory.CreateDirectory(tempFolderPath + @"\BgSongs\temp\");
			try
			{
				Logger.Log("\n------------------GenerateOutroBg----------------------\n");
				Logger.Log("\nOutroDuration=" + outroDur + "\n");
			}
			catch (Exception ex)
			{
			}
			string outroBgFiles="";
			// Each pass adds one random ambient song. The loop ends once 60 s are filled, and a
			// song that fails conversion is retried with another random pick while any is left.
			while (outroDur > 0)
			{
				requiredFile=GetRandomFileFromDir("\\SpecificSongs\\Ambiant\\");
				songs=songs+requiredFile;
				// Unlike the intro, getDuration is not wrapped here, so a null or unreadable file
				// leaves the method. The caller logs this and the outro is left out.
				originalSongDur=objUtil.getDuration(requiredFile.FullName);
				//If duration of selected bg songs < required duration
				if (outroDur >= originalSongDur)       
				{
						File.Copy(requiredFile.FullName, tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name,true);
						oSox.ChangeMp3gain(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name);
						oSox.ConvertToWav(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name,tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBg.wav");
						if(File.Exists(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name))
							File.Delete(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name);
						oSox.ConvertingSamplerate(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBg.wav",tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgSR.wav");

						if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBg.wav"))
							File.Delete(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBg.wav");
						// A song whose conversion failed is dropped from the list without reducing
						// outroDur, so another random song is tried; once none is left the outro ends.
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgSR.wav"))
						{
							ambientFiles.Remove(requiredFile);
							if(ambientFiles.Count < 1)
								break;
							continue;
						}
						if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgSR.wav"))
						{
							// A whole song is added and its full length is subtracted only once
							// its resampled file exists.
							outroBgFiles=outroBgFiles+" \""+tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgSR.wav\"";
							//get the orginal duration of the file and substract from outroDur
							outroDur=outroDur-originalSongDur;
						}
						if(outroDur < 1)
							break;
				}
				else
				{       
					Decimal Fraction=Convert.ToDecimal(outroDur * 0.001);
					int padDuration=Convert.ToInt32(Math.Round(Fraction,0));
					File.Copy(requiredFile.FullName, tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name,true);
					oSox.ChangeMp3gain(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name);
					oSox.ConvertToWav(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name,tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBg.wav");
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name))
						File.Delete(tempFolderPath + @"\BgSongs\temp\"+requiredFile.Name);

					// The last song is trimmed to the remaining outroDur, and the loop ends
					// whether or not the trimmed file was produced.
					oSox.TrimAudio(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBg.wav",tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgTrim.wav",0,outroDur);
					
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav"))
						File.Delete(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "introBg.wav");
					oSox.ConvertingSamplerate(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgTrim.wav",tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgSR.wav");
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgTrim.wav"))
						File.Delete(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgTrim.wav");
					if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgSR.wav"))
					{
						outroBgFiles=outroBgFiles+" \""+tempFolderPath + @"\BgSongs\temp\" + requiredFile.Name + "outroBgSR.wav\" ";
					}
					outroDur = 0;
					break;
				}

				if (outroDur <= 0)                  
					break;
			}
			// The output path goes last, as in every Concatenate call here.
			outroBgFiles= outroBgFiles+ " \""+tempFolderPath + @"\BgSongs\temp\outroBg.wav"" ";
			try
			{
				Logger.Log("\n -----------------Songs used for outro bg--------------------\n");
				Logger.Log(songs);
				Logger.Log("\n -----------------Songs used for outro bg------------------------\n");
			}
			catch (Exception ex)
			{
			}
			try
			{
				// A concatenation error is logged and the path is returned anyway, so the final
				// concatenation in GenerateBgSongs may receive a path that does not exist.
				oSox.Concatenate(outroBgFiles);
			}
			catch(Exception ex)
			{
				Logger.Log("\n @@@@@@@@@@@@@@@@@@@@@@@@@@ Error in concatenation of outro bg @@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@\n");
				Logger.Log(ex.ToString());
				Logger.Log("\n @@@@@@@@@@@@@@@@@@@@@@@@@@ Error in concatenation of outro bg @@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@\n");
			}
			return tempFolderPath + @"\BgSongs\temp\"+"outroBg.wav";
		}
		/// <summary>
		/// Builds an IN list such as 'rock','pop' from the first row of the genres table in the
		/// dsWorkout field, and only when that table has more than one row. An absent table gives
		/// an empty string.
		/// </summary>
		string GetUserGenres()
		{
			string likes="";
			if(dsWorkout.Tables["genres"] != null)
			{
				if(dsWorkout.Tables["genres"].Rows.Count > 1)
				{
					DataTable userLikes=dsWorkout.Tables["genres"];
					DataRow[] userDL=userLikes.Select();
					string[] arLikes=userDL[0]["genre"].ToString().Split(',');
					for(int cnt=0;cnt<arLikes.Length;cnt++)
					{
						if(arLikes[cnt]=="")
						{
							// The trailing comma is removed only when an empty entry ends the
							// list: "rock,pop," gives 'rock','pop', while "rock,pop" keeps the
							// comma after 'pop'.
							likes=likes.Substring(0,likes.Length-1);
							break;
						}
						likes=likes + "'" + arLikes[cnt] + "',";
					}
				}


			}
			return likes;

		}
		/// <summary>
		/// The function is used to get the workout files from the web svr. 
		/// </summary>
		/// <param name="fileName" - name of the file to be retreived >
		/// <returns></returns>
		bool GetBgSongsFromPackage(string fileName)
		{
			if(fileName == "")
				return false;
			else
			{
				// Only the file name is kept. It is downloaded from the Download_Originforce_Path
				// setting plus the lower-case language into the MP3 folder read from the registry,
				// with the same default as Generate. This local MP3PATH hides the field, so
				// GenerateMP3's folder is not affected.
				fileName = Path.GetFileName(fileName);
				string MP3PATH="";
				Common.MyRegistry objMyReg = new Common.MyRegistry();
				MP3PATH = objMyReg.Read("MP3PATH");
				if(MP3PATH == "" || MP3PATH==null)
					MP3PATH = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Seance_Ellelia";
				Common.UtilityFunctions objUtil=new Common.UtilityFunctions();
				string userLangauge=Program.UserLanguage.ToLower();
				string downloadorginfilepath= ConfigurationManager.AppSettings["Download_Originforce_Path"].ToString() + userLangauge + "/";
				objUtil.DownloadFileUsingFTP(downloadorginfilepath + fileName,MP3PATH +  @"\" + fileName);

				Common.UtilityFunctions sUtils=new Common.UtilityFunctions();
				string ShowWorkoutGenCompleted="";
				// The downloaded file is offered to iTunes, or its folder is opened, in the same
				// way GenerateMP3 handles the finished workout, here with a plain MessageBox.
				if(sUtils.IsiTunesAvailable())
				{
					try
					{
						iTunesLib.iTunesApp objiTunesApp = new iTunesLib.iTunesAppClass();
						objiTunesApp.BrowserWindow.Minimized = true;
						ShowWorkoutGenCompleted = GetValueFromResource("msgWorkoutReady","Your workout is ready.");
						ShowWorkoutGenCompleted += GetValueFromResource("msgTransferWorkoutToItunes","Do you want Ellelia to transfer your workout MP3 to Itunes? ");

						System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(ShowWorkoutGenCompleted,"workout",System.Windows.Forms.MessageBoxButtons.YesNo);
						if(result == System.Windows.Forms.DialogResult.Yes)
						{
							iTunesLib.IITLibraryPlaylist playlist=objiTunesApp.LibraryPlaylist;
							playlist.AddFile(MP3PATH + @"\" + fileName);
						}
						else
						{
							System.Diagnostics.Process p = new System.Diagnostics.Process();
							p.StartInfo.FileName = MP3PATH; 
							p.Start();
						}
					}
					catch(Exception ex)
					{
						Logger.Log( "\n Error in sending the mp3 to itunes library:\n" );
						Logger.Log( "\n Error:" + ex.ToString() );
					}	
				}
				else
				{
					ShowWorkoutGenCompleted =  GetValueFromResource("msgWorkoutReady","Your workout MP3 is ready.");
					ShowWorkoutGenCompleted += GetValueFromResource("msgClickOk","Click Ok to locate your workout MP3.");
					System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(ShowWorkoutGenCompleted,"workout",System.Windows.Forms.MessageBoxButtons.OK);
					if(result == System.Windows.Forms.DialogResult.OK)
					{
						System.Diagnostics.Process p = new System.Diagnostics.Process();
						p.StartInfo.FileName = MP3PATH; 
						p.Start();
					}
				}

				// false is returned after the download, so GenerateBgSongs fills the element from
				// the library as well.
				return false;
			}
		}

		/// <summary>
		/// Used to select bg songs from teh local library based on the song duration
		///as well as the user genre selections.
		/// If specific Songs are to be chosen call the GenerateBgSongs(null) otherwise pass the datarow structure
		/// to gnerate the bg songs.
		/// </summary>
		/// <param name="genre"></param>
		void GetBgSongsFromDB(string genre)
		{
			try
			{
				DataRow[] rowsBg=null;
				string genreCondition="";
				string rule="";
				// Candidates are sorted by Usage, highest first, and GenerateBgSongs takes them in
				// that order.
				string order="Usage DESC";
				// genre must already be the body of an IN list, for example 'rock','pop'. An empty
				// string means no genre filter.
				if(genre != "")
					genreCondition=" and ElleliaGenre in(" + genre + ")";
				else
					genreCondition="";
				// The filter "1=2" matches no rows, which gives an empty array for ranges that set
				// no rule of their own.
				rowsBg=dsMusicT.Tables[0].Select("1=2");
				// Elements of 41–60 BPM use library songs at 80–119, then 120–130, then 131–150
				// BPM. Songs outside the application's BgSongs folder are tried first, then those
				// inside it, and only rows with Selected false qualify.
				if(bpmMin >=41 && bpmMax <=60)
				{
					rule="Filepath not like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 80 + " and BPM <= " + 119 + genreCondition;
					rowsBg=dsMusicT.Tables[0].Select(rule,order);
					if(rowsBg.Length < 1)
					{
						rule="Filepath not like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 120 + " and BPM <= " + 130 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath not like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 131 + " and BPM <= " + 150 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 80 + " and BPM <= " + 119 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 120 + " and BPM <= " + 130 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 131 + " and BPM <= " + 150 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
				}
				else if(bpmMin >=61 && bpmMax <=75)
				{
					// Elements of 61–75 BPM use 85–119, 120–130, 131–140 and then 141–150 BPM,
					// with songs outside BgSongs first and then those inside.
					rule="Filepath not like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 85 + " and BPM <= " + 119 + genreCondition;
					rowsBg=dsMusicT.Tables[0].Select(rule,order);
					if(rowsBg.Length < 1)
					{
						rule="Filepath not like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 120 + " and BPM <= " + 130 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath not like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 131 + " and BPM <= " + 140 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath not like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 141 + " and BPM <= " + 150 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 85 + " and BPM <= " + 119 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 120 + " and BPM <= " + 130 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 131 + " and BPM <= " + 140 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 141 + " and BPM <= " + 150 + genreCondition;
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
				}
				else if(bpmMin >=76 && bpmMax <=92)
				{
					// Elements of 76–92 BPM ignore the user's genres and accept only
					// house-electro, funk-disco-soul and techno-rave, at 120–140 and then 141–150
					// BPM.
					rule="Filepath not like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 120 + " and BPM <= " + 140+" and ElleliaGenre in('house-electro','funk-disco-soul','techno-rave')";
					rowsBg=dsMusicT.Tables[0].Select(rule,order);
					if(rowsBg.Length < 1)
					{
						rule="Filepath not like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 141 + " and BPM <= " + 150 + " and ElleliaGenre in('house-electro','funk-disco-soul','techno-rave')";
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 120 + " and BPM <= " + 140 + " and ElleliaGenre in('house-electro','funk-disco-soul','techno-rave')";
						rowsBg=dsMusicT.Tables[0].Select(rule,order);
					}
					if(rowsBg.Length < 1)
					{
						rule="Filepath like '" + Application.StartupPath + @"\BgSongs\%' and Selected='false' and BPM >= " + 141 + " and BPM <= " + 150 + " and ElleliaGenre in('house-electro','funk-disco-soul','techno-rave')";
						rowsBg=dsMusicT.Tables[0].Select(rule,order);							
					}

                // If none of those matched, the element is filled from the Speed song pack.
                if(rowsBg.Length< 1)
					selectSpecificFlag=true;
				}
				else if(bpmMin >=90 && bpmMax <=100) 
				{
					// Ranges inside 90–100 that the band above did not catch (bpmMax 93–100)
					// always use a song pack, which GenerateBgSongs resolves to Superspeed.
					selectSpecificFlag=true;
				}
				else if(bpmMin == 40 && bpmMax == 40)                            
				{
					// An element of exactly 40/40 BPM always uses the Ambiant song pack.
					selectSpecificFlag=true;
			}
				// Any other range, or a band that found nothing, widens step by step: 40–180 BPM
				// with the genre filter, then any unselected song, then every row.
				if(rowsBg.Length < 1 && !selectSpecificFlag)
				{
					rule="BPM >= " + 40 + " and BPM <= " + 180 + genreCondition;
					rowsBg=dsMusicT.Tables[0].Select(rule,order);
				}
				if(rowsBg.Length < 1 && !selectSpecificFlag)
				{
					rowsBg=dsMusicT.Tables[0].Select("Selected='false'");
				}
				// This step does not check selectSpecificFlag. Rows found here are ignored when
				// the flag sends GenerateBgSongs to a song pack.
				if(rowsBg.Length < 1)
				{
					rowsBg=dsMusicT.Tables[0].Select();
					}
				// This block is reached only when the library table has no rows. Songs are then
				// matched by path from the bundled BgSongs folder.
				if(rowsBg.Length < 1 && !selectSpecificFlag)
				{
					DirectoryInfo dirInfo=new DirectoryInfo(Application.StartupPath + @"\BgSongs\" );
					FileInfo[] bgFiles=dirInfo.GetFiles("*.mp3");
					string resultFiles="";
					foreach(FileInfo fileInfo in bgFiles)
					{
						string tempFilePath="";
						if(fileInfo.FullName.Contains("'"))
						{
							Common.UtilityFunctions objUtil=new Common.UtilityFunctions();
							// Paths containing an apostrophe go through SpecialCharChk before
							// being placed between quotes in the filter.
							tempFilePath=objUtil.SpecialCharChk(fileInfo.FullName);
						}
						else
							tempFilePath= fileInfo.FullName;
						resultFiles=resultFiles+ "'" +  tempFilePath  + "',";
					}
					if(resultFiles != "")
						rowsBg =dsMusicT.Tables[0].Select("Selected='false' and FilePath in (" + resultFiles+")");
				}
				// This message appears only when even the fallbacks found nothing.
				if(rowsBg.Length < 1)
				{
					System.Windows.Forms.MessageBox.Show("You dont have enough music files in your system to generate workout MP3.","Ellelia");
				}
				// duration is reset before each pass.
				duration = 0;
				GenerateBgSongs(rowsBg);
				// The method calls itself until the element's duration is filled. The stopping
				// cases are: the time is used up, a trim is rejected, a specific-song pass places
				// nothing or a logout abandons the element (each sets bgTotDuration to 0), or every
				// song was used whole. Each pass marks its rows as selected, so later passes move on
				// to other songs or wider fallbacks.
				if (bgTotDuration > 0)
				{
					GetBgSongsFromDB(genre);
				}
			}
			catch (Exception ex)
			{
				Logger.Log("\n\n ******************Error***************************\n");
				Logger.Log("\n Error in choosing the files for mp3 generation - within GetBgSongsFromDB() :\n");
				Logger.Log("\n Error Details:" + ex.ToString());
				Logger.Log("\n ********************Error***************************\n\n");
			}
		}
		
		/// <summary>
		/// takes the selected song to generate the bg by converting the mp3 into wav and consolideating them in the 
		/// selBgSong string and updates the usage in the database.
		/// </summary>
		/// <param name="rows"></param>
		public void GenerateBgSongs(DataRow[] rows)
		{
			string selectedName = "";
			Common.UtilityFunctions objUtil=new Common.UtilityFunctions();
			// There are two modes. With selectSpecificFlag set, rows is ignored and songs come
			// from a bundled pack folder through Program.dsSpecificSongs; otherwise the given
			// library rows are used in order. In both modes, songs that fit are added whole and
			// subtract their length, and the first song that does not fit is trimmed to the time
			// left.
			if(selectSpecificFlag)
			{
				selectSpecificFlag=false;
				// remaining records bgTotDuration on entry, so the end of this branch can tell
				// whether anything was placed.
				int remaining=bgTotDuration;
				string downloadsongpath="";
				if(ConfigurationManager.AppSettings["Download_SpecificSong_Path"] != null)
					downloadsongpath=ConfigurationManager.AppSettings["Download_SpecificSong_Path"].ToString();
				DirectoryInfo specificSongDir=null;
				// The pack folder depends on the element's range: 40/40 uses Ambiant, 76–92 uses
				// Speed and anything else uses Superspeed. A folder is downloaded in full only
				// when it does not exist yet; an existing empty folder is not refilled.
				if(bpmMin==40 && bpmMax==40)
				{
					if(!Directory.Exists(Application.StartupPath + @"\SpecificSongs\Ambiant\"))
					{
						Directory.CreateDirectory(Application.StartupPath + @"\SpecificSongs\Ambiant\");
						string[] packFiles=objUtil.GetFileList(downloadsongpath + "Ambiant\\");
						foreach(string packFile in packFiles)
						{
							objUtil.DownloadFileUsingFTP(downloadsongpath+"Ambiant\\" + packFile,Application.StartupPath + @"\SpecificSongs\Ambiant\" + Path.GetFileName(packFile));
						}
					}
					specificSongDir = new DirectoryInfo(Application.StartupPath + @"\SpecificSongs\Ambiant\");
				}
				else if(bpmMin >=76 && bpmMax <=92)
				{
					if(!Directory.Exists(Application.StartupPath + @"\SpecificSongs\Speed\"))
					{
						Directory.CreateDirectory(Application.StartupPath + @"\SpecificSongs\Speed\");
						string[] packFiles=objUtil.GetFileList(downloadsongpath + "Speed\\");
						foreach(string packFile in packFiles)
						{
							objUtil.DownloadFileUsingFTP(downloadsongpath+"Speed\\" + packFile,Application.StartupPath + @"\SpecificSongs\Speed\" + Path.GetFileName(packFile));
						}
					}
					specificSongDir = new DirectoryInfo(Application.StartupPath + @"\SpecificSongs\Speed\");
				}
				else
				{
					if(!Directory.Exists(Application.StartupPath + @"\SpecificSongs\Superspeed\"))
					{
						Directory.CreateDirectory(Application.StartupPath + @"\SpecificSongs\Superspeed\");
						string[] packFiles=objUtil.GetFileList(downloadsongpath + "Superspeed\\");
						foreach(string packFile in packFiles)
						{
							objUtil.DownloadFileUsingFTP(downloadsongpath+"Superspeed\\" + packFile,Application.StartupPath + @"\SpecificSongs\Superspeed\" + Path.GetFileName(packFile));
						}
					}
					specificSongDir = new DirectoryInfo(Application.StartupPath + @"\SpecificSongs\Superspeed\");
				}
				try
				{
					if(!Directory.Exists(tempFolderPath + @"\BgSongs\temp\"))
						Directory.CreateDirectory(tempFolderPath + @"\BgSongs\temp\");
				}
				catch(Exception ex)
				{
					Logger.Log("\n\n ******************Error***************************\n");
					Logger.Log("\n Error in creating directory BgSongs-temp:\n");
					Logger.Log("\n Error Details:" + ex.ToString());
					Logger.Log("\n ********************Error***************************\n\n");
				}
				// DirectoryInfo.ToString gives the path it was built from, so the filter matches
				// rows whose Filepath starts with that folder. When all of them are used, Selected
				// is reset on every row in the table, across all folders, and the search runs
				// again.
				DataRow[] drParticularPath=Program.dsSpecificSongs.Tables[0].Select("Filepath like '" + specificSongDir + "%' and Selected='false'");
				if(drParticularPath.Length < 1)
				{
					drParticularPath=Program.dsSpecificSongs.Tables[0].Select();
					foreach(DataRow drInfo in drParticularPath)
					{
						drInfo["Selected"]=false;
					}
					drParticularPath=Program.dsSpecificSongs.Tables[0].Select("Filepath like '" + specificSongDir + "%' and Selected='false'");
				}
				foreach (DataRow row in drParticularPath)
				{
					// cnt makes each temp name unique. For example, song.mp3 as the 7th row gives
					// song.mp37.wav and song.mp37SR.wav.
					cnt++;
					// The row is marked as used before conversion, so a song that fails is not
					// tried again from this pack until the next reset.
					row["Selected"] = true;
					try
					{
						// duration is read from the pack file itself, since these rows come from
						// Program.dsSpecificSongs and not from the library table.
						duration = objUtil.getDuration(row["FilePath"].ToString());
					}
					catch(Exception ex)
					{
						Logger.Log("\n\n ******************Error***************************\n");
						Logger.Log("\n Error in reading the duration of the file:\n");
						Logger.Log("\n File Name:" + row["FilePath"].ToString());
						Logger.Log("\n Error Details:" + ex.ToString());
						Logger.Log("\n ********************Error***************************\n\n");
					}
					// A song that fits is used whole. For example, bgTotDuration 240,000 and a
					// 200,000 song leave 40,000 for the next song.
					if (bgTotDuration >= duration)
					{
						selectedName += row["FilePath"].ToString();
						try
						{
							File.Copy(row["FilePath"].ToString(), tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString(),true);
							oSox.ChangeMp3gain(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString());
						}
						catch(Exception ex)
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error applying mp3 gain:\n");
							Logger.Log("\n Error Details:" + ex.ToString());
							Logger.Log("\n ********************Error***************************\n\n");
						}
						oSox.ConvertToWav(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString(),tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
						if(File.Exists(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString()))
							File.Delete(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString());
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav")) 
						{
							try
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in converting the file to wav:\n");
								Logger.Log("\n File Name:" + row["FilePath"].ToString());
								Logger.Log("\n Error Details: The required file is not convereted to wav. ");
								Logger.Log("\n ********************Error***************************\n\n");
							}
							catch (Exception ex)
							{
							}
						}
						oSox.ConvertingSamplerate(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav",tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav");
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav"))
						{
							try
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in chnaging the sampling rate of the file :\n");
								Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
								Logger.Log("\n ********************Error***************************\n\n");
							}
							catch (Exception ex)
							{
							}
						}
						if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav"))
						{
							File.Delete(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
						}
						// A song whose wav conversion or resampling failed is skipped without
						// subtracting anything, and its row stays marked as used.
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav"))
							continue;
						try
						{
							Logger.Log("\n" + "selected song= " + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString());
							Logger.Log("\nRequired duration=" + bgTotDuration);
							Logger.Log("\n Duration of song=" + duration);
						}
						catch (Exception ex)
						{
						}
						selBgSong=selBgSong+ " \""+tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav\"";
						bgTotDuration -= duration;
						testduration += duration;
						if (bgTotDuration < 1)
						{
							break;
						}
					}
					else
					{
						selectedName += ":  Trim : " + row["FilePath"].ToString();
						try
						{
							File.Copy(row["FilePath"].ToString(), tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString(),true);
							oSox.ChangeMp3gain(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString());
						}
						catch(Exception ex)
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error applying mp3 gain:\n");
							Logger.Log("\n Error Details:" + ex.ToString());
							Logger.Log("\n ********************Error***************************\n\n");
						}
						oSox.ConvertToWav(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString(),tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
						if(File.Exists(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString()))
							File.Delete(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString());
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav")) 
						{
							try
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in converting the file to wav:\n");
								Logger.Log("\n File Name:" + row["FilePath"].ToString());
								Logger.Log("\n Error Details: The required file is not convereted to wav. ");
								Logger.Log("\n ********************Error***************************\n\n");
							}
							catch (Exception ex)
							{
							}
						}
						try
						{
							Logger.Log("\n" + "selected song =" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString());
							Logger.Log("\n Required duration=" + bgTotDuration);
							Logger.Log("\n Duration of song=" + duration);
						}
						catch (Exception ex)
						{
						}
						// TrimAudio returning false ends the element with bgTotDuration at 0, so
						// GetBgSongsFromDB stops repeating.
						bool boolSelect=oSox.TrimAudio(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav",tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav",0,bgTotDuration);
						if(!boolSelect)
						{
							Logger.Log("\n song rejected");
							bgTotDuration=0;
							break;
						}
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav"))
						{
							try
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in trimming the wav file :\n");
								Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
								Logger.Log("\n Error Details: The required file is not trimmed. ");
								Logger.Log("\n ********************Error***************************\n\n");
							}
							catch (Exception ex)
							{
							}
						}
						if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav"))
						{
							File.Delete(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
						}

						oSox.ConvertingSamplerate(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav",tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav");
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav"))
						{
							try
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in changing the sampling rate of the file :\n");
								Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
								Logger.Log("\n ********************Error***************************\n\n");
							}
							catch (Exception ex)
							{
							}
						}
						if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav"))
						{
							File.Delete(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav");
						}
						// If the trimmed and resampled file is missing, the loop moves on to the
						// next song with bgTotDuration unchanged, and that song is trimmed
						// instead.
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav"))
							continue;
						selBgSong=selBgSong+" \""+tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav\" ";
						// The trimmed length counts as fully placed, and the element ends.
						testduration += bgTotDuration;
						bgTotDuration = 0;
						break;
					}
				}
				// A folder with no usable song places nothing; the element then ends as after a
				// rejected trim, else GetBgSongsFromDB would repeat this pass without end.
				if(bgTotDuration == remaining)
					bgTotDuration=0;
			}
			else
			{
				// Library rows come in the Usage order chosen by GetBgSongsFromDB. cnt is
				// increased for every row reached, including skipped ones.
				foreach (DataRow row in rows)
				{
					cnt++;
					// A logout or cancel clears BgSongs\temp and sets bgTotDuration to 0, so
					// GetBgSongsFromDB does not call itself again.
					if(!Program.IsLogged || Program.workoutIdleFlag)
					{
						try
						{
							DeleteFilesFromTempFolder(@"\BgSongs\temp\");
						}
						catch(Exception ex)
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in deleting the file from the temp folder - Bgsongs-temp :\n");
							Logger.Log("\n ********************Error***************************\n\n");
						}
						bgTotDuration=0;
						return;
					}

					//need to update usage of selected songs
					if (row["FilePath"].ToString().EndsWith(".m4a") || row["FilePath"].ToString().EndsWith(".mp4"))
					{
						// Duration for .m4a and .mp4 rows is read through double and rounded to a
						// whole number; other rows are converted directly.
						duration=Convert.ToInt32(Convert.ToDouble(row["Duration"]));
					}
					else
						duration = Convert.ToInt32(row["Duration"]);

					try
					{
						// Usage is recorded and the row marked selected as soon as it is reached,
						// before any conversion, so a song that then fails still counts as used.
						oMusic.UpdateSelectedSongUsageStatus(row["FilePath"].ToString());
					}       
					catch(Exception ex)
					{
						Logger.Log("\n\n ******************Error***************************\n");
						Logger.Log("\n Error in updating the song selected status - oMusic.UpdateSelectedSongUsageStatus :\n");
						Logger.Log("\n ********************Error***************************\n\n");
					}

					row["selected"] = "true";
					if(!Directory.Exists(tempFolderPath + @"\BgSongs\temp\"))
						Directory.CreateDirectory(tempFolderPath + @"\BgSongs\temp\");
					if (bgTotDuration >= duration)
					{
						selectedName += row["FilePath"].ToString();
						try
						{
							File.Copy(row["FilePath"].ToString(), tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString(),true);
							oSox.ChangeMp3gain(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString());
						}
						catch(Exception ex)
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error applying mp3 gain:\n");
							Logger.Log("\n Error Details:" + ex.ToString());
							Logger.Log("\n ********************Error***************************\n\n");
						}
						if (row["FilePath"].ToString().EndsWith(".m4a"))
						{
							try
							{
								FaadWrapper objFaad = new FaadWrapper();
								// An .m4a file is decoded from its library location by FaadWrapper
								// into a .wav beside it, which is then moved into temp under the
								// counted name. The gained copy made above is deleted below.
								objFaad.ConvertFAADToWave(row["FilePath"].ToString());
								string newName=row["FilePath"].ToString().Substring(0,row["FilePath"].ToString().Length - 4) + ".wav";                                      
								File.Move(newName, tempFolderPath + @"\BgSongs\temp\"+ row["FileName"].ToString()  + cnt + ".wav");        
							}
							catch(Exception ex)
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in loading Faad dll\n");
								Logger.Log("\n Error Details:" + ex.ToString());
								Logger.Log("\n ********************Error***************************\n\n");
							}
						}
						else
						{
							oSox.ConvertToWav(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString(),tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
						}
						if(File.Exists(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString()))
							File.Delete(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString());
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav")) 
						{
							try
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in converting the file to wav:\n");
								Logger.Log("\n File Name:" + row["FilePath"].ToString());
								Logger.Log("\n Error Details: The required file is not convereted to wav. ");
								Logger.Log("\n ********************Error***************************\n\n");
							}
							catch (Exception ex)
							{
							}
						}
						oSox.ConvertingSamplerate(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav",tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav");
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav"))
						{
							try
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in changing the sampling rate of the file :\n");
								Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
								Logger.Log("\n ********************Error***************************\n\n");
							}
							catch (Exception ex)
							{
							}
						}
						if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav"))
						{
							File.Delete(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
						}
						// A failed conversion skips to the next row, with the time left unchanged.
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav"))
							continue;
						try
						{
							Logger.Log("\n" + "Selected song =" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString());
							Logger.Log("\nRequired duration=" + bgTotDuration);
							Logger.Log("\n Duration of song=" + duration);
						}
						catch (Exception ex)
						{
						}
						// A whole song is added and its length subtracted, and the loop ends once
						// no time is left.
						selBgSong=selBgSong+ " \""+tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav\"";
						testduration += duration;
						bgTotDuration -= duration;
						if (bgTotDuration < 1)
							break;
					}
					else
					{
						selectedName += row["FilePath"].ToString();
						// testduration adds the time left before the trim is attempted.
						testduration += bgTotDuration;
						try
						{
							File.Copy(row["FilePath"].ToString(), tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString(),true);
							oSox.ChangeMp3gain(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString());
						}
						catch(Exception ex)
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error applying mp3 gain:\n");
							Logger.Log("\n Error Details:" + ex.ToString());
							Logger.Log("\n ********************Error***************************\n\n");
						}
						/// <summary>
						///song is converted to bg sound files
						/// </summary>
						if (row["FilePath"].ToString().EndsWith(".m4a"))
						{
							try
							{
								FaadWrapper objFaad = new FaadWrapper();
								objFaad.ConvertFAADToWave(row["FilePath"].ToString());
								string newName=row["FilePath"].ToString().Substring(0,row["FilePath"].ToString().Length - 4) + ".wav";                                      
								File.Move(newName, tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString() + cnt + ".wav");      
							}
							catch(Exception ex)
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in FaadWrapper class\n");
								Logger.Log("\n Error Details:" + ex.ToString());
								Logger.Log("\n ********************Error***************************\n\n");
							}
						}
						else
						{
							oSox.ConvertToWav(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString(),tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
						}
						if(File.Exists(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString()))
							File.Delete(tempFolderPath + @"\BgSongs\temp\"+row["FileName"].ToString());
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav")) 
						{
							try
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in converting the file to wav:\n");
								Logger.Log("\n File Name:" + row["FilePath"].ToString());
								Logger.Log("\n Error Details: The required file is not convereted to wav. ");
								Logger.Log("\n ********************Error***************************\n\n");
							}
							catch (Exception ex)
							{
							}
						}
						try
						{
							Logger.Log("\n" + "Selected song =" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString());
							Logger.Log("\nRequired duration=" + bgTotDuration);
							Logger.Log("\n Duration of song=" + duration);
						}
						catch (Exception ex)
						{
						}
						//convert sample to Trim
						bool songSelected = oSox.TrimAudio(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav",tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav",0,bgTotDuration);
						// A false from TrimAudio sets bgTotDuration to 0, which ends the element,
						// so GetBgSongsFromDB stops.
						if(!songSelected)
						{
							bgTotDuration=0;
							break;
						}

						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav"))
						{
							try
							{
								Logger.Log("\n\n ******************Error***************************\n");
								Logger.Log("\n Error in trimming the wav file :\n");
								Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
								Logger.Log("\n Error Details: The required file is not trimmed. ");
								Logger.Log("\n ********************Error***************************\n\n");
							}
							catch (Exception ex)
							{
							}
						}
						try
						{
							if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav"))
							{
								File.Delete(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
							}
						}
						catch (Exception ex)
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in deleting the file :\n");
							Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
							Logger.Log("\n ********************Error***************************\n\n");
						}

						oSox.ConvertingSamplerate(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav",tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav");
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav"))
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in changing the sampling rate of the file :\n");
							Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + ".wav");
							Logger.Log("\n ********************Error***************************\n\n");
						}
						try
						{
							if(File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav"))
							{
								File.Delete(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav");
							}
						}
						catch (Exception ex)
						{
							Logger.Log("\n\n ******************Error***************************\n");
							Logger.Log("\n Error in deleting the file :\n");
							Logger.Log("\n File Name:" + tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "Trim.wav");
							Logger.Log("\n ********************Error***************************\n\n");
						}
						if(!File.Exists(tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav"))
							continue;
						// The trimmed song closes the element. bgTotDuration at 0 ends both this
						// loop and the repetition in GetBgSongsFromDB.
						selBgSong=selBgSong+ " \""+tempFolderPath + @"\BgSongs\temp\" + row["FileName"].ToString() + cnt + "SR.wav\" ";
						bgTotDuration = 0;
						break;
					}
				}
				rows=null;
			}
			try
			{
				Logger.Log("\n\n ******************BG Songs Used***************************\n");
				Logger.Log(selectedName);
				Logger.Log("\n ********************BG Songs Used**************************\n\n");
			}
			catch (Exception ex)
			{
			}
		}


		/// <summary>
		/// Function to read in the UI resources in relevant languages.
		/// </summary>
		/// <param name="ResourceName">Message Type</param>
		/// <param name="DefaultMessage">Default Message</param>
		/// <returns>Message text in relevant language</returns>
		string GetValueFromResource(string ResourceName,string DefaultMessage)
		{
			// The default message is the starting value, so every failure path below returns it.
			string msgString=DefaultMessage;
			try
			{	
				System.Reflection.Assembly execAssembly; 
				execAssembly = this.GetType().Assembly;
				// The calling thread's UI culture is set to its current culture before the lookup,
				// because ResourceManager.GetString uses CurrentUICulture. The change stays on the
				// thread after this call returns.
				System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture ;
				// Reads the TaggOffline.MusicDetails resources of this assembly. A missing
				// resource, an empty string or any exception leaves the default text.
				System.Resources.ResourceManager resMgr = new System.Resources.ResourceManager("TaggOffline.MusicDetails", execAssembly);
				msgString = resMgr.GetString(ResourceName);
				if (msgString == "" || msgString == null)
				{
					msgString = DefaultMessage;
				}
		
			}
			catch (Exception ex)
			{
			}
			// Turns each literal backslash-n pair in the text into a real line break, for both
			// resource and default strings.
			return System.Text.RegularExpressions.Regex.Replace(msgString, @"\\n", "\n");
		}
	}
}
