/*
 * Holds an L2P device's settings twice: as current values from the device or the INI file, and as
 * edited values, with a Changed property for each difference. SetEditedValues copies current to
 * edited after a read, and SetChangedValues copies edited to current after a successful write; the
 * network and external-sensor settings are private objects replaced by clones in both directions.
 * WriteToIni stores only current values in the L2P section, and ReadFromIni ends with
 * SetEditedValues, so a loaded configuration shows no changes.
 */
using System;
using System.Linq;
using System.Net;
using Lorlelio.Tools.IniFile;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
	/// <summary>
	/// Configuration data of an L2P (NG) device: the common data plus the device's internal name,
	/// versions, USB ids, network settings, external sensors, button/speaker and licence key, each
	/// settable one as current/edited pair (section L2P of Device.ini).
	/// </summary>
	[Serializable]
	public class L2PDeviceConfigData : DeviceConfigData, IL2PDeviceConfigData
	{
		/// <summary>
		/// Section name for every value this class writes or reads.
		/// </summary>
		private const string L2PSection = "L2P";
		/// <summary>
		/// Within this class these are replaced only by clones or new objects, except that the
		/// external-sensor setters keep the instance they are given.
		/// </summary>
		private NetworkConfigAttributes m_current_net = new NetworkConfigAttributes();
		private NetworkConfigAttributes m_edited_net = new NetworkConfigAttributes();
		private ExtSensorConfigAttributes m_current_ext = new ExtSensorConfigAttributes();
		private ExtSensorConfigAttributes m_edited_ext = new ExtSensorConfigAttributes();

		public L2PDeviceConfigData(IDeviceSettings device_settings)
		{
			// Keys start as empty arrays rather than null.
			LicenseKey = new byte[0];
			EditedLicenseKey = new byte[0];
			InternalDeviceName = "";
			if (device_settings != null)
			{
				// Default ports come from the settings, and the edited copy is cloned afterwards
				// so both sides start equal. Without settings, both stay fresh default objects.
				m_current_net.DeviceUDPPort = device_settings.DefaultDeviceUDPPort;
				m_current_net.PCUDPPort = device_settings.DefaultPCUDPPort;
				m_current_net.DeviceTCPPort = device_settings.DefaultDeviceTCPPort;
				m_edited_net = m_current_net.Clone();
			}
		}

		public string InternalDeviceName { get; set; }
		public uint EEWriteBlockSize { get; set; }
		public ushort NGDeviceVersion { get; set; }
		public ulong MacAddr { get; set; }
		public ushort UsbVID { get; set; }
		public ushort UsbPID { get; set; }
		public uint StoreCapacity { get; set; }
		public byte MaxActiveChannels { get; set; }

		public bool HasExternalSensors
		{
			// True when the current configuration has at least one external port or calculated
			// channel.
			get { return m_current_ext.NumExtPorts > 0 || m_current_ext.NumCalcChannels > 0; }
		}

		#region external sensors
		public IExtSensorConfigAttributes CurrentExtSensorConfig
		{
			get { return m_current_ext; }
			// Anything other than an ExtSensorConfigAttributes, null included, becomes an empty
			// configuration; a matching object is stored as given, not copied as the network
			// setters do.
			set { m_current_ext = (value as ExtSensorConfigAttributes) ?? new ExtSensorConfigAttributes(); }
		}

		public IExtSensorConfigAttributes EditedExtSensorConfig
		{
			get { return m_edited_ext; }
			set { m_edited_ext = (value as ExtSensorConfigAttributes) ?? new ExtSensorConfigAttributes(); }
		}

		public bool ExtSensorConfigCalcChannelsChanged
		{
			get
			{
				// The count test runs first, so the indexed lookup into the edited list never goes
				// past its end; entries are compared with their Equals.
				return m_current_ext.CalcChannels.Count != m_edited_ext.CalcChannels.Count ||
					   m_current_ext.CalcChannels.Where((c, i) => !c.Equals(m_edited_ext.CalcChannels[i])).Any();
			}
		}

		public bool ExtSensorConfigPortConfigChanged
		{
			get
			{
				// Only PortConfig is compared for each port.
				return m_current_ext.ExtSensorPorts.Count != m_edited_ext.ExtSensorPorts.Count ||
					   m_current_ext.ExtSensorPorts.Where((p, i) => p.PortConfig != m_edited_ext.ExtSensorPorts[i].PortConfig).Any();
			}
		}
		#endregion

		#region network
		public INetworkConfigAttributes CurrentNetworkConfig
		{
			get { return m_current_net; }
			set { m_current_net = Copy(value); }
		}

		public INetworkConfigAttributes EditedNetworkConfig
		{
			get { return m_edited_net; }
			set { m_edited_net = Copy(value); }
		}

		/// <summary>
		/// A NetworkConfigAttributes is cloned; any other implementation is copied field by field,
		/// and null gives default values.
		/// </summary>
		private static NetworkConfigAttributes Copy(INetworkConfigAttributes src)
		{
			if (src is NetworkConfigAttributes)
			{
				return ((NetworkConfigAttributes)src).Clone();
			}
			NetworkConfigAttributes n = new NetworkConfigAttributes();
			if (src != null)
			{
				n.ConnectAddress = src.ConnectAddress; n.UseConnectAddress = src.UseConnectAddress; n.IpAddress = src.IpAddress;
				n.SubnetMask = src.SubnetMask; n.DefaultGateway = src.DefaultGateway; n.DHCPActive = src.DHCPActive;
				n.PrimaryDNS = src.PrimaryDNS; n.SecondaryDNS = src.SecondaryDNS; n.DeviceUDPPort = src.DeviceUDPPort;
				n.PCUDPPort = src.PCUDPPort; n.DeviceTCPPort = src.DeviceTCPPort;
			}
			return n;
		}

		public string ConnectAddress { get { return m_current_net.ConnectAddress; } }
		public bool UseConnectAddress { get { return m_current_net.UseConnectAddress; } }
		public bool ConnectAddressChanged
		{
			// Compares only the two connect fields that IpConfigChanged leaves out.
			get { return m_current_net.ConnectAddress != m_edited_net.ConnectAddress || m_current_net.UseConnectAddress != m_edited_net.UseConnectAddress; }
		}
		public IPAddress IpAddress { get { return m_current_net.IpAddress; } }
		public IPAddress SubnetMask { get { return m_current_net.SubnetMask; } }
		public IPAddress DefaultGateway { get { return m_current_net.DefaultGateway; } }
		public bool DHCPActive { get { return m_current_net.DHCPActive; } }
		public IPAddress PrimaryDNS { get { return m_current_net.PrimaryDNS; } }
		public IPAddress SecondaryDNS { get { return m_current_net.SecondaryDNS; } }
		public ushort DeviceUDPPort { get { return m_current_net.DeviceUDPPort; } }
		public ushort PCUDPPort { get { return m_current_net.PCUDPPort; } }
		public ushort DeviceTCPPort { get { return m_current_net.DeviceTCPPort; } }

		/// <summary>An edited IP setting (the connect address is smartGRAPH's own and not sent).</summary>
		public bool IpConfigChanged
		{
			get
			{
				// The edited copy takes the current connect fields, so SameAs compares only the
				// values sent to the device. Editing only ConnectAddress leaves this false while
				// ConnectAddressChanged turns true.
				NetworkConfigAttributes e = m_edited_net.Clone();
				e.ConnectAddress = m_current_net.ConnectAddress;
				e.UseConnectAddress = m_current_net.UseConnectAddress;
				return !m_current_net.SameAs(e);
			}
		}
		#endregion

		#region button, speaker, licence
		public bool DeviceButtonDisabled { get; set; }
		public bool EditedDeviceButtonDisabled { get; set; }
		public bool DeviceButtonDisabledChanged { get { return DeviceButtonDisabled != EditedDeviceButtonDisabled; } }
		public bool SpeakerDisabled { get; set; }
		public bool EditedSpeakerDisabled { get; set; }
		public bool SpeakerDisabledChanged { get { return SpeakerDisabled != EditedSpeakerDisabled; } }
		public byte[] LicenseKey { get; set; }
		public byte[] EditedLicenseKey { get; set; }
		public bool LicenseKeyChanged
		{
			// Null counts as an empty key, and keys are compared byte by byte.
			get { return !(LicenseKey ?? new byte[0]).SequenceEqual(EditedLicenseKey ?? new byte[0]); }
		}
		#endregion

		public override bool ConfigurationDataChanged
		{
			get
			{
				// Connect-address edits do not count here, because IpConfigChanged leaves them
				// out.
				return base.ConfigurationDataChanged || DeviceButtonDisabledChanged || SpeakerDisabledChanged || LicenseKeyChanged ||
					   IpConfigChanged || ExtSensorConfigCalcChannelsChanged || ExtSensorConfigPortConfigChanged;
			}
		}

		public override void SetChangedValues()
		{
			base.SetChangedValues();
			DeviceButtonDisabled = EditedDeviceButtonDisabled;
			SpeakerDisabled = EditedSpeakerDisabled;
			// The key array is cloned, so current and edited hold separate arrays afterwards.
			LicenseKey = (byte[])(EditedLicenseKey ?? new byte[0]).Clone();
			m_current_net = m_edited_net.Clone();
			m_current_ext = m_edited_ext.Clone();
		}

		public override void SetEditedValues()
		{
			base.SetEditedValues();
			EditedDeviceButtonDisabled = DeviceButtonDisabled;
			EditedSpeakerDisabled = SpeakerDisabled;
			EditedLicenseKey = (byte[])(LicenseKey ?? new byte[0]).Clone();
			m_edited_net = m_current_net.Clone();
			m_edited_ext = m_current_ext.Clone();
		}

		public override void CopyNonStoredAttributes(IDeviceConfigData source)
		{
			base.CopyNonStoredAttributes(source);
			IL2PDeviceConfigData l2p = source as IL2PDeviceConfigData;
			if (l2p != null)
			{
				// The connect address and its flag are written into both current and edited, so
				// copying them does not show up as a change.
				m_current_net.ConnectAddress = m_edited_net.ConnectAddress = l2p.ConnectAddress;
				m_current_net.UseConnectAddress = m_edited_net.UseConnectAddress = l2p.UseConnectAddress;
			}
		}

		/// <summary>
		/// Sets the channel's sensor type and unit: from the L2P channel table where it knows the
		/// channel number, otherwise the unit from unit_name.
		/// </summary>
		public bool SetSensorTypeAndUnit(ref IL2PSensorChannel sensor_channel, string unit_name)
		{
			SensorTypeEnum sensor_type = SensorTypeEnum.Unknown;
			// The unit parsed from unit_name is the starting value, and the table lookup by
			// channel number may replace both type and unit. The result is true when the table
			// knows the channel or the unit text was recognised.
			UnitTypeEnum unit_type = L2PChannelMetaData.UnitString2UnitType(unit_name ?? "");
			bool known = L2PChannelMetaData.SetSensorTypeAndUnit(sensor_channel.ChannelNr, ref sensor_type, ref unit_type);
			sensor_channel.STypeInfo = new SensorTypeInfo(sensor_type, unit_type);
			sensor_channel.DeviceInternalUnitString = unit_name;
			return known || unit_type != UnitTypeEnum.Unknown;
		}

		#region INI
		private static void WriteAddress(IniFile ini, string key, IPAddress a)
		{
			// A null address is written as IPAddress.Any, that is 0.0.0.0.
			ini.IniWriteAnsiString(L2PSection, key, (a ?? IPAddress.Any).ToString());
		}

		private static IPAddress ReadAddress(IniFile ini, string key)
		{
			IPAddress a;
			// A missing or unparsable entry yields 0.0.0.0.
			return IPAddress.TryParse(ini.IniReadAnsiString(L2PSection, key, "0.0.0.0"), out a) ? a : new IPAddress(0);
		}

		public override bool WriteToIni(IniFile ini_file)
		{
			bool ok = base.WriteToIni(ini_file);
			ini_file.IniWriteUniString(L2PSection, "InternalDeviceName", InternalDeviceName ?? "");
			ini_file.IniWriteUInt32(L2PSection, "EEWriteBlockSize", EEWriteBlockSize);
			ini_file.IniWriteUInt16(L2PSection, "NGDeviceVersion", NGDeviceVersion);
			ini_file.IniWriteUInt64(L2PSection, "MacAddr", MacAddr);
			ini_file.IniWriteUInt16(L2PSection, "UsbVID", UsbVID);
			ini_file.IniWriteUInt16(L2PSection, "UsbPID", UsbPID);
			ini_file.IniWriteUInt32(L2PSection, "StoreCapacity", StoreCapacity);
			ini_file.IniWriteByte(L2PSection, "MaxActiveChannels", MaxActiveChannels);
			ini_file.IniWriteBool(L2PSection, "DeviceButtonDisabled", DeviceButtonDisabled);
			ini_file.IniWriteBool(L2PSection, "SpeakerDisabled", SpeakerDisabled);
			ini_file.IniWriteByteArray(L2PSection, "LicenseKey", LicenseKey ?? new byte[0]);
			ini_file.IniWriteUniString(L2PSection, "ConnectAddress", m_current_net.ConnectAddress ?? "");
			ini_file.IniWriteBool(L2PSection, "UseConnectAddress", m_current_net.UseConnectAddress);
			WriteAddress(ini_file, "IpAddress", m_current_net.IpAddress);
			WriteAddress(ini_file, "SubnetMask", m_current_net.SubnetMask);
			WriteAddress(ini_file, "DefaultGateway", m_current_net.DefaultGateway);
			WriteAddress(ini_file, "PrimaryDNS", m_current_net.PrimaryDNS);
			WriteAddress(ini_file, "SecondaryDNS", m_current_net.SecondaryDNS);
			ini_file.IniWriteBool(L2PSection, "DHCPActive", m_current_net.DHCPActive);
			ini_file.IniWriteUInt16(L2PSection, "DeviceUDPPort", m_current_net.DeviceUDPPort);
			ini_file.IniWriteUInt16(L2PSection, "PCUDPPort", m_current_net.PCUDPPort);
			ini_file.IniWriteUInt16(L2PSection, "DeviceTCPPort", m_current_net.DeviceTCPPort);
			// The external-sensor write is the left operand, so it runs even when the base write
			// failed; the result is false if either write failed.
			return m_current_ext.WriteToIni(ini_file) && ok;
		}

		public override bool ReadFromIni(IniFile ini_file, bool can_sync_clock, bool can_store_values)
		{
			bool ok = base.ReadFromIni(ini_file, can_sync_clock, can_store_values);
			InternalDeviceName = ini_file.IniReadUniString(L2PSection, "InternalDeviceName", "");
			EEWriteBlockSize = ini_file.IniReadUInt32(L2PSection, "EEWriteBlockSize", 0);
			NGDeviceVersion = ini_file.IniReadUInt16(L2PSection, "NGDeviceVersion", 0);
			MacAddr = ini_file.IniReadUInt64(L2PSection, "MacAddr", 0);
			UsbVID = ini_file.IniReadUInt16(L2PSection, "UsbVID", 0);
			UsbPID = ini_file.IniReadUInt16(L2PSection, "UsbPID", 0);
			StoreCapacity = ini_file.IniReadUInt32(L2PSection, "StoreCapacity", 0);
			MaxActiveChannels = ini_file.IniReadByte(L2PSection, "MaxActiveChannels", 0);
			DeviceButtonDisabled = ini_file.IniReadBool(L2PSection, "DeviceButtonDisabled", false);
			SpeakerDisabled = ini_file.IniReadBool(L2PSection, "SpeakerDisabled", false);
			LicenseKey = ini_file.IniReadByteArray(L2PSection, "LicenseKey") ?? new byte[0];
			m_current_net.ConnectAddress = ini_file.IniReadUniString(L2PSection, "ConnectAddress", "");
			m_current_net.UseConnectAddress = ini_file.IniReadBool(L2PSection, "UseConnectAddress", false);
			m_current_net.IpAddress = ReadAddress(ini_file, "IpAddress");
			m_current_net.SubnetMask = ReadAddress(ini_file, "SubnetMask");
			m_current_net.DefaultGateway = ReadAddress(ini_file, "DefaultGateway");
			m_current_net.PrimaryDNS = ReadAddress(ini_file, "PrimaryDNS");
			m_current_net.SecondaryDNS = ReadAddress(ini_file, "SecondaryDNS");
			m_current_net.DHCPActive = ini_file.IniReadBool(L2PSection, "DHCPActive", false);
			// Missing port keys keep the current ports, which start as the defaults from the
			// device settings.
			m_current_net.DeviceUDPPort = ini_file.IniReadUInt16(L2PSection, "DeviceUDPPort", m_current_net.DeviceUDPPort);
			m_current_net.PCUDPPort = ini_file.IniReadUInt16(L2PSection, "PCUDPPort", m_current_net.PCUDPPort);
			m_current_net.DeviceTCPPort = ini_file.IniReadUInt16(L2PSection, "DeviceTCPPort", m_current_net.DeviceTCPPort);
			m_current_ext.ReadFromIni(ini_file);
			// Edited values are reset to the loaded ones, so a freshly loaded configuration shows
			// no changes.
			SetEditedValues();
			return ok;
		}
		#endregion
	}
}
