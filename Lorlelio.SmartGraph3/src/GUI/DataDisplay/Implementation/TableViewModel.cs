/*
 * Turns a list of sensor channels into a time-indexed table and keeps its selected row in step
 * with other view models through a shared slider time. BuildTableViewModel reads each channel's
 * values within the range, merges them by measure time into rows with one cell per channel, and
 * can also feed per-channel statistics calculators. Every rebuild replaces Rows, Headers,
 * Tooltips, StatisticsTable and the X range, and the parameterless ReBuildTable repeats the last
 * channels and range. Setting SelectedRow broadcasts its date through SliderMoved, while
 * OnSliderMoved maps a time from elsewhere to a row and only raises PropertyChanged, so a change
 * is not sent back. Dispose detaches every slider handler and clears the collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation
{
	public class TableViewModel : ITableViewModel, IDisposable, INotifyPropertyChanged
	{
		private readonly IAppSettings m_app_settings = null;
		private List<SG3TableRow> m_row_list = null;
		private readonly ITableConfigData m_config_data = null;
		private SG3TableRow m_selected_row = null;
		private IList<IGuiSensorChannel> m_sensor_channels = null;
		private bool m_show_slider = true;
		/// <summary>
		/// Holds every handler added through SliderMoved, including duplicates, so ClearSliderMoved
		/// can detach each one.
		/// </summary>
		private readonly ArrayList m_slider_event_delegates = new ArrayList();

		public TableViewModel(IAppSettings app_settings, IList<IGuiSensorChannel> sensor_channels, DateTime min_value, DateTime max_value, ITableConfigData config_data)
		{
			m_app_settings = app_settings;
			m_config_data = config_data;

			try
			{
				// Failures are logged rather than thrown, so the object can be left with partly
				// built or empty collections.
				ReBuildTable(sensor_channels, min_value, max_value);
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", ex.ToString());
			}
		}

		public List<SG3TableRow> Rows
		{
			get { return m_row_list; }
		}

		public void Dispose()
		{
			try
			{
				// Handlers are detached first, so no listener receives a slider event during
				// teardown.
				ClearSliderMoved();

				if (m_row_list != null)
				{
					foreach (SG3TableRow row in m_row_list)
					{
						row.Clear();
					}
					m_row_list.Clear();
					m_row_list = null;
				}

				if (Tooltips != null)
				{
					Tooltips.Clear();
					Tooltips = null;
				}

				if (Headers != null)
				{
					Headers.Clear();
					Headers = null;
				}

				// The list belongs to the caller (the page's channels): only the reference is dropped.
				m_sensor_channels = null;

				if (StatisticsTable != null)
				{
					foreach (StatisticsTableRow row in StatisticsTable)
					{
						row.Clear();
					}
					StatisticsTable.Clear();
					StatisticsTable = null;
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", ex.ToString());
			}
		}

		#region ITableViewModel Members

		public ITableConfigData ConfigData
		{
			get { return m_config_data; }
		}

		public SG3TableRow SelectedRow
		{
			get { return m_selected_row; }
			set
			{
				m_selected_row = value;
				if (value != null)
				{
					// A null value changes the selection silently. A non-null value is sent with
					// this instance as sender, so this instance's own OnSliderMoved ignores it.
					RaiseSliderMoved(this, m_selected_row.Date);
				}
			}
		}

		public bool ShowSlider
		{
			get
			{
				return m_show_slider;
			}
			set
			{
				m_show_slider = value;
			}
		}


		private event SliderMoveEvent InternalSliderMoveEvent;
		public event SliderMoveEvent SliderMoved
		{
			add
			{
				InternalSliderMoveEvent += value;
				// Adding the same handler twice subscribes it twice and records it twice. Each
				// remove takes off one subscription and one record.
				m_slider_event_delegates.Add(value);
			}
			remove
			{
				InternalSliderMoveEvent -= value;
				m_slider_event_delegates.Remove(value);
			}
		}

		public void RaiseSliderMoved(object sender, DateTime date_time)
		{
			try
			{
				// With ShowSlider false, the selection still changes but no other view model is
				// told.
				if ((ShowSlider == true) && (InternalSliderMoveEvent != null))
				{
					InternalSliderMoveEvent.Invoke(sender, date_time);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", ex.ToString());
			}
		}

		private void ClearSliderMoved()
		{
			foreach (SliderMoveEvent slider in m_slider_event_delegates)
			{
				// Removing a delegate that is no longer subscribed does nothing, so earlier manual
				// removals are harmless.
				InternalSliderMoveEvent -= slider;
			}
			m_slider_event_delegates.Clear();
		}

		/// <summary>
		/// Recieves the event of the slider moving. The event comes from an other viewmodel
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="date_time"></param>
		public void OnSliderMoved(object sender, DateTime date_time)
		{
			// Skipping its own events breaks the loop in which two view models would keep echoing
			// a slider move back and forth.
			if (sender == this)
			{
				// ignor events that come from this viewmodel
				return;
			}

			if (Rows == null)
			{
				// nothing to do
				return;
			}
			if (Rows.Count <= 0)
			{
				// nothing to do
				return;
			}

			try
			{
				// Times outside the table range clamp to the first or last row.
				if (date_time <= XMinValue)
				{
					m_selected_row = Rows[0];
					return;
				}

				if (date_time >= XMaxValue)
				{
					m_selected_row = Rows[Rows.Count - 1];
					return;
				}

				// Rows are in ascending date order because they come from the keys of a
				// SortedDictionary, so checking the ends first is enough to clamp.
				if (Rows[0].Date >= date_time)
				{
					m_selected_row = Rows[0];
					return;
				}
				if (Rows[Rows.Count - 1].Date <= date_time)
				{
					m_selected_row = Rows[Rows.Count - 1];
					return;
				}
				bool found_value = false;
				// Picks the first row at or after the time rather than the nearest one. For
				// example, with rows at 10:00 and 10:05, a time of 10:02 selects the 10:05 row.
				foreach (SG3TableRow row in Rows)
				{
					if (row.Date >= date_time)
					{
						m_selected_row = row;
						found_value = true;
						break;
					}
				}
				if (found_value == false)
				{
					if (Rows[Rows.Count - 1].Date <= date_time)
					{
						m_selected_row = Rows[Rows.Count - 1];
					}
					else
					{
						m_selected_row = Rows[0];
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", ex.ToString());
			}
			finally
			{
				// Runs for every path inside the try, including the early returns. The returns
				// above the try raise no notification.
				NotifyPropertyChanged("SelectedRow");
			}
		}

		public void ReBuildTable(IList<IGuiSensorChannel> sensor_channels, DateTime min_value, DateTime max_value)
		{
			try
			{
				BuildTableViewModel(sensor_channels, min_value, max_value);
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", ex.ToString());
			}
		}

		public void ReBuildTable()
		{
			// Reuses the stored channels and range. After Dispose the channels are null, so the
			// rebuild yields empty collections.
			BuildTableViewModel(m_sensor_channels, XMinValue, XMaxValue);
		}

		private void BuildTableViewModel(IList<IGuiSensorChannel> sensor_channels, DateTime min_value, DateTime max_value)
		{
			try
			{
				IAlarmValueCalculator alarm_value_calculator = new AlarmValueCalculator();
				if (Tooltips != null)
				{
					Tooltips.Clear();
				}
				// Old lists are cleared and then replaced by new instances, so any holder of an
				// old list now sees it empty.
				Tooltips = new List<string>();
				if (Headers != null)
				{
					Headers.Clear();
				}
				Headers = new List<string>();
				if (m_row_list != null)
				{
					m_row_list.Clear();
				}
				m_row_list = new List<SG3TableRow>();

				if (StatisticsTable != null)
				{
					foreach (StatisticsTableRow row in StatisticsTable)
					{
						row.Clear();
					}
					StatisticsTable.Clear();
				}
				StatisticsTable = new List<StatisticsTableRow>();

				List<IStatisticsCalculator> stat_values = new List<IStatisticsCalculator>();

				// The list is kept by reference; Dispose drops the reference and leaves the list as it is.
				m_sensor_channels = sensor_channels;

				XMinValue = min_value;
				XMaxValue = max_value;

				// Values from different channels with the same MeasureTime share one row. Cells
				// stay null for channels without a value at that time. For example, if A has
				// values at 10:00 and 10:01 and B only at 10:00, the rows are [A, B] and [A,
				// null].
				SortedDictionary<DateTime, SG3TableCell[]> sorted_summery_list = new SortedDictionary<DateTime, SG3TableCell[]>();
				int column_index = 0;
				if (sensor_channels == null)
				{
					// With no channels the method returns before the statistics step, so
					// StatisticsTable stays empty even if statistics are enabled.
					return;
				}
				if (m_sensor_channels != null)
				{
					foreach (IGuiSensorChannel sensor_channel in m_sensor_channels)
					{
						// Calculators are added in channel order, so column_index selects both the
						// cell slot and the calculator.
						stat_values.Add(new StatisticsCalculator((int)sensor_channel.DecimalPlaces));
						sensor_channel.ReadValues(min_value, max_value);
						foreach (ISensorValue sensor_value in sensor_channel.SensorValues)
						{
							// Values before min_value are skipped. The first value after max_value
							// ends this channel's scan, so later values are not read.
							if (sensor_value.MeasureTime >= min_value)
							{
								if (sensor_value.MeasureTime <= max_value)
								{
									if (sorted_summery_list.ContainsKey(sensor_value.MeasureTime))
									{
										SG3TableCell[] date_row_list = sorted_summery_list[sensor_value.MeasureTime];
										// A repeated time within one channel overwrites the
										// earlier cell, but both values still go into the
										// statistics.
										date_row_list[column_index] = new SG3TableCell(sensor_value, sensor_channel, alarm_value_calculator, m_app_settings);
									}
									else
									{
										SG3TableCell[] date_row_list = new SG3TableCell[m_sensor_channels.Count];
										date_row_list[column_index] = new SG3TableCell(sensor_value, sensor_channel, alarm_value_calculator, m_app_settings);
										sorted_summery_list.Add(sensor_value.MeasureTime, date_row_list);
									}

									if (m_config_data.CalcStatisticValues == true)
									{
										try
										{
											stat_values[column_index].AddValue(sensor_value);
										}
										catch (Exception ex)
										{
											ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0} adding statistics value", ex.ToString());
										}
									}
								}
								else
								{
									break;
								}
							}
						}
						// Advances even for channels with no values, so cell columns stay aligned
						// with Headers and Tooltips.
						column_index++;
					}
				}

				// With an empty channel list no rows or headers are built.
				if (sensor_channels.Count != 0)
				{
					foreach (DateTime time_stamp in sorted_summery_list.Keys)
					{
						SG3TableRow row = new SG3TableRow()
						{
							Date = time_stamp,
							Values = sorted_summery_list[time_stamp]
						};

						m_row_list.Add(row);
					}

					// build the header for the column names
					if (m_sensor_channels != null)
					{
						foreach (IGuiSensorChannel sensor_channel in m_sensor_channels)
						{
							Headers.Add(sensor_channel.Name);
							Tooltips.Add(sensor_channel.Description);
						}
					}
				}

				// When statistics are off, StatisticsTable stays empty and the calculators receive
				// no values.
				if (m_config_data.CalcStatisticValues == true)
				{
					// build the statistics for the summery list
					const int count = 5;
					// Builds five rows, indexes 0 to 4, each given every channel's calculator.
					// What each index shows is decided by StatisticsTableRow.
					for (int index = 0; index < count; index++)
					{
						StatisticsTable.Add(new StatisticsTableRow(index, stat_values));
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", ex.ToString());
			}
		}

		#region ITableViewModel Members

		public string Title
		{
			get
			{
				// Gives "start date start time - end date end time" in the current culture's short
				// date and long time formats.
				return string.Format("{0} {1} - {2} {3}", this.XMinValue.ToShortDateString(), this.XMinValue.ToLongTimeString(), this.XMaxValue.ToShortDateString(), this.XMaxValue.ToLongTimeString());
			}
		}

		public DateTime XMinValue { get; private set; }
		public DateTime XMaxValue { get; private set; }

		public List<String> Headers { get; private set; }
		public List<String> Tooltips { get; private set; }
		public List<StatisticsTableRow> StatisticsTable { get; private set; }

		public ushort GetSensorChannelDecimalPlaces(int index)
		{
			try
			{
				// An index outside the channel list, or a null list, is logged and answered with 1
				// decimal place.
				return m_sensor_channels[index].DecimalPlaces;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", ex.ToString());
				return 1;
			}
		}
		#endregion

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String property_name)
		{
			// Nothing is raised when no one is subscribed.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
			}
		}
		#endregion
	}
}
