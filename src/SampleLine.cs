/*
 * Stores the time-ordered samples and attached descriptors of one trace line (task, interrupt,
 * agent, semaphore, queue, event, counter, value or note) and draws it. Loading code feeds samples
 * through AddSample, which keeps start/stop and suspend/resume nesting consistent for the line
 * type, and through AddDescr, which stamps each descriptor with the time of the latest sample.
 * Calculate then rewrites each sample's val field into per-type data (partner indices, colours,
 * counts, wrap-corrected counters) and appends a final End sample. Paint and DescrString read val
 * as Calculate leaves it, locating samples with BinarySearch on time. Visible and the paint
 * methods also need Section to be set.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace TimeDoctorII
{
	public class SampleLine {
		private SampleFile m_file;
		private SampleLines m_section;
		private SampleCPU m_cpu;
		private string m_name;
		private LineType m_type;
		private int m_id;
		/// <summary>
		/// Number of used slots in m_array; m_max is its current capacity.
		/// </summary>
		private int m_cnt;
		private int m_max;
		/// <summary>
		/// Samples in append order; Calculate overwrites val per line type, e.g. on task lines a
		/// Start holds the index of its closing sample and the closer holds a colour index.
		/// </summary>
		private Sample[] m_array;	
		/// <summary>
		/// On task lines only 0 or 1; on interrupt and agent lines the depth of nested open Starts.
		/// </summary>
		private int m_start_cnt;
		/// <summary>
		/// Depth of nested Suspends; only the outermost Suspend and the Resume that brings this
		/// back to 0 become samples.
		/// </summary>
		private int m_suspend_cnt;

		private bool m_visible;
		private int	m_index;
		/// <summary>
		/// While loading, the largest rise of val between consecutive samples; Calculate replaces
		/// it with the peak count for semaphores and queues.
		/// </summary>
		private double m_max_value;
		private double m_max_duration;

		/// <summary>
		/// Descriptor count, capacity and storage; entries stay in the time order of the samples
		/// they were stamped from.
		/// </summary>
		private int m_dcnt;
		private int m_dmax;
		private Descr[] m_descr;

		public bool Active;

		/// <summary>
		/// Pixel sizes used by the paint methods; bars sit LowMargin pixels above the row's bottom
		/// edge.
		/// </summary>
		private const int StdRowHeight = 24;
		private const int BarHeight = 12;
		private const int LowMargin = 6;

		private const int ValueMaxRowHeight = 70;
		private const int ValueRowHeight = 50;
		private const int ValueRowMargin = 10;

		private const int EventHeight = 4;
		private const int FlagHeight = 16;
		private const int FlagSize = 3;

		/// <summary>
		/// Starts with room for 5000 samples and 100 descriptors; both arrays grow on demand. cpu
		/// must not be null.
		/// </summary>
		public SampleLine(SampleCPU cpu, LineType type, int id) {
			m_file = cpu.SampleFile;
			m_section = null;
			m_cpu = cpu;
			m_type = type;
			m_id = id;
			m_max = 5000;
			m_cnt = 0;
			m_array = new Sample[m_max];
			m_dmax = 100;
			m_dcnt = 0;
			m_descr = new Descr[m_dmax];
			m_start_cnt = 0;
			m_suspend_cnt = 0;
			m_visible = false;
			m_max_value = 0.0;
		}

		public override string ToString() {
			return m_name;
		}
	
		public LineType Type {
			get {return m_type;}
		}

		public int ID {
			get {return m_id;}
		}

		public SampleCPU CPU {
			get {return m_cpu;}
		}

		public string Name {
			get {return m_name;}
			set {m_name = value;}
		}

		public int StartCnt {
			get {return m_start_cnt;}
		}

		

		public bool Visible {
			// Needs Section to be set; a line is hidden when its section is collapsed or its CPU
			// is hidden, while SelfVisible reports only the line's own flag.
			get {return m_visible && !m_section.Collapsed && m_cpu.Visible;}
			set {m_visible = value;}
		}

		public bool SelfVisible {
			get {return m_visible;}
		}
		
		public SampleLines Section {
			get {return m_section;}
			set {m_section = value;}
		}

		/// <summary>
		/// Proportional rows scale with this line's share of the file-wide maximum, e.g.
		/// m_max_value 30 of MaxValuesSample 60 gives 10 + max(10, 60 * 0.5) = 40 pixels, with a
		/// floor of 20 and a ceiling of 70.
		/// </summary>
		public int RowHeight {
			get {
				if (m_type == LineType.Value) {
					if (m_file.ProportionalValues)
						return ValueRowMargin + Math.Max(ValueRowMargin, (int)((ValueMaxRowHeight - ValueRowMargin) * (m_max_value / m_file.MaxValuesSample)));
					else
						return ValueRowHeight;
				} 
				else if (m_type == LineType.Queue) {
					if (m_file.ProportionalQueues)
						return ValueRowMargin + Math.Max(ValueRowMargin, (int)((ValueMaxRowHeight - ValueRowMargin) * (m_max_value / m_file.MaxQueuesSample)));
					else
						return ValueRowHeight;
				} 		
				else if (m_type == LineType.Semaphore && m_file.SemaphoresAsQueues) {
					if (m_file.ProportionalQueues)
						return ValueRowMargin + Math.Max(ValueRowMargin, (int)((ValueMaxRowHeight - ValueRowMargin) * (m_max_value / m_file.MaxSemaphoresSample)));
					else
						return ValueRowHeight;
				}
				else if (m_type == LineType.Cycles || m_type == LineType.MemCycles) {
					return ValueRowHeight;
				}
				else
					return StdRowHeight;
			}
		}


		public int Index {
			get {return m_index;}
			set {m_index = value;}
		}

		/// <summary>
		/// index should be below Count; slots beyond it hold no sample.
		/// </summary>
		public Sample Sample(int index) {
			return m_array[index];	
		}

		public int Count {
			get {return m_cnt;}
		} 

		public double MaxValue {
			get {return m_max_value;}
		}

		public double MaxDuration {
			get {return m_max_duration;}
		}


		/// <summary>
		/// An empty line reports double.MaxValue here and 0 from EndTime, values that lose in any
		/// min/max comparison with real times.
		/// </summary>
		public double StartTime() {
			if (m_cnt == 0)
				return double.MaxValue;
			else if (m_array[0].time == 0)
				return 0;
			else
				return m_array[0].time;
		}

		public double EndTime() {
			if (m_cnt == 0)
				return 0;
			else
				return m_array[m_cnt - 1].time;
		}

		/// <summary>
		/// Shifts every sample and descriptor back by time; Cycles descriptors keep a time in val
		/// (printed via Times.Time2String), so that is shifted as well.
		/// </summary>
		public void CompensateStartTime(double time) {
			for (int i = 0; i < m_cnt; i++)
				m_array[i].time -= time;
			for (int i = 0; i < m_dcnt; i++) {
				m_descr[i].time -= time;
				if (m_descr[i].type == DescrType.Cycles)
					m_descr[i].val -= time;
			}
		}

		public void AddSample(SampleType type, double time) {
			AddSample(type, time, -1);
		}

		/// <summary>
		/// Filters and normalises events before storing them: a Stop is never the first sample, and
		/// a Suspend left open when a line stops or restarts is closed with a Resume at the same
		/// time.
		/// </summary>
		public void AddSample(SampleType type, double time, double val) {
			if (m_cnt == 0 && type == SampleType.Stop)
				return;
			
			if (m_type == LineType.Task) {
				switch (type)	{
					case SampleType.Start:
						// Task Starts do not nest: a second Start while running is dropped.
						if (m_start_cnt > 0)
							break;
						AddOneSample(type, time, val);
						m_start_cnt = 1;
						break;
					case SampleType.Stop:
						if (m_start_cnt == 0)
							break;
						// A Stop during a suspension first stores a Resume, so every Suspend has a
						// closer before the Stop.
						if (m_suspend_cnt > 0) {
							AddOneSample(SampleType.Resume, time, val);
							m_suspend_cnt = 0;
						}
						AddOneSample(type, time, val);
						m_start_cnt = 0;
						break;
					case SampleType.Suspend:
						if (m_start_cnt == 0)
							break;
						// Nested Suspends only count; e.g. Suspend, Suspend, Resume, Resume stores
						// just the first Suspend and the last Resume.
						if (m_suspend_cnt == 0) 
								AddOneSample(type, time, val);
						m_suspend_cnt++;
						break;
					case SampleType.Resume:
						if (m_suspend_cnt == 0)
							break;
						m_suspend_cnt--;
						if (m_suspend_cnt == 0)
							AddOneSample(type, time, val);
						break;
					default:
						if (m_suspend_cnt > 0) {
							AddOneSample(SampleType.Resume, time, val);
							m_suspend_cnt = 0;
						}
						AddOneSample(type, time, val);
						break;	
				}
			}		
			else if (m_type == LineType.Isr || m_type == LineType.Agent) {
				switch (type)	{
					case SampleType.Start:
						// Interrupt and agent Starts nest, each adding one level; a Start ends any
						// suspension first.
						if (m_suspend_cnt > 0) {
							AddOneSample(SampleType.Resume, time, val);
							m_suspend_cnt = 0;
						}
						AddOneSample(type, time, val);
						m_start_cnt += 1;
						break;
					case SampleType.Stop:
						if (m_start_cnt == 0)
							break;
						if (m_suspend_cnt > 0) {
							AddOneSample(SampleType.Resume, time, val);
							m_suspend_cnt = 0;
						}
						AddOneSample(type, time, val);
						m_start_cnt -= 1;
						break;
					case SampleType.Suspend:
						// Agent lines never store Suspend or Resume.
						if (m_start_cnt == 0 || m_type == LineType.Agent)
							break;
						if (m_suspend_cnt == 0) 
								AddOneSample(type, time, val);
						m_suspend_cnt++;
						break;
					case SampleType.Resume:
						if (m_suspend_cnt == 0 || m_type == LineType.Agent)
							break;
						m_suspend_cnt--;
						if (m_suspend_cnt == 0)
							AddOneSample(type, time, val);
						break;
					default:
						if (m_suspend_cnt > 0) {
							AddOneSample(SampleType.Resume, time, val);
							m_suspend_cnt = 0;
						}
						AddOneSample(type, time, val);
						break;	
				}
			}
			else {
				// Other line types have no suspension, so Suspend and Resume are dropped.
				if (type != SampleType.Suspend && type != SampleType.Resume) {
					AddOneSample(type, time, val);
				}
			}
		}

		/// <summary>
		/// Grows capacity by 10000 slots when full, copying the used part.
		/// </summary>
		private void AddOneSample(SampleType type, double time, double val) {
			if (m_cnt == m_max) {
				m_max += 10000;
				Sample[] new_array = new Sample[m_max];
				for (int i = 0; i < m_cnt; i++)
					new_array[i] = m_array[i];
				m_array = new_array;
			}
		
			m_array[m_cnt].type = type;
			m_array[m_cnt].time = time;
			m_array[m_cnt].val = val;

			// Tracks the largest rise between neighbours; with the default val of -1 successive
			// samples add no rise.
			if (m_cnt > 0)
				m_max_value = Math.Max(m_max_value, m_array[m_cnt].val - m_array[m_cnt - 1].val);

			m_cnt++;
		}

		/// <summary>
		/// Text descriptors are accepted only with DescrType.String and numeric ones only with any
		/// other type; mismatches are dropped.
		/// </summary>
		public void AddDescr(DescrType type, int id, string txt) {
			if (type == DescrType.String)
				AddDescr(type, id, txt, 0);
		}

		public void AddDescr(DescrType type, int id, double val) {
			if (type != DescrType.String)
				AddDescr(type, id, null, val);
		}

		public void AddDescr(DescrType type, int id, string txt, double val) {
			// A descriptor takes the time of the latest sample, so one arriving before any sample
			// is dropped.
			if (m_cnt == 0)
				return;
			if (m_dcnt == m_dmax) {
				// Grows by half, at least 100: 100, 200, 300, 450, ...
				m_dmax += Math.Max(m_dmax/2, 100);
				Descr[] new_descr = new Descr[m_dmax];
				for (int i = 0; i < m_dcnt; i++)
					new_descr[i] = m_descr[i];
				m_descr = new_descr;
			}
			m_descr[m_dcnt].time = m_array[m_cnt - 1].time;
			m_descr[m_dcnt].type = type;
			m_descr[m_dcnt].id = id;
			m_descr[m_dcnt].descr = txt;
			m_descr[m_dcnt].val = val;
			m_dcnt++;

		}

		/// <summary>
		/// Post-processes the samples once loading is done; end_time is where still-open Starts and
		/// Suspends are closed and where the final End sample goes.
		/// </summary>
		public void Calculate(double end_time) {
			int[] colorstack = new int[m_cnt + 1];
			int[] openerstack = new int[m_cnt + 1];
			int i;
			int l;
			int top;
			int bot;

			// Unnamed lines get type and hexadecimal id, e.g. a task with id 26 becomes "Task
			// 0x1a".
			if (m_name == null) {
				switch (m_type) {
					case LineType.Task:
						m_name = String.Format("Task 0x{0:x}", m_id);
						break;
					case LineType.Isr:
						m_name = String.Format("Isr 0x{0:x}", m_id);
						break;
					case LineType.Semaphore:
						m_name = String.Format("Semaphore 0x{0:x}", m_id);
						break;
					case LineType.Queue:
						m_name = String.Format("Queue 0x{0:x}", m_id);
						break;
					case LineType.Event:
						m_name = String.Format("Event 0x{0:x}", m_id);
						break;
					case LineType.Value:
						m_name = String.Format("Value 0x{0:x}", m_id);
						break;
					case LineType.Cycles:
						m_name = String.Format("Cycles 0x{0:x}", m_id);
						break;
					case LineType.Agent:
						m_name = String.Format("Agent 0x{0:x}", m_id);
						break;
					case LineType.Note:
						m_name = String.Format("Notes 0x{0:x}", m_id);
						break;
					case LineType.MemCycles:
						m_name = String.Format("MemCycles 0x{0:x}", m_id);
						break;
					default:
						m_name = "Huh?";
						break;
					}
			}

			m_max_duration = 0;
			// Calculate max_value
			switch (m_type) {
				case LineType.Agent:
				case LineType.Task:
				case LineType.Isr:
					break;
				case LineType.Semaphore:
					m_max_value = 0;
					// val becomes the count after each step and m_max_value the peak, e.g. Start,
					// Start, Stop gives vals 1, 2, 1 and a peak of 2; a surplus Stop cannot push
					// the count below 0.
					for (i = 0, bot = 0; i < m_cnt; i++) {
						if (m_array[i].type == SampleType.Start) {
							m_array[i].val = ++bot;
							m_max_value = Math.Max(m_max_value, bot);
						}
						else if (m_array[i].type == SampleType.Stop) {
							m_max_value = Math.Max(m_max_value, bot);
							bot = Math.Max(0, bot - 1);
							m_array[i].val = bot;
						}
					}
					break;
				case LineType.Queue:
					m_max_value = 0;
					i = 0;
					l = 0;
					int t = 0;
					bot = 0;
					while (i < m_cnt) {	
						if (m_array[i].type == SampleType.Start) {
							bot++;
							m_max_value = Math.Max(bot, m_max_value);
							// openerstack serves here as a FIFO of pending Start indices. l is the
							// head and t the tail, both wrapping modulo m_cnt, and each Stop takes
							// the oldest pending Start.
							openerstack[t] = i;
							t = (t + 1) % m_cnt;
							// A queue val packs the depth times 2^32 plus the index of the partner
							// sample, e.g. Start(0), Start(1), Stop(2) leaves sample 0 at 1*2^32 +
							// 2 and sample 2 at 1*2^32 + 0; Paint reads the depth back with a
							// shift by 32.
							m_array[i].val = bot * ((double)UInt32.MaxValue + 1);
						}
						else if (m_array[i].type == SampleType.Stop) {
							bot = Math.Max(0, bot - 1);
							// A Stop with no pending Start keeps only the depth.
							if (l == t) {
								m_array[i].val = bot * ((double)UInt32.MaxValue + 1);
							} else {
								int o;
								o = openerstack[l];
								l = (l + 1) % m_cnt;
								m_array[i].val = bot * ((double)UInt32.MaxValue + 1) + o;
								m_array[o].val += i;
							}
						}
						i++;
					}
					break;
				case LineType.Event:
					// Both Start and Stop store the running number of Starts; Stops do not lower
					// it.
					for (i = 0, bot = 0, l = 0; i < m_cnt; i++) {
						if (m_array[i].type == SampleType.Start)
							m_array[i].val = ++bot;
						if (m_array[i].type == SampleType.Stop)
							m_array[i].val = bot;
					}
					break;
				case LineType.Cycles:
				case LineType.MemCycles:
				case LineType.Value:
					double prev = 0, wrap = 0;
					for (i = 0; i < m_cnt; i++) {
						// Each raw counter value first gets the wrap offset gathered so far. A
						// value below its predecessor counts as one more 32-bit wrap, so
						// 0xFFFFFFF0 followed by 0x10 becomes 0x10 + 2^32.
						m_array[i].val += wrap;
						if (m_array[i].val < prev) {
							wrap += (double)UInt32.MaxValue + 1;
							m_array[i].val += (double)UInt32.MaxValue + 1;
						}
						prev = m_array[i].val;
					}
					break;
				case LineType.Note:
					break;
			}

			// Calculate max_duration, colors, and handle suspend/resume	
			if (m_type == LineType.Task || m_type == LineType.Isr || m_type == LineType.Agent) {
				// Pairs each Start or Suspend with its closer using openerstack as a stack, and
				// picks colours from Color descriptors that share a sample's time.
				for (i = 0, bot = 0, l = 0; i < m_cnt; i++) {
					if (m_array[i].type == SampleType.Start)	{
						colorstack[bot] = -1;
						// l only moves forward, which works because descriptors and samples are
						// both in time order; of several Color descriptors at the same time the
						// last wins.
						for (; l < m_dcnt; l++) 
							if (m_descr[l].time >= m_array[i].time)
								break;
						for (; l < m_dcnt; l++) {
							if (m_descr[l].time == m_array[i].time) {
								if (m_descr[l].type == DescrType.Color)
									colorstack[bot] = (int)m_descr[l].val;
							}
							else
								break;
						}
						openerstack[bot++] = i;
					}
					else if (m_array[i].type == SampleType.Suspend) {
						// A Suspend inherits the colour of the level it interrupts, or -1 at the
						// outer level.
						colorstack[bot] = bot > 0 ? colorstack[bot - 1] : -1;
						openerstack[bot++] = i;
					}
					else if (m_array[i].type == SampleType.Stop || m_array[i].type == SampleType.Resume) {
						int color = -1;
						for (; l < m_dcnt; l++) 
							if (m_descr[l].time >= m_array[i].time)
								break;
						for (; l < m_dcnt; l++) {
							if (m_descr[l].time == m_array[i].time) {
								if (m_descr[l].type == DescrType.Color)
									color = (int)m_descr[l].val;
							}
							else
								break;
						}
						// The popped opener gets the closer's index, and the closer gets the
						// colour stamped at its own time or else the opener's colour; only
						// Start-to-Stop spans feed m_max_duration.
						if (bot > 0) {
							bot--;
							int o;
							o = openerstack[bot];
							m_array[o].val = i;
							m_array[i].val = color >= 0 ? color : colorstack[bot];
							if (m_array[i].type == SampleType.Stop)
								m_max_duration = Math.Max(m_max_duration, m_array[i].time - m_array[o].time);
						}
					}
				}
				// Openers still on the stack are closed at end_time, innermost first; the sample
				// just appended is at m_cnt - 1 and becomes the opener's partner.
				bot = bot - 1;
				while (bot >= 0) {
					if (m_array[openerstack[bot]].type == SampleType.Start)
						AddSample(SampleType.Stop, end_time);
					else {
						while (m_suspend_cnt > 0)
							AddSample(SampleType.Resume, end_time);
					}
					m_array[openerstack[bot]].val = m_cnt - 1;
					bot = bot - 1;
				}
				
				// Go through the list one more time, to get correct color resumed after stop
				top = -1;
				for (i = 0; i < m_cnt; i++) {
					if (m_array[i].type == SampleType.Start) {
						// A Start's val is its closer's index and that closer's val its colour, so
						// top is the colour of the latest Start, which each following Resume
						// takes.
						top = (int)m_array[(int)m_array[i].val].val;
					}
					else if (m_array[i].type == SampleType.Resume)	{
						m_array[i].val = top;
					}
				}
			}

			// The End sample repeats the last val so value plots stay level to end_time, and it
			// guarantees every Start and Resume is followed by a sample, which Paint reads at i +
			// 1.
			if (m_cnt > 0)
				AddSample(SampleType.End, end_time, m_array[m_cnt - 1].val);
			else
				AddSample(SampleType.End, end_time);

		}

		/// <summary>
		/// Draws the name centred in rect; the measured text box doubles as the dashed red cursor
		/// frame.
		/// </summary>
		public void PaintLabel(Graphics g, Rectangle rect, Font f, bool cursor) {
			if (!m_visible)
				return;
			
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			
			SizeF size = g.MeasureString(m_name, f);
			Rectangle text_rect = new Rectangle(
				rect.Left + (int)((rect.Width - size.Width) / 2), 
				rect.Top + (int)((rect.Height - size.Height) / 2),
				(int)Math.Ceiling(size.Width),
				(int)Math.Ceiling(size.Height)
			);	

			g.DrawString(m_name, f, Brushes.Black, text_rect, format);
			format.Dispose();

			if (cursor) {
				Pen pen = new Pen(Color.Red, 1.0f);
				pen.DashStyle = DashStyle.Dash;
				g.DrawRectangle(pen, text_rect);
				pen.Dispose();
			}
		}

		/// <summary>
		/// Draws the CPU name in a rounded box in the section's colours; a CPU without a name draws
		/// nothing.
		/// </summary>
		public void PaintCPU(Graphics g, Rectangle rect, Font f) {
			if (!m_visible || m_cpu.Name == null) 
				return;
		
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;

			SizeF size = g.MeasureString(m_cpu.Name, f);
			Rectangle text_rect = new Rectangle(
				rect.Left + (int)((rect.Width - size.Width) / 2), 
				rect.Top + (int)((rect.Height - size.Height) / 2),
				(int)Math.Ceiling(size.Width),
				(int)Math.Ceiling(size.Height)
			);	
			GraphicsPath path = RoundedRectangle(text_rect, 3);
			g.FillPath(m_section.BrushLight, path);
			g.DrawPath(m_section.PenDark, path);
			path.Dispose();
			g.DrawString(m_cpu.Name, f, m_section.BrushDark, text_rect, format);
			format.Dispose();
		}	

		public static GraphicsPath RoundedRectangle(Rectangle rect, int radius)
		{
			GraphicsPath path = new GraphicsPath();
			int r = radius;
			int d = 2*radius;
			
			// GDI+ outlines extend one pixel past Width and Height, so shrinking keeps the right
			// and bottom edges inside rect.
			rect.Width -= 1;
			rect.Height -= 1;

			path.AddLine(rect.Left + r, rect.Top, rect.Right - r, rect.Top);
			// Each corner arc has diameter 2 * radius and sweeps 90 degrees clockwise, starting at
			// 270 (top) for the top-right corner.
			path.AddArc(rect.Right - d, rect.Top, d, d, 270, 90);
			path.AddLine(rect.Right, rect.Top + r, rect.Right, rect.Bottom - r);
			path.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0, 90);
			path.AddLine(rect.Right - r, rect.Bottom, rect.Left + r, rect.Bottom);
			path.AddArc(rect.Left, rect.Bottom - d, d, d, 90, 90);
			path.AddLine(rect.Left, rect.Bottom - r, rect.Left, rect.Top + r);
			path.AddArc(rect.Left, rect.Top, d, d, 180, 90);
			path.CloseFigure();
			return path;
		}

		public string DescrString(int sample) {
			// Steps back to the nearest Start or Event sample, or to index 0.
			while (sample > 0) {
				if (m_array[sample].type == SampleType.Start ||
					m_array[sample].type == SampleType.Event)
					break;
				sample--;
			}
			// Only a Start holds its closer's index; other samples hold a colour or nothing.
			if ((m_type == LineType.Task || m_type == LineType.Isr || m_type == LineType.Agent) &&
				m_array[sample].type == SampleType.Start)
				return DescrStringPart(sample) + DescrStringPart((int)m_array[sample].val);
			else
				return DescrStringPart(sample);
			
		}

		/// <summary>
		/// Binary search for the first descriptor with time &gt;= the sample's time, then joins
		/// every descriptor at exactly that time as "name= value" lines; Color and other unlisted
		/// types add nothing.
		/// </summary>
		private string DescrStringPart(int sample) {
			double time = m_array[sample].time;
			
			int l = 0;
			int r = m_dcnt;
			while (l < r - 1) {
				int m = (l + r) >> 1;
				if (m_descr[m].time < time)
					l = m;
				else if (m_descr[m].time >= time)
					r = m;
			}

			// The search leaves l on the last entry below time, or at 0; e.g. times 1, 2, 2, 3 and
			// time 2 end with l = 0, stepped here to 1.
			if (m_descr[l].time < time)
				l++;

			
			string descr = "";
			while ((l < m_dcnt) && (m_descr[l].time == time)) {
				switch (m_descr[l].type) {
					case DescrType.String:
						descr = descr + "\n" + m_file.FindDescrName(m_descr[l].id) + "= " + m_descr[l].descr;
						break;
					case DescrType.Number:
						descr = descr + "\n" + m_file.FindDescrName(m_descr[l].id) + "= " + m_descr[l].val;
						break;
					case DescrType.Cycles:
						descr = descr + "\n" + m_file.FindDescrName(m_descr[l].id) + "= " + Times.Time2String(m_descr[l].val);
						break;
				}
				l++;
			}

			return descr;
		}
		
		/// <summary>
		/// Returns the last index whose time is strictly below time, or 0 when there is none or the
		/// line is empty; e.g. times 0, 5, 10 give 1 for time 7 and 0 for time 5.
		/// </summary>
		public int BinarySearch(double time) {
			int lower = 0;
			int upper = m_cnt;
			while (lower < upper-1) {
				int m = (lower + upper) >> 1;
				if (m_array[m].time < time)
					lower = m;
				else if (m_array[m].time >= time)
					upper = m;
			}
	
			return lower;
		}

		/// <summary>
		/// Returns the span and counter increase between the sample before from and the first
		/// sample at or after to, both taken after Calculate's wrap correction.
		/// </summary>
		public void GetCounterDifference(double from, double to, out double time, out double val) {
			int a = BinarySearch(from);
			int b = BinarySearch(to);
			// Moves b one sample on, so the span reaches the first sample at or after to, unless b
			// is the last sample.
			if (m_array[b].time <= to && b < m_cnt - 1)
				b++;
			time = m_array[b].time - m_array[a].time;
			val = m_array[b].val - m_array[a].val;
		}
	
		/// <summary>
		/// Task-like lines also count as having samples when a run that began before from is still
		/// going; other lines need a sample inside the range.
		/// </summary>
		public bool HasSamples(double from, double to) {
			int a = BinarySearch(from);
			int b = BinarySearch(to);

			
			if (m_type == LineType.Task || m_type == LineType.Isr || m_type == LineType.Agent) {
				if (a != b)
					return true;

				if (m_cnt == 0)
					return false;

				// Here a is 0 and the first sample lies after from, so nothing was running.
				if (m_array[a].time > from)
					return false;

				if (m_array[a].type == SampleType.Stop)
					return false;

				return true;
			} else {
				return a != b;
			}

		}

		/// <summary>
		/// Draws a vertical pole FlagHeight pixels up from (x, y) with a 6-by-6 triangular pennant
		/// pointing right at its top.
		/// </summary>
		public void DrawFlag(Graphics g, Brush brush, Pen pen, int x, int y) {
			Point[] p = new Point[3];
			g.DrawLine(pen, x, y, x, y - FlagHeight);
			y -= FlagHeight;
			p[0].X = x;
			p[0].Y = y;
			p[1].X = x;
			p[1].Y = y + 6;
			p[2].X = x + 6;
			p[2].Y = y + 3;
			g.FillPolygon(brush, p);
			g.DrawPolygon(pen, p);
		}

		/// <summary>
		/// Clamps a pixel coordinate to m_xmin..m_xmax so samples far outside the view still
		/// convert to a small int.
		/// </summary>
		private int BoundedInt(double val)	{
			return (int)Math.Min(m_xmax, Math.Max(m_xmin, val));
		}

		/// <summary>
		/// Colour values from Color descriptors index this list modulo 8, so colour 9 draws blue.
		/// </summary>
		public static Color[] color_list = { Color.Red, Color.Blue, Color.Yellow,  Color.Magenta, Color.BlueViolet, Color.Orange, Color.Cyan,Color.Lime };

		// Bounds for different values that are to be passed to BoundedInt
		private double m_xmin;
		private double m_xmax;	

		public void Paint(Graphics g, Rectangle rect, double horstart, double zoom, double clocks_per_sec) {
			if (!m_visible || m_cnt == 0)
				return;

			int i;
			int x0, x1;
			int top;
		
			m_xmin = -100;
			m_xmax = 100000;

			// min and max are the times at the row's left and right edges; a time maps to pixel
			// (time - horstart) * zoom.
			double min = horstart + rect.Left / zoom;
			double max = horstart + rect.Right / zoom;

			switch (m_type)
			{
				case LineType.Agent:
				case LineType.Isr:
				case LineType.Task:
					{
						Pen pen = m_section.PenDark;
						i = BinarySearch(min);
						bool active = false;
						// A run already in progress at the left edge is drawn even though its
						// Start lies off screen.
						if (m_array[i].time < min && m_array[i].type != SampleType.Stop)
							active = true;
						int xprev = -1;
						for (; i < m_cnt; i++) {
							if (m_array[i].time > max)
								break;
							if (!active && m_array[i].type == SampleType.Start)
								active = true;

							if (!active)
								continue;

							if (m_array[i].type == SampleType.Start || m_array[i].type == SampleType.Resume)
							{
								// A bar lasts until the next sample; one ending left of the view
								// is skipped.
								if (m_array[i + 1].time < min)
									continue;

								x0 = BoundedInt((m_array[i].time - horstart) * zoom);
								x1 = BoundedInt((m_array[i+1].time - horstart) * zoom);
								// Bars ending at or before the last drawn bar's right pixel are
								// skipped, so zoomed-out views do not paint one pixel many times.
								if (x1 <= xprev)
									continue;
								xprev = x1;
							
								if (x0 == x1)
									g.DrawLine(pen, 
										x0, rect.Bottom - BarHeight - LowMargin, 
										x0, rect.Bottom - LowMargin);
								else {
									// Resume samples hold a colour directly, Starts the index of a
									// closer that holds it; -1 leaves the bar unfilled.
									top = (m_array[i].type == SampleType.Resume ? (int)m_array[i].val : (int)m_array[(int)m_array[i].val].val);
									if (top >= 0) {
										Brush brush = new SolidBrush(color_list[top % 8]);
										g.FillRectangle(brush, 
											x0, rect.Bottom - BarHeight - LowMargin, 
											x1 - x0, BarHeight);
										brush.Dispose();
									}
									g.DrawRectangle(pen, 
										x0, rect.Bottom - BarHeight - LowMargin, 
										x1 - x0, BarHeight);
								}
							} else if (m_array[i].type == SampleType.Suspend) {

								int o = (int)m_array[i].val; // Should never be outside bounds
								
								// val is the index of the matching Resume; the whole suspension is
								// drawn as one grey block and i jumps so the next iteration lands
								// on that Resume, skipping samples inside it.
								if (m_array[o].time < min) {
									i = o - 1; 
									continue;
								}

								x0 = BoundedInt((m_array[i].time - horstart) * zoom);
								x1 = Math.Max(x0 + 1, BoundedInt((m_array[o].time - horstart) * zoom));
								if (x1 <= xprev)
									continue;
								xprev = x1;
							
								i = o - 1;

								g.FillRectangle(Brushes.LightGray,
									x0, rect.Bottom - BarHeight - LowMargin, 
									x1 - x0, BarHeight);

								if (x0 == x1)
									g.DrawLine(pen, 
										x0, rect.Bottom - BarHeight - LowMargin, 
										x0, rect.Bottom - LowMargin);
								else
									g.DrawRectangle(pen, 
										x0, rect.Bottom - BarHeight - LowMargin, 
										x1 - x0, BarHeight);
							}
							else if (m_array[i].type == SampleType.Stop || m_array[i].type == SampleType.End)
								active = false;
						}// for i < m_cnt
						break;
					}
				case LineType.Cycles:
				case LineType.MemCycles:
				case LineType.Value:
					{
						Pen pen = m_section.PenDark;

						int height;
						int j;

						// Bars are scaled to height pixels: the line's share of the file maximum
						// when proportional, otherwise 40.
						if (m_type == LineType.Value && m_file.ProportionalValues)
							height = Math.Max(2, (int)((ValueMaxRowHeight - ValueRowMargin) * (m_max_value / m_file.MaxValuesSample)));
						else
							height = ValueRowHeight - ValueRowMargin;
						
						// Grid lines every ValueRowMargin pixels up from the baseline, the
						// baseline in black.
						for (i = 0, j = rect.Bottom - LowMargin; j >= rect.Top; i++, j -= ValueRowMargin){
							if (i == 0)
								g.DrawLine(Pens.Black, rect.Left, j, rect.Right, j);
							else
								g.DrawLine(Pens.LightGray, rect.Left, j, rect.Right, j);
						}
	
						i = BinarySearch(min);
						top = -1;
						int vprev = 0;

						for (i = Math.Max(1, i); i < m_cnt; i++) {
							x0 = BoundedInt((m_array[i-1].time - horstart) * zoom);
							x1 = BoundedInt((m_array[i].time - horstart) * zoom);
							double deltatime = m_array[i].time - m_array[i-1].time;
							double deltaval = m_array[i].val - m_array[i-1].val;
							int val;
							// Counter bars show the increase over the clocks in the interval, e.g.
							// 500 of 1000 clocks at height 40 gives 20 pixels; value bars are
							// scaled by m_max_value. A nonzero change is at least 1 pixel.
							if (m_type == LineType.Cycles || m_type == LineType.MemCycles)
								val = deltaval == 0 ? 0 : Math.Max(1, (int)(height * deltaval / (deltatime * clocks_per_sec)));
							else
								val = deltaval == 0 ? 0 : Math.Max(1, (int)(height * deltaval / m_max_value));
							val = Math.Min(height, Math.Max(0, val));
							// A bar that ends no further right and is no taller than the last
							// drawn one is skipped.
							if (x1 <= top && val <= vprev)
								continue;
							top = x1;
							vprev = val;
							g.FillRectangle(m_section.BrushLight, 
								x0, rect.Bottom - LowMargin - val, 
								x1 - x0, val);

							if (x0 == x1)
								g.DrawLine(pen, 
									x0, rect.Bottom - LowMargin - val, 
									x0, rect.Bottom - LowMargin);
							else
								g.DrawRectangle(pen, 
									x0, rect.Bottom - LowMargin - val, 
									x1 - x0, val);

							// The break comes after drawing, so the bar crossing the right edge is
							// still painted.
							if (m_array[i].time > max)
								break;
						}
						break;
					}
				case LineType.Queue:
				case LineType.Semaphore:
					// Unless shown as queues, semaphores are drawn like events.
					if (m_type == LineType.Semaphore && !m_file.SemaphoresAsQueues)
						goto case LineType.Event;
					{
						Pen pen = m_section.PenDark;
						Brush brush = m_section.BrushLight;

						double maxsample = m_type == LineType.Semaphore ?  m_file.MaxSemaphoresSample : m_file.MaxQueuesSample;
						int height;
						int j;
						if (m_file.ProportionalQueues)
							height = Math.Max(2, (int)((ValueMaxRowHeight - ValueRowMargin) * (m_max_value / maxsample)));
						else
							height = ValueRowHeight - ValueRowMargin;
						
						for (i = 0, j = rect.Bottom - LowMargin; j >= rect.Top; i++, j -= ValueRowMargin){
							if (i == 0)
								g.DrawLine(Pens.Black, rect.Left, j, rect.Right, j);
							else
								g.DrawLine(Pens.LightGray, rect.Left, j, rect.Right, j);
						}

						top = -1;
						i = BinarySearch(min);
						i = Math.Max(1, i); // This is okay, as we have x - 1 later on
						for (; i < m_cnt; i++) {
							x0 = BoundedInt(Math.Round((m_array[i-1].time - horstart) * zoom));
							x1 = BoundedInt(Math.Round((m_array[i].time - horstart) * zoom));
						
							if (x1 < top)
								continue;
						
							top = x1;
							double deltaval;

							// The level between two samples is the earlier sample's count; for
							// queues the depth is the upper part of val above 2^32.
							if (m_type == LineType.Semaphore)
								deltaval = m_array[i-1].val;
							else
								deltaval = (long)m_array[i-1].val >> 32;

							int val =  deltaval == 0 ? 0 : Math.Max(1, (int)(height * deltaval / m_max_value));
							val = Math.Min(height, Math.Max(0, val));
							g.FillRectangle(brush, 
								x0, rect.Bottom - LowMargin - val, 
								x1 - x0, val);

							if (x0 == x1)
								g.DrawLine(pen, 
									x0, rect.Bottom - LowMargin - val, 
									x0, rect.Bottom - LowMargin);
							else
								g.DrawRectangle(pen, 
									x0, rect.Bottom - LowMargin - val, 
									x1 - x0, val);

							if (m_array[i].time > max)
								break;
						}

						break;
					}
				case LineType.Event:
				{
					Pen pen = m_section.PenDark;
					Brush brush = m_section.BrushLight;
					Brush brush2 = m_section.BrushDark;
					
					top = -1;
					i = BinarySearch(min);
					// Stops one short of the end because each step reads the next sample.
					for (; i < m_cnt - 1; i++)
					{	
						x0 = BoundedInt((m_array[i].time - horstart) * zoom);
						x1 = BoundedInt((m_array[i + 1].time - horstart) * zoom);

						if (x1 <= top)
							continue;
					
						top = x1;

						// A thin bar runs to the next sample unless this sample is a Stop; a
						// semaphore Stop that leaves a count above 0 still draws it.
						if (m_array[i].type != SampleType.Stop || (m_type == LineType.Semaphore && m_array[i].val > 0)) {
							g.FillRectangle(brush, 
								x0, rect.Bottom - LowMargin - EventHeight, 
								x1 - x0, EventHeight);
							g.DrawRectangle(pen, 
								x0, rect.Bottom - LowMargin - EventHeight, 
								x1 - x0, EventHeight);
						}


						// Stops get a light flag, all other samples a dark one.
						if (m_array[i].type == SampleType.Stop)
							DrawFlag(g, brush, pen, x0, rect.Bottom - LowMargin);
						else
							DrawFlag(g, brush2, pen, x0, rect.Bottom - LowMargin);

						if (m_array[i].time > max)
							break;
					}

					
					break;
				}
				case LineType.Note:
				{
					Pen pen = m_section.PenDark;
					Brush brush = m_section.BrushDark;
					i = BinarySearch(min);
					top = -1;
					// One flag per note, skipping any that would land on the same or an earlier
					// pixel than the last flag.
					for (; i < m_cnt - 1; i++)
					{	
						x0 = BoundedInt((m_array[i].time - horstart) * zoom);
						if (x0 <= top)
							continue;
					
						top = x0;
					
						DrawFlag(g, brush, pen, x0, rect.Bottom - LowMargin);

						if (m_array[i].time > max)
							break;
					}
			
					break;
				}
			}
		}
	}
}
