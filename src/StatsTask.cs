/*
 * Shows execution statistics for one task or agent line of a sample file, filtered by a time
 * window, a duration window, a color and an optional task to intersect with. Callers assign
 * SampleFile first and SampleLine second, because the SampleLine setter builds the StatisticsTask
 * that every calculation goes through. Each filter control funnels into Recalculate, which picks
 * the ranges from the checkboxes, runs the statistics and writes the results into the grid. Each
 * slider and its text boxes mirror one another, and while a slider is dragged only the text is
 * updated. The grid can be copied with a button or Ctrl+C, and the full data can be copied as CSV
 * through RecalculateFullData.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace TimeDoctorII
{
	public class StatsTask : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox checkBox2;
		private TimeDoctorII.DurationSlider durationSlider1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.TextBox textBox4;
		private TimeDoctorII.DurationSlider durationSlider2;
		private TimeDoctorII.GridView gridView1;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox checkBox3;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.CheckBox checkBox4;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox comboBox2;

		/// <summary>
		/// Form width captured at Load; AdjustLayout never lets the form become narrower than this.
		/// </summary>
		private int	m_min_width;
		/// <summary>
		/// Set through SampleFile; it supplies EndTime, the task lines offered in comboBox2 and the
		/// MultiCPU flag.
		/// </summary>
		private SampleFile m_file;
		private SampleLine m_line;
		/// <summary>
		/// m_tfrom to m_dto hold the time and duration windows last handed to the statistics;
		/// Recalculate and RecalculateFullData both overwrite them on every call.
		/// </summary>
		private double m_tfrom;
		private double m_tto;
		private double m_dfrom;
		private double m_dto;
		/// <summary>
		/// Built in the SampleLine setter, and only when a file is already set.
		/// </summary>
		private StatisticsTask m_stats;
		/// <summary>
		/// True for agent lines: it shows the intersection group, relabels the time rows and leaves
		/// out the interrupt rows.
		/// </summary>
		private bool  m_is_agent;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;


		private System.ComponentModel.Container components = null;

		public StatsTask()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Init members
			m_file	  = null;
			m_line	  = null;
			m_is_agent = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StatsTask));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.durationSlider2 = new TimeDoctorII.DurationSlider();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.textBox4 = new System.Windows.Forms.TextBox();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.durationSlider1 = new TimeDoctorII.DurationSlider();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.gridView1 = new TimeDoctorII.GridView();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.checkBox4 = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.durationSlider2,
																					this.label2,
																					this.label1,
																					this.textBox2,
																					this.textBox1,
																					this.checkBox1});
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(376, 96);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Time Range";
			// 
			// durationSlider2
			// 
			this.durationSlider2.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.durationSlider2.Location = new System.Drawing.Point(12, 64);
			this.durationSlider2.MaxTime = 9;
			this.durationSlider2.MinTime = 1;
			this.durationSlider2.Name = "durationSlider2";
			this.durationSlider2.Size = new System.Drawing.Size(352, 25);
			this.durationSlider2.TabIndex = 5;
			this.durationSlider2.TtlTime = 10;
			this.durationSlider2.MinScroll += new System.EventHandler(this.durationSlider2_MinScroll);
			this.durationSlider2.MaxChange += new System.EventHandler(this.durationSlider2_MaxChange);
			this.durationSlider2.MinChange += new System.EventHandler(this.durationSlider2_MinChange);
			this.durationSlider2.MaxScroll += new System.EventHandler(this.durationSlider2_MaxScroll);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(264, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "End Time";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(144, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "Start Time";
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(264, 32);
			this.textBox2.Name = "textBox2";
			this.textBox2.TabIndex = 2;
			this.textBox2.Text = "textBox2";
			this.textBox2.TextChanged += new System.EventHandler(this.textBox2_TextChanged);
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(144, 32);
			this.textBox1.Name = "textBox1";
			this.textBox1.TabIndex = 1;
			this.textBox1.Text = "textBox1";
			this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(16, 16);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.TabIndex = 0;
			this.checkBox1.Text = "Use entire &range";
			this.checkBox1.Size = new System.Drawing.Size(112, 16);
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.textBox4,
																					this.textBox3,
																					this.label4,
																					this.label3,
																					this.durationSlider1,
																					this.checkBox2});
			this.groupBox2.Location = new System.Drawing.Point(0, 96);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(376, 96);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Duration Range (excluding interrupts)";
			// 
			// textBox4
			// 
			this.textBox4.Location = new System.Drawing.Point(264, 32);
			this.textBox4.Name = "textBox4";
			this.textBox4.TabIndex = 2;
			this.textBox4.Text = "textBox4";
			this.textBox4.TextChanged += new System.EventHandler(this.textBox4_TextChanged);
			// 
			// textBox3
			// 
			this.textBox3.Location = new System.Drawing.Point(144, 32);
			this.textBox3.Name = "textBox3";
			this.textBox3.TabIndex = 1;
			this.textBox3.Text = "textBox3";
			this.textBox3.TextChanged += new System.EventHandler(this.textBox3_TextChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(264, 16);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 16);
			this.label4.TabIndex = 3;
			this.label4.Text = "Max Length";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(144, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Min Length";
			// 
			// durationSlider1
			// 
			this.durationSlider1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.durationSlider1.Location = new System.Drawing.Point(16, 64);
			this.durationSlider1.MaxTime = 9;
			this.durationSlider1.MinTime = 1;
			this.durationSlider1.Name = "durationSlider1";
			this.durationSlider1.Size = new System.Drawing.Size(352, 25);
			this.durationSlider1.TabIndex = 3;
			this.durationSlider1.TtlTime = 10;
			this.durationSlider1.PaintTicks += new System.EventHandler(this.durationSlider1_PaintTicks);
			this.durationSlider1.MinScroll += new System.EventHandler(this.durationSlider1_MinScroll);
			this.durationSlider1.MaxChange += new System.EventHandler(this.durationSlider1_MaxChange);
			this.durationSlider1.MinChange += new System.EventHandler(this.durationSlider1_MinChange);
			this.durationSlider1.MaxScroll += new System.EventHandler(this.durationSlider1_MaxScroll);
			// 
			// checkBox2
			// 
			this.checkBox2.Location = new System.Drawing.Point(16, 16);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.TabIndex = 0;
			this.checkBox2.Text = "Use &entire range";
			this.checkBox2.Size = new System.Drawing.Size(112, 16);
			this.checkBox2.CheckStateChanged += new System.EventHandler(this.checkBox2_CheckedChanged);
			// 
			// gridView1
			// 
			this.gridView1.Columns = 0;
			this.gridView1.Location = new System.Drawing.Point(0, 320);
			this.gridView1.Name = "gridView1";
			this.gridView1.Rows = 0;
			this.gridView1.Size = new System.Drawing.Size(376, 152);
			this.gridView1.TabIndex = 2;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.label5,
																					this.comboBox1,
																					this.checkBox3});
			this.groupBox3.Location = new System.Drawing.Point(0, 192);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(376, 64);
			this.groupBox3.TabIndex = 3;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Color Indexing";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(184, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 16);
			this.label5.TabIndex = 2;
			this.label5.Text = "Filter";
			// 
			// comboBox1
			// 
			this.comboBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Items.AddRange(new object[] {
														   "-1",
														   "0",
														   "1",
														   "2",
														   "3",
														   "4",
														   "5",
														   "6",
														   "7"});
			this.comboBox1.Location = new System.Drawing.Point(184, 32);
			this.comboBox1.MaxDropDownItems = 9;
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(120, 21);
			this.comboBox1.TabIndex = 1;
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			this.comboBox1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBox1_DrawItem);
			// 
			// checkBox3
			// 
			this.checkBox3.Location = new System.Drawing.Point(16, 16);
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.TabIndex = 0;
			this.checkBox3.Text = "Ignore &colors";
			this.checkBox3.Size = new System.Drawing.Size(144, 16);
			this.checkBox3.CheckedChanged += new System.EventHandler(this.checkBox3_CheckedChanged);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.comboBox2,
																					this.label6,
																					this.checkBox4});
			this.groupBox4.Location = new System.Drawing.Point(0, 256);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(376, 64);
			this.groupBox4.TabIndex = 4;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Intersect with Task";
			// 
			// comboBox2
			// 
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox2.Location = new System.Drawing.Point(184, 32);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(120, 21);
			this.comboBox2.TabIndex = 2;
			this.comboBox2.SelectedIndexChanged += new System.EventHandler(this.comboBox2_SelectedIndexChanged);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(184, 16);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(112, 16);
			this.label6.TabIndex = 1;
			this.label6.Text = "Intersect with Task";
			// 
			// checkBox4
			// 
			this.checkBox4.Location = new System.Drawing.Point(16, 16);
			this.checkBox4.Name = "checkBox4";
			this.checkBox4.TabIndex = 0;
			this.checkBox4.Text = "Do not &intersect";
			this.checkBox4.Size = new System.Drawing.Size(152, 16);
			this.checkBox4.CheckedChanged += new System.EventHandler(this.checkBox4_CheckedChanged);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(304, 488);
			this.button1.Name = "button1";
			this.button1.TabIndex = 5;
			this.button1.Text = "Copy Stats";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(224, 488);
			this.button2.Name = "button2";
			this.button2.TabIndex = 6;
			this.button2.Text = "Copy Data";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// StatsTask
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(392, 525);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.button2,
																		  this.button1,
																		  this.groupBox4,
																		  this.groupBox3,
																		  this.gridView1,
																		  this.groupBox2,
																		  this.groupBox1});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "StatsTask";
			this.Text = "Statistics for Specific Task";
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.StatsTask_KeyPress);
			this.Load += new System.EventHandler(this.StatsTask_Load);
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.StatsTask_Layout);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each assignment appends the file's task lines to comboBox2 and selects the first one,
		/// which raises comboBox2_SelectedIndexChanged.
		/// </summary>
		public SampleFile SampleFile
		{
			get { return m_file; }
			set 
			{ 
				m_file = value;
				// The time slider spans the whole file, so its scale ends at the file's end time.
				durationSlider2.TtlTime = m_file.EndTime;

				foreach (SampleLine l in m_file.Section(LineType.Task))
					comboBox2.Items.Add(l);
				comboBox2.SelectedItem = m_file.Section(LineType.Task)[0];
			}
		}

		/// <summary>
		/// Assigning a line sets the agent flag, the duration scale and the title, and recalculates
		/// when a file is present.
		/// </summary>
		public SampleLine SampleLine
		{
			get { return m_line; }
			set 
			{ 
				m_line = value;
				
				m_is_agent = (m_line.Type == LineType.Agent);

				// The scale runs 2% past the longest run, so the longest run sits just inside the
				// right end. For example, a maximum of 50 gives a scale of 51.
				durationSlider1.TtlTime = m_line.MaxDuration * 1.02;
				this.Text = (m_is_agent ?  "Statistics for Agent - " : "Statistics for Task - ") + m_line.Name; 

				if (m_file != null)
				{
					// Each line gets a fresh StatisticsTask; Recalculate returns at once if the
					// form is not yet visible.
					m_stats = new StatisticsTask(m_file, m_line);
					Recalculate();

				}
			}
		}

		void AdjustLayout()
		{
			// The group boxes stack top to bottom, each starting at the previous one's bottom, so
			// a box shrunk by its checkbox pulls the ones below it up.
			groupBox2.Top = groupBox1.Bottom;
			groupBox3.Top = groupBox2.Bottom;
			if (m_is_agent)
			{
				groupBox4.Visible = true;
				groupBox4.Top = groupBox3.Bottom;
				gridView1.Top = groupBox4.Bottom + 5;
			}
			else
			{
				groupBox4.Visible = false;
				gridView1.Top = groupBox3.Bottom + 5;
			}

			// The buttons sit in the bottom-right corner with 5 pixel margins, button2 rightmost
			// and button1 to its left; the grid then fills the space above them.
			button1.Top  = this.ClientRectangle.Height - button1.Height - 5;
			button2.Top  = button1.Top;
			button2.Left  = this.ClientRectangle.Width - button1.Width - 5;
			button1.Left  = button2.Left - button2.Width - 5;

			// Height
			gridView1.Height = button1.Top - gridView1.Top - 10;

			// Width
			this.Width = Math.Max(m_min_width, this.Width);
	
			// The form was widened to at least m_min_width just above, so this client width
			// already includes that floor and every panel takes it.
			int w = this.ClientRectangle.Width;
			groupBox1.Width = w;
			groupBox2.Width = w;
			groupBox3.Width = w;
			groupBox4.Width = w;
			gridView1.Width = w;

		}

		/// <summary>
		/// Records the designer width as the minimum width and runs the first calculation.
		/// </summary>
		private void StatsTask_Load(object sender, System.EventArgs e)
		{
			m_min_width = this.Width;
			Recalculate();
		}

		/// <summary>
		/// Layout fires on resize and on control changes, so positions and sizes are recomputed
		/// each time.
		/// </summary>
		private void StatsTask_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			AdjustLayout();
		}

		/// <summary>
		/// Parses the typed minimum duration into the slider. Any exception, such as one from an
		/// empty or half-typed number, is swallowed, and the slider keeps its previous value.
		/// Recalculation is skipped while the slider is dragged, since its scroll events write this
		/// box on every move.
		/// </summary>
		private void textBox3_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				durationSlider1.MinTime = double.Parse(textBox3.Text);
				if (!durationSlider1.IsDragging)
					Recalculate();
			}
			catch{}
		}

		/// <summary>
		/// Same as textBox3_TextChanged, for the maximum duration.
		/// </summary>
		private void textBox4_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				durationSlider1.MaxTime = double.Parse(textBox4.Text);
				if (!durationSlider1.IsDragging)
					Recalculate();
			}
			catch{}
		}

		/// <summary>
		/// Fired when a slider edit is finished. It mirrors the value into the box, whose handler
		/// may already recalculate, and then recalculates explicitly.
		/// </summary>
		private void durationSlider1_MinChange(object sender, System.EventArgs e)
		{
			textBox3.Text = durationSlider1.MinTime.ToString();
			Recalculate();
		}

		private void durationSlider1_MaxChange(object sender, System.EventArgs e)
		{
			textBox4.Text = durationSlider1.MaxTime.ToString();
			Recalculate();
		}

		/// <summary>
		/// Scroll events only mirror the value into the text box; recalculation waits for the
		/// matching Change event.
		/// </summary>
		private void durationSlider1_MaxScroll(object sender, System.EventArgs e)
		{
			textBox4.Text = durationSlider1.MaxTime.ToString();
		}

		private void durationSlider1_MinScroll(object sender, System.EventArgs e)
		{
			textBox3.Text = durationSlider1.MinTime.ToString();
		}

		/// <summary>
		/// The time slider's handlers follow the same Change and Scroll split as the duration
		/// slider's, writing textBox1 and textBox2.
		/// </summary>
		private void durationSlider2_MinChange(object sender, System.EventArgs e)
		{
			textBox1.Text = durationSlider2.MinTime.ToString();
			Recalculate();
		}

		private void durationSlider2_MaxChange(object sender, System.EventArgs e)
		{
			textBox2.Text = durationSlider2.MaxTime.ToString();
			Recalculate();
		}

		private void durationSlider2_MinScroll(object sender, System.EventArgs e)
		{
			textBox1.Text = durationSlider2.MinTime.ToString();
		}

		private void durationSlider2_MaxScroll(object sender, System.EventArgs e)
		{
			textBox2.Text = durationSlider2.MaxTime.ToString();
		}

		/// <summary>
		/// The setter writes the slider and then the box. When the text changes, its handler parses
		/// the text back into the slider, so the slider ends up holding the value after a round
		/// trip through ToString and Parse.
		/// </summary>
		public double MinDuration
		{
			get { return durationSlider1.MinTime; }
			set 
			{ 
				durationSlider1.MinTime = value;
				textBox3.Text = value.ToString();
			}
		}

		public double MaxDuration
		{
			get { return durationSlider1.MaxTime; }
			set 
			{ 
				// The text, which its handler parses back rounded, goes first, so the slider keeps
				// the exact value and a run of exactly that length stays in range.
				textBox4.Text = value.ToString();
				durationSlider1.MaxTime = value;
			}
		}

		private void durationSlider1_PaintTicks(object sender, System.EventArgs e)
		{
			// Start samples store in val the index of their matching end sample. One tick is
			// painted per run whose length lies in the slider's clip range, then the loop jumps to
			// the end sample so samples inside the run are skipped. For example, a Start at index
			// 3 with val 7 and times 1.00 and 1.25 paints a tick at 0.25 and resumes at index 8.
			for (int index = 0; index < m_line.Count; ++index)
			{
				if (m_line.Sample(index).type == SampleType.Start)
				{
					int    pos = (int) m_line.Sample(index).val;
					double dur = m_line.Sample(pos).time - m_line.Sample(index).time;
					if (dur >= durationSlider1.ClipMin && dur <= durationSlider1.ClipMax)
						durationSlider1.PaintTick(dur);
					index = pos;
				}
			}
		}

		/// <summary>
		/// The checkbox means "use entire range", so passing true unchecks it and shows the
		/// constraint controls, and the getter reads it back the same way.
		/// </summary>
		public bool ConstrainDuration
		{
			get { return !checkBox2.Checked; }
			set { checkBox2.Checked = !value; }
		}

		/// <summary>
		/// Same inversion as ConstrainDuration, for the time range checkbox. Setting it to a new
		/// value raises checkBox1_CheckedChanged, which relays out the form and recalculates.
		/// </summary>
		public bool ConstrainTime
		{
			get { return !checkBox1.Checked; }
			set { checkBox1.Checked = !value; }
		}

		/// <summary>
		/// Inverted view of the "Ignore colors" checkbox.
		/// </summary>
		public bool ConstrainColor
		{
			get { return !checkBox3.Checked; }
			set { checkBox3.Checked = !value; }
		}

		/// <summary>
		/// Inverted view of the "Do not intersect" checkbox.
		/// </summary>
		public bool ConstrainTask
		{
			get { return !checkBox4.Checked; }
			set { checkBox4.Checked = !value; }
		}
		
		/// <summary>
		/// Checked means the whole file's time is used: the range controls are hidden and the box
		/// is cut to end 10 pixels below the checkbox. Unchecked restores the controls and sizes
		/// the box to the slider. AdjustLayout then restacks the boxes below for the new height
		/// before the statistics are refreshed.
		/// </summary>
		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBox1.Checked)
			{
				label1.Visible = false;
				label2.Visible = false;
				textBox1.Visible = false;
				textBox2.Visible = false;
			    durationSlider2.Visible = false;
				groupBox1.Height = checkBox1.Bottom + 10;
			}
			else
			{
				label1.Visible = true;
				label2.Visible = true;
				textBox1.Visible = true;
				textBox2.Visible = true;
				durationSlider2.Visible = true;
				groupBox1.Height = durationSlider2.Bottom + 10;
			}

			AdjustLayout();
			Recalculate();
		}

		/// <summary>
		/// Same pattern for the duration range; this handler is wired to CheckStateChanged rather
		/// than CheckedChanged.
		/// </summary>
		private void checkBox2_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBox2.Checked)
			{
				label3.Visible = false;
				label4.Visible = false;
				textBox3.Visible = false;
				textBox4.Visible = false;
				durationSlider1.Visible = false;
				groupBox2.Height = checkBox2.Bottom + 10;
			}
			else
			{
				label3.Visible = true;
				label4.Visible = true;
				textBox3.Visible = true;
				textBox4.Visible = true;
				durationSlider1.Visible = true;
				groupBox2.Height = durationSlider1.Bottom + 10;
			}

			AdjustLayout();
			Recalculate();
		}

		/// <summary>
		/// Ignoring colors hides the color filter, and Recalculate then also drops the per-color
		/// column blocks.
		/// </summary>
		private void checkBox3_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBox3.Checked)
			{
				label5.Visible = false;
				comboBox1.Visible = false;
				groupBox3.Height = checkBox3.Bottom + 10;
			}
			else
			{
				label5.Visible = true;
				comboBox1.Visible = true;
				groupBox3.Height = comboBox1.Bottom + 10;
			}

			AdjustLayout();
			Recalculate();
		}

		/// <summary>
		/// Checked means no intersection, so Recalculate passes null instead of the chosen task.
		/// The checkbox is read even when the group is hidden for task lines.
		/// </summary>
		private void checkBox4_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBox4.Checked)
			{
				label6.Visible = false;
				comboBox2.Visible = false;
				groupBox4.Height = checkBox4.Bottom + 10;
			}
			else
			{
				label6.Visible = true;
				comboBox2.Visible = true;
				groupBox4.Height = comboBox2.Bottom + 10;
			}

			AdjustLayout();
			Recalculate();
		}


		/// <summary>
		/// Time range counterparts of textBox3 and textBox4: parse failures are ignored and
		/// dragging defers recalculation.
		/// </summary>
		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				durationSlider2.MinTime = double.Parse(textBox1.Text);
				if (!durationSlider2.IsDragging)
					Recalculate();
			}
			catch{}
		}

		private void textBox2_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				durationSlider2.MaxTime = double.Parse(textBox2.Text);
				if (!durationSlider2.IsDragging)
					Recalculate();
			}
			catch{}
		}

		/// <summary>
		/// Unlike MaxDuration, these setters write the slider first and the text second, so the
		/// text handler's parsed value is the one the slider keeps.
		/// </summary>
		public double MinTime
		{
			get { return durationSlider2.MinTime; }
			set { durationSlider2.MinTime = value; textBox1.Text = value.ToString(); }
		}

		public double MaxTime
		{
			get { return durationSlider2.MaxTime; }
			set { durationSlider2.MaxTime = value; textBox2.Text = value.ToString(); }
		}

		/// <summary>
		/// Casting to long drops the fraction toward zero, so 2.9 gives "2" and -2.9 gives "-2";
		/// cycle counts are shown this way.
		/// </summary>
		public static string Int2String(double n)
		{
			return ((long)n).ToString();
		}

		/// <summary>
		/// Rebuilds the grid: chooses the filters from the checkboxes, runs the statistics, writes
		/// a fixed block of rows for the line and, when per-color results apply, one four-column
		/// block per color beside it. Needs m_stats, m_file and m_line set, and does nothing while
		/// the form is hidden.
		/// </summary>
		public void Recalculate()
		{
			if (!this.Visible) 
				return;
		
			// Calculate Time Range
			if (checkBox1.Checked)
			{
				m_tfrom = 0;
				m_tto   = m_file.EndTime;
			}
			else
			{
				m_tfrom = durationSlider2.MinTime;
				m_tto   = durationSlider2.MaxTime;
			}

			// Calculate Duration Range
			if (checkBox2.Checked)
			{
				m_dfrom = 0;
				m_dto   = double.MaxValue;
			}
			else
			{
				m_dfrom = durationSlider1.MinTime;
				m_dto   = durationSlider1.MaxTime;
			}

			// Calculate Intersection Task Range
			SampleLine intersection;
			// Once the intersection is chosen, the color filter follows. comboBox1 index 0 is the
			// "<all colors>" entry, so an index k above 0 selects color k-1 through
			// CalculateSingleColor (index 3 gives color 2). Otherwise Calculate runs, with
			// per-color results unless colors are ignored.
			if (checkBox4.Checked)
				intersection = null;
			else
				intersection = (SampleLine) comboBox2.SelectedItem;

			// Calculate Stats
			if (!checkBox3.Checked && comboBox1.SelectedIndex > 0)
				m_stats.CalculateSingleColor(m_tfrom, m_tto, m_dfrom, m_dto, comboBox1.SelectedIndex - 1, intersection, false);
			else
				m_stats.Calculate(m_tfrom, m_tto, m_dfrom, m_dto, !checkBox3.Checked, intersection, false);

			// Calculate percentages, etc.
			double dt = m_tto - m_tfrom;
			// td turns a total in seconds into a percentage of the window: a 2 s window gives td =
			// 50, so 0.5 s of run time shows as 25%. A zero-length window would make td infinite,
			// so dt becomes 1 and td 0; rates then show raw totals and percentages show 0%.
			double td = 100 / dt;
			if (dt == 0)
			{
				dt = 1;
				td = 0;
			}

			// Core and memory clock rates in cycles per second; seconds times cps gives cycles, so
			// 0.5 s at 100e6 is 50,000,000.
			double cps = m_line.CPU.ClocksPerSec;
			double ccps = m_line.CPU.MemClocksPerSec;


			// Fill it in
			int row = 0;
			// The grid is set to a single cell and then given its column count. Seven columns hold
			// the label, spacer, Load, Min, Avg, Max and unit. Each color block adds four more, so
			// 2 colors give 15 columns with the unit in column 14.
			gridView1.Columns = 1;
			gridView1.Rows = 1;
			if (checkBox3.Checked || comboBox1.SelectedIndex > 0)
				gridView1.Columns = 7;
			else
				gridView1.Columns = 7 + 4*m_stats.ColorCnt;

			// Row 0 shows the executions that passed the filters out of all executions, and their
			// rate over the window.
			gridView1.Cell(row, 0).Text = "Number of executions: " + m_stats.N.ToString() + " of " + m_stats.AllN.ToString() + string.Format(" ({0:0.###}/s)", (m_stats.N/dt));
			gridView1.Cell(row, 0).Format.Alignment = StringAlignment.Near;
			++row;	

			// Row 1 is the bold header. Its first cell shows the core and memory clocks in MHz,
			// plus the CPU name when the file has several CPUs.
			gridView1.Row(row).Font = new Font("Arial", 8, FontStyle.Bold);
			gridView1.Cell(row, 0).Font = gridView1.Font;
			gridView1.Cell(row, 0).Format.Alignment = StringAlignment.Near;
			gridView1.Cell(row, 0).Text = String.Format("({0:0.###}/{1:0.###}MHz)", m_line.CPU.ClocksPerSec/1000000, m_line.CPU.MemClocksPerSec/1000000) + 
				(m_file.MultiCPU ? " on " + m_line.CPU.Name : "");
			gridView1.Cell(row, 1).Text = "";
			gridView1.Cell(row, 2).Text = "Load";
			gridView1.Cell(row, 3).Text = "Min";
			gridView1.Cell(row, 4).Text = "Avg";
			gridView1.Cell(row, 5).Text = "Max";
			if (!checkBox3.Checked && comboBox1.SelectedIndex <= 0)
				for (int ndx = 0; ndx < m_stats.ColorCnt; ++ndx)
				{
					gridView1.Cell(row, 6 + ndx*4).Text = "Load";
					gridView1.Cell(row, 7 + ndx*4).Text = "Min";
					gridView1.Cell(row, 8 + ndx*4).Text = "Avg";
					gridView1.Cell(row, 9 + ndx*4).Text = "Max";
				}
			++row;
			gridView1.Row(row).Border = GridBorder.Top;
			// Rows 2 and 3 hold inclusive time in seconds and cycles, and rows 4 and 5 hold
			// exclusive time; the color blocks rely on this same row order.
			gridView1.Cell(row, 0).Text = m_is_agent ? "Elapsed Time" : "Execution Time (incl interrupts)";
			gridView1.Cell(row, 0).Format.Alignment = StringAlignment.Near;
			gridView1.Cell(row, 2).Text = String.Format("{0:0.##}%", td*m_stats.InclTtl);
			gridView1.Cell(row, 3).Text = Times.Time2String(m_stats.InclMin);
			gridView1.Cell(row, 4).Text = Times.Time2String(m_stats.InclAvg);
			gridView1.Cell(row, 5).Text = Times.Time2String(m_stats.InclMax);
			gridView1.Cell(row, gridView1.Columns - 1).Text = "seconds";
			gridView1.Cell(row, gridView1.Columns - 1).Format.Alignment = StringAlignment.Near;
			
			row++;

			// MCy/s is total cycles per window second, in millions: cps 100e6, a total of 0.5 s
			// and a 2 s window give 25.
			gridView1.Cell(row, 2).Text = String.Format("{0:0.###} MCy/s", cps*m_stats.InclTtl/(1000000*dt));
			gridView1.Cell(row, 3).Text = Int2String(cps*m_stats.InclMin);
			gridView1.Cell(row, 4).Text = Int2String(cps*m_stats.InclAvg);
			gridView1.Cell(row, 5).Text = Int2String(cps*m_stats.InclMax);
			gridView1.Cell(row, gridView1.Columns - 1).Text = "cycles";
			gridView1.Cell(row, gridView1.Columns - 1).Format.Alignment = StringAlignment.Near;
			++row;
			
			gridView1.Row(row).Border = GridBorder.Top;
			gridView1.Cell(row, 0).Text = m_is_agent ? "Execution Time" : "Execution Time (excl interrupts)";
			gridView1.Cell(row, 0).Format.Alignment = StringAlignment.Near;
			gridView1.Cell(row, 2).Text = String.Format("{0:0.##}%", td*m_stats.ExclTtl);
			gridView1.Cell(row, 3).Text = Times.Time2String(m_stats.ExclMin);
			gridView1.Cell(row, 4).Text = Times.Time2String(m_stats.ExclAvg);
			gridView1.Cell(row, 5).Text = Times.Time2String(m_stats.ExclMax);
			gridView1.Cell(row, gridView1.Columns - 1).Text = "seconds";
			gridView1.Cell(row, gridView1.Columns - 1).Format.Alignment = StringAlignment.Near;
			
			row++;

			gridView1.Cell(row, 2).Text = String.Format("{0:0.###} MCy/s", cps*m_stats.ExclTtl/(1000000*dt));
			gridView1.Cell(row, 3).Text = Int2String(cps*m_stats.ExclMin);
			gridView1.Cell(row, 4).Text = Int2String(cps*m_stats.ExclAvg);
			gridView1.Cell(row, 5).Text = Int2String(cps*m_stats.ExclMax);
			gridView1.Cell(row, gridView1.Columns - 1).Text = "cycles";
			gridView1.Cell(row, gridView1.Columns - 1).Format.Alignment = StringAlignment.Near;
			++row;

			// Only tasks get the three interrupt rows: interrupt count per second and per
			// execution, interrupt time, and interrupt cycles.
			if (!m_is_agent)
			{
				gridView1.Row(row).Border = GridBorder.Top;
				gridView1.Cell(row, 0).Text = "Interrupts";
				gridView1.Cell(row, 0).Format.Alignment = StringAlignment.Near;
				gridView1.Cell(row, 2).Text = Int2String(m_stats.IntTtl/dt) + " #/s";
				gridView1.Cell(row, 3).Text = m_stats.IntMin.ToString() + " #/#";
				gridView1.Cell(row, 4).Text = String.Format("{0:0.##}", m_stats.IntAvg) + " #/#";
				gridView1.Cell(row, 5).Text = m_stats.IntMax.ToString() + " #/#";
				gridView1.Cell(row, gridView1.Columns - 1).Text = "occurrences";
				gridView1.Cell(row, gridView1.Columns - 1).Format.Alignment = StringAlignment.Near;
				
				row++;
				
				gridView1.Cell(row, 2).Text = Times.Time2String(m_stats.IntTTtl);
				gridView1.Cell(row, 3).Text = Times.Time2String(m_stats.IntTMin);
				gridView1.Cell(row, 4).Text = Times.Time2String(m_stats.IntTAvg);
				gridView1.Cell(row, 5).Text = Times.Time2String(m_stats.IntTMax);
				gridView1.Cell(row, gridView1.Columns - 1).Text = "seconds";
				gridView1.Cell(row, gridView1.Columns - 1).Format.Alignment = StringAlignment.Near;
				
				row++;
				gridView1.Cell(row, 2).Text = String.Format("{0:0.###} MCy/s", cps*m_stats.IntTTtl/(1000000*dt));
				gridView1.Cell(row, 3).Text = Int2String(cps*m_stats.IntTMin);
				gridView1.Cell(row, 4).Text = Int2String(cps*m_stats.IntTAvg);
				gridView1.Cell(row, 5).Text = Int2String(cps*m_stats.IntTMax);
				gridView1.Cell(row, gridView1.Columns - 1).Text = "cycles";
				gridView1.Cell(row, gridView1.Columns - 1).Format.Alignment = StringAlignment.Near;
				++row;
			}
			
			// Each counter with a nonzero total adds a row of its rate and per-execution min,
			// average and max.
			foreach (StatisticsCounter counter in m_stats.Counters)
			{
				if (counter.Ttl > 0)
				{
					
					gridView1.Cell(row, 0).Format.Alignment = StringAlignment.Near;
					gridView1.Row(row).Border = GridBorder.Top;
					gridView1.Cell(row, 0).Text = counter.Name;
					gridView1.Cell(row, 0).Format.Alignment = StringAlignment.Near;
					gridView1.Cell(row, 2).Text = String.Format("{0:0.###} MCy/s", counter.Ttl/(1000000*dt));
					gridView1.Cell(row, 3).Text = Int2String(counter.Min);
					gridView1.Cell(row, 4).Text = Int2String(counter.Avg);
					gridView1.Cell(row, 5).Text = Int2String(counter.Max);
					++row;
					
					// Cycle counters also get a percentage row, preceded by an extra increment
					// that leaves one row empty. The total is measured against the cycles
					// available in the exclusive time, using the memory clock for MemCycles lines:
					// 30e6 cycles at 100e6 Hz over 0.5 s exclusive gives 60%.
					if (counter.IsCycles)
					{
						double clks = (counter.Line.Type == LineType.MemCycles) ? ccps : cps;
						gridView1.Cell(row - 1, gridView1.Columns - 1).Text = "cycles";
						gridView1.Cell(row - 1, gridView1.Columns - 1).Format.Alignment = StringAlignment.Near;
						++row;
						gridView1.Cell(row, 2).Text = String.Format("{0:0.##}%", 100*counter.Ttl/(clks*m_stats.ExclTtl));
						gridView1.Cell(row, 3).Text = String.Format("{0:0.##}%", 100*counter.PercMin);
						gridView1.Cell(row, 4).Text = String.Format("{0:0.##}%", 100*counter.PercAvg);
						gridView1.Cell(row, 5).Text = String.Format("{0:0.##}%", 100*counter.PercMax);
						gridView1.Cell(row, gridView1.Columns - 1).Text = "percentage";
						gridView1.Cell(row, gridView1.Columns - 1).Format.Alignment = StringAlignment.Near;
						++row;
					}
				}
			}

			// Color k fills columns 6+4k to 9+4k. row is reset to 2 for each color so the block's
			// values line up with the main rows written above.
			if (!checkBox3.Checked && comboBox1.SelectedIndex <= 0)
			{
				// Process the color data of the agent
				int colclr = 0;
				foreach (StatisticsColor color_stats in m_stats.ColorStats)
				{
					// A null entry ends the list of colors in use.
					if (color_stats == null)
						break;

					gridView1.Cell(0, 6 + colclr*4).NoSize = false;
					gridView1.Cell(0, 6 + colclr*4).Text = "Color(" + color_stats.Color + "): " + color_stats.N.ToString() + " of " + m_stats.AllN.ToString() + string.Format(" ({0:0.###}/s)", (color_stats.N/dt));
					row=2;
					gridView1.Cell(row, 6 + colclr*4).Text = String.Format("{0:0.##}%", td*color_stats.InclTtl);
					gridView1.Cell(row, 7 + colclr*4).Text = Times.Time2String(color_stats.InclMin);
					gridView1.Cell(row, 8 + colclr*4).Text = Times.Time2String(color_stats.InclAvg);
					gridView1.Cell(row, 9 + colclr*4).Text = Times.Time2String(color_stats.InclMax);
					row++;
					// In this block the Load column holds cycles per second as a whole number, not
					// MCy/s as in the main block.
					gridView1.Cell(row, 6 + colclr*4).Text = Int2String(cps*color_stats.InclTtl/dt);
					gridView1.Cell(row, 7 + colclr*4).Text = Int2String(cps*color_stats.InclMin);
					gridView1.Cell(row, 8 + colclr*4).Text = Int2String(cps*color_stats.InclAvg);
					gridView1.Cell(row, 9 + colclr*4).Text = Int2String(cps*color_stats.InclMax);
					row++;
					gridView1.Cell(row, 6 + colclr*4).Text = String.Format("{0:0.##}%", td*color_stats.ExclTtl);
					gridView1.Cell(row, 7 + colclr*4).Text = Times.Time2String(color_stats.ExclMin);
					gridView1.Cell(row, 8 + colclr*4).Text = Times.Time2String(color_stats.ExclAvg);
					gridView1.Cell(row, 9 + colclr*4).Text = Times.Time2String(color_stats.ExclMax);
					row++;
					gridView1.Cell(row, 6 + colclr*4).Text = Int2String(cps*color_stats.ExclTtl/dt);
					gridView1.Cell(row, 7 + colclr*4).Text = Int2String(cps*color_stats.ExclMin);
					gridView1.Cell(row, 8 + colclr*4).Text = Int2String(cps*color_stats.ExclAvg);
					gridView1.Cell(row, 9 + colclr*4).Text = Int2String(cps*color_stats.ExclMax);
					++row;
				
					if (!m_is_agent)
					{
						gridView1.Cell(row, 6 + colclr*4).Text = Int2String(color_stats.IntTtl/dt) + " #/s";
						gridView1.Cell(row, 7 + colclr*4).Text = color_stats.IntMin.ToString() + " #/s";
						gridView1.Cell(row, 8 + colclr*4).Text = String.Format("{0:0.##}", color_stats.IntAvg) + " #/s";
						gridView1.Cell(row, 9 + colclr*4).Text = color_stats.IntMax.ToString() + " #/s";
						++row;
						gridView1.Cell(row, 6 + colclr*4).Text = Times.Time2String(color_stats.IntTTtl);
						gridView1.Cell(row, 7 + colclr*4).Text = Times.Time2String(color_stats.IntTMin);
						gridView1.Cell(row, 8 + colclr*4).Text = Times.Time2String(color_stats.IntTAvg);
						gridView1.Cell(row, 9 + colclr*4).Text = Times.Time2String(color_stats.IntTMax);
						++row;
						gridView1.Cell(row, 6 + colclr*4).Text = Int2String(cps*color_stats.IntTTtl/dt);
						gridView1.Cell(row, 7 + colclr*4).Text = Int2String(cps*color_stats.IntTMin);
						gridView1.Cell(row, 8 + colclr*4).Text = Int2String(cps*color_stats.IntTAvg);
						gridView1.Cell(row, 9 + colclr*4).Text = Int2String(cps*color_stats.IntTMax);
						++row;
					}
						
					// Counters follow the same row rules as the main block, including the empty
					// row before each percentage row, so the rows stay aligned.
					foreach (StatisticsCounter counter in color_stats.Counters)
					{
						if (counter.Ttl > 0)
						{
							gridView1.Cell(row, 6 + colclr*4).Text = Int2String(counter.Ttl/dt);
							gridView1.Cell(row, 7 + colclr*4).Text = Int2String(counter.Min);
							gridView1.Cell(row, 8 + colclr*4).Text = Int2String(counter.Avg);
							gridView1.Cell(row, 9 + colclr*4).Text = Int2String(counter.Max);
							++row;
							if (counter.IsCycles)
							{
								double clks = (counter.Line.Type == LineType.MemCycles) ? ccps : cps;
								++row;
								gridView1.Cell(row, 6 + colclr*4).Text = String.Format("{0:0.##}%", 100*counter.Ttl/(clks*color_stats.ExclTtl));
								gridView1.Cell(row, 7 + colclr*4).Text = String.Format("{0:0.##}%", 100*counter.PercMin);
								gridView1.Cell(row, 8 + colclr*4).Text = String.Format("{0:0.##}%", 100*counter.PercAvg);
								gridView1.Cell(row, 9 + colclr*4).Text = String.Format("{0:0.##}%", 100*counter.PercMax);
								++row;
							}
						}
					}
					// Left borders split the block's columns and close it at column 10+4k, which
					// is either the next block's first column or the unit column. Row 0 gets a
					// bottom border under the block only.
					gridView1.Column(6 + colclr*4).Border = GridBorder.Left;
					gridView1.Cell(0, 6 + colclr*4).Border = GridBorder.Bottom;
					gridView1.Column(7 + colclr*4).Border = GridBorder.Left;
					gridView1.Cell(0, 7 + colclr*4).Border = GridBorder.Bottom;
					gridView1.Column(8 + colclr*4).Border = GridBorder.Left;
					gridView1.Cell(0, 8 + colclr*4).Border = GridBorder.Bottom;
					gridView1.Column(9 + colclr*4).Border = GridBorder.Left;
					gridView1.Cell(0, 9 + colclr*4).Border = GridBorder.Bottom;
					gridView1.Column(10 + colclr*4).Border = GridBorder.Left;
					gridView1.Cell(0, 10 + colclr*4).Border = GridBorder.None;
					// Odd blocks get the same tint as the main Load to Max columns, so shading
					// alternates: main block shaded, block 0 plain, block 1 shaded.
					if (colclr % 2 == 1)
					{
						gridView1.Column(6 + colclr*4).BackColor = Color.LightYellow;
						gridView1.Column(7 + colclr*4).BackColor = Color.LightYellow;
						gridView1.Column(8 + colclr*4).BackColor = Color.LightYellow;
						gridView1.Column(9 + colclr*4).BackColor = Color.LightYellow;
					}
					// The header row cells take the color's swatch, with the palette repeating
					// every 8 colors.
					gridView1.Cell(1, 6 + colclr*4).BackColor = SampleLine.color_list[color_stats.Color%8];
					gridView1.Cell(1, 7 + colclr*4).BackColor = SampleLine.color_list[color_stats.Color%8];
					gridView1.Cell(1, 8 + colclr*4).BackColor = SampleLine.color_list[color_stats.Color%8];
					gridView1.Cell(1, 9 + colclr*4).BackColor = SampleLine.color_list[color_stats.Color%8];

					++colclr;
				}
			}

			gridView1.Column(2).Border = GridBorder.Left;
			gridView1.Cell(0, 2).Border = GridBorder.Bottom;
			gridView1.Column(3).Border = GridBorder.Left;
			gridView1.Cell(0, 3).Border = GridBorder.Bottom;
			gridView1.Column(4).Border = GridBorder.Left;
			gridView1.Cell(0, 4).Border = GridBorder.Bottom;
			gridView1.Column(5).Border = GridBorder.Left;
			gridView1.Cell(0, 5).Border = GridBorder.Bottom;
			// Column 6 is the unit column when no color blocks are shown, so its row 0 bottom
			// border is dropped in that case.
			gridView1.Column(6).Border = GridBorder.Left;
			if (checkBox3.Checked || comboBox1.SelectedIndex > 0)
				gridView1.Cell(0, 6).Border = GridBorder.None;
			else
				gridView1.Cell(0, 6).Border = GridBorder.Bottom;

			gridView1.Column(2).BackColor = Color.LightYellow;
			gridView1.Column(3).BackColor = Color.LightYellow;
			gridView1.Column(4).BackColor = Color.LightYellow;
			gridView1.Column(5).BackColor = Color.LightYellow;

			// Row 0 is set to white after the column tints.
			gridView1.Row(0).BackColor = Color.White;

			// Sizing runs last, after every cell's text is set.
			gridView1.AutoSize2();
		}

		/// <summary>
		/// Repeats Recalculate's filter choice but asks the statistics for their full-data text and
		/// returns it instead of filling the grid. Returns an empty string while the form is
		/// hidden.
		/// </summary>
		public string RecalculateFullData()
		{
			if (!this.Visible) 
				return "";
		
			// Calculate Time Range
			if (checkBox1.Checked)
			{
				m_tfrom = 0;
				m_tto   = m_file.EndTime;
			}
			else
			{
				m_tfrom = durationSlider2.MinTime;
				m_tto   = durationSlider2.MaxTime;
			}

			// Calculate Duration Range
			if (checkBox2.Checked)
			{
				m_dfrom = 0;
				m_dto   = double.MaxValue;
			}
			else
			{
				m_dfrom = durationSlider1.MinTime;
				m_dto   = durationSlider1.MaxTime;
			}

			// Calculate Intersection Task Range
			SampleLine intersection;
			if (checkBox4.Checked)
				intersection = null;
			else
				intersection = (SampleLine) comboBox2.SelectedItem;

			// Calculate Stats
			if (!checkBox3.Checked && comboBox1.SelectedIndex > 0)
				return m_stats.CalculateSingleColor(m_tfrom, m_tto, m_dfrom, m_dto, comboBox1.SelectedIndex - 1, intersection, true);
			else
				return m_stats.Calculate(m_tfrom, m_tto, m_dfrom, m_dto, !checkBox3.Checked, intersection, true);
		}

		/// <summary>
		/// With KeyPreview on, the form sees keys first. Character 3 is what Ctrl+C produces, so
		/// the grid is copied and the key is marked handled so the focused control does not also
		/// act on it.
		/// </summary>
		private void StatsTask_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == 3)
			{
				e.Handled = true;
				gridView1.CopyToClipboard();
			}
		}
		
		/// <summary>
		/// Items are drawn from their index, not their text. Index 0 and the -1 passed when no item
		/// is drawn both give n &lt; 0 and show "&lt;all colors&gt;". An index k shows color k-1 as
		/// a number and a swatch, so index 4 draws "3" with color_list[3].
		/// </summary>
		private void comboBox1_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			Graphics g      = e.Graphics;
			int      n      = e.Index - 1;
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;

			Rectangle r = e.Bounds;


			if (n < 0)
			{
				sf.Alignment = StringAlignment.Near;
				g.DrawString("<all colors>", e.Font, Brushes.Black, r, sf);
			}
			else
			{
				Brush   b   = new SolidBrush(SampleLine.color_list[n%8]);
				string  str = n.ToString();
				Rectangle rtex = r;
				Rectangle rsq  = r;

				// The label column is as wide as "8: " in the current font, so every swatch starts
				// at the same x; the swatch is then inset by one pixel on every side.
				rtex.Width = (int) g.MeasureString("8: ", e.Font).Width;
				rsq.X     += rtex.Width;
				rsq.Width -= rtex.Width;
				rsq.X	  += 1;
				rsq.Y	  += 1;
				rsq.Width -= 2;
				rsq.Height-= 2;

				g.FillRectangle(b, rsq);
				g.DrawRectangle(Pens.Black, rsq);
				g.DrawString(str, e.Font, Brushes.Black, rtex, sf);
				// Each draw creates a new brush and StringFormat, so both are disposed here.
				b.Dispose();
			}
			sf.Dispose();

		}

		/// <summary>
		/// Any change of color or intersection task recalculates the grid.
		/// </summary>
		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Recalculate();
		}

		private void comboBox2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Recalculate();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			gridView1.CopyToClipboard();
		}

		/// <summary>
		/// Copies the full data rather than the grid. The CSV format gets one byte per character,
		/// keeping only each char's low 8 bits, wrapped in a read-only stream.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			string s = RecalculateFullData();

			DataObject obj = new DataObject();
			char[]  cstr     = s.ToCharArray();
			byte[]  bytes    = new byte[cstr.Length];
			for (int ndx = 0; ndx < cstr.Length; ++ndx)
				bytes[ndx] = (byte) cstr[ndx];
			MemoryStream st = new MemoryStream(bytes, false);
			obj.SetData(DataFormats.CommaSeparatedValue, st);
			// Mono's clipboard passes on text formats only, so the same text goes as text too.
			obj.SetData(DataFormats.Text, s);
			Clipboard.SetDataObject(obj);

		}

	}
}
