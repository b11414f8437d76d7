using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	/// <summary>
	/// One row of the statistics table under the measure values: row 0 average, 1 minimum,
	/// 2 maximum, 3 standard deviation, 4 variance; one column per channel.
	/// </summary>
	public class StatisticsTableRow
	{
		private readonly int m_row_index;
		private List<IStatisticsCalculator> m_statistics;

		public StatisticsTableRow(int row_index, List<IStatisticsCalculator> statistics)
		{
			m_row_index = row_index;
			m_statistics = statistics;
		}

		public int NumChannels { get { return m_statistics != null ? m_statistics.Count : 0; } }

		public string RowHeader
		{
			get
			{
				switch (m_row_index)
				{
					case 0: return TransLator.TransLate("STATISTICS_AVERAGE", "<average>");
					case 1: return TransLator.TransLate("STATISTICS_MINIMUM", "<minimum>");
					case 2: return TransLator.TransLate("STATISTICS_MAXIMUM", "<maximum>");
					case 3: return TransLator.TransLate("STATISTICS_STDDEV", "<standard deviation>");
					default: return TransLator.TransLate("STATISTICS_VARIANCE", "<variance>");
				}
			}
		}

		public string this[int channel_index]
		{
			get
			{
				if (channel_index < 0 || channel_index >= NumChannels)
					return "";
				IStatisticsCalculator statistics = m_statistics[channel_index];
				if (statistics.NumValues <= 0)
					return "";
				switch (m_row_index)
				{
					case 0: return statistics.GetAvg();
					case 1: return statistics.GetMin();
					case 2: return statistics.GetMax();
					case 3: return statistics.GetStddev();
					default: return statistics.GetVariance();
				}
			}
		}

		/// <summary>
		/// The time of the minimum or maximum; for the other rows the number of values.
		/// </summary>
		public string ToolTip(int channel_index)
		{
			if (channel_index < 0 || channel_index >= NumChannels)
				return "";
			IStatisticsCalculator statistics = m_statistics[channel_index];
			if (m_row_index == 1)
				return statistics.GetMinDateTime();
			if (m_row_index == 2)
				return statistics.GetMaxDateTime();
			return string.Format("{0}: {1}", TransLator.TransLate("STATISTICS_NUM_VALUES", "<values>"), statistics.NumValues);
		}

		/// <summary>
		/// Drops the reference to the calculators, which the table shares between its rows.
		/// </summary>
		public void Clear()
		{
			m_statistics = null;
		}
	}
}
