/*
 * Pairs a sensor type with a unit and compares such pairs by value: two infos are equal when both
 * type and unit match. A missing unit counts as UnitTypeEnum.Unknown in both Equals and
 * GetHashCode, so the two stay consistent. Description is built by the static GetDescription,
 * which SensorType also calls, and ToString adds the unit symbol in brackets.
 */
using System;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// What a channel measures: the sensor type and its unit.
    /// </summary>
    [Serializable]
    public class SensorTypeInfo : ISensorTypeInfo
    {
        public SensorTypeInfo()
        {
            // The default constructor sets a unit so one is normally present, but SensorUnit can
            // still be set to null later, which ToString and UnitOf handle.
            SensorUnit = new UnitTypeInfo();
        }

        public SensorTypeInfo(SensorTypeEnum sensor_type, UnitTypeEnum unit_type)
        {
            STypeEnum = sensor_type;
            SensorUnit = new UnitTypeInfo { UTypeEnum = unit_type };
        }

        public SensorTypeEnum STypeEnum { get; set; }

        public IUnitTypeInfo SensorUnit { get; set; }

        public string Description
        {
            get { return GetDescription(STypeEnum); }
        }

        /// <summary>
        /// Translation key "SENSOR_TYPE_" + name in upper case, default the name in words, e.g.
        /// RelHumidity gives "&lt;rel humidity&gt;".
        /// </summary>
        public static string GetDescription(SensorTypeEnum sensor_type)
        {
            string name = sensor_type.ToString();
            return TransLator.TransLate("SENSOR_TYPE_" + name.ToUpperInvariant(), "<" + EnumText.Words(name) + ">");
        }

        /// <summary>
        /// "temperature [°C]"; without a unit symbol only the type.
        /// </summary>
        public override string ToString()
        {
            // A null unit is treated like an empty symbol, so the text is then the description
            // alone.
            string unit = SensorUnit == null ? "" : SensorUnit.UnitString;
            return string.IsNullOrEmpty(unit) ? Description : string.Format("{0} [{1}]", Description, unit);
        }

        public bool Equals(ISensorTypeInfo other)
        {
            if (other == null)
                return false;
            // A null unit on either side compares as Unknown, so an info without a unit equals one
            // whose unit is Unknown.
            return other.STypeEnum == STypeEnum && UnitOf(other) == UnitOf(this);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ISensorTypeInfo);
        }

        public override int GetHashCode()
        {
            // The type goes in the high bits and the unit in the low bits. For example, type 3
            // with unit 2 gives 768 ^ 2 = 770.
            return ((int)STypeEnum << 8) ^ (int)UnitOf(this);
        }

        private static UnitTypeEnum UnitOf(ISensorTypeInfo info)
        {
            return info.SensorUnit == null ? UnitTypeEnum.Unknown : info.SensorUnit.UTypeEnum;
        }
    }
}
