/*
 * Lists the shortest and longest durations among the Start samples of one sample line, in a grid.
 * Assigning SampleLine, once SampleFile is set, runs Calculate or CalculateQueue, which pair each
 * Start sample with its end sample, store the lengths in parallel index and length arrays, sort
 * both with a quicksort, and fill the grid's columns from the two ends of the sorted order. The
 * arrays exist only for the length of one calculation. Ctrl+C copies the grid to the clipboard.
 */
using System;
using System.Resources;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace TimeDoctorII
{
    public class LongestShortest : System.Windows.Forms.Form
    {
        /// <summary>
        /// Upper limit on the rows shown for each of the shortest and longest halves.
        /// </summary>
        private const int MaxDisplay=40;

        private GridView gridView1;
        private SampleFile m_file;
        private SampleLine m_line;

        /// <summary>
        /// Parallel arrays: m_idx[k] is the sample index of a Start sample and m_len[k] its length;
        /// Swap keeps the pair together while sorting.
        /// </summary>
        private int m_cnt;
        private int [] m_idx;
        private double [] m_len;

        private System.ComponentModel.Container components = null;

        public LongestShortest()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing ) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LongestShortest));
            this.gridView1 = new TimeDoctorII.GridView();
            this.SuspendLayout();
            // 
            // gridView1
            // 
            this.gridView1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right);
            this.gridView1.Columns = 0;
            this.gridView1.Location = new System.Drawing.Point(0, 0);
            this.gridView1.Name = "gridView1";
            this.gridView1.Rows = 0;
            this.gridView1.Size = new System.Drawing.Size(256, 344);
            this.gridView1.TabIndex = 0;
            // 
            // LongestShortest
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(256, 349);
            this.Controls.Add(this.gridView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LongestShortest";
            this.ShowInTaskbar = false;
            this.Text = "Longest & Shortest Tasks - ";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.LongestShortest_KeyPress);
            this.Load += new System.EventHandler(this.LongestShortest_Load);
            this.ResumeLayout(false);

        }

        private void LongestShortest_Load(object sender, System.EventArgs e)
        {
        }

        public SampleFile SampleFile
        {
            get { return m_file;  }
            set { m_file=value; }
        }

        /// <summary>
        /// Recalculation runs only when both the file and the line are non-null, so SampleFile has
        /// to be set first; the window title is then replaced by the line name.
        /// </summary>
        public SampleLine SampleLine
        {
            get { return m_line;  }
            set {
                m_line=value;
                if (m_file!=null && m_line!=null) {
                    Text = m_line.Name;
                    if (m_line.Type == LineType.Queue)
                        CalculateQueue();
                    else
                        Calculate();
                }
            }
        }

        private void Swap(int a, int b)
        {
            int tmp1 = m_idx[a];
            double tmp2 = m_len[a];
            m_idx[a] = m_idx[b];
            m_len[a] = m_len[b];
            m_idx[b] = tmp1;
            m_len[b] = tmp2;
        }

        /// <summary>
        /// Three-way quicksort of the half-open range [from, to) by length: values below the middle
        /// pivot collect in [from, lt), values above it in [ri, to), equal ones stay between and
        /// need no further sorting. For example, 5,1,3 with pivot 1 becomes 1,5,3, and the
        /// recursive call on the last two swaps them into 1,3,5.
        /// </summary>
        private void Sort(int from, int to)
        {
            int lt, rt, ri;
            double dv;

            // Ranges of zero or one element are already sorted, and a range of two needs at most
            // one swap.
            if (to - from <= 2) {
                if (to - from == 2 && m_len[from] > m_len[from + 1]) {
                    Swap(from, from + 1);
                }
                return;
            }
            lt = from;
            rt = from;
            ri = to;
            dv = m_len[(from + to) / 2];
            // Skips the leading run that is already below the pivot and the trailing run already
            // above it; both scans stop at the latest on the pivot itself.
            while (m_len[lt] < dv) { lt++; rt++; }
            while (m_len[ri - 1] > dv) ri--;
            while (rt < ri) {
                if (m_len[rt] < dv) {
                    Swap(lt, rt);
                    lt++;
                    rt++;
                    continue;
                }
                if (m_len[rt] > dv) {
                    Swap(rt, ri - 1);
                    ri--;
                    continue;                    
                }
                rt++;
            }
            if (lt - from >= 2)
                Sort(from, lt);
            if (to - ri >= 2)
                Sort(ri, to);
        }

        /// <summary>
        /// The first pass only counts Start samples so both arrays can be allocated at their exact
        /// size; with no Start samples the grid keeps just its two header rows.
        /// </summary>
        public void Calculate()
        {
            // Use external arrays instead of allocating memory for every
            // single one sample to save memory
            int i;
            int cnt=0;

            for (i=0;i<m_line.Count;i++) {
                if (m_line.Sample(i).type == SampleType.Start)
                    cnt++;
            }

            // Eat up the memory
            m_cnt = cnt;
            m_idx = new int[cnt];
            m_len = new double[cnt];
            int len;

            i = 0;
            cnt = 0;
            while(i < m_line.Count) {
                if (m_line.Sample(i).type == SampleType.Start) {
                    // For an ordinary line, val of a Start sample holds the index of its matching
                    // end sample.
                    int end=(int)m_line.Sample(i).val;
                    m_idx[cnt]=i;
                    m_len[cnt]=m_line.Sample(end).time-m_line.Sample(i).time;
                    cnt++;
                }
                i++;
            }
            Sort(0,m_cnt);
            // Below 80 entries the list is split in half, rounding up, so for 5 entries len is 3
            // and the middle entry appears in both halves; from 80 on, each half shows 40.
            if (m_cnt < MaxDisplay*2)
                len = (m_cnt+1)/2;
            else
                len = MaxDisplay;
            gridView1.Columns = 4;
            // The two extra rows hold the group heading and the column titles.
            gridView1.Rows = len+2;
            gridView1.Font = new Font("Arial",8);
            gridView1.Row(0).Font = new Font("Arial",8,FontStyle.Bold);
            gridView1.Column(2).Border=GridBorder.Left;
            gridView1.Row(2).Border=GridBorder.Top;
            gridView1.Cell(0,0).Text="Shortest";
            gridView1.Cell(0,2).Text="Longest";
            gridView1.Cell(1,0).Text="Time";
            gridView1.Cell(1,1).Text="Length";
            gridView1.Cell(1,2).Text="Time";
            gridView1.Cell(1,3).Text="Length";
            for (i=0;i<len;i++) {
                double Divisor=0.001;
                gridView1.Cell(i+2,0).Text=Times.Time2String(m_line.Sample(m_idx[i]).time,Divisor);
                gridView1.Cell(i+2,1).Text=Times.Time2String(m_len[i],Divisor);
                int idx2=m_cnt-i-1;
                gridView1.Cell(i+2,2).Text=Times.Time2String(m_line.Sample(m_idx[idx2]).time,Divisor);
                gridView1.Cell(i+2,3).Text=Times.Time2String(m_len[idx2],Divisor);
            }
            gridView1.AutoSize2();
            // Dropping the arrays lets the memory be reclaimed once the grid holds the text.
            m_idx=null;
            m_len=null;
        }

        /// <summary>
        /// Same steps as Calculate, but each row also shows the receive time, so the grid has three
        /// columns for each half.
        /// </summary>
        public void CalculateQueue()
        {
            int i;
            int cnt=0;

            for (i=0;i<m_line.Count;i++) {
                if (m_line.Sample(i).type == SampleType.Start)
                    cnt++;
            }
            // Eat up the memory
            m_cnt=cnt;
            m_idx = new int[cnt];
            m_len = new double[cnt];

            i = 0;
            cnt = 0;
            while(i < m_line.Count) {
                if (m_line.Sample(i).type == SampleType.Start) {
                    // For a queue, the low 32 bits of val are the index of the receive sample, so
                    // the length runs from send to receive.
                    int end=(int)((long)m_line.Sample(i).val & 0xFFFFFFFF);
                    m_idx[cnt]=i;
                    m_len[cnt]=m_line.Sample(end).time-m_line.Sample(i).time;
                    cnt++;
                }
                i++;
            }
            Sort(0,m_cnt);
            int len;
            if (m_cnt < MaxDisplay*2)
                len = (m_cnt+1)/2;
            else
                len = MaxDisplay;
            gridView1.Columns = 6;
            gridView1.Rows = len+2;
            gridView1.Font = new Font("Arial",8);
            gridView1.Row(0).Font = new Font("Arial",8,FontStyle.Bold);
            // The left border on column 3 separates the shortest group from the longest.
            gridView1.Column(3).Border=GridBorder.Left;
            gridView1.Row(2).Border=GridBorder.Top;
            gridView1.Cell(0,0).Text="Shortest";
            gridView1.Cell(0,3).Text="Longest";
            gridView1.Cell(1,0).Text="Send";
            gridView1.Cell(1,1).Text="Receive";
            gridView1.Cell(1,2).Text="Length";
            gridView1.Cell(1,3).Text="Send";
            gridView1.Cell(1,4).Text="Receive";
            gridView1.Cell(1,5).Text="Length";
            for (i=0;i<len;i++) {
                double Divisor=0.001;
                int idx2;
                int recv_index;
                gridView1.Cell(i+2,0).Text=Times.Time2String(m_line.Sample(m_idx[i]).time,Divisor);
                // Recovers the receive sample from the same low 32 bits used to compute the
                // length.
                recv_index=(int)((long)m_line.Sample(m_idx[i]).val & 0xFFFFFFFF);
                gridView1.Cell(i+2,1).Text=Times.Time2String(m_line.Sample(recv_index).time,Divisor);
                gridView1.Cell(i+2,2).Text=Times.Time2String(m_len[i],Divisor);
                idx2=m_cnt-i-1;
                recv_index=(int)((long)m_line.Sample(m_idx[idx2]).val & 0xFFFFFFFF);
                gridView1.Cell(i+2,3).Text=Times.Time2String(m_line.Sample(m_idx[idx2]).time,Divisor);
                gridView1.Cell(i+2,4).Text=Times.Time2String(m_line.Sample(recv_index).time,Divisor);
                gridView1.Cell(i+2,5).Text=Times.Time2String(m_len[idx2],Divisor);
            }
            gridView1.AutoSize2();
            m_idx=null;
            m_len=null;
        }

        private void LongestShortest_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Character code 3 is what Ctrl+C produces; KeyPreview lets the form see it before the
            // grid does.
            if (e.KeyChar == 3) {
                e.Handled = true;
                gridView1.CopyToClipboard();
            }
        }
    }
}
