/*
 * Accumulates, for one counter sample line, the counter growth over the pieces of a task's runs
 * and turns it into per-run statistics. Init places a cursor at a start time and clears the sums.
 * Calculate is called with increasing ranges and adds prorated growth. Consolidate closes a run by
 * folding the per-run sums into min, max, average and total, then resets them. The cursor only
 * moves forward.
 */
using System;

namespace TimeDoctorII {
public class StatisticsCounter {

SampleFile m_file;
SampleLine m_line;
int        m_index;
public double m_min;
public double m_max;
public double m_avg;
public double m_ttl;
public double m_perc_min;
public double m_perc_max;
public double m_perc_avg;
public double m_perc_ttl;
public double m_dv;
public double m_dt;
public double m_wdv;
public double m_wdt;
public int    m_n;

public StatisticsCounter(SampleFile file, SampleLine line) { m_file = file; m_line = line; m_index = 0; }

public bool IsCycles { get {	return m_line.Type == LineType.Cycles || m_line.Type == LineType.MemCycles; } }
public SampleLine Line  { get { return m_line;	 } }
public string Name	{ get { return m_line.Name;  } }
public double Min	{ get { return m_min == double.MaxValue ? 0 : m_min; } }
public double Max	{ get { return m_max;  } }
public double Ttl	{ get { return m_ttl;  } }
public double Avg	{ get { return m_n    == 0 ? 0 : m_avg  / m_n;		} }
public double PercMin	{ get { return m_perc_min == double.MaxValue ? 0 : m_perc_min; } }
public double PercMax	{ get { return m_perc_max;  } }
public double PercAvg   { get { return m_n    == 0 ? 0 : m_perc_avg  / m_n;		} }
public double PercTtl	{ get { return m_perc_ttl;  } }

public void Init(double time) {
	m_index = m_line.BinarySearch(time);
	m_min = double.MaxValue;
	m_max = 0;
	m_avg = 0;
	m_ttl = 0;
	m_perc_min = double.MaxValue;
	m_perc_max = 0;
	m_perc_avg = 0;
	m_perc_ttl = 0;
	m_dv = 0;
	m_dt = 0;
	m_wdv = 0;
	m_wdt = 0;
	m_n = 0;
}

public void Calculate(double t_from, double t_to, double w_from, double w_to) {
	for (;m_index < m_line.Count - 1;m_index++) {
		double s_from = m_line.Sample(m_index).time;
		double s_to   = m_line.Sample(m_index + 1).time;
		if (t_from >= s_to) continue;
		if (s_from >= t_to) break;
		double v1	= m_line.Sample(m_index + 1).val - m_line.Sample(m_index).val;
		// t1 is the overlap of sample interval [s_from, s_to] with [t_from, t_to]. Example:
		// samples at 10 and 20 with a range from 15 to 30 give min(20, 30) - max(10, 15) = 5.
		double t1	= Math.Min(s_to, t_to) - Math.Max(s_from, t_from);
		// When the range covers only part of the interval, the growth is prorated by time: a rise
		// of 100 over samples 10..20 with range 15..30 counts 100 * 5 / 10 = 50.
		if (s_to != s_from && (t_from != s_from || t_to != s_to))
			v1 *= (t1 / (s_to - s_from));
		double t2	= Math.Max(0,Math.Min(s_to, w_to) - Math.Max(s_from, w_from));
		double v2    = t1 == 0 ? v1 : v1 * (t2 / t1);
		m_dt  += (t1);
		m_dv  += (v1);
		m_wdt  += (t2);
		m_wdv  += (v2);
		// Leaving here without advancing m_index keeps the interval that straddles t_to for the
		// next call's range.
		if (s_to > t_to) break;
	}
}

public double Consolidate() {
	double n = m_line.Type == LineType.MemCycles ? m_line.CPU.MemClocksPerSec : m_line.CPU.ClocksPerSec;
	m_min		= Math.Min(m_min, m_dv);
	m_max		= Math.Max(m_max, m_dv);
	m_avg		+= m_dv;
	m_ttl		+= m_wdv;
	// Growth per second of overlap divided by the clock rate: 500 cycles over 0.001 s at 1,000,000
	// clocks per second gives 500 / 1000 = 0.5.
	double v1	= m_dt == 0 ? 0 : m_dv / (n * m_dt);
	double v2	= m_wdt == 0 ? 0 : m_wdv / (n * m_wdt);
	m_perc_min	 = Math.Min(m_perc_min, v1);
	m_perc_max	 = Math.Max(m_perc_max, v1);
	m_perc_avg	+= v1;
	m_perc_ttl   += v2;
	double exec = m_dv;
	m_dv = 0;
	m_dt = 0;
	m_wdv = 0;
	m_wdt = 0;
	m_n++;
	return exec;
}
} // class

} // namespace
