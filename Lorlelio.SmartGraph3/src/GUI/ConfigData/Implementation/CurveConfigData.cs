/*
 * Holds how one sensor's curve is drawn in a diagram and converts it to and from a Curve element
 * of the view configuration. Colour, dash style and visibility are plain settable values.
 * LineBrush, DiagramBackgroundColor and Dashes derive WPF objects from them for binding, and the
 * background comes from the diagram settings given at construction. The line style is stored as
 * its index into LineStyles, so reading and writing depend on that array keeping its order.
 */
using System;
using System.Windows.Media;
using System.Xml;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
	/// <summary>
	/// Appearance of one curve of a diagram, linked to its sensor channel by SensorId.
	/// </summary>
	[Serializable]
	public class CurveConfigData : ICurveConfigData
	{
		private const string XML_TAG_CURVE = "Curve";

		/// <summary>
		/// The line styles a curve can take, in the order the settings dialog offers them; the
		/// file stores the index.
		/// </summary>
		public static readonly DashStyle[] LineStyles = { DashStyles.Solid, DashStyles.Dash, DashStyles.Dot, DashStyles.DashDot, DashStyles.DashDotDot };

		private readonly IDiagramSettings m_diagram_settings;
		private Color m_line_color = Colors.Black;

		public CurveConfigData(Guid sensor_id, IDiagramSettings diagram_settings)
		{
			SensorId = sensor_id;
			m_diagram_settings = diagram_settings;
			ShowCurve = true;
			LineStyle = DashStyles.Solid;
		}

		/// <summary>
		/// Chains to the first constructor for SensorId and the defaults, then overwrites every
		/// stored setting with the source's value.
		/// </summary>
		public CurveConfigData(ICurveConfigData source, IDiagramSettings diagram_settings) : this(source.SensorId, diagram_settings)
		{
			ShowCurve = source.ShowCurve;
			LineColor = source.LineColor;
			LineStyle = source.LineStyle;
			ShowAlarmLimits = source.ShowAlarmLimits;
			Name = source.Name;
			Description = source.Description;
		}

		public Guid SensorId { get; set; }
		public bool ShowCurve { get; set; }

		public Color LineColor
		{
			get { return m_line_color; }
			set { m_line_color = value; }
		}

		/// <summary>
		/// A new brush is made on each get, so a changed LineColor shows only when the binding
		/// reads this property again.
		/// </summary>
		public Brush LineBrush { get { return new SolidColorBrush(m_line_color); } }

		public SolidColorBrush DiagramBackgroundColor
		{
			// Falls back to white when the curve was built without diagram settings.
			get { return new SolidColorBrush(m_diagram_settings != null ? m_diagram_settings.DiagramBackgroundColor : Colors.White); }
		}

		public DashStyle LineStyle { get; set; }

		public DoubleCollection Dashes { get { return LineStyle.Dashes; } }

		public bool ShowAlarmLimits { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }

		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(XML_TAG_CURVE);
			ConfigXml.Write(writer, "SensorId", SensorId);
			ConfigXml.Write(writer, "ShowCurve", ShowCurve);
			ConfigXml.Write(writer, "LineColor", LineColor.ToString());
			// A style not found in LineStyles makes IndexOf return -1, which Math.Max turns into
			// 0, so such a style is saved as Solid.
			ConfigXml.Write(writer, "LineStyle", Math.Max(0, Array.IndexOf(LineStyles, LineStyle)));
			ConfigXml.Write(writer, "ShowAlarmLimits", ShowAlarmLimits);
			ConfigXml.Write(writer, "Name", Name);
			ConfigXml.Write(writer, "Description", Description);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads one Curve element if the reader stands on one, else answers null.
		/// </summary>
		public static CurveConfigData ReadFromXml(XmlReader reader, IDiagramSettings diagram_settings)
		{
			// The tags below must come in the order WriteToXml writes them: each Read call takes
			// its tag only when it is the next element, and otherwise the default stays.
			if (!ConfigXml.IsAt(reader, XML_TAG_CURVE))
				return null;
			reader.ReadStartElement(XML_TAG_CURVE);
			CurveConfigData data = new CurveConfigData(ConfigXml.Read(reader, "SensorId", Guid.Empty), diagram_settings);
			data.ShowCurve = ConfigXml.Read(reader, "ShowCurve", true);
			// The default string is the same opaque black that m_line_color starts with, and
			// ColorConverter parses the form that Color.ToString wrote.
			data.LineColor = (Color)ColorConverter.ConvertFromString(ConfigXml.Read(reader, "LineColor", "#FF000000"));
			int style = ConfigXml.Read(reader, "LineStyle", 0);
			// An index outside the array falls back to 0, Solid; for example, 7 with five styles
			// gives Solid.
			data.LineStyle = LineStyles[style >= 0 && style < LineStyles.Length ? style : 0];
			data.ShowAlarmLimits = ConfigXml.Read(reader, "ShowAlarmLimits", false);
			data.Name = ConfigXml.Read(reader, "Name", "");
			data.Description = ConfigXml.Read(reader, "Description", "");
			ConfigXml.ReadEnd(reader, XML_TAG_CURVE);
			return data;
		}
	}
}
