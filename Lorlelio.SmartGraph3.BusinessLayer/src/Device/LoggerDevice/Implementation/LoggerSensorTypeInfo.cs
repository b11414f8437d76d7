/*
 * Turns the two bytes a logger stores for a channel's sensor into typed values, and derives from
 * the logger type the general sensor type, the unit, the value range and translated descriptions.
 * SetEESensorType fills the read type and board. The edited type starts as a copy of the read type
 * and can then be changed on its own, so the range getters can answer for either. SensorTypeOf,
 * UnitOf and Range are static lookups, and Range goes through UnitOf, so a type with no unit gets
 * the empty range 0..0. Equality and the hash use only the read type and the board.
 */
using System;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation
{
    /// <summary>
    /// The sensor type of a logger channel as the logger keeps it (type and sensor board bytes),
    /// with the general sensor type, the unit and the range its 16-bit raw values span.
    /// </summary>
    [Serializable]
    public class LoggerSensorTypeInfo : ILoggerSensorTypeInfo
    {
        /// <summary>
        /// Until SetEESensorType runs, all three values are invalid, so the sensor type is Unknown,
        /// the unit None and the range 0..0.
        /// </summary>
        public LoggerSensorTypeInfo()
        {
            LoggerSTypeEnum = LoggerSensorTypeEnum.SensorTypeInvalid;
            EditedLoggerSTypeEnum = LoggerSensorTypeEnum.SensorTypeInvalid;
            LoggerSensorPCB = LoggerSensorPCBEnum.PCBInvalid;
        }

        public LoggerSensorTypeEnum LoggerSTypeEnum { get; private set; }
        /// <summary>
        /// The public setter lets an editor change this without touching the read type;
        /// SetEESensorType overwrites it again.
        /// </summary>
        public LoggerSensorTypeEnum EditedLoggerSTypeEnum { get; set; }
        public LoggerSensorPCBEnum LoggerSensorPCB { get; private set; }

        /// <summary>
        /// Key "LOGGER_SENSOR_TYPE_" + name; default the general type with its unit.
        /// </summary>
        public string LoggerSTypeDescription
        {
            get
            {
                // An empty unit string leaves out the brackets; a unit string "X" gives the
                // default text "<description> [X]".
                string unit = new UnitTypeInfo { UTypeEnum = UnitOf(LoggerSTypeEnum) }.UnitString;
                string text = SensorTypeInfo.GetDescription(SensorTypeOf(LoggerSTypeEnum)) + (unit.Length > 0 ? " [" + unit + "]" : "");
                // The key uses the enum member name upper-cased with the invariant culture, so the
                // key does not depend on the user's culture.
                return TransLator.TransLate("LOGGER_SENSOR_TYPE_" + LoggerSTypeEnum.ToString().ToUpperInvariant(), text);
            }
        }

        public string LoggerSensorPcbDescription
        {
            get
            {
                // A member name starting with "PCB" loses that prefix before EnumText.Words builds
                // the default shown in angle brackets; other names go in whole.
                string name = LoggerSensorPCB.ToString();
                return TransLator.TransLate("LOGGER_SENSOR_PCB_" + name.ToUpperInvariant(),
                    "<" + EnumText.Words(name.StartsWith("PCB") ? name.Substring(3) : name) + ">");
            }
        }

        public SensorTypeEnum ToSensorType()
        {
            return SensorTypeOf(LoggerSTypeEnum);
        }

        /// <summary>
        /// Bytes that name no type or board give SensorTypeInvalid and PCBInvalid.
        /// </summary>
        public void SetEESensorType(byte sensor_type_ee, byte sensor_pcb_ee)
        {
            // The byte is checked against the named members before the cast. A byte with no named
            // member gives SensorTypeInvalid, so the lookups fall to their defaults (Unknown,
            // None, 0..0) instead of carrying an unnamed value.
            LoggerSTypeEnum = Enum.IsDefined(typeof(LoggerSensorTypeEnum), (int)sensor_type_ee)
                ? (LoggerSensorTypeEnum)sensor_type_ee : LoggerSensorTypeEnum.SensorTypeInvalid;
            // Reading from the logger discards any edit, so both sets of range getters agree until
            // the type is edited again.
            EditedLoggerSTypeEnum = LoggerSTypeEnum;
            // The board byte is checked the same way and falls back to PCBInvalid.
            LoggerSensorPCB = Enum.IsDefined(typeof(LoggerSensorPCBEnum), (int)sensor_pcb_ee)
                ? (LoggerSensorPCBEnum)sensor_pcb_ee : LoggerSensorPCBEnum.PCBInvalid;
        }

        public UnitTypeEnum LoggerSensorTypeToUnit()
        {
            return UnitOf(LoggerSTypeEnum);
        }

        /// <summary>
        /// Each getter takes a new array from Range, where index 0 is the minimum and 1 the
        /// maximum. For a channel read as °C but edited to °F, the Edited variants give -22 and 158
        /// while the others give -30 and 70.
        /// </summary>
        public double GetMinValFromType() { return Range(LoggerSTypeEnum)[0]; }
        public double GetMinValFromEditedType() { return Range(EditedLoggerSTypeEnum)[0]; }
        public double GetMaxValFromType() { return Range(LoggerSTypeEnum)[1]; }
        public double GetMaxValFromEditedType() { return Range(EditedLoggerSTypeEnum)[1]; }

        /// <summary>
        /// The general sensor type and the unit are the ones the logger sensor types name.
        /// </summary>
        private static SensorTypeEnum SensorTypeOf(LoggerSensorTypeEnum type)
        {
            // The C and F variants and the Ext variants of a quantity share one general type.
            // SensorTypeInactive keeps its own Inactive, while SensorTypeInvalid and any member
            // not listed give Unknown.
            switch (type)
            {
                case LoggerSensorTypeEnum.SensorTypeTempC:
                case LoggerSensorTypeEnum.SensorTypeTempF:
                case LoggerSensorTypeEnum.SensorTypeTempCExt:
                case LoggerSensorTypeEnum.SensorTypeTempFExt: return SensorTypeEnum.Temperature;
                case LoggerSensorTypeEnum.SensorTypeRelHum:
                case LoggerSensorTypeEnum.SensorTypeRelHumExt: return SensorTypeEnum.RelHumidity;
                case LoggerSensorTypeEnum.SensorTypeAbsHum:
                case LoggerSensorTypeEnum.SensorTypeAbsHumExt: return SensorTypeEnum.AbsHumidity;
                case LoggerSensorTypeEnum.SensorTypeDewpointC:
                case LoggerSensorTypeEnum.SensorTypeDewpointF:
                case LoggerSensorTypeEnum.SensorTypeDewpointCExt:
                case LoggerSensorTypeEnum.SensorTypeDewpointFExt: return SensorTypeEnum.Dewpoint;
                case LoggerSensorTypeEnum.SensorTypeFlowspeedMS:
                case LoggerSensorTypeEnum.SensorTypeFlowspeedFpm: return SensorTypeEnum.FlowSpeed;
                case LoggerSensorTypeEnum.SensorTypePressurehPa:
                case LoggerSensorTypeEnum.SensorTypeExtendedPressurehPa: return SensorTypeEnum.AbsAirPressure;
                case LoggerSensorTypeEnum.SensorTypeMixingRatioGkg:
                case LoggerSensorTypeEnum.SensorTypeMixingRatioGrlb: return SensorTypeEnum.MixingRatio;
                case LoggerSensorTypeEnum.SensorTypeBuildingMoistureExt: return SensorTypeEnum.BuildingMoisture;
                case LoggerSensorTypeEnum.SensorTypeInactive: return SensorTypeEnum.Inactive;
                default: return SensorTypeEnum.Unknown;
            }
        }

        private static UnitTypeEnum UnitOf(LoggerSensorTypeEnum type)
        {
            // Building moisture shares Percent with relative humidity, so it also gets the range
            // 0..100. Inactive, invalid and unlisted types give None.
            switch (type)
            {
                case LoggerSensorTypeEnum.SensorTypeTempC:
                case LoggerSensorTypeEnum.SensorTypeTempCExt:
                case LoggerSensorTypeEnum.SensorTypeDewpointC:
                case LoggerSensorTypeEnum.SensorTypeDewpointCExt: return UnitTypeEnum.DegC;
                case LoggerSensorTypeEnum.SensorTypeTempF:
                case LoggerSensorTypeEnum.SensorTypeTempFExt:
                case LoggerSensorTypeEnum.SensorTypeDewpointF:
                case LoggerSensorTypeEnum.SensorTypeDewpointFExt: return UnitTypeEnum.DegF;
                case LoggerSensorTypeEnum.SensorTypeRelHum:
                case LoggerSensorTypeEnum.SensorTypeRelHumExt:
                case LoggerSensorTypeEnum.SensorTypeBuildingMoistureExt: return UnitTypeEnum.Percent;
                case LoggerSensorTypeEnum.SensorTypeAbsHum:
                case LoggerSensorTypeEnum.SensorTypeAbsHumExt: return UnitTypeEnum.GM3;
                case LoggerSensorTypeEnum.SensorTypeFlowspeedMS: return UnitTypeEnum.MS;
                case LoggerSensorTypeEnum.SensorTypeFlowspeedFpm: return UnitTypeEnum.Fpm;
                case LoggerSensorTypeEnum.SensorTypePressurehPa:
                case LoggerSensorTypeEnum.SensorTypeExtendedPressurehPa: return UnitTypeEnum.Hpa;
                case LoggerSensorTypeEnum.SensorTypeMixingRatioGkg: return UnitTypeEnum.Gkg;
                case LoggerSensorTypeEnum.SensorTypeMixingRatioGrlb: return UnitTypeEnum.Grlb;
                default: return UnitTypeEnum.None;
            }
        }

        /// <summary>
        /// The range the raw values 0..65535 span: -30..70 °C (-22..158 °F) for temperatures and
        /// dew points, 0..100 % for humidity and moisture; the other quantities cover their usual
        /// air-conditioning range. Inactive and invalid types have none.
        /// </summary>
        private static double[] Range(LoggerSensorTypeEnum type)
        {
            // The range is picked by unit rather than by type, so all types with the same unit
            // share it. Pressure is the only case that also looks at the type.
            switch (UnitOf(type))
            {
                case UnitTypeEnum.DegC: return new double[] { -30, 70 };
                case UnitTypeEnum.DegF: return new double[] { -22, 158 };
                case UnitTypeEnum.Percent: return new double[] { 0, 100 };
                case UnitTypeEnum.GM3: return new double[] { 0, 200 };
                case UnitTypeEnum.MS: return new double[] { 0, 20 };
                case UnitTypeEnum.Fpm: return new double[] { 0, 3937 };
                // Extended pressure covers 0..2000 hPa and plain pressure 300..1100 hPa.
                case UnitTypeEnum.Hpa: return type == LoggerSensorTypeEnum.SensorTypeExtendedPressurehPa ? new double[] { 0, 2000 } : new double[] { 300, 1100 };
                case UnitTypeEnum.Gkg: return new double[] { 0, 300 };
                case UnitTypeEnum.Grlb: return new double[] { 0, 2100 };
                // None and any other unit give 0..0, so minimum and maximum are equal for inactive
                // and invalid channels.
                default: return new double[] { 0, 0 };
            }
        }

        /// <summary>
        /// Lists bound to these objects show the translated type description.
        /// </summary>
        public override string ToString()
        {
            return LoggerSTypeDescription;
        }

        public bool Equals(ILoggerSensorTypeInfo other)
        {
            // Only the read type and the board are compared; two objects that differ only in the
            // edited type are equal.
            return other != null && other.LoggerSTypeEnum == LoggerSTypeEnum && other.LoggerSensorPCB == LoggerSensorPCB;
        }

        public override bool Equals(object obj)
        {
            // A non-null object that does not implement ILoggerSensorTypeInfo casts to null and so
            // compares unequal.
            return Equals(obj as ILoggerSensorTypeInfo);
        }

        public override int GetHashCode()
        {
            // The type goes into the upper 16 bits and the board into the lower bits. Both come
            // from the fields Equals compares, so equal objects hash alike. For example, type
            // value 3 with board value 2 gives (3 << 16) ^ 2 = 196610.
            return ((int)LoggerSTypeEnum << 16) ^ (int)LoggerSensorPCB;
        }
    }
}
