namespace Lorlelio.Tools.XML
{
	using System;
	using System.Xml;

	/// <summary>
	/// Helpers for the XML files whose elements hold simple child tags in a fixed order.
	/// </summary>
	public class MyXmlFormatter
	{
		/// <summary>
		/// If the next element is tag, reads its text into value, moves past it and answers true;
		/// otherwise leaves reader and value as they are and answers false.
		/// </summary>
		public bool GetXmlTag(XmlReader reader, string tag, ref string value)
		{
			reader.MoveToContent();
			if (reader.NodeType != XmlNodeType.Element || reader.Name != tag)
				return false;

			value = reader.ReadElementContentAsString();
			return true;
		}

		/// <summary>
		/// Appends &lt;tag&gt;value&lt;/tag&gt; to parent.
		/// </summary>
		public void AddXmlElement(XmlDocument doc, XmlElement parent, string tag, string value)
		{
			XmlElement element = doc.CreateElement(tag);
			element.InnerText = value ?? "";
			parent.AppendChild(element);
		}

		/// <summary>
		/// Moves on to the end tag end_tag of the element being read and consumes it, skipping
		/// whatever this element still holds (also after a read error). It stops without
		/// consuming, answering false, where the end tag is missing: at the start of a following
		/// element named next_tag1 or next_tag2, at the end tag of the enclosing element, or at
		/// the end of the document.
		/// </summary>
		public bool ReadEndTag(XmlReader reader, string end_tag, string next_tag1, string next_tag2)
		{
			while (!reader.EOF)
			{
				reader.MoveToContent();

				if (reader.NodeType == XmlNodeType.EndElement)
				{
					if (reader.Name != end_tag)
						return false;
					reader.ReadEndElement();
					return true;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == next_tag1 || reader.Name == next_tag2)
						return false;
					reader.Skip();
				}
				else if (!reader.EOF)
				{
					reader.Read();
				}
			}
			return false;
		}
	}
}
