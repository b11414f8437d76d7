/*
 * Describes the XP100 handheld as an L2P device: the L2P base supplies its capabilities and how
 * its configuration is read and written, and this class adds only the device type, the translated
 * type name and the folder name.
 */
using System;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
	/// <summary>
	/// XP100 handheld of the NG family, reached over USB.
	/// </summary>
	[Serializable]
	public class HandheldNGDevice_XP100 : L2PDevice
	{
		/// <summary>
		/// Folder name returned by DirectoryName; the plain NG and XC2x models use Handheld_NG and
		/// Handheld_XC.
		/// </summary>
		public const string DIR_NAME = "Handheld_XP";

		public HandheldNGDevice_XP100(IDeviceSettings device_settings)
			: base(device_settings)
		{
			// Marks this instance as a member of the NG handheld family.
			IsHandheldNGDeviceFamily = true;
		}

		public override DeviceTypeEnum DeviceType
		{
			get { return DeviceTypeEnum.HandheldNGDeviceXp; }
		}

		public override string TypeDescription()
		{
			return TransLator.TransLate("DEVICE_TYPE_HANDHELD_XP", "<Handheld XP100>");
		}

		public override string DirectoryName()
		{
			return DIR_NAME;
		}
	}
}
