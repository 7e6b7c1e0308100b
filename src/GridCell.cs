using System.Drawing;

namespace TimeDoctorII
{
    // The settings of one cell, row or column of a GridView. A cell's setting left unset (null,
    // Color.Empty) comes from its row, then its column, then the grid.

    public class GridCell
    {
        public string Text = "";
        public StringFormat Format = new StringFormat();
        public Font Font = null;
        public GridBorder? Border = null;
        public Color BackColor = Color.Empty;
        public bool NoSize = false;
        // the height of a row or the width of a column, set by GridView.AutoSize2
        internal int Size = 0;

        public GridCell()
        {
            Format.Alignment = StringAlignment.Center;
            Format.LineAlignment = StringAlignment.Center;
        }
    }
}
