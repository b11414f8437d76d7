using System;
using Lorlelio.Tools.IniFile;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation
{
    /// <summary>
    /// A channel of a serial logger. In the logger's EEPROM a channel is four bytes: sensor board,
    /// sensor type, storage mode, alarm mode. The device reads the board byte and hands the rest to
    /// ParseFromBuffer; WriteToBuffer writes the three bytes back (with the edited sensor type).
    /// Values come as raw 16-bit numbers spread over the sensor type's range.
    /// </summary>
    [Serializable]
    public class LoggerSensorChannel : SensorChannel, ILoggerSensorChannel
    {
        private const int CHANNEL_BYTES = 3;

        private LoggerSensorTypeInfo m_logger_type_info = new LoggerSensorTypeInfo();

        public ILoggerSensorTypeInfo LoggerSTypeInfo
        {
            get { return m_logger_type_info; }
        }

        public byte ChannelStorageMode { get; private set; }
        public byte AlarmMode { get; private set; }

        /// <summary>
        /// Sets the sensor type, unit and range from the type bytes; an inactive or unknown type
        /// makes the channel inactive.
        /// </summary>
        public bool ParseFromBuffer(byte sensor_pcb, byte[] buffer, ref ushort offset)
        {
            if (buffer == null || offset + CHANNEL_BYTES > buffer.Length)
                return false;
            m_logger_type_info.SetEESensorType(buffer[offset], sensor_pcb);
            ChannelStorageMode = buffer[offset + 1];
            AlarmMode = buffer[offset + 2];
            offset += CHANNEL_BYTES;
            ApplySensorType();
            return true;
        }

        public bool WriteToBuffer(byte[] buffer, ref ushort offset, byte channel_mode)
        {
            if (buffer == null || offset + CHANNEL_BYTES > buffer.Length)
                return false;
            buffer[offset] = (byte)m_logger_type_info.EditedLoggerSTypeEnum;
            buffer[offset + 1] = channel_mode;
            buffer[offset + 2] = AlarmMode;
            offset += CHANNEL_BYTES;
            return true;
        }

        /// <summary>
        /// A value logged after the poll started (by the logger's clock) belongs to the next poll
        /// and is not taken.
        /// </summary>
        public bool AddLoggerFormatedValue(ushort raw_value, DateTime meas_ts, DateTime poll_start_ts)
        {
            if (poll_start_ts > DateTime.MinValue && Utc(meas_ts) > Utc(poll_start_ts))
                return false;
            SensorValue value = new SensorValue();
            value.MeasureTime = meas_ts;
            if (!value.SetLoggerFormattedValue(raw_value, ValMin, ValMax))
                return false;
            SensorValuesFromDevice.Add(value);
            return true;
        }

        private static DateTime Utc(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
        }

        private void ApplySensorType()
        {
            LoggerSensorTypeEnum type = m_logger_type_info.LoggerSTypeEnum;
            STypeInfo = new SensorTypeInfo(m_logger_type_info.ToSensorType(), m_logger_type_info.LoggerSensorTypeToUnit());
            ValMin = m_logger_type_info.GetMinValFromType();
            ValMax = m_logger_type_info.GetMaxValFromType();
            IsActive = type != LoggerSensorTypeEnum.SensorTypeInactive && type != LoggerSensorTypeEnum.SensorTypeInvalid;
            EditedIsActive = IsActive;
            IsConfigActive = IsActive;
        }

        protected override bool WriteChannelToIni(IniFile ini)
        {
            bool ok = ini.IniWriteInt32(INI_SECTION, "LoggerSensorType", (int)m_logger_type_info.LoggerSTypeEnum);
            ok &= ini.IniWriteInt32(INI_SECTION, "LoggerSensorPCB", (int)m_logger_type_info.LoggerSensorPCB);
            ok &= ini.IniWriteByte(INI_SECTION, "ChannelStorageMode", ChannelStorageMode);
            ok &= ini.IniWriteByte(INI_SECTION, "AlarmMode", AlarmMode);
            return ok;
        }

        /// <summary>
        /// Takes the logger type back without touching the stored range and activity.
        /// </summary>
        protected override bool ReadChannelFromIni(IniFile ini)
        {
            int type = ini.IniReadInt32(INI_SECTION, "LoggerSensorType", (int)LoggerSensorTypeEnum.SensorTypeInvalid);
            int pcb = ini.IniReadInt32(INI_SECTION, "LoggerSensorPCB", (int)LoggerSensorPCBEnum.PCBInvalid);
            m_logger_type_info.SetEESensorType(type >= 0 && type <= byte.MaxValue ? (byte)type : byte.MaxValue,
                                               pcb >= 0 && pcb <= byte.MaxValue ? (byte)pcb : byte.MaxValue);
            ChannelStorageMode = ini.IniReadByte(INI_SECTION, "ChannelStorageMode", 0);
            AlarmMode = ini.IniReadByte(INI_SECTION, "AlarmMode", 0);
            return true;
        }
    }
}
