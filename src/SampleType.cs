/*
 * Kinds of sample a line holds; a task's line ends with End.
 */
namespace TimeDoctorII
{
    public enum SampleType
    {
        Start,
        Stop,
        Suspend,
        Resume,
        Event,
        End
    }
}
