/*
 * Wraps a native library that keeps its state behind an opaque handle. The constructor creates the
 * handle, and each public method passes it to the matching native export. DestroyFaadInfo or the
 * finalizer releases it. Apart from GetFaadEntryInfo and ConvertFAADToWave, the getters take no
 * file name, so they report only what the native side holds for the handle. Each string getter
 * allocates a StringBuilder of fixed capacity, lets the native export fill it and returns its
 * contents. That capacity bounds how much text can come back.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32; 
using System.Windows.Forms;
namespace TaggOffline
{
	public class FaadWrapper
	{
		[DllImport("faadInfo.dll")]
		private static extern IntPtr CreateFaadInfo(); 
		
		[DllImport("faadInfo.dll")]
		private static extern IntPtr DestroyFaadInfo(IntPtr faad);  
		
		[DllImport("faadInfo.dll")]
		private static extern int GetFaadEntryInfo(IntPtr faad, string filename);

		[DllImport("faadInfo.dll")]
        private static extern int ConvertFAADToWave(IntPtr faad, string filename);

		/// <summary>
		/// These exports write into the caller's StringBuilder, which CharSet.Ansi marshals as a
		/// single-byte buffer sized by the builder's capacity. The wrappers below ignore the return
		/// value and read only the filled builder.
		/// </summary>
		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern StringBuilder GetFAADError(IntPtr faad, StringBuilder faadinfo); 
		
		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern StringBuilder GetFAADACCType(IntPtr faad, StringBuilder faadinfo); 
		
		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern string GetFaadTitle(IntPtr faad, StringBuilder faadinfo); 
		
		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern string GetFaadTrack(IntPtr faad, StringBuilder faadinfo); 
		
		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern StringBuilder GetFaadTotalTracks(IntPtr faad, StringBuilder faadinfo);
		
		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern StringBuilder GetFaadCompilation(IntPtr faad, StringBuilder faadinfo); 
		
		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern StringBuilder GetFaadTempo(IntPtr faad, StringBuilder faadinfo); 
		
		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern StringBuilder GetFaadTool(IntPtr faad, StringBuilder faadinfo); 
		
		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern StringBuilder GetFaadiTunNORM(IntPtr faad, StringBuilder faadinfo); 
		
		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern StringBuilder GetFaadiTunes_CDDB_1(IntPtr faad, StringBuilder faadinfo); 

		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern StringBuilder GetFaadiTunes_CDDB_TrackNumber(IntPtr faad, StringBuilder faadinfo); 

		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern string GetFaadGenre(IntPtr faad, StringBuilder faadinfo); 

		[DllImport("faadInfo.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern string GetFaadArtist(IntPtr faad, StringBuilder faadinfo); 
		
		[DllImport("faadInfo.dll")]
		private static extern float GetFaadDuration(IntPtr faad);
				
		/// <summary>
		/// Handle owned by this instance; it is IntPtr.Zero after DestroyFaadInfo.
		/// </summary>
		IntPtr faad = IntPtr.Zero;

		public FaadWrapper()
		{
			faad = CreateFaadInfo();
		}

		/// <summary>
		/// Runs only if DestroyFaadInfo was never called, since that method suppresses
		/// finalization.
		/// </summary>
		~FaadWrapper()
		{
			DestroyFaadInfo(faad);
		}

		/// <summary>
		/// Frees the native state, clears the handle and suppresses the finalizer so the release is
		/// not repeated. Methods called afterwards pass IntPtr.Zero to the native side.
		/// </summary>
		public void DestroyFaadInfo()
		{
			DestroyFaadInfo(faad);
			faad = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Passes the file name with the handle and returns the native int result unchanged.
		/// </summary>
		public int GetFaadEntryInfo(string filename)
		{

			return GetFaadEntryInfo(faad, filename );
		}

		public int ConvertFAADToWave(string filename)
		{
			int retVal=0;
			
			// On a COMException the message is logged and 0 is returned. Other exception types
			// reach the caller.
			try
			{
				retVal=ConvertFAADToWave(faad, filename );
			}
			catch ( System.Runtime.InteropServices.COMException ex )
			{
				TaggOffline.Logger.Log("Com Exception "+ex.Message);
			}
			
			return retVal;
		}
		
		public string GetFaadGenre()
		{
			// 768-character buffer; longer native text cannot fit. Genre, artist, error and
			// iTunNORM use 768, while the shorter fields below use 256.
			StringBuilder retVal=new StringBuilder(768);
			GetFaadGenre(faad, retVal );
			return retVal.ToString();
		}

		public string GetFaadArtist()		
		{
			StringBuilder retVal=new StringBuilder(768);
			GetFaadArtist(faad, retVal );
			return retVal.ToString();

		}
		public string GetFAADError()
		{
			StringBuilder sb=new StringBuilder(768);
			GetFAADError(faad, sb );
			return sb.ToString();
		}

		public string GetFAADACCType()
		{
			StringBuilder sb=new StringBuilder(256);
			GetFAADACCType(faad, sb );
			return sb.ToString();
		}

		public string GetFaadTitle()
		{
			StringBuilder sb=new StringBuilder(256);
			GetFaadTitle(faad, sb );
			return sb.ToString();
		}

		public string GetFaadTrack()
		{
			StringBuilder sb=new StringBuilder(256);
			GetFaadTrack(faad, sb );
			return sb.ToString();
		}

		public string GetFaadTotalTracks()
		{
			StringBuilder sb=new StringBuilder(256);
			GetFaadTotalTracks(faad, sb );
			return sb.ToString();
		}

		public string GetFaadCompilation()
		{
			// 512 here and for the tool field, and 800 for the CDDB value.
			StringBuilder sb=new StringBuilder(512);
			GetFaadCompilation(faad, sb );
			return sb.ToString();
		}

		public string GetFaadTempo()
		{
			StringBuilder sb=new StringBuilder(256);
			GetFaadTempo(faad, sb );
			return sb.ToString();
		}

		public string GetFaadTool()
		{
			StringBuilder sb=new StringBuilder(512);
			GetFaadTool(faad, sb );
			return sb.ToString();
		}

		public string GetFaadiTunNORM()
		{
			StringBuilder sb=new StringBuilder(768);
			GetFaadiTunNORM(faad, sb );
			return sb.ToString();
		}

		public string GetFaadiTunes_CDDB_1()
		{
			StringBuilder sb=new StringBuilder(800);
			GetFaadiTunes_CDDB_1(faad, sb );
			return sb.ToString();
		}

		public string GetFaadiTunes_CDDB_TrackNumber()
		{
			StringBuilder sb=new StringBuilder(256);
			GetFaadiTunes_CDDB_TrackNumber(faad, sb );
			return sb.ToString();
		}

		public float GetFaadDuration()
		{
			// Returns the native float as is, with no unit conversion.
			return GetFaadDuration(faad);
		}
	}
}
