using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.GUI.Model
{
	/// <summary>
	/// A sensor channel with the measured values of the time range last read from the data source.
	/// </summary>
	public interface IGuiSensorChannel
	{
		Guid SensorId { get; }

		ISensorChannel SensorChannel { get; }

		string Name { get; }

		string Description { get; }

		ushort DecimalPlaces { get; }

		ISensorTypeInfo ChannelSensorType { get; }

		/// <summary>
		/// The values of the last ReadValues call, in ascending time order.
		/// </summary>
		IEnumerable<ISensorValue> SensorValues { get; }

		void ReadValues(DateTime start, DateTime end);

		/// <summary>
		/// The times of the first and last value stored for the channel; false when there is none.
		/// </summary>
		bool GetValueTimeRange(out DateTime first, out DateTime last);
	}
}
