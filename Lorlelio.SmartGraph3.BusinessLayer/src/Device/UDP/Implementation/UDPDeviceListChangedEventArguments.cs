/*
 * Event arguments for a change in the UDP device list, carrying a GUI client that the constructor
 * never leaves null. A null argument is replaced by a new SG3GuiClient built with false.
 */
using System;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Implementation
{
    [Serializable]
    public class UDPDeviceListChangedEventArguments : IUDPDeviceListChangedEventArguments
    {
        public UDPDeviceListChangedEventArguments(ISG3GuiClient client)
            : base()
        {
            if (client != null)
            {
                Client = client;
            }
            else
            {
                Client = new SG3GuiClient(false);
            }
        }

        /// <summary>
        /// The setter is public, so the non-null guarantee covers only the value set in the
        /// constructor.
        /// </summary>
        public ISG3GuiClient Client { get; set; }
    }
}
