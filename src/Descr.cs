namespace TimeDoctorII
{
    public struct Descr
    {
        public double time;
        public DescrType type;
        public int id;
        public string descr;
        public double val;
    }
}
