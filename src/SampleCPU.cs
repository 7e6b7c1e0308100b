namespace TimeDoctorII
{
    // One processor of a trace. Its lines hold it; its speeds scale cycle counts to time.

    public class SampleCPU
    {
        private SampleFile m_file;
        private string m_name;
        private double m_mem_clocks_per_sec;
        private bool m_single_mem_speed = true;
        public int ID = 0;
        public bool Visible = true;
        public double ClocksPerSec = 1.0;

        public SampleCPU(SampleFile file, string name, double mem_clocks_per_sec)
        {
            m_file = file;
            m_name = name;
            m_mem_clocks_per_sec = mem_clocks_per_sec;
        }

        public SampleFile SampleFile
        {
            get { return m_file; }
        }

        public string Name
        {
            get { return m_name; }
        }

        // The memory speed handed down from the CPU before stays until a MEMSPEED line sets one.
        public double MemClocksPerSec
        {
            get { return m_mem_clocks_per_sec; }
            set { m_mem_clocks_per_sec = value; m_single_mem_speed = false; }
        }

        public bool SingleMemSpeed
        {
            get { return m_single_mem_speed; }
        }
    }
}
