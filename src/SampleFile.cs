/*
 * Reads a line-based trace text file into per-type sections of sample lines, each line tied to the
 * CPU that was current when it appeared. LoadFile splits each text line on whitespace and
 * dispatches on its first token: CPU tokens grow the CPU list through AddCPU, sample tokens find
 * or create lines through GetLine, and tick counts are divided by the scale from the last TIME
 * token read so far. After reading, unrecognized lines are appended to a log next to the
 * executable, all lines are shifted so the earliest sample is at zero, and the end time and
 * per-section value maxima are computed. A growable id-to-name table serves descriptor names.
 * OrderToString and OrderFromString turn display flags, CPU visibility and per-section ordering
 * into one delimited string and back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace TimeDoctorII
{
    // The sample file contains all sample lines sorted into sections

    public class SampleFile
    {
        private string m_file_name = null;
        /// <summary>
        /// Overall end time in seconds; after LoadFile it is at least 1.0.
        /// </summary>
        private double m_end_time = 0;
        /// <summary>
        /// Divisor that turns raw ticks into seconds; set by the TIME token, never zero, and reset
        /// to 1.0 by ReloadFile.
        /// </summary>
        private double m_ticks_per_sec = 1.0;
        private SampleSections m_sections = null;
        /// <summary>
        /// Null until the first CPU is added, so members that read it need a loaded file; each
        /// entry's ID equals its index.
        /// </summary>
        private SampleCPU[] m_cpus = null;
        private SampleCPU m_current_cpu = null;
        /// <summary>
        /// Parallel arrays m_did_ids and m_did_names hold descriptor names; m_did_cnt is the number
        /// of used slots, m_did_max the capacity, and a capacity of 0 means the arrays must be
        /// reallocated.
        /// </summary>
        private int m_did_cnt = 0;
        private int m_did_max = 0;
        private string[] m_did_names = null;
        private int[] m_did_ids = null;
        public bool ProportionalQueues = false;
        public bool ProportionalValues = false;
        public bool SemaphoresAsQueues = false;
        /// <summary>
        /// These maxima start at 1.0 and are only raised by LoadFile through Math.Max, so they
        /// never fall below 1.0; ReloadFile does not reset them.
        /// </summary>
        public double MaxSemaphoresSample = 1.0;
        public double MaxQueuesSample = 1.0;
        public double MaxValuesSample = 1.0;
        private bool m_auto_hide = true;
        /// <summary>
        /// Starts false, so a file that has never been loaded does not report a missing END.
        /// </summary>
        private bool m_missing_tdi_end_token = false; // set for files that were closed out without the END token


        public   SampleFile()
        {
            // Sections exist from construction, while CPUs exist only after a file is loaded.
            InitSections();
        }

        public bool tdi_file_missing_end_token()
        { return m_missing_tdi_end_token; }

        private void InitSections()
        {
           
            // Sized 10 to match GetLine, which clamps type codes to 0 through 9; only the eight
            // types below get a section here.
            m_sections = new SampleSections(10);
            m_sections[LineType.Task] = new SampleLines(this, LineType.Task, "Tasks", Brushes.DarkBlue, Brushes.Lavender, Pens.DarkBlue, Pens.Lavender);
            m_sections[LineType.Isr] = new SampleLines(this, LineType.Isr, "Interrupts", Brushes.DarkGreen, Brushes.Honeydew, Pens.DarkGreen, Pens.Honeydew);
            m_sections[LineType.Event] = new SampleLines(this, LineType.Event, "Events", Brushes.DarkMagenta, Brushes.LightPink, Pens.DarkMagenta, Pens.LightPink);
            m_sections[LineType.Queue] = new SampleLines(this, LineType.Queue, "Queues", Brushes.DarkRed, Brushes.MistyRose, Pens.DarkRed, Pens.MistyRose);
            m_sections[LineType.Semaphore] = new SampleLines(this, LineType.Semaphore, "Semaphores", Brushes.DarkViolet, Brushes.Thistle, Pens.DarkViolet, Pens.Thistle);
            m_sections[LineType.Value] = new SampleLines(this, LineType.Value, "Counters", Brushes.DarkCyan, Brushes.LightCyan, Pens.DarkCyan, Pens.LightCyan);
            m_sections[LineType.Agent] = new SampleLines(this, LineType.Agent, "Agents", Brushes.SeaGreen, Brushes.MintCream, Pens.SeaGreen, Pens.MintCream);
            m_sections[LineType.Note] = new SampleLines(this, LineType.Note, "Notes", Brushes.DarkGoldenrod, Brushes.PaleGoldenrod, Pens.DarkGoldenrod, Pens.PaleGoldenrod);
            
        }

        public string FileName
        {
            get { return m_file_name; }
            set { m_file_name = value; }
        }

        public SampleLines Section(LineType type)
        {
            // Cycles and MemCycles samples share the Counters section.
            if (type == LineType.Cycles || type == LineType.MemCycles)
                type = LineType.Value;
            return m_sections[type];
        }

        public SampleLines Section(int id)
        {
            // Integer overload used by GetLine when it adds a new line.
            return Section((LineType)id);
        }

        public double EndTime
        {
            get { return m_end_time; }
        }

        public IEnumerable Sections
        {
            get { return m_sections; }
        }

        public IEnumerable CPUs
        {
            get { return m_cpus; }
        }

        public bool MultiCPU
        {
            // More than one CPU entry, including the implicit unnamed CPU, counts as multi-CPU.
            get { return m_cpus.Length > 1; }
        }

        public SampleCPU CPU(int index)
        {
            return m_cpus[index];
        }

        public bool AutoHide
        {
            get { return m_auto_hide; }
            set { m_auto_hide = value; }
        }

        private void AddCPU(SampleCPU cpu)
        {
            // Grows the array by exactly one per call and copies the old entries. The new CPU's ID
            // is its index, so the first CPU gets ID 0 and CPU(0) returns it.
            int cnt = (m_cpus == null ? 0 : m_cpus.Length);
            SampleCPU[] cpus = new SampleCPU[cnt + 1];
            for (int i = 0; i < cnt; i++)
                cpus[i] = m_cpus[i];
            cpus[cnt] = cpu;
            cpu.ID = cnt;
            m_cpus = cpus;
        }

        public void SetAllVisible()
        {
            // Makes every CPU visible and expands every section, then shows only lines with more
            // than one sample; a line with zero or one sample stays hidden.
            foreach (SampleCPU cpu in m_cpus)
                cpu.Visible = true;
            foreach (SampleLines lines in m_sections)
            {
                lines.Collapsed = false;
                foreach (SampleLine line in lines)
                    line.Visible = line.Count > 1;
            }
        }

        public void SetAllVisible(double from, double to)
        {
            // Only line visibility changes here; CPU visibility and section collapse state stay as
            // they were.
            foreach (SampleLines lines in m_sections)
                foreach (SampleLine line in lines)
                    line.Visible = line.HasSamples(from, to);
        }

        public int MaxHeaderWidth(Graphics g, Font f)
        {
            int width = 0;
            foreach (SampleLines lines in m_sections)
                width = Math.Max(width, (int)Math.Ceiling(g.MeasureString(lines.Name, f).Width));
            return width;
        }

        public int MaxLabelWidth(Graphics g, Font f)
        {
            int width = 0;
            foreach (SampleLines lines in Sections)
                foreach (SampleLine line in lines)
                    width = Math.Max(width, (int)Math.Ceiling(g.MeasureString(line.Name, f).Width));
            return width;
        }

        public int MaxCPUWidth(Graphics g, Font f)
        {
            int width = 0;
            // With a single CPU no CPU label column is needed, so the width stays 0.
            if (MultiCPU)
                foreach ( var cpu in m_cpus)
                    width = Math.Max(width, (int)Math.Ceiling(g.MeasureString(cpu.Name, f).Width));
            return width;
        }

        public string GetSpeedsString()
        {
            string str = "";
            // When there are two or more CPUs and the second has SingleMemSpeed false, each CPU
            // shows core/memory speed in MHz, space-separated: 200 and 100 MHz cores with 50 MHz
            // memory give "200/50 100/50MHz". Otherwise core speeds are joined by ":" and the
            // first CPU's memory speed follows, as in "200:100/50MHz".
            if (m_cpus.Length > 1 && !m_cpus[1].SingleMemSpeed)
                foreach (var cpu in m_cpus)
                {
                    if (str != "")
                        str += " ";
                    // The 0.### format keeps up to three decimals, so 133333333 clocks per second
                    // shows as 133.333.
                    str += String.Format("{0:0.###}/{1:0.###}", cpu.ClocksPerSec / 1000000.0, cpu.MemClocksPerSec / 1000000.0);
                }
            else
            {
                foreach (var cpu in m_cpus)
                {
                    if (str != "")
                        str += ":";
                    str += String.Format("{0:0.###}", cpu.ClocksPerSec / 1000000.0);
                }
                str += "/" + String.Format("{0:0.###}", m_cpus[0].MemClocksPerSec / 1000000.0);
            }
            return str + "MHz";
        }

        public void MoveLine(SampleLine l_from, SampleLine l_to)
        {
            // Delegates to the section that owns l_from.
            l_from.Section.MoveLine(l_from, l_to);
        }

        // create and get sample lines

        private SampleLine GetLine(int type, int id)
        {
            // Type codes outside 0 through 9 fall back to 0, so a code of 12 is filed under type
            // 0.
            if (type < 0) type = 0;
            if (type >= 10) type = 0;

            // Lines are looked up by the current CPU and id within the section, so the same id on
            // two CPUs gives two lines; a miss creates and adds a new one.
            SampleLine line = Section((LineType)type).GetLine(m_current_cpu, id);
            if (line == null)
            {
                line = new SampleLine(m_current_cpu, (LineType)type, id);
                Section(type).Add(line);
            }
            return line;
        }

        // move all currently running tasks and isrs to suspended or resumed

        private void InterruptTasks(SampleLine line, SampleType type, double time)
        {
            // Only tasks and ISRs on the current CPU with StartCnt above zero, other than the line
            // just changed, get the sample; LoadFile passes Suspend when a line starts and Resume
            // when it stops.
            foreach (SampleLine tl in Section(LineType.Task))
                if (tl != line && tl.StartCnt > 0 && tl.CPU == m_current_cpu)
                    tl.AddSample(type, time);
            foreach (SampleLine tl in Section(LineType.Isr))
                if (tl != line && tl.StartCnt > 0 && tl.CPU == m_current_cpu)
                    tl.AddSample(type, time);
        }

        ////////////////////////////////////////////////////////////////
        // reload the file

        public void ReloadFile()
        {
            // Clears parsed state before loading again; it needs a FileName from an earlier load,
            // and the value maxima are left as they are.
            m_end_time = 0;
            m_ticks_per_sec = 1.0;
            m_cpus = null;
            InitSections();
            // Empties the descriptor table so DNM names from the previous load are not kept.
            ResetDescr();
            LoadFile(m_file_name);
        }

        ////////////////////////////////////////////////////////////////
        // load a file

        public void LoadFile(string name)
        {
            // Missing and empty files are rejected before any state changes.
            FileInfo fin = new FileInfo(name);
            if (!fin.Exists)
            {
                throw new InvalidOperationException("Time Doctor File does not exist");
            }
            if (fin.Length < 1)
            {
                throw new InvalidOperationException("Time Doctor File is zero length");
            }

            //////////////////////
            // do it
            ////////////////////
            double time = Double.MinValue;
            // The CPU list is not cleared here, so calling LoadFile twice without ReloadFile
            // appends CPUs to the old list.
            m_current_cpu = null;
            m_file_name = name;
            // Assumed missing until an END token clears it.
            m_missing_tdi_end_token = true;
            // collect unrecognized lines for the log file
            List<string> log_lines = new List<string>();
            // Three header entries; the log is written only when parsing adds at least one more.
            log_lines.Add("========");
            log_lines.Add("Date: "+DateTime.Now.ToString());
            
            log_lines.Add("File: "+name);
            string text;
            using (StreamReader sr = new StreamReader(name))
            {
                SampleLine last_base = null;
                SampleLine last_value = null;
                int linecnt = 0;
                while ((text = sr.ReadLine()) != null)
                {
                    
                    // Split() with no arguments cuts at each whitespace character and keeps empty
                    // entries, so fields must be separated by single whitespace characters; a
                    // blank line yields one empty token and is logged as unrecognized.
                    string[] s = text.Trim().Split();
                    linecnt++;
                    // The new CPU inherits the previous CPU's memory clock, or 1.0 for the first
                    // CPU; after this branch the chain runs on and the last branch skips CPU so it
                    // is not logged.
                    if (s[0] == "CPU")
                    {
                        // "CPU string" - gives cpu matching following sample lines
                        m_current_cpu = new SampleCPU(this, s[1], (m_current_cpu == null ? 1.0 : m_current_cpu.MemClocksPerSec));
                        AddCPU(m_current_cpu);
                    }
                    else if (m_current_cpu == null && s[0] != "TIME")
                    {
                        // "CPU" - defaults to no name and empty-or-last-cpu speed specs
                        m_current_cpu = new SampleCPU(this, null, 1.0);
                        AddCPU(m_current_cpu);
                    }

                    if (s[0] == "STA")
                    {
                        // "STA <type> <id> <ticks>" - start (running) state
                        last_base = GetLine(int.Parse(s[1]), int.Parse(s[2]));
                        // Converts ticks to seconds with the current scale: with TIME 1000000, a
                        // tick value of 2500 becomes 0.0025.
                        time = double.Parse(s[3]) / m_ticks_per_sec;
                        last_base.AddSample(SampleType.Start, time);
                        // Starting a task or ISR suspends the other running ones on this CPU, and
                        // stopping it resumes them.
                        if (last_base.Type == LineType.Task || last_base.Type == LineType.Isr)
                            InterruptTasks(last_base, SampleType.Suspend, time);
                    }
                    else if (s[0] == "STO")
                    {
                        // "STO <type> <id> <ticks>" - store (suspend) state
                        last_base = GetLine(int.Parse(s[1]), int.Parse(s[2]));
                        time = double.Parse(s[3]) / m_ticks_per_sec;
                        last_base.AddSample(SampleType.Stop, time);
                        if (last_base.Type == LineType.Task || last_base.Type == LineType.Isr)
                            InterruptTasks(last_base, SampleType.Resume, time);
                    }
                    else if (s[0] == "OCC")
                    {
                        // "OCC <type> <id> <ticks>" - occurrance
                        last_base = GetLine(int.Parse(s[1]), int.Parse(s[2]));
                        time = double.Parse(s[3]) / m_ticks_per_sec;
                        last_base.AddSample(SampleType.Event, time);
                    }
                    else if (s[0] == "TIM")
                    {
                        // "TIM <ticks>" - advance clock
                        time = double.Parse(s[1]) / m_ticks_per_sec;
                    }
                    else if (s[0] == "VAL")
                    {
                        // "VAL <type> <id> <ticks>" - sample value
                        // Ignore commands without a time
                        if (time != Double.MinValue)
                        {
                            // VAL is recorded at the time of the last timed token, not a time of
                            // its own; it sets last_value, so a following DSC still attaches to
                            // the last STA, STO, OCC or NAM line.
                            last_value = GetLine(int.Parse(s[1]), int.Parse(s[2]));
                            last_value.AddSample(SampleType.Event, time, double.Parse(s[3]));
                        }
                    }
                    else if (s[0] == "DSC")
                    {
                        // "DSC <type> <id> <value>" - occurrance description
                        // description
                        if (last_base != null)
                        {
                            // String descriptors keep the raw token, Cycles converts ticks to
                            // seconds, and other types are parsed as numbers; only one token is
                            // read, so values containing spaces are cut short.
                            DescrType did = (DescrType)int.Parse(s[1]);
                            if (did == DescrType.String)
                               last_base.AddDescr(did, int.Parse(s[2]), s[3]);
                            else if (did == DescrType.Cycles)
                                last_base.AddDescr(did, int.Parse(s[2]), double.Parse(s[3]) / m_ticks_per_sec);
                            else
                                last_base.AddDescr(did, int.Parse(s[2]), double.Parse(s[3]));
                        }
                    }
                    else if (s[0] == "DSP")
                    {
                        // "DSP <type> <id> <ticks> <id>, <value>" - occurrance description, with time
                        // timed description
                        if (time != Double.MinValue)
                        {
                            // DSP names its target line explicitly and, like VAL, is ignored until
                            // some timed token has set the time.
                            last_value = GetLine(int.Parse(s[1]), int.Parse(s[2]));
                            DescrType did = (DescrType)int.Parse(s[3]);
                            if (did == DescrType.String)
                                last_value.AddDescr(did, int.Parse(s[4]), s[5]);
                            else if (did == DescrType.Cycles)
                                last_value.AddDescr(did, int.Parse(s[4]), double.Parse(s[5]) / m_ticks_per_sec);
                            else
                                last_value.AddDescr(did, int.Parse(s[4]), double.Parse(s[5]));
                        }
                    }
                    else if (s[0] == "NAM")
                    {
                        // "NAM <type> <id> <name>"
                        last_base = GetLine(int.Parse(s[1]), int.Parse(s[2]));
                        // The name is the single token s[3]; last_base is updated so a following
                        // DSC attaches to this line.
                        last_base.Name = s[3];
                    }
                    else if (s[0] == "DNM")
                    {
                        // "DNM <type> <id> <name>"
                        AddDescrName(int.Parse(s[2]), s[3]);
                    }
                    else if (s[0] == "TIME")
                    {
                        // "TIME n - time scale, 1 cycle = 1/n seconds - so n is 1000000 for microseconds"
                        m_ticks_per_sec = double.Parse(s[s.Length - 1]);
                        // A zero scale becomes 1.0 to avoid dividing by zero; the new scale
                        // affects only lines read after it.
                        if (m_ticks_per_sec == 0)
                            m_ticks_per_sec = 1.0;
                    }
                    else if (s[0] == "SPEED")
                    {
                        // "SPEED n - clock speed for CPU"
                        m_current_cpu.ClocksPerSec = Math.Max(1.0, double.Parse(s[s.Length - 1]));
                    }
                    else if (s[0] == "MEMSPEED")
                    {
                        // "MEMSPEED n - memory clock speed, only second cpu can set this, others just use first value"
                        m_current_cpu.MemClocksPerSec = Math.Max(1.0, double.Parse(s[s.Length - 1]));
                    }
                    else if (s[0] == "END")
                    {
                        // Reading stops at END, so later lines are neither parsed nor logged.
                        m_missing_tdi_end_token=false; //clear error flag
                        break;
                    }
                    else if (s[0] != "CPU")
                    {
                        // The line number is right-aligned in eight characters before the raw
                        // text.
                        log_lines.Add(linecnt.ToString().PadLeft(8)+":  "+text);
                    }
                    
                }
            }

            // More than three entries means at least one unrecognized line was collected.
            if (log_lines.Count >3)
            {
               
                // Entries are appended to a file in the executable's directory; any exception is
                // swallowed, so a log failure does not stop the load.
                string log_file_name=Path.GetDirectoryName(Application.ExecutablePath);
                log_file_name=Path.Combine(log_file_name,"TimeDoctor_log_file.txt");
                try
                {
                    StreamWriter log_file = File.AppendText(log_file_name);
                    foreach (var log_line in log_lines)
                    {
                        log_file.WriteLine(log_line);
                    }
                    log_file.Close();
                }
                catch { }
            }

            //////////////////////////
            // find the earliest time

            double start_time = Double.MaxValue;
            // Finds the earliest start over all lines; with no lines the minimum stays at MaxValue
            // and is replaced by 0.
            foreach (SampleLines lines in m_sections)
                foreach (SampleLine line in lines)
                    start_time = Math.Min(line.StartTime(), start_time);
            if (start_time == Double.MaxValue)
                start_time = 0;

            //////////////////////////////////////////
            // adjust the start time of all cycles

            foreach (SampleLines lines in m_sections)
                foreach (SampleLine line in lines)
                    line.CompensateStartTime(start_time);

            ///////////////////////////////
            // compute the end time

            m_end_time = 0;
            // End time is computed after the shift, so it is measured from the earliest sample.
            foreach (SampleLines lines in m_sections)
                foreach (SampleLine line in lines)
                    m_end_time = Math.Max(line.EndTime(), m_end_time);

            // Calculate receives the end time before the 1.0 floor below is applied.
            foreach (SampleLines lines in m_sections)
                foreach (SampleLine line in lines)
                    line.Calculate(m_end_time);

            // If every sample sits at time 0, the lines were calculated with 0 but EndTime reports
            // 1.0.
            m_end_time = Math.Max(1.0, m_end_time);

            // Maxima combine the earlier value with each line's MaxValue, so they only grow.
            foreach (SampleLine line in Section(LineType.Value))
                MaxValuesSample = Math.Max(MaxValuesSample, line.MaxValue);
            foreach (SampleLine line in Section(LineType.Queue))
                MaxQueuesSample = Math.Max(MaxQueuesSample, line.MaxValue);
            foreach (SampleLine line in Section(LineType.Semaphore))
                MaxSemaphoresSample = Math.Max(MaxSemaphoresSample, line.MaxValue);

        }

        ////////////////////////////////////////////////////////////////
        // manage descriptor names

        public void ResetDescr()
        {
            // Setting the capacity to 0 makes the next AddDescrName allocate new arrays.
            m_did_cnt = 0;
            m_did_max = 0;
        }

        public void AddDescrName(int id, string name)
        {
            // Allocates 10 slots first, then grows by the larger of half the capacity and 10: 10,
            // 20, 30, 45, 67.
            if (m_did_max == 0)
            {
                m_did_cnt = 0;
                m_did_max = 10;
                m_did_names = new string[m_did_max];
                m_did_ids = new int[m_did_max];
            }
            else if (m_did_cnt == m_did_max)
            {
                m_did_max += Math.Max(m_did_max / 2, 10);
                string[] names = new string[m_did_max];
                int[] ids = new int[m_did_max];
                for (int i = 0; i < m_did_cnt; i++)
                {
                    names[i] = m_did_names[i];
                    ids[i] = m_did_ids[i];
                }
                m_did_names = names;
                m_did_ids = ids;
            }
            // Duplicate ids are appended rather than replaced; FindDescrName returns the first
            // match.
            m_did_names[m_did_cnt] = name;
            m_did_ids[m_did_cnt] = id;
            m_did_cnt++;
        }

        public string FindDescrName(int id)
        {
            for (int i = 0; (i < m_did_cnt); i++)
                if (m_did_ids[i] == id) return m_did_names[i];
            // Unknown ids get a placeholder, for example "String(7)" for id 7.
            return String.Format("String({0})", id);
        }

        ////////////////////////////////////////////////////////////////
        // configure sample lines

        public string OrderToString(string old_code)
        {
            // Codes shorter than four characters are replaced by the default flags, which have no
            // delimiter, so every section gets an empty old block.
            if (old_code.Length < 4) old_code = "FTTT";

            string str = "";
            // Layout: four T/F flags, then for each CPU a visibility flag, its name and a 0x01,
            // then 0x03, then one block per section, each ended by 0x03.
            str += (SemaphoresAsQueues ? "T" : "F");
            str += (ProportionalQueues ? "T" : "F");
            str += (ProportionalValues ? "T" : "F");
            str += (AutoHide ? "T" : "F");
            foreach (SampleCPU cpu in m_cpus)
                str += (cpu.Visible ? "T" : "F") + cpu.Name + (char)0x01;
            str += (char)0x03;

            // skip information from old code
            int p1 = old_code.IndexOf((char)0x03, 0);
            // Skips the old header through its first 0x03; without one, every section gets an
            // empty old block.
            if (p1 == -1) p1 = old_code.Length; else p1++;

            // The old blocks are passed to the sections in section order, so each section merges
            // its own earlier settings.
            foreach (SampleLines lines in m_sections)
            {
                int p2 = old_code.IndexOf((char)0x03, p1);
                string block = "";
                if (p2 >= 0)
                {
                    block = old_code.Substring(p1, p2 - p1);
                    p1 = p2 + 1;
                }
                else
                {
                    block = old_code.Substring(p1);
                    p1 = old_code.Length;
                }
                str += lines.OrderToString(block) + (char)0x03;
            }

            return str;
        }

        public void OrderFromString(string code)
        {
            // A code with fewer than three characters leaves all settings unchanged.
            if (code.Length < 3) return;
            SemaphoresAsQueues = (code.Substring(0, 1) == "T");
            ProportionalQueues = (code.Substring(1, 1) == "T");
            ProportionalValues = (code.Substring(2, 1) == "T");
            this.AutoHide = (code.Substring(3, 1) == "T");

            // The CPU block runs from after the four flags to the first 0x03; with no 0x03 only
            // the flags are applied.
            int p1 = 4;
            int p2 = code.IndexOf((char)0x03, p1);
            if (p2 == -1) return;
            string block = code.Substring(p1, p2 - p1);
            p1 = p2 + 1;

            // CPU visibility is restored only when more than one CPU is loaded.
            if (MultiCPU)
                foreach (SampleCPU cpu in m_cpus)
                {
                    // A CPU name is found by substring search, so a name contained in another
                    // CPU's name can match the wrong entry. pp > 0 requires a flag character
                    // before the name, so a match at position 0 is skipped. An unnamed CPU has
                    // no entry and keeps its visibility.
                    int pp = (cpu.Name == null ? -1 : block.IndexOf(cpu.Name));
                    if (pp > 0)
                        cpu.Visible = (block.Substring(pp - 1, 1) == "T");
                }

            // Blocks are read in the order OrderToString wrote them, so adding or reordering
            // sections moves settings to other sections; a missing block leaves a section the rest
            // of the string or an empty one.
            foreach (SampleLines lines in m_sections)
            {
                p2 = code.IndexOf((char)0x03, p1);
                if (p2 >= 0)
                {
                    block = code.Substring(p1, p2 - p1);
                    p1 = p2 + 1;
                }
                else
                {
                    block = code.Substring(p1);
                    p1 = code.Length;
                }
                lines.OrderFromString(block);
            }
        }


    }
}
