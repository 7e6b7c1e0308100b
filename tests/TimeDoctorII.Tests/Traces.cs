using System.IO;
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
