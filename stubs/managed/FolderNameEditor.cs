// Stand-in for System.Design's FolderNameEditor and its FolderBrowser (the Windows shell folder
// dialog), whose Mono build throws NotImplementedException from ShowDialog. It shows WinForms'
// FolderBrowserDialog instead.
using System;

namespace System.Windows.Forms.Design
{
    public class FolderNameEditor
    {
        protected enum FolderBrowserFolder { MyComputer = 0x11 }

        protected sealed class FolderBrowser
        {
            public string Description { get; set; }
            public FolderBrowserFolder StartLocation { get; set; }
            public string DirectoryPath { get; private set; }

            public DialogResult ShowDialog()
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    dialog.Description = Description ?? "";
                    dialog.RootFolder = StartLocation == FolderBrowserFolder.MyComputer ? Environment.SpecialFolder.MyComputer : Environment.SpecialFolder.Desktop;
                    DialogResult result = dialog.ShowDialog();
                    DirectoryPath = result == DialogResult.OK ? dialog.SelectedPath : "";
                    return result;
                }
            }
        }
    }
}
