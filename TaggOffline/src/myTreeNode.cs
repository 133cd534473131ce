/*
 * A tree node that keeps a full path, using the path as its Name and the text from the last
 * backslash onward as its label.
 */
using System;
using System.Windows.Forms;

namespace TaggOffline
{
    class myTreeNode : TreeNode
    {
        public string FilePath;

        public myTreeNode(string fp)
        {
            if (fp != "")
            {
                this.FilePath = fp;
                this.Text = fp.Substring(fp.LastIndexOf("\\"));
                this.Name = fp;
            }
        }
    }
}
