/*
 * Reads each channel's values over the export range and merges them into one row per distinct time
 * stamp, then writes the header lines and value rows to a file in a single step. The merge uses a
 * SortedDictionary keyed by time, so rows come out in ascending time whatever order the channels
 * return. Each row holds one slot per channel, indexed by that channel's column. HeaderText and
 * ValueText produce the cells, and AppendLine joins and optionally quotes each line. The whole
 * text is built in memory before the file is appended to or overwritten.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Export.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Export.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.Dialogs.Export
{
	/// <summary>
	/// Writes the values of the export's channels over its time range as CSV: the chosen header
	/// lines (device, channel, unit per column), then one line per time stamp with date, time and
	/// one value per channel (empty where a channel has no value at that time, the error value
	/// where it is invalid).
	/// </summary>
	public class CSVExporter
	{
		private readonly IDataSource m_data_source;
		private readonly ISG3GuiClient m_client;

		public CSVExporter(IDataSource data_source, ISG3GuiClient client)
		{
			m_data_source = data_source;
			m_client = client;
		}

		public void Export(ICSVExportParams export_params)
		{
			IList<ISensorChannel> channels = export_params.ExportSensorList;
			SortedDictionary<DateTime, ISensorValue[]> rows = new SortedDictionary<DateTime, ISensorValue[]>();
			for (int column = 0; column < channels.Count; column++)
			{
				ISensorValueList values;
				// A channel whose read fails or returns no list is skipped. Its column stays empty
				// in every row but still appears in the header.
				if (!m_data_source.ReadSensorValues(m_client, channels[column].SG3SensorId, out values, export_params.ExportStartDate, export_params.ExportEndDate) || values == null)
					continue;
				foreach (ISensorValue value in values)
				{
					// The key decides which values share a row: values of two channels land in one
					// row only when these DateTime values are exactly equal, ticks included.
					DateTime time = export_params.TimeInUTC ? value.MeasureDateTimeOffset.UtcDateTime : value.MeasureTime;
					ISensorValue[] row;
					// The first value at a new time creates the row with every slot null; later
					// values fill only their own column. A second value of the same channel at the
					// same time overwrites the first.
					if (!rows.TryGetValue(time, out row))
						rows.Add(time, row = new ISensorValue[channels.Count]);
					row[column] = value;
				}
			}

			StringBuilder text = new StringBuilder();
			if (export_params.IncludeHeader)
			{
				// Each header line starts with its description and an empty cell, so the channel
				// cells line up with the value columns that follow the date and time cells.
				foreach (CSVExportHeaderParam header in export_params.ExportHeaderParams.Where(h => h.Include))
					AppendLine(text, export_params, new[] { header.Description, "" }.Concat(channels.Select(channel => HeaderText(header.Name, channel))));
			}
			foreach (KeyValuePair<DateTime, ISensorValue[]> row in rows)
			{
				// Date and time are two separate cells, both formatted in the current culture.
				// Row.Value follows the order of channels, so the Select index is the channel's
				// column.
				IEnumerable<string> cells = new[] { row.Key.ToString(export_params.DateFormat, CultureInfo.CurrentCulture), row.Key.ToString(export_params.TimeFormat, CultureInfo.CurrentCulture) }
					.Concat(row.Value.Select((value, column) => ValueText(export_params, channels[column], value)));
				AppendLine(text, export_params, cells);
			}
			// Both branches write UTF-8. Exceptions from writing go to the caller.
			if (export_params.AppendFile)
				File.AppendAllText(export_params.ExportFileName, text.ToString(), Encoding.UTF8);
			else
				File.WriteAllText(export_params.ExportFileName, text.ToString(), Encoding.UTF8);
		}

		private string HeaderText(string header_name, ISensorChannel channel)
		{
			switch (header_name)
			{
				// The device is looked up by the channel's id; when none is found the cell is
				// empty.
				case "Device":
					IDevice device = null;
					m_data_source.GetChannelAndDeviceBySG3ChannelId(m_client, channel.SG3SensorId, ref device);
					return device != null ? device.DeviceDisplayName : "";
				case "Unit":
					return channel.STypeInfo != null && channel.STypeInfo.SensorUnit != null ? channel.STypeInfo.SensorUnit.UnitString : "";
				// Any other header name gives the channel's display name.
				default:
					return channel.SensorDisplayName;
			}
		}

		private static string ValueText(ICSVExportParams export_params, ISensorChannel channel, ISensorValue value)
		{
			if (value == null)
				return "";
			// An invalid value is written as the configured error text instead of a number.
			if (!value.IsValid)
				return export_params.ErrorValue;
			// Decimals come from the channel group's setting, or 2 without one. The number is
			// formatted with the invariant '.', and that point is then replaced. For example,
			// 3.14159 with 2 decimals and separator "," becomes "3,14".
			int decimals = channel.ChannelGroupConfigData != null ? channel.ChannelGroupConfigData.DecimalPlaces : 2;
			return value.Value.ToString("F" + decimals, CultureInfo.InvariantCulture).Replace(".", export_params.DecimalSeparator);
		}

		private static void AppendLine(StringBuilder text, ICSVExportParams export_params, IEnumerable<string> cells)
		{
			// With ValuesInQuotes each cell is wrapped in double quotes and its inner quotes are
			// doubled, so a"b becomes "a""b". Without it, cells are written unchanged.
			text.AppendLine(String.Join(export_params.CSVSeparator, cells.Select(cell => export_params.ValuesInQuotes ? "\"" + cell.Replace("\"", "\"\"") + "\"" : cell)));
		}
	}
}
