/*
 * Lists the protocol event kinds: program start and stop, option changes, device data,
 * configuration, clock, memory, reset, firmware, network and license outcomes, alarm thresholds
 * and notifications, file, export and communication errors, and user actions.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation
{
    [Serializable]
    public enum EventTypeEnum
    {
        /// <summary>
        /// Only Unknown has an explicit number, and each later member takes the previous value plus
        /// one. So ProgramStarted is 1, and inserting a member renumbers every member after it.
        /// </summary>
        Unknown = 0,
        ProgramStarted,
        ProgramStopped,
        ProtocolOptionChanged,
        ProgramOptionChanged,
        DeviceAdded,
        DeviceRemoved,
        DeviceOnlineMeasureDataRead,
        DeviceReadOnlineDataError,
        DeviceStoredMeasureDataRead,
        DeviceReadStoredDataError,
        DeviceConfigRead,
        DeviceReadConfigError,
        DeviceConfigWritten,
        DeviceConfigWriteError,
        DeviceErrorOpenConnection,
        DeviceErrorIdentifyDevice,
        DeviceErrorWrongDevice,
        DeviceIOError,
        DeviceConfigChange,
        DeviceConfigExternalChange,
        DeviceClockSynced,
        DeviceClockSyncError,
        DeviceMemCleared,
        DeviceMemClearError,
        DeviceReset,
        DeviceResetError,
        SensorThresholdExceeded,
        SensorThresholdOk,
        AlarmEmailSent,
        AlarmSMSSent,

        /// <summary>
        /// Blank lines only group the members and numbering carries on, so AlarmSMSSent is 30 and
        /// UnknownDeviceId is 31.
        /// </summary>
        UnknownDeviceId,
        UnknownUserId,
        Exception,

        FileError,
        FileMoved,
        DirMoved,
        NotImplemented,
        ConfigRestriction,
        ConfigFileError,
        DeviceErrorNoPort,
        ExportError,
        PrintingError,
        CommunicationError,
        DeviceErrorAutoPollDisabled,
        DeviceFirmwareUpdated,
        DeviceFirmwareUpdateError,
        DeviceNetworkConfigChangeOk,
        DeviceLicenseChangedOk,
        DeviceLicenseChangedError,
        DeviceLicenseInvalid,

        DeviceIsBusy,
        CriticalSectionLockTimeout,

        UserAdded,
        UserLoggedOn,
        UserChanged,
        UserDeleted,
        UserLoggedOff
    }
}
