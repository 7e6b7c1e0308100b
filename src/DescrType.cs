namespace TimeDoctorII
{
    // The codes of DSC and DSP lines.

    public enum DescrType
    {
        String = 0,
        Number = 1,
        Cycles = 2,
        Color = 3
    }
}
