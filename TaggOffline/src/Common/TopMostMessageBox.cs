using System.Windows.Forms;
using System.Drawing;

namespace TaggOffline.Common
{
    public static class TopMostMessageBox
    {
        public static DialogResult Show(string message)
        {
            return Show(message, string.Empty, MessageBoxButtons.OK);
        }

        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK);
        }

        /// <summary>
        /// A hidden topmost owner forces the message box above other applications' windows.
        /// </summary>
        public static DialogResult Show(string message, string title, MessageBoxButtons buttons)
        {
            // Create a host form that is a TopMost window which will be the 
            // parent of the MessageBox.
            Form topmostForm = new Form();
            // We do not want anyone to see our host form so we set it to a size of 1x1 
            // and place it outside the visible screen.
            topmostForm.Size = new Size(1, 1);
            topmostForm.StartPosition = FormStartPosition.Manual;
            Rectangle rect = SystemInformation.VirtualScreen;
            // X is taken from Bottom and Y from Right, which places the form off the virtual
            // screen for usual layouts.
            topmostForm.Location = new Point(rect.Bottom + 10, rect.Right + 10);
            topmostForm.Show();
            // Make it the focused window and ensure that it is a TopMost window
            topmostForm.Focus();
            topmostForm.BringToFront();
            // TopMost is set after Show so the owner window already exists when it is raised.
            topmostForm.TopMost = true;

            // Show our MessageBox with the host form as the parent
            DialogResult result = MessageBox.Show(topmostForm, message, title, buttons);

            // It is important to dispose the host form because it was not shown using the 
            // ShowDialog method
            topmostForm.Dispose();

            return result;
        }
    }
}
