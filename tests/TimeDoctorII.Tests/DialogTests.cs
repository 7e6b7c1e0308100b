/*
 * Drives the LongestShortest, StatsTask and LineList dialogs over small traces loaded through
 * Traces. With TIME 1000 each timestamp is a millisecond, so grid cells read in ms. The tests read
 * cells by row and column, and the model's flags after a button click, so they pin down each
 * dialog's layout as well as its figures.
 */
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace TimeDoctorII.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Hands a fresh dialog a file and one of its lines, then returns the first GridView found
        /// depth first among its controls; the dialog is not shown.
        /// </summary>
        static GridView Longest(SampleFile file, SampleLine line)
        {
            LongestShortest dialog = new LongestShortest();
            dialog.SampleFile = file;
            dialog.SampleLine = line;
            return Traces.Find<GridView>(dialog);
        }

        [Fact]
        public void LongestShortestListsATasksRunsInOrder()
        {
            // Runs of 3, 1 and 2 ms start at 0, 10 and 20 ms.
            SampleFile file = Traces.Load("TIME 1000", "CPU c",
                "STA 0 1 0", "STO 0 1 3", "STA 0 1 10", "STO 0 1 11", "STA 0 1 20", "STO 0 1 22", "END");
            GridView grid = Longest(file, file.Section(LineType.Task)[0]);

            // Columns 0 and 1 list shortest first (1 ms at 10, then 2 ms at 20), and columns 2 and
            // 3 longest first (3 ms at 0, then 2 ms at 20).
            Assert.Equal(new[] { "10ms", "1ms", "0ms", "3ms" }, new[] { grid.Cell(2, 0).Text, grid.Cell(2, 1).Text, grid.Cell(2, 2).Text, grid.Cell(2, 3).Text });
            Assert.Equal(new[] { "20ms", "2ms", "20ms", "2ms" }, new[] { grid.Cell(3, 0).Text, grid.Cell(3, 1).Text, grid.Cell(3, 2).Text, grid.Cell(3, 3).Text });
        }

        [Fact]
        public void LongestShortestPairsAQueuesSendsAndReceives()
        {
            // Sends at 0 and 2 ms, receives at 3 and 9 ms; each receive takes the oldest send, so
            // the pairs wait 3 and 7 ms.
            SampleFile file = Traces.Load("TIME 1000", "CPU c", "STA 3 1 0", "STA 3 1 2", "STO 3 1 3", "STO 3 1 9", "END");
            GridView grid = Longest(file, file.Section(LineType.Queue)[0]);

            // Row 2 holds the shortest wait in columns 0 to 2 and the longest in 3 to 5, each as
            // send time, receive time and wait.
            Assert.Equal(new[] { "0ms", "3ms", "3ms", "2ms", "9ms", "7ms" },
                new[] { grid.Cell(2, 0).Text, grid.Cell(2, 1).Text, grid.Cell(2, 2).Text, grid.Cell(2, 3).Text, grid.Cell(2, 4).Text, grid.Cell(2, 5).Text });
        }

        [Fact]
        public void StatisticsFillRunsLoadAndAColumnBlockForEachColour()
        {
            // Work runs 0-10 ms with an interrupt from 2 to 3 ms, then 20-25 ms in colour 1, then
            // 30-40 ms; Cyc climbs 40000 over 40 ms.
            SampleFile file = Traces.Load("TIME 1000", "CPU c", "SPEED 1000000", "NAM 0 1 Work", "NAM 6 2 Cyc",
                "TIM 0", "VAL 6 2 0",
                "STA 0 1 0", "DSC 3 0 0", "STA 1 1 2", "STO 1 1 3", "STO 0 1 10",
                "STA 0 1 20", "DSC 3 0 1", "STO 0 1 25",
                "STA 0 1 30", "DSC 3 0 0", "STO 0 1 40",
                "TIM 40", "VAL 6 2 40000", "END");
            SampleLine work = file.Section(LineType.Task)[0];

            // with no run in the window, the colour range is 0 to 0 and the calculation returns
            Task calc = Task.Run(() => new StatisticsTask(file, work).Calculate(0.5, 0.6, 0, double.MaxValue, true, null, false));
            // The wait bounds the call to ten seconds, so a calculation that does not return fails
            // here instead of hanging the run.
            Assert.True(calc.Wait(10000));

            using (StatsTask stats = new StatsTask())
            {
                stats.SampleFile = file;
                stats.SampleLine = work;
                stats.MinTime = 0;
                stats.MaxTime = 0.05;
                stats.MinDuration = 0;
                stats.MaxDuration = work.MaxDuration;
                stats.ConstrainTask = false;
                stats.Show();
                GridView grid = Traces.Find<GridView>(stats);

                Assert.StartsWith("Number of executions: 3 of 3", grid.Cell(0, 0).Text);
                // The runs fill 10 + 5 + 10 = 25 ms of the 50 ms window.
                Assert.Equal("50%", grid.Cell(2, 2).Text);
                // Colour blocks are four columns wide, colour 0 from column 6 and colour 1 from
                // column 10.
                Assert.StartsWith("Color(0): 2 of 3", grid.Cell(0, 6).Text);
                Assert.StartsWith("Color(1): 1 of 3", grid.Cell(0, 10).Text);
                // each colour's rows line up with the main column's: interrupt time, then counters
                Assert.Equal("1ms", grid.Cell(7, 2).Text);
                Assert.Equal("1ms", grid.Cell(7, 6).Text);
                Assert.Equal("Cyc", grid.Cell(9, 0).Text);
                Assert.NotEqual("", grid.Cell(9, 6).Text);
                // Cyc rises one count a microsecond, matching SPEED 1000000.
                Assert.Equal("100%", grid.Cell(11, 6).Text);
                // Copy Data: a run a line, with its counter's growth while it ran, less the interrupt
                Assert.StartsWith("\"Start\",\"Stop\",\"Incl\",\"Excl\",\"Color\",\"Cyc\"\n0,0.01,0.01,0.009,0,9000\n", stats.RecalculateFullData());

                // a repaint of part of the duration slider still marks the run lengths inside it
                DurationSlider slider = (DurationSlider)stats.Controls.Find("durationSlider1", true)[0];
                // tick is the first column whose pixel on row 12 is DarkBlue in a full paint;
                // First throws if there is none.
                int tick;
                using (Bitmap full = Traces.Paint(slider, slider.ClientRectangle))
                    tick = Enumerable.Range(0, full.Width).First(x => full.GetPixel(x, 12).ToArgb() == Color.DarkBlue.ToArgb());
                // Only columns tick - 1 to tick + 1 are in the clip, so the mark must come from
                // the clipped repaint alone.
                using (Bitmap part = Traces.Paint(slider, new Rectangle(tick - 1, 0, 3, slider.Height)))
                    Assert.Equal(Color.DarkBlue.ToArgb(), part.GetPixel(tick, 12).ToArgb());

                // MaxTime goes first so the window never has its minimum, 0.5, above its maximum,
                // the old 0.05.
                stats.MaxTime = 0.6;
                stats.MinTime = 0.5;
                Assert.StartsWith("Number of executions: 0 of 0", grid.Cell(0, 0).Text);
                stats.Close();
            }
        }

        [Fact]
        public void TickingInAddRowsSetsTheModel()
        {
            // STA 1 1 lines land in the interrupt section, so the tree has a task node and an
            // interrupt node.
            SampleFile file = Traces.Load("TIME 1000", "CPU c", "NAM 0 1 T1", "NAM 0 2 T2",
                "STA 0 1 0", "STO 0 1 1", "STA 0 2 2", "STO 0 2 3", "STA 1 1 4", "STO 1 1 5", "END");
            LineList list = new LineList();
            // Once the dialog shows, the handler ticks T2 under the task node, unticks the
            // interrupt node and presses the first button found.
            list.Shown += (sender, e) =>
            {
                TreeView tree = Traces.Find<TreeView>(list);
                tree.Nodes[0].Nodes[1].Checked = true;
                tree.Nodes[1].Checked = false;
                Traces.Find<Button>(list).PerformClick();
            };
            list.DoIt(file, file.Section(LineType.Task));

            // T1, which the handler never ticks, ends hidden; the unticked interrupt node
            // collapses its section.
            Assert.False(file.Section(LineType.Task)[0].SelfVisible);
            Assert.True(file.Section(LineType.Task)[1].SelfVisible);
            Assert.True(file.Section(LineType.Isr).Collapsed);
        }
    }
}
