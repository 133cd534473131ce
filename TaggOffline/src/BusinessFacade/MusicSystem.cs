/*
 * Passes calls from the upper layers through to the data-access class MusicExec, covering the
 * music library, temp music data, search-selected and user-selected folders, intro data and genre
 * counts. Every method builds a new MusicExec, forwards its arguments unchanged and returns
 * whatever comes back. No state is kept between calls, so the order of calls matters only as far
 * as the data layer's stored data does. The class does no checking of its own, so null or empty
 * arguments reach MusicExec as they are.
 */
using System;
using System.Data;
using TaggOffline.DataAccess;
using System.Data.OleDb;
using System.Data.Odbc;

namespace TaggOffline.BusinessFacade
{
	public class MusicSystem
	{
		/// <summary>
		/// Returns the typed dsMusicLib that MusicExec fills; GetFilecountByGenre below expects a
		/// set like this one as its second argument.
		/// </summary>
		public dsMusicLib GetMusicData()
		{
			MusicExec clsMusicExec=new MusicExec();
			return clsMusicExec.GetMusicData();
		}
		
		public DataSet GetWorkoutIntro()
		{
			MusicExec clsMusicExec=new MusicExec();
			return clsMusicExec.GetWorkoutIntro();
		}
		public DataSet GetTraingIntro()
		{
			MusicExec clsMusicExec=new MusicExec();
			return clsMusicExec.GetTraingIntro();
		}
		/// <summary>
		/// Passes a single DataRow, so the caller must supply a row whose columns match what
		/// MusicExec reads.
		/// </summary>
		public void UpdateSearchSelectedFolders(System.Data.DataRow dr)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.UpdateSearchSelectedFolders(dr);
		}
		public void UpdateStatus(DataSet ds)
		{
			MusicExec clsMusicExec=new MusicExec();
			 clsMusicExec.UpdateStatus(ds);
			 return;
		}
		/// <summary>
		/// The DataSet overload above and this DataRow[] overload go to different MusicExec
		/// overloads, letting callers update a whole set or just chosen rows.
		/// </summary>
		public void UpdateStatus(System.Data.DataRow[] drs)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.UpdateStatus(drs);
			return;
		}
		
		public void UpdateActiveStatus(DataSet ds)
		{
			MusicExec clsMusicExec=new MusicExec();
			 clsMusicExec.UpdateActiveStatus(ds);
			 return;
		}
		public void UpdateMusicData(System.Data.DataSet ds)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.UpdateMusicData(ds);
			return;
		}
		public void UpdateMusicData(System.Data.DataRow dr)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.UpdateMusicData(dr);
			return;
		}
		public void UpdateTempMusicData(System.Data.DataSet ds)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.UpdateTempMusicData(ds);
			return;
		}
		
		public void UpdateTempMusicData(System.Data.DataRow dr)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.UpdateTempMusicData(dr);
			return;
		}

		public DataSet GetMusicalGenreTab()
		{
			MusicExec clsMusicExec=new MusicExec();
			return clsMusicExec.GetMusicalGenreTab();
		}
		/// <summary>
		/// Counts against the dsMusic passed in rather than reloading it, so a stale set gives a
		/// stale count.
		/// </summary>
		public int GetFilecountByGenre(string Genre, dsMusicLib dsMusic)
		{
			MusicExec clsMusicExec=new MusicExec();
			return clsMusicExec.GetFilecountByGenre(Genre, dsMusic);
		}
		
		public dsMusicLib GetTempMusicData()
		{
			MusicExec clsMusicExec=new MusicExec();
			return clsMusicExec.GetTempMusicData();
		}
		public DataSet GetSearchSelectedFolders()
		{
			MusicExec clsMusicExec=new MusicExec();
			return clsMusicExec.GetSearchSelectedFolders();
		}
		public DataSet GetUserSelectedFolders()
		{
			MusicExec clsMusicExec=new MusicExec();
			return clsMusicExec.GetUserSelectedFolders();
		}
		/// <summary>
		/// All twelve parameters are strings forwarded by position, so a swapped argument still
		/// compiles; keep this order in step with MusicExec.InsertTempMusicData.
		/// </summary>
		public void InsertTempMusicData(
			string Active, 
			string Album, 
			string Artist, 
			string BPM, 			
			string Duration, 
			string FileName, 
			string FilePath, 
			String Genre, 
			string ElleliaGenre, 
			string Selected, 
			string Title, 
			string TrackNo)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.InsertTempMusicData(
				Active,
				Album,
				Artist,
				BPM,				
				Duration,
				FileName,
				FilePath,
				Genre,
				ElleliaGenre,
				Selected,
				Title,
				TrackNo
				);
		}
		/// <summary>
		/// Same parameter list as InsertTempMusicData; only the called MusicExec method differs.
		/// </summary>
		public void UpdateTempMusicData(
			string Active, 
			string Album, 
			string Artist, 
			string BPM, 			
			string Duration, 
			string FileName, 
			string FilePath, 
			string Genre, 
			string ElleliaGenre, 
			string Selected, 
			string Title, 
			string TrackNo)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.UpdateTempMusicData(
				Active,
				Album,
				Artist,
				BPM,				
				Duration,
				FileName,
				FilePath,
				Genre,
				ElleliaGenre,
				Selected,
				Title,
				TrackNo
				);
		}

		public void DeleteTempMusicData(string FilePath)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteTempMusicData(FilePath);
		}
		/// <summary>
		/// The two-argument Delete overloads hand Criteria to MusicExec along with the path, while
		/// the one-argument forms pass only the path.
		/// </summary>
		public void DeleteTempMusicData(string FilePath,string Criteria)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteTempMusicData(FilePath,Criteria);
		}
		
		public void DeleteItunesTempMusicData()
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteItunesTempMusicData();
		}
		
		/// <summary>
		/// Usage comes first here and is the only extra field compared with UpdateMusicFiles, which
		/// takes no Usage value.
		/// </summary>
		public void InsertMusicFiles(
			string Usage,
			string Active,
			string Album,
			string Artist,
			string BPM,			
			string Duration,
			string FileName,
			string FilePath,
			string Genre,
			string ElleliaGenre,
			string Selected,
			string Title,
			string TrackNo)
		{

			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.InsertMusicFiles(
				Usage,Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo);
		}
		public void UpdateMusicFiles(
			string Active,
			string Album,
			string Artist,
			string BPM,			
			string Duration,
			string FileName,
			string FilePath,
			string Genre,
			string ElleliaGenre,
			string Selected,
			string Title,
			string TrackNo)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.UpdateMusicFiles(
				Active,Album,Artist,BPM,Duration,FileName,FilePath,Genre,ElleliaGenre,Selected,Title,TrackNo);
		}
		public void DeleteMusicFiles(string FilePath)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteMusicFiles(FilePath);
		}
		public void DeleteMusicFiles(string FilePath,string Criteria)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteMusicFiles(FilePath,Criteria);
		}
		/// <summary>
		/// The facade name differs from the MusicExec method it calls, DeleteItunesMusicFiles;
		/// searches for one name will not find the other.
		/// </summary>
		public void DeleteItuneMusicFiles()
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteItunesMusicFiles();
		}
		/// <summary>
		/// deleteQuery is handed over as it is, so the caller is responsible for its whole content.
		/// </summary>
		public void DeleteMusicFilesInUndetectedDrives(string deleteQuery)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteMusicFilesInUndetectedDrives(deleteQuery);
		}
		
		/// <summary>
		/// Forwards with no arguments and no condition, so whatever MusicExec clears is not limited
		/// by anything here.
		/// </summary>
		public void ClearMusicFilesTable()
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.ClearMusicFilesTable();
		}	
		
		public void DeleteSearchSelectedFolders(string Path)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteSearchSelectedFolders(Path);
		}
		
		public void DeleteSearchSelectedFolders(string Path,string criteria)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteSearchSelectedFolders(Path,criteria);
		}
		
		public void DeleteUserSelectedFolders(string path)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteUserSelectedFolders(path);
		}
		
		public void DeleteUserSelectedFolders(string Path,string criteria)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.DeleteUserSelectedFolders(Path,criteria);
		}
		
		/// <summary>
		/// Search-selected and user-selected folders take the same three strings but go to separate
		/// MusicExec methods.
		/// </summary>
		public void InsertSearchSelectedFolders(string FolderName,string Path,string Selected)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.InsertSearchSelectedFolders(FolderName,Path,Selected);
		}
		public void InsertUserSelectedFolders(string FolderName,string Path,string Selected)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.InsertUserSelectedFolders(FolderName,Path,Selected);
		}

		/// <summary>
		/// The threshold for "enough" is decided inside MusicExec; this method only relays its
		/// answer.
		/// </summary>
		public bool IsAnalyzeEnoughSongs()
		{
			MusicExec clsMusicExec=new MusicExec();
			return clsMusicExec.IsAnalyzeEnoughSongs();
		}
		
		public DataTable GetElleliaGenreCount()
		{
			MusicExec clsMusicExec=new MusicExec();
			return clsMusicExec.GetElleliaGenreCount();
		}
	
		/// <summary>
		/// Marks one song by file path; UpdateUnselectedSongUsageStatus below takes no argument and
		/// applies to whatever the data layer treats as unselected.
		/// </summary>
		public void UpdateSelectedSongUsageStatus(string FilePath)
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.UpdateSelectedSongUsageStatus(FilePath);
		}
		/// <summary>
		/// Takes no arguments, so it cannot be limited to particular songs from this layer.
		/// </summary>
		public void UpdateUnselectedSongUsageStatus()
		{
			MusicExec clsMusicExec=new MusicExec();
			clsMusicExec.UpdateUnselectedSongUsageStatus();
		}
		
			
	}
}
