/*
 * Wraps the designer folder-picker dialog: set Description, call ShowDialog starting at My
 * Computer, then read DirectoryPath.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TaggOffline
{
    public class DirBrowser : FolderNameEditor
    {
        #region Member Variables

        string _description = "Select Directory";
        string _directory = string.Empty;

        #endregion

        #region Properties

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public string DirectoryPath
        {
            get { return _directory; }
        }
        #endregion

        public DialogResult ShowDialog()
        {

            FolderNameEditor.FolderBrowser fbd = new FolderNameEditor.FolderBrowser();

            fbd.Description = _description;
            fbd.StartLocation = FolderNameEditor.FolderBrowserFolder.MyComputer;

            // DirectoryPath is cleared on any result other than OK, so it holds a folder only
            // after the most recent dialog was confirmed.
            DialogResult drResult = fbd.ShowDialog();
            if (drResult == DialogResult.OK)
                _directory = fbd.DirectoryPath;
            else
                _directory = string.Empty;

            return drResult;
        }
    }
}
