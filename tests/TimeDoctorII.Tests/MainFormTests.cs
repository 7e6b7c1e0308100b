/*
 * Checks the main window and the SampleFile calls behind it. Loading a trace shows its file name
 * in the title and paints its runs. A layout string carries line order, visibility, collapsed
 * sections, hidden CPUs and view options from one loaded file to another, and keeps entries for
 * lines a file lacks. DescrString returns the description texts of the run or note found at a
 * time.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace TimeDoctorII.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void MainWindowLoadsATraceAndDrawsItsLines()
        {
            // Worker runs from 0 to 1500 ms in colour 0.
            string name = Traces.Write("TIME 1000", "CPU c", "NAM 0 1 Worker", "STA 0 1 0", "DSC 3 0 0", "STO 0 1 1500", "END");
            using (MainForm form = new MainForm())
            {
                form.LoadTrace(name);
                form.Show();
                // DoEvents lets the shown form handle its pending messages before the title and
                // paint are checked.
                Application.DoEvents();
                Assert.Contains(System.IO.Path.GetFileName(name), form.Text);

                // the view paints the run in its colour 0, red
                PictureBox view = Traces.Find<PictureBox>(form);
                bool red = false;
                using (Bitmap bmp = Traces.Paint(view, view.ClientRectangle))
                {
                    for (int x = 0; x < bmp.Width && !red; x++)
                        for (int y = 0; y < bmp.Height && !red; y++)
                            red = bmp.GetPixel(x, y).ToArgb() == Color.Red.ToArgb();
                }
                Assert.True(red);
                form.Close();
            }
        }

        /// <summary>
        /// CPU a has tasks T1 to T3 running back to back; CPU b has one interrupt, I1.
        /// </summary>
        static readonly string[] Trace = {
            "TIME 1000", "CPU a", "NAM 0 1 T1", "NAM 0 2 T2", "NAM 0 3 T3",
            "STA 0 1 0", "STO 0 1 1", "STA 0 2 2", "STO 0 2 3", "STA 0 3 4", "STO 0 3 5",
            "CPU b", "NAM 1 1 I1", "STA 1 1 1", "STO 1 1 2", "END" };

        static string[] Names(SampleLines lines)
        {
            string[] names = new string[lines.Count];
            for (int i = 0; i < lines.Count; i++)
                names[i] = lines[i].Name;
            return names;
        }

        [Fact]
        public void LayoutStringRestoresOrderVisibilityAndOptions()
        {
            SampleFile file = Traces.Load(Trace);
            // Every line starts visible, so only the changes below differ from a fresh load.
            file.SetAllVisible();
            SampleLines tasks = file.Section(LineType.Task);
            // T3 takes T1's place, giving T3, T1, T2, so tasks[1] below is T1.
            file.MoveLine(tasks[2], tasks[0]);
            tasks[1].Visible = false;
            file.Section(LineType.Isr).Collapsed = true;
            file.CPU(1).Visible = false;
            file.ProportionalValues = true;
            file.SemaphoresAsQueues = true;
            file.AutoHide = false;
            // An empty old code has no entries to carry over.
            string code = file.OrderToString("");

            SampleFile again = Traces.Load(Trace);
            again.SetAllVisible();
            again.OrderFromString(code);
            Assert.Equal(new[] { "T3", "T1", "T2" }, Names(again.Section(LineType.Task)));
            Assert.False(again.Section(LineType.Task)[1].SelfVisible);
            Assert.True(again.Section(LineType.Task)[2].SelfVisible);
            Assert.True(again.Section(LineType.Isr).Collapsed);
            Assert.False(again.CPU(1).Visible);
            Assert.True(again.ProportionalValues && again.SemaphoresAsQueues);
            // ProportionalQueues is never set, so it must come back false, not follow the other
            // options.
            Assert.False(again.ProportionalQueues || again.AutoHide);

            // a file without T1 keeps its entry for the next file that has it
            SampleFile without = Traces.Load(System.Array.FindAll(Trace, l => !l.EndsWith("T1") && !l.StartsWith("STA 0 1") && !l.StartsWith("STO 0 1")));
            // The filter drops T1's NAM line and every STA and STO of task 1 on CPU a, leaving T2
            // and T3.
            without.SetAllVisible();
            without.OrderFromString(code);
            // T1's entry is not found in this file, so it is appended after the T3 and T2 entries.
            string kept = without.OrderToString(code);
            SampleFile third = Traces.Load(Trace);
            third.SetAllVisible();
            // Read into a file that has T1, the carried entry puts T1 last and hidden.
            third.OrderFromString(kept);
            Assert.Equal(new[] { "T3", "T2", "T1" }, Names(third.Section(LineType.Task)));
            Assert.False(third.Section(LineType.Task)[2].SelfVisible);

            // a line before the first CPU line makes an unnamed CPU, which has no entry to restore
            string[] early = { "TIME 1000", "STA 0 1 0", "STO 0 1 100", "CPU A", "STA 0 2 200", "STO 0 2 500", "END" };
            // The two lines before CPU A go to CPU 0, so CPU A is CPU(1).
            SampleFile boot = Traces.Load(early);
            boot.SetAllVisible();
            boot.CPU(1).Visible = false;
            SampleFile bootAgain = Traces.Load(early);
            bootAgain.SetAllVisible();
            bootAgain.OrderFromString(boot.OrderToString(""));
            // CPU 0 keeps what SetAllVisible gave it, while CPU A's hidden state comes back.
            Assert.True(bootAgain.CPU(0).Visible);
            Assert.False(bootAgain.CPU(1).Visible);
        }

        [Fact]
        public void DescrStringTakesTheRunOrNoteUnderThePointer()
        {
            // DNM supplies the Msg label; each DSC text goes with the sample just before it, run
            // starts and stops as well as the notes at 5 and 25 ms.
            SampleFile file = Traces.Load("TIME 1000", "CPU c", "DNM 0 1 Msg",
                "STA 0 1 0", "DSC 0 1 first_start", "STO 0 1 10", "DSC 0 1 first_stop",
                "STA 0 1 20", "DSC 0 1 second_start", "STO 0 1 30", "DSC 0 1 second_stop",
                "OCC 8 1 5", "DSC 0 1 note_one", "OCC 8 1 25", "DSC 0 1 note_two", "NAM 0 2 Idle", "END");

            SampleLine task = file.Section(LineType.Task)[0];
            // 0.021 s falls in the run from 20 to 30 ms, and both its start and stop texts appear,
            // each on a new line.
            Assert.Equal("\nMsg= second_start\nMsg= second_stop", task.DescrString(task.BinarySearch(0.021)));

            SampleLine note = file.Section(LineType.Note)[0];
            // 0.026 s follows the note at 25 ms, so its text is returned and the one at 5 ms is
            // not.
            Assert.Equal("\nMsg= note_two", note.DescrString(note.BinarySearch(0.026)));

            // a task that never ran has only its End sample, which holds no closer's index
            SampleLine idle = file.Section(LineType.Task)[1];
            Assert.Equal("", idle.DescrString(idle.BinarySearch(0.005)));
        }
    }
}
