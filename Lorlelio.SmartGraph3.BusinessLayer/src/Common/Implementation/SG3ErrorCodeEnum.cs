/*
 * Application-level error codes for ports, sockets, USB, files, devices, export, printing and the
 * API, numbered implicitly from NoError = 0 up to 58. Because the type is [Serializable] and later
 * values depend on their position, inserting a member anywhere but the end renumbers every member
 * after it.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
	[Serializable]
	public enum SG3ErrorCodeEnum
	{
		/// <summary>
		/// Zero is the default value of the enum, so an unset code reads as NoError.
		/// </summary>
		NoError = 0,
		Unknown,
		ErrorArgumentnullException,
		ErrorConnectionInUse,
		ErrorInvalidPortConfig,
		ErrorInvalidPortName,
		ErrorInvalidPortState,
		ErrorUnauthorizedAccess,
		ErrorOpeningPort,
		ErrorClosingPort,
		ErrorWritingPort,
		ErrorReadingPort,
		ErrorSocketConnect,
		ErrorSocketConnectException,
		ErrorSocketWrite,
		ErrorSocketRead,
		ErrorUsbCreatefile,
		ErrorUsbGetAttributes,
		ErrorUsbWrite,
		ErrorUsbRead,
		/// <summary>
		/// Value 20 here, where CommErrorCodeEnum has ErrorNoIpOrHostName; the two enums give equal
		/// numbers to equal names only from 0 through 19.
		/// </summary>
		ErrorWrongDevice,
		ErrorExternalDeviceConfigChange,
		ErrorFatalAppException,
		ErrorCreatingDirectory,
		ErrorDeletingDirectory,
		ErrorMovingDirectory,
		ErrorCreatingFile,
		ErrorDeletingFile,
		ErrorMovingFile,
		ErrorOpeningFile,
		ErrorReadingFile,
		ErrorWritingFile,
		ErrorAccessingFile,
		ErrorFileDoesNotExist,
		ErrorFileSignatureInvalid,
		ErrorFileSignatureMissing,
		ErrorFileCorrupt,
		ErrorNotImplemented,
		ErrorMaxNumDiagramsInPage,
		ErrorDeviceNotConfigured,
		ErrorNoComPortForDevice,
		ErrorReadingChannelOffline,
		/// <summary>
		/// Numbered 42 here, but 20 in CommErrorCodeEnum, so a plain numeric cast from that enum
		/// lands on ErrorWrongDevice instead.
		/// </summary>
		ErrorNoIpOrHostName,
		ErrorInvalidIpOrHostName,
		ErrorGenericCommError,
		ErrorExportNoSensorsConfigured,
		ErrorExportNoDataToExport,
		ErrorGenericPrinitingError,
		ErrorNoPrinterAvailable,
		ErrorNoConnectionObject,
		ErrorNoDeviceObject,
		ErrorFirmwareUpdateNotSupported,
		ErrorDeviceLicenseInvalid,
		ErrorSocketBind,
		ErrorDeviceCommError,
		ErrorAutoPollActiveOnConfigChange,
		ErrorDeviceIsBusy,
		ErrorRunningAPI,
		/// <summary>
		/// Last member, value 58; new members appended after it leave existing numbers unchanged.
		/// </summary>
		ErrorLockingCriticalSection
	}
}
