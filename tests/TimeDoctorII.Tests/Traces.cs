using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The forms share Mono's one X connection, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TimeDoctorII.Tests
{
    // Writes a trace to a temporary file and loads it as the program does.
    public static class Traces
    {
        public static string Write(params string[] lines)
        {
            string name = Path.GetTempFileName();
            File.WriteAllLines(name, lines);
            return name;
        }

        public static SampleFile Load(params string[] lines)
        {
            SampleFile file = new SampleFile();
            file.LoadFile(Write(lines));
            return file;
        }

        // Paints a control into a bitmap as a repaint of clip would.
        public static Bitmap Paint(Control control, Rectangle clip)
        {
            Bitmap bmp = new Bitmap(control.Width, control.Height);
            using (Graphics g = Graphics.FromImage(bmp))
                typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(control, new object[] { new PaintEventArgs(g, clip) });
            return bmp;
        }

        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T)
                    return (T)c;
                T found = Find<T>(c);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
