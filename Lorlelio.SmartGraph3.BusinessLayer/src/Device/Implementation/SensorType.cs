using System.Windows.Media;
using System.Xml.Serialization;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// A sensor type with the colour its curves get by default in the diagrams. Stored with
    /// XmlSerializer in the sensor type colour file (type and colour).
    /// </summary>
    public class SensorType : ISensorType
    {
        public SensorType()
        {
            DefaultColor = Colors.Black;
        }

        public SensorType(SensorTypeEnum sensor_type, Color default_color)
        {
            STypeEnum = sensor_type;
            DefaultColor = default_color;
        }

        public SensorTypeEnum STypeEnum { get; set; }

        public string Description
        {
            get { return SensorTypeInfo.GetDescription(STypeEnum); }
        }

        public Color DefaultColor { get; set; }

        [XmlIgnore]
        public Brush ColorBrush
        {
            get { return new SolidColorBrush(DefaultColor); }
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
