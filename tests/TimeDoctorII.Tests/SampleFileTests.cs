/*
 * Loads traces through Traces and checks SampleFile's parsing and pairing: which section each line
 * lands in, names and times measured from the first timestamp, the speeds string, the pairing
 * values of tasks, queues, semaphores and counters, and the errors and log entries for missing
 * files, empty files and unknown lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TimeDoctorII.Tests
{
    public class SampleFileTests
    {
        /// <summary>
        /// 2^32, what a wrapped 32-bit counter gains back and the multiplier of a queue sample's
        /// depth.
        /// </summary>
        const double Wrap = (double)UInt32.MaxValue + 1;

        /// <summary>
        /// One line of each section on CPU core0, timestamps from 1000; Cyc falls from 4294967280
        /// to 16.
        /// </summary>
        static SampleFile LoadAllKinds()
        {
            return Traces.Load(
                "TIME 1000", "CPU core0", "SPEED 1000000",
                "NAM 0 1 Main", "NAM 1 1 Timer", "NAM 3 1 Queue1", "NAM 2 1 Sem1", "NAM 6 2 Cyc",
                "STA 0 1 1000", "STA 1 1 1002", "STO 1 1 1003", "STO 0 1 1005",
                "STA 3 1 1001", "STA 3 1 1002", "STO 3 1 1004",
                "STA 2 1 1001", "STA 2 1 1002", "STO 2 1 1003", "STO 2 1 1004", "STO 2 1 1006",
                "OCC 4 5 1004",
                "TIM 1001", "VAL 6 2 4294967280", "TIM 1006", "VAL 6 2 16",
                "END");
        }

        [Fact]
        public void LinesLandInTheirSectionsWithNamesAndTimesFromZero()
        {
            SampleFile file = LoadAllKinds();

            Assert.False(file.tdi_file_missing_end_token());
            Assert.Equal("Main", file.Section(LineType.Task)[0].Name);
            Assert.Equal("Timer", file.Section(LineType.Isr)[0].Name);
            Assert.Equal("Event 0x5", file.Section(LineType.Event)[0].Name);
            SampleLine cycles = file.Section(LineType.Value)[0];
            Assert.Equal(LineType.Cycles, cycles.Type);
            Assert.Equal("Cyc", cycles.Name);
            // The first timestamp, 1000, becomes time 0, so the queue's first send at 1001 is 1
            // ms.
            Assert.Equal(0.0, file.Section(LineType.Task)[0].Sample(0).time, 9);
            Assert.Equal(0.001, file.Section(LineType.Queue)[0].Sample(0).time, 9);
            // With SPEED 1000000 and no MEMSPEED line the string reads 1/0MHz.
            Assert.Equal("1/0MHz", file.GetSpeedsString());
        }

        [Fact]
        public void ACpuKeepsTheMemorySpeedBeforeItUntilItSetsItsOwn()
        {
            string[] first = { "CPU a", "SPEED 200000000", "MEMSPEED 100000000", "STA 0 1 1" };
            string[] second = { "CPU b", "SPEED 300000000", "STA 0 1 2" };
            // CPU b has no MEMSPEED, so it shares a's 100 MHz and the CPU speeds are joined by a
            // colon over it.
            Assert.Equal("200:300/100MHz", Traces.Load(first.Concat(second).ToArray()).GetSpeedsString());
            // A MEMSPEED after CPU b gives each CPU its own pair.
            Assert.Equal("200/100 300/150MHz", Traces.Load(first.Concat(second).Concat(new[] { "MEMSPEED 150000000" }).ToArray()).GetSpeedsString());
        }

        [Fact]
        public void CalculatePairsRunsQueuesSemaphoresAndCounters()
        {
            SampleFile file = LoadAllKinds();

            // the interrupt suspends the running task, and its end resumes it
            SampleLine task = file.Section(LineType.Task)[0];
            Assert.Equal(new[] { SampleType.Start, SampleType.Suspend, SampleType.Resume, SampleType.Stop, SampleType.End },
                new[] { task.Sample(0).type, task.Sample(1).type, task.Sample(2).type, task.Sample(3).type, task.Sample(4).type });
            Assert.Equal(0.002, task.Sample(1).time, 9);
            // Each opener's val is its closer's index: Start at 0 pairs with Stop at 3, Suspend at
            // 1 with Resume at 2.
            Assert.Equal(3, task.Sample(0).val);
            Assert.Equal(2, task.Sample(1).val);
            // MaxDuration counts the whole 1000 to 1005 span, the interrupt's 1 ms included.
            Assert.Equal(0.005, task.MaxDuration, 9);

            // each receive takes the oldest send: depth * 2^32 + the other end's index
            SampleLine queue = file.Section(LineType.Queue)[0];
            // Sends at indexes 0 and 1, a receive at 2: the first send pairs with it, the second
            // has none and so 0 in its index part, and one message is left.
            Assert.Equal(1 * Wrap + 2, queue.Sample(0).val);
            Assert.Equal(2 * Wrap, queue.Sample(1).val);
            Assert.Equal(1 * Wrap + 0, queue.Sample(2).val);

            SampleLine semaphore = file.Section(LineType.Semaphore)[0];
            // Two STA lines raise the count and three STO lines lower it; the third leaves it at
            // 0.
            Assert.Equal(new double[] { 1, 2, 1, 0, 0 },
                new[] { semaphore.Sample(0).val, semaphore.Sample(1).val, semaphore.Sample(2).val, semaphore.Sample(3).val, semaphore.Sample(4).val });
            Assert.Equal(2, semaphore.MaxValue);

            // a counter that falls has wrapped at 32 bits
            SampleLine cycles = file.Section(LineType.Value)[0];
            // The fall from 4294967280 to 16 adds 2^32, making the rise 32.
            Assert.Equal(16 + Wrap, cycles.Sample(1).val);
            // a span that ends after the last sample stops at it
            double dt, dv;
            cycles.GetCounterDifference(0.002, 0.01, out dt, out dv);
            // 0.005 is 0.006 less 0.001, the two counter samples' times; 32 is 16 + 2^32 less
            // 4294967280.
            Assert.Equal(0.005, dt, 9);
            Assert.Equal(32, dv);
        }

        [Fact]
        public void LoadErrorsAndUnknownLines()
        {
            Assert.Throws<InvalidOperationException>(() => new SampleFile().LoadFile(Path.Combine(Path.GetTempPath(), "no-such-trace.tdi")));
            Assert.Throws<InvalidOperationException>(() => new SampleFile().LoadFile(Traces.Write()));

            // A trace without END still loads, with the missing END flagged.
            Assert.True(Traces.Load("TIME 1000", "STA 0 1 5").tdi_file_missing_end_token());

            // A fresh mark each run keeps lines that earlier runs left in the log from satisfying
            // the asserts.
            string mark = "BOGUS" + Guid.NewGuid().ToString("N");
            Traces.Load("CPU " + mark, "STA 0 1 5", mark + " 1 2", "END");
            // The unknown line is logged beside the executable; the known CPU line is not.
            string log = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "TimeDoctor_log_file.txt");
            Assert.Contains(mark + " 1 2", File.ReadAllText(log));
            Assert.DoesNotContain("CPU " + mark, File.ReadAllText(log));
        }
    }
}
