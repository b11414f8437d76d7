using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.View
{
	/// <summary>
	/// A time scale of fixed steps (minutes to years). FitsInView takes the time range (in ticks)
	/// and the view width and tells whether the labels of this step fit; CalculateScale then gives
	/// the intervals of that range.
	/// </summary>
	public class DateTimeScale : IDateTimeScale
	{
		private const double LABEL_WIDTH = 80.0;

		/// <summary>
		/// The steps tried, finest first.
		/// </summary>
		public static readonly DateTimeScale[] Scales =
		{
			new DateTimeScale(TimeSpan.FromMinutes(1), 0, "t", "1 min"),
			new DateTimeScale(TimeSpan.FromMinutes(10), 0, "t", "10 min"),
			new DateTimeScale(TimeSpan.FromHours(1), 0, "t", "1 h"),
			new DateTimeScale(TimeSpan.FromHours(6), 0, "g", "6 h"),
			new DateTimeScale(TimeSpan.FromDays(1), 0, "d", "1 d"),
			new DateTimeScale(TimeSpan.FromDays(7), 0, "d", "7 d"),
			new DateTimeScale(TimeSpan.Zero, 1, "MMM yyyy", "1 M"),
			new DateTimeScale(TimeSpan.Zero, 12, "yyyy", "1 y"),
		};

		private readonly TimeSpan m_step;
		private readonly int m_months;
		private readonly string m_label_format;
		private DateTime m_min;
		private DateTime m_max;

		public DateTimeScale(TimeSpan step, int months, string label_format, string description)
		{
			m_step = step;
			m_months = months;
			m_label_format = label_format;
			Description = description;
		}

		public string Description { get; private set; }

		private double StepTicks { get { return m_months > 0 ? TimeSpan.FromDays(30.44 * m_months).Ticks : m_step.Ticks; } }

		public bool FitsInView(double model_min, double model_max, double view_size)
		{
			m_min = new DateTime((long)Math.Max(DateTime.MinValue.Ticks, model_min));
			m_max = new DateTime((long)Math.Min(DateTime.MaxValue.Ticks, model_max));
			return (model_max - model_min) / StepTicks * LABEL_WIDTH <= view_size;
		}

		public bool FitsInModel()
		{
			return StepTicks <= (m_max - m_min).Ticks;
		}

		public List<DateTimeScaleIntervalViewModel> CalculateScale()
		{
			List<DateTimeScaleIntervalViewModel> scale = new List<DateTimeScaleIntervalViewModel>();
			DateTime start;
			if (m_months > 0)
				start = new DateTime(m_min.Year, m_months == 12 ? 1 : m_min.Month, 1);
			else
				start = new DateTime(m_min.Ticks - m_min.Ticks % m_step.Ticks);
			while (start < m_max && scale.Count < 1000)
			{
				DateTime end = m_months > 0 ? start.AddMonths(m_months) : start + m_step;
				scale.Add(new DateTimeScaleIntervalViewModel(start, end, start.ToString(m_label_format, CultureInfo.CurrentCulture)));
				start = end;
			}
			return scale;
		}

		/// <summary>
		/// The finest scale whose labels fit the view, set to the given range.
		/// </summary>
		public static DateTimeScale Select(double model_min, double model_max, double view_size)
		{
			// When none fits, every scale (the last too) has been given the range.
			return Scales.FirstOrDefault(scale => scale.FitsInView(model_min, model_max, view_size)) ?? Scales.Last();
		}
	}
}
