/*
 * Describes the XC2x handheld as an L2P device: the L2P base supplies its capabilities and how its
 * configuration is read and written, and this class adds only the device type, the translated type
 * name and the folder name.
 */
using System;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
	/// <summary>
	/// XC2x handheld of the NG family, reached over USB.
	/// </summary>
	[Serializable]
	public class HandheldNGDeviceXC2X : L2PDevice
	{
		/// <summary>
		/// Folder name returned by DirectoryName; the plain NG and XP100 models use Handheld_NG and
		/// Handheld_XP.
		/// </summary>
		public const string DIR_NAME = "Handheld_XC";

		public HandheldNGDeviceXC2X(IDeviceSettings device_settings)
			: base(device_settings)
		{
			// Marks this instance as a member of the NG handheld family.
			IsHandheldNGDeviceFamily = true;
		}

		public override DeviceTypeEnum DeviceType
		{
			get { return DeviceTypeEnum.HandheldNGDeviceXc; }
		}

		public override string TypeDescription()
		{
			return TransLator.TransLate("DEVICE_TYPE_HANDHELD_XC", "<Handheld XC2x>");
		}

		public override string DirectoryName()
		{
			return DIR_NAME;
		}
	}
}
