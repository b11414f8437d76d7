/*
 * Communication error codes for serial ports, sockets and USB. Values 0 through 19 match the same
 * names in SG3ErrorCodeEnum, but the two host-name codes are 20 and 21 here.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Communication.Implementation
{
	[Serializable]
	public enum CommErrorCodeEnum
	{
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
		ErrorNoIpOrHostName,
		ErrorInvalidIpOrHostName
	}
}
