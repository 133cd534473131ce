/*
 * Fetches user details, updates login status and reads mail settings through remote XML endpoints.
 * Each endpoint's base URL comes from an appSettings key, gets escaped query parameters appended,
 * and goes to Common.ApiFunctions.GetXML, which returns a DataSet. GetUserDetails and
 * GetMailDetails hand that DataSet back as it is, while UpdateLoginStatus reduces it to a bool.
 */
using System;
using System.Configuration;


using System.Data.SqlClient;
using System.Data.Odbc;


namespace TaggOffline.Api
{
	public class UserInfo
	{
		public System.Data.DataSet GetUserDetails(string userName,string pwd)
		{ 
			string apiUrl="";
			// A missing key makes the indexer yield null and ToString throw; the empty catch then
			// leaves apiUrl as "", so the request is sent with only the query string.
			try
			{
				apiUrl=System.Configuration.ConfigurationManager.AppSettings["GetUserDetails_api"].ToString();
				
			}
			catch(System.Exception)
			{
				
			}
    		Common.ApiFunctions apiFunctions=new Common.ApiFunctions();
			// Null arguments become "" before escaping, so a user name "a b" is sent as "a%20b".
			return apiFunctions.GetXML(apiUrl+"?username="+Uri.EscapeDataString(userName ?? "")+"&password="+Uri.EscapeDataString(pwd ?? ""));
		}
 
		public static bool UpdateLoginStatus(string userName,string status)
		{
			string apiUrl="";
			

			try
			{
				apiUrl=System.Configuration.ConfigurationManager.AppSettings["UpdateLoginStatus_api"].ToString();
				
			}
			catch(System.Exception)
			{
				
			}

			Common.ApiFunctions apiFunctions=new Common.ApiFunctions();
			System.Data.DataSet ds= apiFunctions.GetXML(apiUrl+"?username="+Uri.EscapeDataString(userName ?? "")+"&status="+Uri.EscapeDataString(status ?? ""));
      // Null or table-less replies both count as failure rather than throwing.
      if(ds== null)
      {
        return false;
      }
      if(ds.Tables.Count<1)
      {
        return false;        
      }
      // Indexes the table by name, so a reply without a "root" table gives false.
      if(ds.Tables["root"]!=null && ds.Tables["root"].Select("result=1").Length>0)
      {
				return true;
      }

			return false;
			 
		}
		public static System.Data.DataSet GetMailDetails()
		{   
      string apiPath="";
			System.Data.DataSet ds=null;
			// Both the key lookup and the request are inside the try, so any failure is logged and
			// null is returned.
			try
			{
				apiPath=System.Configuration.ConfigurationManager.AppSettings["GetMailDetails_api"].ToString();
				Common.ApiFunctions apiFunctions=new Common.ApiFunctions();
			    ds= apiFunctions.GetXML(apiPath);
			}
			catch (System.Exception ex)
			{
        Logger.Log("Error is accessing mail server api :"+ex.Message);				
			}
			return ds;
		}

	}
}
