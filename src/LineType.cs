namespace TimeDoctorII
{
    // The kind of a sample line. The numbers are the type codes that trace lines carry.

    public enum LineType
    {
        Task = 0,
        Isr = 1,
        Semaphore = 2,
        Queue = 3,
        Event = 4,
        Value = 5,
        Cycles = 6,
        Agent = 7,
        Note = 8,
        MemCycles = 9
    }
}
