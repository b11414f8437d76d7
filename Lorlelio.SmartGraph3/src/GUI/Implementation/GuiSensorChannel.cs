/*
 * Wraps one sensor channel for the GUI and caches its values. ReadValues replaces the cached list
 * for a time range, and any failure, null result or exception leaves an empty list, so
 * SensorValues is never null. GetValueTimeRange asks the data source for the times of the first
 * and last stored values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.GUI.Implementation
{
	/// <summary>
	/// A sensor channel of the data source; ReadValues fetches the values of a time range through
	/// IDataSource.ReadSensorValues and keeps them for SensorValues.
	/// </summary>
	public class GuiSensorChannel : IGuiSensorChannel
	{
		private readonly IDataSource m_data_source;
		private readonly ISG3GuiClient m_client;
		/// <summary>
		/// Starts empty, so SensorValues before the first ReadValues yields no values.
		/// </summary>
		private IList<ISensorValue> m_sensor_values = new List<ISensorValue>();

		public GuiSensorChannel(ISensorChannel sensor_channel, IDataSource data_source, ISG3GuiClient client)
		{
			SensorChannel = sensor_channel;
			m_data_source = data_source;
			m_client = client;
		}

		public ISensorChannel SensorChannel { get; private set; }

		public Guid SensorId { get { return SensorChannel.SG3SensorId; } }

		public string Name { get { return SensorChannel.SensorDisplayName; } }

		public string Description { get { return SensorChannel.SensorDisplayDescription; } }

		public ushort DecimalPlaces
		{
			// Without group config data the channel shows one decimal place.
			get { return SensorChannel.ChannelGroupConfigData != null ? SensorChannel.ChannelGroupConfigData.DecimalPlaces : (ushort)1; }
		}

		public ISensorTypeInfo ChannelSensorType { get { return SensorChannel.STypeInfo; } }

		public IEnumerable<ISensorValue> SensorValues { get { return m_sensor_values; } }

		public void ReadValues(DateTime start, DateTime end)
		{
			try
			{
				ISensorValueList value_list;
				// The values are taken only when the read reports success and returns a list;
				// otherwise the old values are dropped for an empty list.
				if (m_data_source.ReadSensorValues(m_client, SensorId, out value_list, start, end) && value_list != null)
				{
					m_sensor_values = value_list;
				}
				else
				{
					m_sensor_values = new List<ISensorValue>();
				}
			}
			catch (Exception ex)
			{
				// Logs the declaring type and method name with the exception text; the values are
				// then cleared like on a failed read.
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				m_sensor_values = new List<ISensorValue>();
			}
		}

		public bool GetValueTimeRange(out DateTime first, out DateTime last)
		{
			// Both outs get MinValue first, so they hold a known value when a query fails or
			// throws.
			first = DateTime.MinValue;
			last = DateTime.MinValue;
			try
			{
				// The last time is queried only when the first one was found, and the result is
				// true only when both calls succeed.
				return m_data_source.GetFirstValueDateTimeForSensor(SensorChannel, ref first)
				       && m_data_source.GetLastValueDateTimeForSensor(SensorChannel, ref last);
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
