/*
 * Wraps one EventTypeEnum value from a protocol entry and turns it into readable, translated text
 * when asked. The constructor stores the value in a readonly field, and EventType returns it
 * unchanged. Description and ToString both go through the private static GetDescription, which
 * maps each enum member to a translator key and a bracketed English text. Nothing is cached, so
 * every read of Description calls TransLator again. When an instance is serialized, the enum value
 * is its only state.
 */
using System;

using Lorlelio.Tools.Translator;

using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation
{
    [Serializable]
    public class ProtocolEntryEventType : IProtocolEntryEventType
    {
        /// <summary>
        /// Set once in the constructor and never changed, so an instance describes the same event
        /// type for its whole life; it is also the only field serialization carries.
        /// </summary>
        private readonly EventTypeEnum m_type;

        /// <summary>
        /// Any EventTypeEnum value is accepted, including casts of numbers that name no member;
        /// nothing is checked here, and such values reach the default branch of GetDescription when
        /// described.
        /// </summary>
        public ProtocolEntryEventType(EventTypeEnum evt_type)
        {
            this.m_type = evt_type;
        }

        /// <summary>
        /// Returns the stored value as given, even when Description falls back to the unsupported
        /// text for it.
        /// </summary>
        public EventTypeEnum EventType
        {
            get { return m_type; }
        }

        /// <summary>
        /// Recomputed on every read rather than stored, so the text reflects what TransLator
        /// returns at the moment of the read, not at construction or before deserialization.
        /// </summary>
        public string Description
        {
            get { return GetDescription(this.m_type); }
        }

        /// <summary>
        /// One case per supported member, each returning at once with the result of
        /// TransLator.TransLate for a key and a bracketed English text. The key string, not the
        /// enum name, decides what is looked up, and several keys differ from their member names.
        /// For example, DeviceOnlineMeasureDataRead passes EVENT_TYPE_DEVICE_DATA_READ_OK. A newly
        /// added enum member without a case here is still described, but through the default
        /// branch.
        /// </summary>
        private static string GetDescription(EventTypeEnum evt_type)
        {
            switch (evt_type)
            {
                // Unknown is an ordinary member with its own key, kept apart from the default
                // branch that handles values with no case.
                case EventTypeEnum.Unknown: return TransLator.TransLate("EVENT_TYPE_UNKNOWN", "<unknown>");
                case EventTypeEnum.ProgramStarted: return TransLator.TransLate("EVENT_TYPE_PROGRAM_STARTED", "<program started>");
                case EventTypeEnum.ProgramStopped: return TransLator.TransLate("EVENT_TYPE_PROGRAM_STOPPED", "<program stopped>");
                case EventTypeEnum.ProtocolOptionChanged: return TransLator.TransLate("EVENT_TYPE_PROTOCOL_OPTION_CHANGED", "<protocol option changed>");
                case EventTypeEnum.ProgramOptionChanged: return TransLator.TransLate("EVENT_TYPE_PROGRAM_OPTION_CHANGED", "<program option changed>");
                case EventTypeEnum.DeviceAdded: return TransLator.TransLate("EVENT_TYPE_DEVICE_ADDED", "<device added>");
                case EventTypeEnum.DeviceRemoved: return TransLator.TransLate("EVENT_TYPE_DEVICE_REMOVED", "<device removed>");
                case EventTypeEnum.DeviceOnlineMeasureDataRead: return TransLator.TransLate("EVENT_TYPE_DEVICE_DATA_READ_OK", "<measurement data read>");
                case EventTypeEnum.DeviceReadOnlineDataError: return TransLator.TransLate("EVENT_TYPE_DEVICE_DATA_READ_ERROR", "<error reading measurement data>");
                case EventTypeEnum.DeviceStoredMeasureDataRead: return TransLator.TransLate("EVENT_TYPE_DEVICE_STORED_DATA_READ_OK", "<stored measurement data read>");
                case EventTypeEnum.DeviceReadStoredDataError: return TransLator.TransLate("EVENT_TYPE_DEVICE_STORED_DATA_READ_ERROR", "<error reading stored data>");
                case EventTypeEnum.DeviceConfigRead: return TransLator.TransLate("EVENT_TYPE_DEVICE_CONFIG_READ_OK", "<configuration read>");
                // The config read and write error keys put their words in a different order from
                // the member names (DeviceReadConfigError uses
                // EVENT_TYPE_ERROR_READING_DEVICE_CONFIG), so a translation entry for these has to
                // be found by the key string and not by the enum name.
                case EventTypeEnum.DeviceReadConfigError: return TransLator.TransLate("EVENT_TYPE_ERROR_READING_DEVICE_CONFIG", "<error reading device config>");
                case EventTypeEnum.DeviceConfigWritten: return TransLator.TransLate("EVENT_TYPE_DEVICE_CONFIG_WRITTEN_OK", "<configuration written>");
                case EventTypeEnum.DeviceConfigWriteError: return TransLator.TransLate("EVENT_TYPE_ERROR_WRITING_DEVICE_CONFIG", "<error writing device config>");
                case EventTypeEnum.DeviceErrorOpenConnection: return TransLator.TransLate("EVENT_TYPE_ERROR_OPEN_CONNECTION", "<error opening connection>");
                case EventTypeEnum.DeviceErrorIdentifyDevice: return TransLator.TransLate("EVENT_TYPE_ERROR_IDENTIFYING_DEVICE", "<error identifying device>");
                case EventTypeEnum.DeviceErrorWrongDevice: return TransLator.TransLate("EVENT_TYPE_ERROR_WRONG_DEVICE", "<wrong device connected to port>");
                case EventTypeEnum.DeviceIOError: return TransLator.TransLate("EVENT_TYPE_DEVICE_IO_ERROR", "<error communicating with device>");
                case EventTypeEnum.DeviceConfigChange: return TransLator.TransLate("EVENT_TYPE_DEVICE_CONFIG_CHANGE", "<device configuration changed>");
                case EventTypeEnum.DeviceConfigExternalChange: return TransLator.TransLate("EVENT_TYPE_DEVICE_CONFIG_EXTERNAL_CHANGE", "<device configuration changed outside program>");
                case EventTypeEnum.DeviceClockSynced: return TransLator.TransLate("EVENT_TYPE_DEVICE_CLOCK_SYNCED", "<device clock synced>");
                case EventTypeEnum.DeviceClockSyncError: return TransLator.TransLate("EVENT_TYPE_DEVICE_CLOCK_SYNC_ERROR", "<error syncing device clock>");
                case EventTypeEnum.DeviceMemCleared: return TransLator.TransLate("EVENT_TYPE_DEVICE_MEMORY_CLEARED", "<device memory cleared>");
                case EventTypeEnum.DeviceMemClearError: return TransLator.TransLate("EVENT_TYPE_DECICE_MEMORY_CLEAR_ERROR", "<device memory clear error>");
                case EventTypeEnum.DeviceReset: return TransLator.TransLate("EVENT_TYPE_DEVICE_RESET", "<device reset>");
                case EventTypeEnum.DeviceResetError: return TransLator.TransLate("EVENT_TYPE_DEVICE_RESET_ERROR", "<device reset error>");
                case EventTypeEnum.SensorThresholdExceeded: return TransLator.TransLate("EVENT_TYPE_ALARM_THRESHOLD_EXCEEDED", "<value exceeded alarm threshold>");
                case EventTypeEnum.SensorThresholdOk: return TransLator.TransLate("EVENT_TYPE_ALARM_THRESHOLD_OK", "<value within alarm threshold>");
                case EventTypeEnum.AlarmEmailSent: return TransLator.TransLate("EVENT_TYPE_ALARM_EMAIL_SENT", "<alarm email sent>");
                case EventTypeEnum.AlarmSMSSent: return TransLator.TransLate("EVENT_TYPE_ALARM_SMS_SENT", "<alarm sms sent>");
                case EventTypeEnum.UnknownDeviceId: return TransLator.TransLate("EVENT_TYPE_UNKNOWN_DEVICE_ID", "<device id is unknown/not configured>");
                case EventTypeEnum.UnknownUserId: return TransLator.TransLate("EVENT_TYPE_UNKNOWN_USER_ID", "<user id is unknown/not configured>");
                case EventTypeEnum.Exception: return TransLator.TransLate("EVENT_TYPE_EXCEPTION", "<exception>");
                case EventTypeEnum.FileError: return TransLator.TransLate("EVENT_TYPE_FILE_ERROR", "<file error>");
                case EventTypeEnum.FileMoved: return TransLator.TransLate("EVENT_TYPE_FILE_MOVED", "<file moved>");
                case EventTypeEnum.DirMoved: return TransLator.TransLate("EVENT_TYPE_DIR_MOVED", "<directory moved>");
                case EventTypeEnum.NotImplemented: return TransLator.TransLate("EVENT_TYPE_NOT_IMPLEMENTED", "<function not yet implemented>");
                case EventTypeEnum.ConfigRestriction: return TransLator.TransLate("EVENT_TYPE_CONFIG_RESTRICTION", "<configuration restriction>");
                case EventTypeEnum.ConfigFileError: return TransLator.TransLate("EVENT_TYPE_CONFIG_FILE_ERROR", "<configuration error>");
                case EventTypeEnum.DeviceErrorNoPort: return TransLator.TransLate("EVENT_TYPE_NO_COM_PORT_FOR_DEVICE", "<no com port>");
                case EventTypeEnum.ExportError: return TransLator.TransLate("EVENT_TYPE_EXPORT_ERROR", "<error exporting data>");
                case EventTypeEnum.PrintingError: return TransLator.TransLate("EVENT_TYPE_PRINTING_ERROR", "<error printing document>");
                case EventTypeEnum.CommunicationError: return TransLator.TransLate("EVENT_TYPE_COMMUNICATION_ERROR", "<communication error>");
                case EventTypeEnum.DeviceErrorAutoPollDisabled: return TransLator.TransLate("EVENT_TYPE_DEVICE_ERROR_AUTO_POLL_DISABLED", "<auto poll for device disabled!>");
                case EventTypeEnum.DeviceFirmwareUpdated: return TransLator.TransLate("EVENT_TYPE_DEVICE_FIRMWARE_UPDATED", "<firmware updated>");
                case EventTypeEnum.DeviceFirmwareUpdateError: return TransLator.TransLate("EVENT_TYPE_DEVICE_FIRMWARE_UPDATE_ERROR", "<error updating firmware>");
                case EventTypeEnum.DeviceNetworkConfigChangeOk: return TransLator.TransLate("EVENT_TYPE_DEVICE_NETWORK_CONFIG_CHANGE_OK", "<device accepted network config change>");
                case EventTypeEnum.DeviceLicenseChangedOk: return TransLator.TransLate("EVENT_TYPE_DEVICE_LICENSE_CHANGED_OK", "<license settings for device changed>");
                case EventTypeEnum.DeviceLicenseChangedError: return TransLator.TransLate("EVENT_TYPE_DEVICE_LICENSE_CHANGED_ERROR", "<error setting device license>");
                case EventTypeEnum.DeviceLicenseInvalid: return TransLator.TransLate("EVENT_TYPE_DEVICE_LICENSE_INVALID", "<license for device is invalid>");

                case EventTypeEnum.DeviceIsBusy: return TransLator.TransLate("EVENT_TYPE_DEVICE_IS_BUSY", "<device is busy>");
                
                case EventTypeEnum.CriticalSectionLockTimeout: return TransLator.TransLate("EVENT_TYPE_CRITICAL_SECTION_LOCK_TIMEOUT", "<timeout locking critical section>");
                
                case EventTypeEnum.UserAdded: return TransLator.TransLate("EVENT_TYPE_USER_ADDED", "<user added>");
                case EventTypeEnum.UserLoggedOn: return TransLator.TransLate("EVENT_TYPE_USER_LOGGED_ON", "<user logged on>");
                case EventTypeEnum.UserDeleted: return TransLator.TransLate("EVENT_TYPE_USER_DELETED", "<user deleted>");
                case EventTypeEnum.UserChanged: return TransLator.TransLate("EVENT_TYPE_USER_CHANGED", "<user settings changed>");
                case EventTypeEnum.UserLoggedOff: return TransLator.TransLate("EVENT_TYPE_USER_LOGGED_OFF", "<user logged off>");

               // Covers both members that have no case and numbers that name no member. The
               // translated unsupported text is followed by a space and the enum's own ToString.
               // For an unmatched named member that is its name. For (EventTypeEnum)999 with no
               // member of that value it is "999", so the result ends in " 999".
               default: return string.Format("{0} {1}", TransLator.TransLate("EVENT_TYPE_UNSUPPORTED", "unknown/unsupported event type"), evt_type);
            }
        }

        /// <summary>
        /// Returning Description here means string formatting or concatenation of the object yields
        /// the translated event text instead of the type name.
        /// </summary>
        public override string ToString()
        {
          return this.Description;
        }
    }
}
