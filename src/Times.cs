using System;

namespace TimeDoctorII
{
    public class Times
    {
        private static string[] m_units = { "s", "ms", "us", "ns" };
        private static double[] m_scales = { 1.0, 0.001, 0.000001, 0.000000001 };

        public static string Time2String(double seconds)
        {
            return Time2String(seconds, seconds);
        }

        // The unit is the largest of s, ms, us and ns that unit reaches, so 0.001 gives ms; a zero
        // unit gives s.
        public static string Time2String(double seconds, double unit)
        {
            int i = 0;
            unit = Math.Abs(unit);
            while (i < m_units.Length - 1 && unit != 0 && unit < m_scales[i])
                i++;
            return String.Format("{0:0.###}", seconds / m_scales[i]) + m_units[i];
        }
    }
}
