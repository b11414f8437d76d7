using System;

using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    /// <summary>
    /// 	Statusinformation eines Geräts
    /// </summary>
    public interface IDeviceStatus
    {
		/// <summary>
		/// Gerät auf das sich der Status bezieht
		/// </summary>
	    ulong DeviceSpecificId { get; set; }

		/// <summary>
		/// Zeitpunkt der Statusinformation
		/// </summary>
		DateTime StatusDateTime { get; set; }

		/// <summary>
		/// 	Nächster Abfragetermin falls Autopolling aktiv und Status Idle
		/// </summary>
		DateTime NextAutopollTime { get; set; }

		/// <summary>
		/// Statusinformation
		/// </summary>
        DeviceStatusEnum StatusEnum { get; set; }

		/// <summary>
		/// AxProgressbar Wert für Geräteaktion
		/// </summary>
        double PercentComplete { get; set; }

	    /// <summary>
	    /// Display text for the status.
	    /// </summary>
	    string ToString();
    }

} // end of namespace
