/*
 * Holds the settings of one y axis (grid lines, optional fixed range, its sensor type and whether
 * it is a dummy placeholder) and writes or reads them as a YAxis element. The sensor type is fixed
 * once the object is built: the copy constructor passes the source's through, and the reader reads
 * it first so it can call the constructor. The other settings are plain properties that the reader
 * fills in afterwards in the writer's order.
 */
using System;
using System.Xml;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
	/// <summary>
	/// Settings of one y axis of a diagram; a diagram has one axis per sensor type it shows.
	/// </summary>
	[Serializable]
	public class YAxisConfigData : IYAxisConfigData
	{
		private const string XML_TAG_YAXIS = "YAxis";

		public YAxisConfigData(string sensor_type_description)
		{
			// A null description becomes an empty string, so the writer never gets null for
			// SensorType.
			SensorTypeDescription = sensor_type_description ?? "";
			// Grid lines are on by default; the reader uses the same default when the tag is
			// missing.
			ShowGridLines = true;
		}

		/// <summary>
		/// Chains to the other constructor so the sensor type gets the same null handling.
		/// </summary>
		public YAxisConfigData(IYAxisConfigData source) : this(source.SensorTypeDescription)
		{
			ShowGridLines = source.ShowGridLines;
			FixedRange = source.FixedRange;
			RangeMin = source.RangeMin;
			RangeMax = source.RangeMax;
			IsDummyYAxis = source.IsDummyYAxis;
		}

		public bool ShowGridLines { get; set; }
		public bool FixedRange { get; set; }
		public double RangeMin { get; set; }
		public double RangeMax { get; set; }
		/// <summary>
		/// Private setter: the sensor type can only be set through a constructor.
		/// </summary>
		public string SensorTypeDescription { get; private set; }
		public bool IsDummyYAxis { get; set; }

		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(XML_TAG_YAXIS);
			// The tag names here (SensorType, IsDummy) differ from the property names; the reader
			// must use these same tags.
			ConfigXml.Write(writer, "SensorType", SensorTypeDescription);
			ConfigXml.Write(writer, "ShowGridLines", ShowGridLines);
			ConfigXml.Write(writer, "FixedRange", FixedRange);
			ConfigXml.Write(writer, "RangeMin", RangeMin);
			ConfigXml.Write(writer, "RangeMax", RangeMax);
			ConfigXml.Write(writer, "IsDummy", IsDummyYAxis);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads one YAxis element if the reader stands on one, else answers null.
		/// </summary>
		public static YAxisConfigData ReadFromXml(XmlReader reader)
		{
			if (!ConfigXml.IsAt(reader, XML_TAG_YAXIS))
				return null;
			reader.ReadStartElement(XML_TAG_YAXIS);
			// SensorType is read before the other tags because the constructor needs it.
			YAxisConfigData data = new YAxisConfigData(ConfigXml.Read(reader, "SensorType", ""));
			data.ShowGridLines = ConfigXml.Read(reader, "ShowGridLines", true);
			data.FixedRange = ConfigXml.Read(reader, "FixedRange", false);
			data.RangeMin = ConfigXml.Read(reader, "RangeMin", 0.0);
			// With no stored range, both limits read as 0.0.
			data.RangeMax = ConfigXml.Read(reader, "RangeMax", 0.0);
			data.IsDummyYAxis = ConfigXml.Read(reader, "IsDummy", false);
			ConfigXml.ReadEnd(reader, XML_TAG_YAXIS);
			return data;
		}
	}
}
