namespace TimeDoctorII
{
    // A struct, since SampleLine changes the elements of its arrays in place.

    public struct Sample
    {
        public SampleType type;
        public double time;
        public double val;
    }
}
