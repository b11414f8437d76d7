/*
 * Lists the failure kinds that a connection records through SetError. NoError is zero, and the
 * names cover serial ports, sockets, USB and addresses.
 */
namespace Lorlelio.Communication
{
    public enum CommErrorCode
    {
        NoError = 0,
        /// <summary>
        /// Members after NoError take consecutive values from 1 in declaration order, so inserting
        /// one shifts every later number.
        /// </summary>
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
