/*
 * Describes the plain NG handheld as an L2P device: the L2P base supplies its capabilities and how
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
	/// Handheld measuring device of the NG family, reached over USB.
	/// </summary>
	[Serializable]
	public class HandheldNGDevice : L2PDevice
	{
		/// <summary>
		/// Folder name returned by DirectoryName; the XC2x and XP100 models use Handheld_XC and
		/// Handheld_XP.
		/// </summary>
		public const string DIR_NAME = "Handheld_NG";

		public HandheldNGDevice(IDeviceSettings device_settings)
			: base(device_settings)
		{
			// Marks this instance as a member of the NG handheld family.
			IsHandheldNGDeviceFamily = true;
		}

		public override DeviceTypeEnum DeviceType
		{
			get { return DeviceTypeEnum.HandheldNGDevice; }
		}

		public override string TypeDescription()
		{
			return TransLator.TransLate("DEVICE_TYPE_HANDHELD_NG", "<Handheld NG>");
		}

		public override string DirectoryName()
		{
			return DIR_NAME;
		}
	}
}
