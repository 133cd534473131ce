/*
 * Records a folder in one of two folder lists kept by MusicSystem and skips it when a row with the
 * same Path already exists. DocType picks the list: "SearchSelectedFolders" uses the search list,
 * and any other value uses the user list. New entries are always stored with the flag "false".
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Data;
using TaggOffline.Common;
using TaggOffline.BusinessFacade;

namespace TaggOffline.MusicFiles
{
    public class SelectedFolders
    {
        public string DocType = "";
        public string Offset;
        MusicSystem oMusic = new MusicSystem(); 
        /// <summary>
        /// Directory is the full path that is compared and stored, and DirectoryName is stored with
        /// it. Failures, including a DataSet with no tables, are logged and nothing is inserted.
        /// </summary>
        public void InsertData(string DirectoryName, string Directory)
        {
            try
            {                
                DataSet ds = null;
                DataRow[] row = null;
                UtilityFunctions utilFunctions = new UtilityFunctions();
                string escapedPath = "";
                if (DocType == "SearchSelectedFolders")
                {
                    ds = oMusic.GetSearchSelectedFolders();
                    if (ds != null)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // A path holding a single quote is passed through SpecialCharChk
                            // before it goes inside the quoted Select filter, because a bare quote
                            // would end the string literal in the filter expression.
                            if (Directory.Contains("'"))
                            {
                                escapedPath = utilFunctions.SpecialCharChk(Directory);
                                row = ds.Tables[0].Select("Path='" + escapedPath + "'");
                            }
                            else
                                row = ds.Tables[0].Select("Path='" + Directory + "'");
                        }
                    }
                    // row stays null when the list is missing or empty, and becomes an empty array
                    // when no row matches; both cases insert. For example, with "C:\Music" already
                    // stored, Select returns one row and nothing is added.
                    if (row != null)
                    {
                        if (row.Length < 1)
                            oMusic.InsertSearchSelectedFolders(DirectoryName, Directory, "false");
                    }
                    else
                        oMusic.InsertSearchSelectedFolders(DirectoryName, Directory, "false");
                }
                else
                {
                    ds = oMusic.GetUserSelectedFolders();
                    string escapedUserPath= "";   
                    if (ds != null)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            if (Directory.Contains("'"))
                            {
                                utilFunctions = new UtilityFunctions();
                                escapedUserPath = utilFunctions.SpecialCharChk(Directory);
                                row = ds.Tables[0].Select("Path='" + escapedUserPath + "'");
                            }
                            else
                                row = ds.Tables[0].Select("Path='" + Directory + "'");
                        }
                    }
                    if (row != null)
                    {
                        if (row.Length < 1)
                            oMusic.InsertUserSelectedFolders(DirectoryName, Directory, "false");
                    }
                    else
                        oMusic.InsertUserSelectedFolders(DirectoryName, Directory, "false");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("error in insertselected folder:" + Directory + "\n Details:" + ex.Message);
            }
        }
    }
}
