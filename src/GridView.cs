using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TimeDoctorII
{
    // A control that draws a table of text cells, and scrolls when the table is larger than the
    // control.

    public class GridView : UserControl
    {
        private const int Pad = 4;
        private List<List<GridCell>> m_cells = new List<List<GridCell>>();
        private List<GridCell> m_rows = new List<GridCell>();
        private List<GridCell> m_columns = new List<GridCell>();

        public GridView()
        {
            AutoScroll = true;
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        public int Columns
        {
            get { return m_columns.Count; }
            set { SetSize(m_rows.Count, value); }
        }

        public int Rows
        {
            get { return m_rows.Count; }
            set { SetSize(value, m_columns.Count); }
        }

        // Cells that are dropped are gone; new cells are blank.
        private void SetSize(int rows, int cols)
        {
            Fit(m_rows, rows);
            Fit(m_columns, cols);
            Fit(m_cells, rows);
            foreach (List<GridCell> row in m_cells)
                Fit(row, cols);
            Invalidate();
        }

        private static void Fit<T>(List<T> list, int count) where T : new()
        {
            if (list.Count > count)
                list.RemoveRange(count, list.Count - count);
            while (list.Count < count)
                list.Add(new T());
        }

        // A cell, row or column past the end grows the table to hold it.
        public GridCell Cell(int row, int col)
        {
            SetSize(Math.Max(row + 1, Rows), Math.Max(col + 1, Columns));
            return m_cells[row][col];
        }

        public GridCell Row(int row)
        {
            SetSize(Math.Max(row + 1, Rows), Columns);
            return m_rows[row];
        }

        public GridCell Column(int col)
        {
            SetSize(Rows, Math.Max(col + 1, Columns));
            return m_columns[col];
        }

        private Font CellFont(int r, int c)
        {
            return m_cells[r][c].Font ?? m_rows[r].Font ?? m_columns[c].Font ?? Font;
        }

        // Sizes each column to its widest text and each row to its font, once all text is set.
        public void AutoSize2()
        {
            Size total = new Size(0, 0);
            using (Graphics g = CreateGraphics())
            {
                foreach (GridCell col in m_columns)
                    col.Size = 0;
                for (int r = 0; r < Rows; r++)
                {
                    m_rows[r].Size = 0;
                    for (int c = 0; c < Columns; c++)
                    {
                        Font f = CellFont(r, c);
                        GridCell cell = m_cells[r][c];
                        m_rows[r].Size = Math.Max(m_rows[r].Size, f.Height + Pad);
                        if (!cell.NoSize && cell.Text != "")
                            m_columns[c].Size = Math.Max(m_columns[c].Size, (int)Math.Ceiling(g.MeasureString(cell.Text, f).Width) + 3 * Pad);
                    }
                    total.Height += m_rows[r].Size;
                }
            }
            foreach (GridCell col in m_columns)
                total.Width += col.Size;
            AutoScrollMinSize = total;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            for (int r = 0, y = 0; r < Rows; y += m_rows[r].Size, r++)
                for (int c = 0, x = 0; c < Columns; x += m_columns[c].Size, c++)
                {
                    GridCell cell = m_cells[r][c];
                    int w = m_columns[c].Size;
                    int h = m_rows[r].Size;
                    Color back = !cell.BackColor.IsEmpty ? cell.BackColor : !m_rows[r].BackColor.IsEmpty ? m_rows[r].BackColor : m_columns[c].BackColor;
                    if (!back.IsEmpty)
                        using (Brush brush = new SolidBrush(back))
                            g.FillRectangle(brush, x, y, w, h);
                    g.DrawString(cell.Text, CellFont(r, c), Brushes.Black, new RectangleF(x + Pad, y, w - 2 * Pad, h), cell.Format);
                    switch (cell.Border ?? m_rows[r].Border ?? m_columns[c].Border ?? GridBorder.None)
                    {
                        case GridBorder.Left:
                            g.DrawLine(Pens.Black, x, y, x, y + h);
                            break;
                        case GridBorder.Top:
                            g.DrawLine(Pens.Black, x, y, x + w, y);
                            break;
                        case GridBorder.Bottom:
                            g.DrawLine(Pens.Black, x, y + h - 1, x + w, y + h - 1);
                            break;
                    }
                }
        }

        // The table as text: a tab between cells and a line per row.
        public void CopyToClipboard()
        {
            string text = "";
            foreach (List<GridCell> row in m_cells)
            {
                for (int c = 0; c < row.Count; c++)
                    text += (c > 0 ? "\t" : "") + row[c].Text;
                text += "\r\n";
            }
            if (text != "")
                Clipboard.SetText(text);
        }
    }
}
