namespace TimeDoctorII
{
    public enum GridBorder
    {
        None,
        Left,
        Top,
        Bottom
    }
}
