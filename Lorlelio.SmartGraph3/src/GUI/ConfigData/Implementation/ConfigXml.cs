using System;
using System.Globalization;
using System.Xml;
using Lorlelio.Tools.XML;

namespace Lorlelio.SmartGraph3.GUI.ConfigData.Implementation
{
	/// <summary>
	/// Reads and writes the simple child tags of ViewConfiguration.xml. A reader call takes the tag
	/// if it is the next element and otherwise keeps the given default, so older files that lack a
	/// tag still load.
	/// </summary>
	internal static class ConfigXml
	{
		private static readonly MyXmlFormatter m_formatter = new MyXmlFormatter();

		public static void Write(XmlWriter writer, string tag, string value)
		{
			writer.WriteElementString(tag, value ?? "");
			writer.WriteString("\n");
		}

		public static void Write(XmlWriter writer, string tag, bool value) { Write(writer, tag, XmlConvert.ToString(value)); }
		public static void Write(XmlWriter writer, string tag, int value) { Write(writer, tag, XmlConvert.ToString(value)); }
		public static void Write(XmlWriter writer, string tag, double value) { Write(writer, tag, XmlConvert.ToString(value)); }
		public static void Write(XmlWriter writer, string tag, Guid value) { Write(writer, tag, XmlConvert.ToString(value)); }
		public static void Write(XmlWriter writer, string tag, DateTime value) { Write(writer, tag, value.ToString("o", CultureInfo.InvariantCulture)); }

		public static string Read(XmlReader reader, string tag, string default_value)
		{
			string value = "";
			return m_formatter.GetXmlTag(reader, tag, ref value) ? value : default_value;
		}

		public static bool Read(XmlReader reader, string tag, bool default_value)
		{
			string value = Read(reader, tag, (string)null);
			return value == null ? default_value : XmlConvert.ToBoolean(value);
		}

		public static int Read(XmlReader reader, string tag, int default_value)
		{
			string value = Read(reader, tag, (string)null);
			return value == null ? default_value : XmlConvert.ToInt32(value);
		}

		public static double Read(XmlReader reader, string tag, double default_value)
		{
			string value = Read(reader, tag, (string)null);
			return value == null ? default_value : XmlConvert.ToDouble(value);
		}

		public static Guid Read(XmlReader reader, string tag, Guid default_value)
		{
			string value = Read(reader, tag, (string)null);
			return value == null ? default_value : XmlConvert.ToGuid(value);
		}

		public static DateTime Read(XmlReader reader, string tag, DateTime default_value)
		{
			string value = Read(reader, tag, (string)null);
			return value == null ? default_value : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		/// <summary>
		/// True when the reader stands on the start of an element named tag.
		/// </summary>
		public static bool IsAt(XmlReader reader, string tag)
		{
			reader.MoveToContent();
			return reader.NodeType == XmlNodeType.Element && reader.Name == tag;
		}

		/// <summary>
		/// Consumes the end tag of the element being read, skipping what this version does not know.
		/// </summary>
		public static bool ReadEnd(XmlReader reader, string tag)
		{
			return m_formatter.ReadEndTag(reader, tag, null, null);
		}
	}
}
