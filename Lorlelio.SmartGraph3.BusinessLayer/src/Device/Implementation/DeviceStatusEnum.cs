/*
 * States a device goes through while connecting, reading, writing, updating firmware and polling.
 * Values are implicit, from StatusUnknown = 0, the default, to StatusProcessingNewData = 25.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    [Serializable]
	public enum DeviceStatusEnum
	{
		StatusUnknown = 0,
		StatusIdle,
		StatusConnecting,
		StatusConnected,
		StatusReadingConfig,
		StatusReadingData,
		StatusBusy,
		StatusConnectError,
		StatusDeviceError,
		StatusNewDevice,
		StatusConfigChanged,
		StatusDeviceChanged,
		StatusDone,
		StatusDeviceOnPortChanged,
		StatusWaiting,
		StatusWritingConfig,
		StatusSettingClock,
		StatusClearMemory,
		StatusReset,
		StatusUpdatingFirmware,
		StatusAbortingAction,
		StatusAutoPollNext,
		StatusConfigFileWritten,
		StatusWritingData,
		StatusWritingConfigFile,
        /// <summary>
        /// Last member, value 25; adding members here keeps earlier values stable.
        /// </summary>
        StatusProcessingNewData
	}
}
