/*
 * Defines a sensor type by its enum value and text description, plus a settable default diagram
 * color and a read-only brush.
 */
using System.Xml.Serialization;

using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using System.Windows.Media;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// 	Allgemeine SensorTypeDefinition
	/// </summary>
    public interface ISensorType
    {
		SensorTypeEnum STypeEnum { get; set; }
		string Description { get; }

		/// <summary>
		/// SmartGRAPH3 Diagrammstandardfarbe
		/// </summary>
		System.Windows.Media.Color DefaultColor { get; set; }

		/// <summary>
		/// XmlIgnore tells XmlSerializer to skip this brush when writing or reading XML.
		/// </summary>
		[XmlIgnore]
		System.Windows.Media.Brush ColorBrush { get; }

		string ToString();
    }

} // end of namespace
