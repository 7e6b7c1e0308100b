/*
 * Stores one SampleLines per LineType in an array indexed by the enum's integer value, and
 * enumerates the filled slots in a fixed type order, skipping empty ones.
 */
using System.Collections;
namespace TimeDoctorII {
	public class SampleSections : IEnumerable {
		SampleLines[] m_sections;
		public SampleSections(int count) { m_sections = new SampleLines[count]; for (int a = 0; a < count; a++) m_sections[a] = null; }
		public SampleLines this[LineType index] { get { return m_sections[(int)index]; } set { m_sections[(int)index] = value; } }
		public IEnumerator GetEnumerator() { return new SampleSectionEnumerator(m_sections); }
		
		class SampleSectionEnumerator : IEnumerator {
			SampleLines[] m_sections;
			int m_index;
			public SampleSectionEnumerator(SampleLines[] sections) { m_sections = sections; m_index = -1; }
			public void Reset() { m_index = -1; }
			public object Current { get { if (m_index < 0 || m_index >= m_list.Length) return null; return m_sections[(int) m_list[m_index]]; } }
			/// <summary>
			/// Advances past every null section, so only filled slots are yielded; after reaching
			/// the end, further calls keep returning false.
			/// </summary>
			public bool MoveNext() { if (m_index >= m_list.Length) return false; while((++m_index) < m_list.Length && m_sections[(int)m_list[m_index]] == null) ; return m_index < m_list.Length; }
			/// <summary>
			/// Sets the enumeration order, independent of the enum's numeric values.
			/// </summary>
			static LineType[] m_list = {LineType.Task, LineType.Isr, LineType.Value, LineType.Event, LineType.Queue, LineType.Semaphore, LineType.Agent, LineType.Note};
		}
	}
}
