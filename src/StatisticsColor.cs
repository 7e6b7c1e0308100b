namespace TimeDoctorII {
// The figures of one colour's runs, copied from StatisticsTask after its pass for that colour.
public class StatisticsColor {

public int    Color;
public int    N;
public double InclTtl;
public double InclAvg;
public double InclMin;
public double InclMax;
public double ExclTtl;
public double ExclAvg;
public double ExclMin;
public double ExclMax;
public int    IntTtl;
public int    IntAvg;
public int    IntMin;
public int    IntMax;
public double IntTTtl;
public double IntTAvg;
public double IntTMin;
public double IntTMax;
public StatisticsCounter[] Counters;

} // class

} // namespace
