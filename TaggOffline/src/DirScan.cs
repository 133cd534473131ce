using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TaggOffline
{
    /// <summary>
    /// Recursively lists the audio files under a folder. The list field is reused across calls on
    /// one instance.
    /// </summary>
    public class DirScan
    {

        private List<String> _files = new List<String>();

        public String[] Browse(String directory)
        {
            DirectoryInfo dir;
            // An empty path scans the application folder.
            if (directory.Length == 0)
                dir = new DirectoryInfo(Application.StartupPath);
            else
            {
                // Only a single trailing double quote is stripped.
                if (directory[directory.Length - 1] == '"')
                    directory = directory.Substring(0, directory.Length - 1);

                dir = new DirectoryInfo(@directory);
            }

            // A list left over from a call that threw is dropped first.
            _files.Clear();
            IterateFiles(dir);

            // Return an Array of all the files that we've stored.
            // while copying we clear the original List. 
            String[] fs = _files.ToArray();
            // Clearing lets the same instance browse again without returning earlier results.
            _files.Clear();

            return fs;
        }

        // Recursive function for iterating through all our directories
        protected void IterateFiles(DirectoryInfo dir)
        {
            // Reset for each folder, so a folder is appended to Program.Directory once, after an
            // '@', and only if it directly holds an audio file.
            bool FolderFlag = false;
            foreach (FileSystemInfo fsi in dir.GetFileSystemInfos())
            {
                // if the fsi is a file add it to our list.
                if (fsi is FileInfo)
                {
                    FileInfo info = (FileInfo)fsi;
                    // Only .mp3, .ogg and .wma are taken, in any letter case.
                    if (info.Extension.ToLower() == ".mp3" || info.Extension.ToLower() == ".ogg" || info.Extension.ToLower() == ".wma")
                    {

                        if (!FolderFlag)
                            Program.Directory = Program.Directory + "@" + info.Directory.ToString();
                        FolderFlag = true;

                        // Rejected files still advance Step but are not returned and don't update
                        // FileName.
                        if (Program.AddNewFile(info.FullName))
                        {
                            _files.Add(info.FullName);
                            string[] file;
                            file = info.FullName.Split('\\');
                            Program.FileName = file[file.Length - 1].ToString();

                        }
                        Program.Step++;
                    }
                }
                // if the fsi is a dir - call this same function again!
                // (but it will iterate through the contents of the new dir)
                else if (fsi is DirectoryInfo)
                {
                    // A subfolder is scanned fully as soon as it is met, with no depth limit. A
                    // subfolder that cannot be read is skipped and the scan goes on.
                    try
                    {
                        IterateFiles((DirectoryInfo)fsi);
                    }
                    catch (UnauthorizedAccessException) { }
                }
            }
        }    
    }

}
