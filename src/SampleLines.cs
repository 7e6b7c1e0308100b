using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace TimeDoctorII
{
    // One section of sample lines, such as the tasks, kept in display order.

    public class SampleLines : IEnumerable
    {
        private SampleFile m_file;
        private string m_name;
        private List<SampleLine> m_lines = new List<SampleLine>();
        public bool Collapsed = false;
        public Brush BrushDark;
        public Brush BrushLight;
        public Pen PenDark;

        // Nothing reads a section's type or light pen, so they are not kept.
        public SampleLines(SampleFile file, LineType type, string name, Brush brush_dark, Brush brush_light, Pen pen_dark, Pen pen_light)
        {
            m_file = file;
            m_name = name;
            BrushDark = brush_dark;
            BrushLight = brush_light;
            PenDark = pen_dark;
        }

        public SampleFile File
        {
            get { return m_file; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public int Count
        {
            get { return m_lines.Count; }
        }

        public SampleLine this[int index]
        {
            get { return m_lines[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_lines.GetEnumerator();
        }

        public SampleLine GetLine(SampleCPU cpu, int id)
        {
            foreach (SampleLine line in m_lines)
                if (line.CPU == cpu && line.ID == id)
                    return line;
            return null;
        }

        public void Add(SampleLine line)
        {
            line.Section = this;
            line.Index = m_lines.Count;
            m_lines.Add(line);
        }

        // l_from takes l_to's place, and the lines between move up or down by one.
        public void MoveLine(SampleLine l_from, SampleLine l_to)
        {
            int to = m_lines.IndexOf(l_to);
            m_lines.Remove(l_from);
            m_lines.Insert(to, l_from);
            Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < m_lines.Count; i++)
                m_lines[i].Index = i;
        }

        ////////////////////////////////////////////////////////////////
        // layout: the Collapsed flag, then per line its visibility flag, the CPU name, 0x02, the
        // line name and 0x01, in display order

        private static string Key(SampleLine line)
        {
            return line.CPU.Name + (char)0x02 + line.Name;
        }

        private SampleLine FindKey(string key)
        {
            foreach (SampleLine line in m_lines)
                if (Key(line) == key)
                    return line;
            return null;
        }

        public string OrderToString(string old_code)
        {
            string str = (Collapsed ? "T" : "F");
            foreach (SampleLine line in m_lines)
                str += (line.SelfVisible ? "T" : "F") + Key(line) + (char)0x01;
            // entries of lines that this file lacks are kept for the next file that has them
            if (old_code.Length > 1)
                foreach (string entry in old_code.Substring(1).Split((char)0x01))
                    if (entry.Length > 1 && FindKey(entry.Substring(1)) == null)
                        str += entry + (char)0x01;
            return str;
        }

        public void OrderFromString(string code)
        {
            if (code.Length < 1) return;
            Collapsed = (code.Substring(0, 1) == "T");
            List<SampleLine> order = new List<SampleLine>();
            foreach (string entry in code.Substring(1).Split((char)0x01))
            {
                SampleLine line = (entry.Length > 1 ? FindKey(entry.Substring(1)) : null);
                if (line == null || order.Contains(line))
                    continue;
                line.Visible = (entry.Substring(0, 1) == "T");
                order.Add(line);
            }
            // lines that the code does not name keep their order after the named ones
            foreach (SampleLine line in m_lines)
                if (!order.Contains(line))
                    order.Add(line);
            m_lines = order;
            Renumber();
        }
    }
}
