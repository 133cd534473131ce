/*
 * A DataGridView text column whose new cells are cloned from a MediaPlayerCell template, centred,
 * holding string values.
 */
using System;
using System.Windows.Forms;

namespace TaggOffline
{
    public class MediaPlayerColumn : DataGridViewTextBoxColumn
    {
        public MediaPlayerColumn()
        {
            this.CellTemplate = new MediaPlayerCell();

            this.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.ValueType = typeof(string);
        }
    }
}
