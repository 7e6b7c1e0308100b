/*
 * Computes timing statistics for one task line whose samples pair each Start with a Stop, with
 * Suspend/Resume pairs between them. A Start's value is the index of its Stop, a Stop's value is
 * the run's colour, and a Suspend's value is the index of its Resume. CalculateSingleColor walks
 * the runs overlapping a range and filters them by duration and colour. It sums inclusive,
 * exclusive and suspension figures and drives one StatisticsCounter per value line through Init,
 * Calculate and Consolidate, optionally emitting CSV rows. Calculate repeats this per colour and
 * snapshots each result.
 */
using System;

namespace TimeDoctorII {
public class StatisticsTask {

SampleFile    m_file;
SampleLine    m_line;
StatisticsCounter[] m_counters;
int           m_cnt;
StatisticsColor[] m_color_stats;
int           m_color_cnt;
double        m_from;
double        m_to;
int           m_n;
int           m_tn;
double        m_incl_ttl;
double        m_incl_avg;
double        m_incl_min;
double        m_incl_max;
double        m_excl_ttl;
double        m_excl_avg;
double        m_excl_min;
double        m_excl_max;
int           m_int_ttl;
int           m_int_avg;
int           m_int_min;
int           m_int_max;
double        m_int_tttl;
double        m_int_tavg;
double        m_int_tmin;
double        m_int_tmax;

public SampleLine Line  { get { return m_line;               } }
public string Name     { get { return m_line.Name;           } }
public int   N          { get { return m_n;                  } }
public int   AllN       { get { return m_tn;                 } }
public double From      { get { return m_from;               } }
public double To        { get { return m_to;                 } }
public double InclTtl   { get { return m_incl_ttl;           } }
public double InclAvg   { get { return m_n    == 0 ? 0 : m_incl_avg  / m_n;        } }
public double InclMin   { get { return m_incl_min == double.MaxValue ? 0 : m_incl_min; } }
public double InclMax   { get { return m_incl_max;           } }
public double ExclTtl   { get { return m_excl_ttl;           } }
public double ExclAvg   { get { return m_n    == 0 ? 0 : m_excl_avg  / m_n;        } }
public double ExclMin   { get { return m_excl_min == double.MaxValue ? 0 : m_excl_min; } }
public double ExclMax   { get { return m_excl_max;           } }
public int   IntTtl    { get { return m_int_ttl;            } }
public int   IntAvg    { get { return m_n    == 0 ? 0 : m_int_avg   / m_n;        } }
public int   IntMin    { get { return m_int_min == int.MaxValue ? 0 : m_int_min; } }
public int   IntMax    { get { return m_int_max;            } }
public double IntTTtl   { get { return m_int_tttl;           } }
public double IntTAvg   { get { return m_n == 0 ? 0 : m_int_tavg / m_n; } }
public double IntTMin   { get { return m_int_tmin == double.MaxValue ? 0 : m_int_tmin; } }
public double IntTMax   { get { return m_int_tmax;           } }

public Array  Counters    { get { return m_counters;         } }
public Array  ColorStats  { get { return m_color_stats;      } }
public int    ColorCnt    { get { return m_color_cnt;        } }

public StatisticsTask(SampleFile file, SampleLine line) {
	int i=0;
	m_file = file;
	m_line = line;
	m_cnt = file.Section(LineType.Value).Count;
	m_counters = new StatisticsCounter[m_cnt];
	foreach (SampleLine l in file.Section(LineType.Value)) {
		m_counters[i++] = new StatisticsCounter(file, l);
	}
}

public string InitCounters(double time, bool full_data) {
	string line="";
	for (int i=0;i<m_cnt;i++) {
		m_counters[i].Init(time);
		// Only counter lines with more than one sample get a column; ConsolidateCounters uses the
		// same test, so its values line up with these header names.
		if (full_data && m_counters[i].Line.Count > 1)
			line += ",\""+m_counters[i].Line.Name+"\"";
	}
	return line;
}

public void CalculateCounters(double t_from, double t_to, double w_from, double w_to) {
	for (int i=0;i<m_cnt;i++) m_counters[i].Calculate(t_from, t_to, w_from, w_to);
}

public string ConsolidateCounters(bool full_data) {
	string line="";
	for (int i=0;i<m_cnt;i++) {
		double exec = m_counters[i].Consolidate();
		if (full_data && m_counters[i].Line.Count > 1)
			line += "," + exec.ToString();
	}
	return line;
}

public string Calculate(double t_from, double t_to, double d_from, double d_to, bool use_colors, SampleLine intersect_task, bool full_data) {
	if (m_file == null || m_line == null) return "";
	// Without colours, or when CSV rows are wanted, one pass with colour -1 (no colour filter)
	// does everything.
	if (!use_colors || full_data) {
		return CalculateSingleColor(t_from, t_to, d_from, d_to, -1, intersect_task, full_data);
	}
	int min_color = int.MaxValue;
	int max_color = int.MinValue;
	int index = m_line.BinarySearch(t_from);
    while (index > 0 && m_line.Sample(index).type != SampleType.Start) index--;
	for (;index<m_line.Count;index++) {
		if (m_line.Sample(index).type != SampleType.Start) continue;
		int stop_index = (int)m_line.Sample(index).val;
		if (m_line.Sample(stop_index).type != SampleType.Stop) break; // should not have been false
		double start = m_line.Sample(index).time;
		double stop = m_line.Sample(stop_index).time;
		double len = stop-start;
		// Clamps the range to the run: a run 10..20 with range 15..30 gives from 15, to 20 and
		// visible length 5; a run wholly outside gets 0 and is skipped.
		double from = Math.Min(stop,Math.Max(start,t_from));
		double to   = Math.Max(start,Math.Min(stop,t_to));
		double tlen = to - from;

		if (m_line.Sample(index).time > t_to) break;
		if (tlen == 0) continue;

		// The duration filter uses the run's full length, and jumping to stop_index skips its
		// inner samples.
		if (len < d_from || len > d_to) {
			index = stop_index;
			continue;
		}
		min_color = Math.Min(min_color, (int)m_line.Sample(stop_index).val) ;
		max_color = Math.Max(max_color, (int)m_line.Sample(stop_index).val) ;
		index = stop_index;
	}
	// Colours are limited to 0..40; if no run matched, min and max become 0, giving one slot for
	// colour 0.
	if (min_color > max_color) min_color = max_color = 0;
	min_color = Math.Max(min_color,0); 
	max_color = Math.Max(min_color,Math.Min(max_color,40));
	// Slots are filled only for colours that had runs, so entries at ColorCnt and beyond stay
	// null.
	m_color_stats = new StatisticsColor[max_color-min_color+1];
	int k=0;
	for (int c = min_color;c<=max_color;c++) {
		CalculateSingleColor(t_from, t_to, d_from, d_to, c, intersect_task, false);
		if (m_n > 0) {
			StatisticsColor s = new StatisticsColor();
			m_color_stats[k++] = s;
			s.Color		  = c;
			s.N		= N;
			s.InclTtl	= InclTtl;
			s.InclAvg	= InclAvg;
			s.InclMin	= InclMin;
			s.InclMax	= InclMax;
			s.ExclTtl	= ExclTtl;
			s.ExclAvg	= ExclAvg;
			s.ExclMin	= ExclMin;
			s.ExclMax	= ExclMax;
			s.IntTtl	= IntTtl;
			s.IntAvg	= IntAvg;
			s.IntMin	= IntMin;
			s.IntMax	= IntMax;
			s.IntTTtl	= IntTTtl;
			s.IntTAvg	= IntTAvg;
			s.IntTMin	= IntTMin;
			s.IntTMax	= IntTMax;
			s.Counters	= new StatisticsCounter[m_cnt];
			// The snapshot takes over the counter objects and the task gets fresh ones, because
			// the next pass calls Init on m_counters and would otherwise wipe the stored colour's
			// values.
			for (int i=0;i<m_cnt;i++) {
				s.Counters[i] = m_counters[i];
				m_counters[i] = new StatisticsCounter(m_file, s.Counters[i].Line);
			}
		}
	}
	m_color_cnt = k;
	// A final pass over all colours leaves the task's own fields holding totals across colours.
	CalculateSingleColor(t_from, t_to, d_from, d_to, -1, intersect_task, false);
	return "";
}

public string CalculateSingleColor(double t_from, double t_to, double d_from, double d_to, int color_index, SampleLine intersect_task, bool full_data) {
	if (m_file == null || m_line == null) return "";
	int index = m_line.BinarySearch(t_from);
    while (index > 0 && m_line.Sample(index).type != SampleType.Start) index--;

	// m_from is the time of the sample reached by stepping back, which may lie before t_from; the
	// counters start scanning from there.
	m_from = m_line.Sample(index).time;
	int xindex = 0;
	if (intersect_task != null) {
		// The other task's cursor also steps back to a Start, then only moves forward across all
		// runs.
		xindex  = intersect_task.BinarySearch(t_from);
		while (xindex > 0 && intersect_task.Sample(xindex).type != SampleType.Start) xindex--;
	}
	m_n = 0;
	m_tn = 0;
	m_incl_ttl = 0;
	m_incl_avg = 0;
	m_incl_min = double.MaxValue;
	m_incl_max = 0;
	m_excl_ttl = 0;
	m_excl_avg = 0;
	m_excl_min = double.MaxValue;
	m_excl_max = 0;
	m_int_ttl = 0;
	m_int_avg = 0;
	m_int_min = int.MaxValue;
	m_int_max = 0;
	m_int_tttl = 0;
	m_int_tavg = 0;
	m_int_tmin = double.MaxValue;
	m_int_tmax = 0;
	string line="";
	string counter_line = InitCounters(m_from, full_data);
	if (full_data) {
		line += "\"Start\",\"Stop\"";
		if (m_line.Type == LineType.Agent)	line += ",\"Elapsed\",\"Execution\"";
		else line += ",\"Incl\",\"Excl\"";
		line += ",\"Color\"";
		line += counter_line+"\n";
	}
	for (;index<m_line.Count;index++) {
		if (m_line.Sample(index).type != SampleType.Start) continue;
		int stop_index = (int)m_line.Sample(index).val;
		if (m_line.Sample(stop_index).type != SampleType.Stop) break; // should not have been false
		int color = (int)m_line.Sample(stop_index).val;
		double start = m_line.Sample(index).time;
		double stop = m_line.Sample(stop_index).time;
		double len = stop-start;
		double from = Math.Min(stop,Math.Max(start,t_from));
		double to   = Math.Max(start,Math.Min(stop,t_to));
		double tlen = to - from;

		if (m_line.Sample(index).time > t_to) break;
		if (tlen == 0) continue;
		// m_to and m_tn cover every run overlapping the range, before the duration and colour
		// filters; m_n counts only the runs that pass them.
		m_to = m_line.Sample(stop_index).time;
		m_tn++;

		if (len < d_from || len > d_to) {
			index = stop_index;
			continue;
		}
		if (color_index >= 0 && (int)m_line.Sample(stop_index).val != color_index) {
			index = stop_index;
			continue;
		}

		double	excl_time       = 0;
		double	tcpu_excl_time  = 0;
		double	sys_excl_time   = 0;
		double	tcpu_sys_excl_time = 0;
		int	susps           = 0;
		int	susps_in        = 0;
		m_n++;

		m_incl_ttl += tlen;
		m_incl_avg += len;
		m_incl_min = Math.Min(m_incl_min, len);
		m_incl_max = Math.Max(m_incl_max, len);

		// Walks each gap between consecutive samples of the run; a Suspend jumps to its Resume, so
		// suspended time feeds no counter.
		for (int i=index;i<stop_index;i++) {
			if (m_line.Sample(i).type == SampleType.Suspend) {
				int resume_index = (int)m_line.Sample(i).val;
				double susp_start = m_line.Sample(i).time;
				double susp_stop = m_line.Sample(resume_index).time;
				susps++;
				excl_time += (susp_stop - susp_start);
				// Only suspensions starting inside the visible part count toward susps_in.
				if (susp_start >= from && susp_start <= to) susps_in++;
				// Adds the suspended time inside the visible part: suspension 10..20 with from 15
				// and to 30 adds min(10, 5, 20) = 5.
				tcpu_excl_time += Math.Max(0, Math.Min(susp_stop - susp_start, Math.Min(susp_stop-from,to-susp_start)));
				// Suspends nested before the matching Resume add to the counts but not to the
				// suspended time.
				for (i++;i<resume_index;i++) {
					if (m_line.Sample(i).type == SampleType.Suspend) {
						susps++;
						susp_start = m_line.Sample(i).time;
						if (susp_start >= from && susp_start <= to) susps_in++;
					}
				}
				// The loop's i++ lands on the Resume sample, so the next gap starts there.
				i = resume_index-1;
				continue;
			}

			double start_from = m_line.Sample(i).time;
			double stop_from = m_line.Sample(i+1).time;
			// s_from..s_to is the part of the gap inside the range; counters get the whole gap as
			// their range and this part as their window.
			double s_from = Math.Max(start_from, t_from);
			double s_to   = Math.Min(stop_from, t_to);
			if (intersect_task != null) {
				// Samples of the other task are taken in pairs starting at a Start or Resume;
				// xindex persists across gaps and runs, so a pair ending before this gap is passed
				// once and never revisited.
				for (;xindex < intersect_task.Count-1;xindex+=2) {
					if (intersect_task.Sample(xindex).type != SampleType.Start && intersect_task.Sample(xindex).type != SampleType.Resume)
						continue;
					double start_to = intersect_task.Sample(xindex).time;
					double stop_to = intersect_task.Sample(xindex+1).time;
					if (stop_to < start_from) continue;

					// a is the overlap of this gap with the pair and b the overlap of its visible
					// part; Math.Max keeps each length at zero or more when they miss.
					double a_from = Math.Max(start_from, start_to);
					double a_to   = Math.Max(a_from, Math.Min(stop_from, stop_to));

					double b_from = Math.Max(s_from, start_to);
					double b_to   = Math.Max(b_from, Math.Min(s_to,   stop_to));

					sys_excl_time += a_to - a_from;
					tcpu_sys_excl_time += b_to - b_from;

					CalculateCounters(a_from, a_to, b_from, b_to);

					// A pair reaching past this gap stays at xindex so the next gap can share it.
					if (stop_to > stop_from) break;
				}
			} else CalculateCounters(start_from, stop_from, s_from, s_to);
		}
		index = stop_index;
		counter_line = ConsolidateCounters(full_data);
		// len and tlen now hold exclusive time, full and visible; with an intersect task the
		// summed overlaps are used instead.
		len -= excl_time;
		tlen -= tcpu_excl_time;
		if (intersect_task != null) {
			m_excl_ttl += tcpu_sys_excl_time;
			m_excl_avg += sys_excl_time;
			m_excl_min = Math.Min(m_excl_min, sys_excl_time);
			m_excl_max = Math.Max(m_excl_max, sys_excl_time);
		} else {
			m_excl_ttl += tlen;
			m_excl_avg += len;
			m_excl_min = Math.Min(m_excl_min, len);
			m_excl_max = Math.Max(m_excl_max, len);
		}
		if (full_data) {
			// elapsed is recomputed because len has already lost the suspended time; the row reads
			// start, stop, elapsed, exclusive time, colour and the counter values.
			double elapsed = stop - start;
			line		+= start.ToString()+","+stop.ToString()+","+elapsed.ToString();
			if (intersect_task != null)
				line		+= ","+sys_excl_time.ToString();
			else
				line		+= ","+len.ToString();
			line		+= ","+color.ToString()+counter_line+"\n";
		}
		// Totals count only suspensions starting in the visible part, while average, min and max
		// use all of the run's suspensions; the time fields split the same way.
		m_int_ttl += susps_in;
		m_int_avg += susps;
		m_int_min = Math.Min(m_int_min, susps);
		m_int_max = Math.Max(m_int_max, susps);
		m_int_tttl += tcpu_excl_time;
		m_int_tavg += excl_time;
		m_int_tmin = Math.Min(m_int_tmin, excl_time);
		m_int_tmax = Math.Max(m_int_tmax, excl_time);
	}
	if (m_incl_min == double.MaxValue) m_incl_min = 0;
	if (m_excl_min == double.MaxValue) m_excl_min = 0;
	if (m_int_min == int.MaxValue) m_int_min = 0;
	if (m_int_tmin == double.MaxValue) m_int_tmin = 0;
	return line;
}

} // class

} // namespace
