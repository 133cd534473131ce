using System.Windows.Forms;

namespace TaggOffline
{
    /// <summary>
    /// The text cell of a MediaPlayerColumn, holding the song's file.
    /// </summary>
    public class MediaPlayerCell : DataGridViewTextBoxCell
    {
    }
}
