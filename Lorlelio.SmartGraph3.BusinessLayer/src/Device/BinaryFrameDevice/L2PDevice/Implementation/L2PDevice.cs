/*
 * Talks to L2P devices through binary request frames and keeps the results in an
 * L2PDeviceConfigData. ReadDeviceConfig first identifies the device, then reads its info,
 * settings, channels, channel groups and, where supported, network and external-sensor settings.
 * The sensor list is replaced only after every one of those reads succeeds, and the edited values
 * are then set equal to the current ones. WriteDeviceConfig turns each edited-versus-current
 * difference into a set request, sends them with a final EEPROM save, and only then takes the
 * edited values as current. ReadBinaryConfig and WriteBinaryConfig move the raw EEPROM
 * configuration area in chunks, checking its length and CRC-16 header in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.SigAndEnc;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
	/// <summary>
	/// Base of the L2P (NG) devices (LoggerNG and the handhelds), reached over TCP/IP or USB. Reads
	/// its configuration with the device-info (49) and config (68) requests, writes it with the
	/// config-set requests (69) and stores it in the device's EEPROM (69/100). The binary
	/// configuration is the EEPROM's configuration area: [length UInt16][CRC-16 UInt16][blob].
	/// </summary>
	[Serializable]
	public abstract class L2PDevice : Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation.Device
	{
		/// <summary>
		/// Largest number of bytes moved per EEPROM read or write; WriteBinaryConfig also uses it
		/// to cap the device's own write block size and as the size when the device reports 0.
		/// </summary>
		private const int EEPromChunk = 128;

		/// <summary>
		/// The configuration object handed to the base is the one that L2PConfigData casts back.
		/// MaxActiveChannels starts at 8 and is replaced by the device's own count when
		/// ReadConfigFromDevice gets a nonzero value.
		/// </summary>
		protected L2PDevice(IDeviceSettings device_settings)
			: base(device_settings, new L2PDeviceConfigData(device_settings))
		{
			DeviceLabelSupported = true;
			StoreActiveSupported = true;
			StoreParamsSupported = true;
			ChannelStoreActiveSupported = true;
			ChGroupDisplayLineSupported = true;
			ChGroupAlarmSettingsSupported = true;
			ChGroupUserOffsetSupported = true;
			ChannelGroupLabelSupported = true;
			DeviceButtonDisabledSupported = true;
			SpeakerDisabledSupported = true;
			DeviceAltitudeSupported = true;
			LicenseSupported = true;
			CanUpgradeLicense = true;
			CanWriteConfig = true;
			CanSetClock = true;
			CanReset = true;
			CanUpdateFirmware = true;
			CanStoreValues = true;
			DeviceSupportsCurrentDataMC = true;
			SupportsUSBConnection = true;
			BinaryDeviceConfigSupported = true;
			ActChannelSupported = true;
			MaxActiveChannels = 8;
			MaxDeviceNameLength = 40;
			LocalAltitudeMax = 9000;
			LocalAltitudeMin = -500;
			// Runs after the capability flags, so it receives CanStoreValues already set to true.
			ConfigData.InitPollParams(CanStoreValues);
		}

		public L2PDeviceConfigData L2PConfigData
		{
			// The cast holds because the constructor passes an L2PDeviceConfigData to the base.
			get { return (L2PDeviceConfigData)ConfigData; }
		}

		public override ISensorChannel NewSensorChannel()
		{
			// Returns the same channel type that ReadChannels builds.
			return new L2PSensorChannel();
		}

		protected override int FirmwareChunkSize
		{
			get { return 1024; }
		}

		/// <summary>
		/// Asks the device on connection for its device specific id and configuration CRC
		/// (GetDeviceInfoMacAndCRCRequest); a failure is written to the protocol.
		/// </summary>
		public static bool GetDeviceId(ISG3GuiClient client, IProtocolManager protocol_manager, IConnection connection, ref ulong device_specific_id, ref ushort config_crc)
		{
			string error;
			// On failure the answer is null and error holds the reason. That reason goes to the
			// log and, when a protocol manager is given, into a DeviceErrorIdentifyDevice event
			// with Guid.Empty as the element id.
			BinaryFrame answer = new GetDeviceInfoMacAndCRCRequest().Transceive(connection, out error);
			ulong id;
			ushort crc;
			if (answer != null && answer.ParseGetDeviceInfoMacAndCRCResponse(out id, out crc))
			{
				// The ref values change only on success; otherwise callers keep whatever start
				// values they passed.
				device_specific_id = id;
				config_crc = crc;
				return true;
			}
			ErrorLog.WriteLog("L2PDevice.{0}(): device not identified - {1}", MethodBase.GetCurrentMethod().Name, error);
			// ReadConfigFromDevice and WriteDeviceConfig pass no protocol manager, so for them a
			// failure is only logged.
			if (protocol_manager != null)
			{
				protocol_manager.AddEvent(client, true, ElementTypeEnum.Device, Guid.Empty, EventTypeEnum.DeviceErrorIdentifyDevice, SG3ErrorCodeEnum.ErrorDeviceCommError,
										  connection == null ? "" : connection.DestinationAddress, error ?? "invalid answer", false, true);
			}
			return false;
		}

		#region read configuration
		public override bool ReadDeviceConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, ISG3DataSource data_source, IProtocolManager protocol_manager, IConnection connection)
		{
			ResetError();
			// The status goes to reading and then to idle or device error, depending on the
			// result.
			SetStatus(client, device_status_sender, DeviceStatusEnum.StatusReadingConfig, 0.0);
			bool ok = ReadConfigFromDevice(connection);
			// The licence is checked only after a successful read; an invalid key adds its own
			// event but does not make the read fail.
			if (ok && !CheckLicense() && protocol_manager != null)
			{
				protocol_manager.AddEvent(client, true, ElementTypeEnum.Device, SG3DeviceId, EventTypeEnum.DeviceLicenseInvalid,
										  SG3ErrorCodeEnum.ErrorDeviceLicenseInvalid, DeviceDisplayName, L2PConfigData.LicenseTypeString, false, true);
			}
			if (protocol_manager != null)
			{
				// A second event records the outcome of the read itself, with the last error code
				// and detail when it failed.
				protocol_manager.AddEvent(client, !ok, ElementTypeEnum.Device, SG3DeviceId, ok ? EventTypeEnum.DeviceConfigRead : EventTypeEnum.DeviceReadConfigError,
										  ok ? SG3ErrorCodeEnum.NoError : LastSG3ErrorCode, DeviceDisplayName, LastErrorDetail, false, true);
			}
			SetStatus(client, device_status_sender, ok ? DeviceStatusEnum.StatusIdle : DeviceStatusEnum.StatusDeviceError, 0.0);
			return ok;
		}

		private bool ReadConfigFromDevice(IConnection connection)
		{
			L2PDeviceConfigData cfg = L2PConfigData;
			ulong id = 0;
			ushort crc = 0;
			// Null client and protocol manager keep GetDeviceId from adding an event of its own;
			// the error is set here instead, and ReadDeviceConfig reports it.
			if (!GetDeviceId(null, null, connection, ref id, ref crc))
			{
				SetError(SG3ErrorCodeEnum.ErrorDeviceCommError, "device not identified");
				return false;
			}
			cfg.DeviceSpecificId = id;
			cfg.ConfigCRC = crc;
			// The device-specific id serves as the MAC until ReadNetworkConfig, where supported,
			// overwrites it with the MAC from the IP configuration.
			cfg.MacAddr = id;

			// The requests run in order, and && stops at the first one that fails, so the fields
			// of later requests keep their old values. Inside each lambda the fields must be read
			// in the order the answer carries them; the version answer, for example, holds five
			// single bytes before the UInt16 project number. The licence answer is a length byte
			// followed by that many key bytes.
			bool ok = ParseAnswer(Request(connection, new GetDeviceInfoDeviceNameRequest()), r => cfg.InternalDeviceName = r.Text())
				&& ParseAnswer(Request(connection, new GetDeviceInfoVersionRequest()), r =>
				{
					cfg.SoftwareVersion = r.Byte(); cfg.HardwareRevision = r.Byte(); cfg.EEVersion = r.Byte();
					cfg.CircuitDiagramRevision = r.Byte(); cfg.PartsListNr = r.Byte();
					cfg.ProjectNumber = r.UInt16(); cfg.SerialNr = r.UInt16(); cfg.MonthYear = r.UInt16();
					cfg.EESize = r.UInt32(); cfg.StoreCapacity = r.UInt32(); cfg.EEWriteBlockSize = r.UInt32();
					cfg.UsbVID = r.UInt16(); cfg.UsbPID = r.UInt16(); cfg.NGDeviceVersion = r.UInt16();
					cfg.MaxActiveChannels = r.Byte(); cfg.DeviceVariety = r.Byte();
				})
				&& ParseAnswer(Request(connection, new GetDeviceConfigDeviceLabelRequest()), r => cfg.CurrentValues.DeviceName = r.Label())
				&& ParseAnswer(Request(connection, new GetDeviceConfigStoreParamsRequest()), r =>
				{
					cfg.CurrentValues.SampleInterval = r.UInt32();
					cfg.CurrentValues.StoreInterval = r.UInt32();
				})
				&& ParseAnswer(Request(connection, new GetDeviceConfigStoreActiveRequest()), r => cfg.StoreActive = r.Bool())
				&& ParseAnswer(Request(connection, new GetDeviceConfigDeviceButtonDisabledRequest()), r => cfg.DeviceButtonDisabled = r.Bool())
				&& ParseAnswer(Request(connection, new GetDeviceConfigSpeakerDisabledRequest()), r => cfg.SpeakerDisabled = r.Bool())
				&& ParseAnswer(Request(connection, new GetDeviceConfigDeviceAltitudeRequest()), r => cfg.CurrentValues.LocalAltitude = r.Int16())
				&& ParseAnswer(Request(connection, new GetDeviceConfigLicenseRequest()), r => cfg.LicenseKey = r.Bytes(r.Byte()));
			if (!ok)
			{
				return false;
			}
			// A zero from the device leaves the constructor's limit of 8 in place.
			if (cfg.MaxActiveChannels > 0)
			{
				MaxActiveChannels = cfg.MaxActiveChannels;
			}

			// Channels go into a fresh list and replace SensorList only after all later reads have
			// succeeded, so a failure leaves the previous channels untouched.
			ISensorChannelList channels = new SensorChannelList();
			if (!ReadChannels(connection, channels) || !ReadChannelGroups(connection, channels))
			{
				return false;
			}
			// Network and external-sensor settings are requested only when the matching flag is
			// set.
			if (SupportsNetworkConnection && !ReadNetworkConfig(connection))
			{
				return false;
			}
			if (ExtSensorConfigSupported && !ReadExtSensorConfig(connection))
			{
				return false;
			}

			SensorList.Clear();
			foreach (ISensorChannel channel in channels)
			{
				SensorList.Add(channel);
			}
			// Copies the values just read into the edited ones, so no setting shows as changed
			// right after a read.
			cfg.SetEditedValues();
			return true;
		}

		/// <summary>
		/// Checks the licence key read from the device against its id, as the upgrade-licence dialog
		/// does, and takes the licence type's text over; false if the key does not check.
		/// </summary>
		private bool CheckLicense()
		{
			L2PDeviceConfigData cfg = L2PConfigData;
			SG3LicenseType license_type;
			bool valid = new SG3License().CheckLicenseData(cfg.LicenseKey, cfg.DeviceSpecificId, out license_type)
						 && license_type != SG3LicenseType.InvalidLicense;
			// The type text is stored even when the check fails, and ReadDeviceConfig puts it into
			// the invalid-licence event.
			cfg.LicenseTypeString = SG3License.GetLicenseTypeString(license_type);
			return valid;
		}

		private bool ReadChannels(IConnection connection, ISensorChannelList channels)
		{
			// Works in three steps: the channel numbers (a count byte, then one UInt16 each), one
			// info request per number, and then the list of active numbers. A failure at any step
			// returns false with channels only partly filled, and ReadConfigFromDevice then
			// discards that list.
			List<ushort> numbers = new List<ushort>();
			if (!ParseAnswer(Request(connection, new GetDeviceInfoChannelsRequest()), r =>
				{
					int count = r.Byte();
					for (int i = 0; i < count; i++)
					{
						numbers.Add(r.UInt16());
					}
				}))
			{
				return false;
			}
			foreach (ushort nr in numbers)
			{
				IL2PSensorChannel channel = new L2PSensorChannel();
				if (!ParseAnswer(Request(connection, new GetDeviceInfoChannelInfoRequest(nr)), r =>
					{
						channel.ChannelNr = r.UInt16();
						channel.ChannelGroupId = r.Byte();
						channel.MeasurementType = r.Byte();
						channel.DataType = r.Byte();
						channel.ValMin = r.Double();
						channel.ValMax = r.Double();
						channel.DeviceInternalSensorTypeName = r.Text();
						channel.DeviceInternalUnitString = r.Text();
					}))
				{
					return false;
				}
				// Sensor type and unit come from the channel-number table or, failing that, from
				// the unit text just read.
				L2PConfigData.SetSensorTypeAndUnit(ref channel, channel.DeviceInternalUnitString);
				channels.Add(channel);
			}
			List<ushort> active = new List<ushort>();
			if (!ParseAnswer(Request(connection, new GetDeviceConfigActiveChannelsRequest()), r =>
				{
					int count = r.Byte();
					for (int i = 0; i < count; i++)
					{
						active.Add(r.UInt16());
					}
				}))
			{
				return false;
			}
			foreach (ISensorChannel channel in channels)
			{
				// A channel is active exactly when its number appears in the active list, and all
				// three flags get the same value. With active numbers 3 and 5, channel 3 is active
				// and channel 4 is not; listed numbers that match no channel are ignored.
				channel.IsActive = channel.IsConfigActive = channel.EditedIsActive = active.Contains(channel.ChannelNr);
			}
			return true;
		}

		/// <summary>Reads every channel group (1..n) and gives it to the channels of that group.</summary>
		private bool ReadChannelGroups(IConnection connection, ISensorChannelList channels)
		{
			// Groups are numbered from 1. A count of 0 reads no groups and leaves every channel
			// without group data.
			int num_groups = 0;
			if (!ParseAnswer(Request(connection, new GetDeviceInfoChGroupsRequest()), r => num_groups = r.Byte()))
			{
				return false;
			}
			for (int nr = 1; nr <= num_groups; nr++)
			{
				byte group_nr = (byte)nr;
				LoggerNGSensorChannelGroupConfigData group = new LoggerNGSensorChannelGroupConfigData();
				group.ChGroupId = group_nr;
				IChangeableSensorChannelGroupAttributes values = group.CurrentValues;
				// Each group answer starts with the group number, which is read and dropped so
				// that the following fields line up. ValOffsetDataType is set from the info answer
				// first and then replaced by the one in the user-offset answer.
				bool ok = ParseAnswer(Request(connection, new GetDeviceInfoChGroupInfoRequest(group_nr)), r =>
					{
						r.Byte();
						group.AlarmValuesDataType = r.Byte();
						group.ValOffsetDataType = r.Byte();
						group.ValidDisplayLineNrList = new List<byte>(r.Bytes(r.Byte()));
					})
					&& ParseAnswer(Request(connection, new GetDeviceConfigChannelGroupLabelRequest(group_nr)), r => { r.Byte(); values.SensorName = r.Label(); })
					&& ParseAnswer(Request(connection, new GetDeviceConfigChGroupAlarmSettingRequest(group_nr)), r =>
					{
						r.Byte();
						values.AlarmActive = r.Bool();
						// the device keeps "not at sample", as SetDeviceConfigChGroupAlarmSettingsRequest sends it
						values.AlarmAtSample = !r.Bool();
						byte data_type = r.Byte();
						values.AlarmMin = r.Value(data_type);
						values.AlarmMax = r.Value(data_type);
						values.AlarmHyst = r.Value(data_type);
					})
					&& ParseAnswer(Request(connection, new GetDeviceConfigChGroupUserOffsetRequest(group_nr)), r =>
					{
						r.Byte();
						group.ValOffsetDataType = r.Byte();
						values.ValOffset = r.Value(group.ValOffsetDataType);
					})
					&& ParseAnswer(Request(connection, new GetDeviceConfigChGroupDisplayLineRequest(group_nr)), r => { r.Byte(); values.AssignedDisplayLineNr = r.Byte(); });
				if (!ok)
				{
					return false;
				}
				// The edited group values start equal to the current ones.
				group.SetGroupEditedValues();
				// All channels of one group get the same group object; WriteDeviceConfig uses
				// Distinct on these objects to handle each group once.
				foreach (ISensorChannel channel in channels.Where(c => c.ChannelGroupId == group_nr))
				{
					channel.ChannelGroupConfigData = group;
				}
			}
			return true;
		}

		private bool ReadNetworkConfig(IConnection connection)
		{
			// All ten values come from one IP-config answer; if it is missing or does not parse,
			// the current network settings stay as they were.
			BinaryFrame answer = Request(connection, new GetIPConfigRequest());
			ulong mac;
			bool dhcp;
			System.Net.IPAddress ip, mask, gw, dns1, dns2;
			ushort udp, pc_udp, tcp;
			if (answer == null || !answer.ParseGetIPConfigResponse(out mac, out dhcp, out ip, out mask, out gw, out dns1, out dns2, out udp, out pc_udp, out tcp))
			{
				SetError(SG3ErrorCodeEnum.ErrorDeviceCommError, "network configuration not readable");
				return false;
			}
			INetworkConfigAttributes net = L2PConfigData.CurrentNetworkConfig;
			net.DHCPActive = dhcp; net.IpAddress = ip; net.SubnetMask = mask; net.DefaultGateway = gw;
			net.PrimaryDNS = dns1; net.SecondaryDNS = dns2; net.DeviceUDPPort = udp; net.PCUDPPort = pc_udp; net.DeviceTCPPort = tcp;
			// The MAC reported here replaces the device id stored as MAC in ReadConfigFromDevice,
			// and WriteNetworkConfig checks the device's answer against it.
			L2PConfigData.MacAddr = mac;
			return true;
		}

		private bool ReadExtSensorConfig(IConnection connection)
		{
			// The two counts are read first, then one request per port and per calculated channel,
			// indexed from 0 up to those counts.
			IExtSensorConfigAttributes ext = L2PConfigData.CurrentExtSensorConfig;
			if (!ParseAnswer(Request(connection, new GetExtSensorConfigNumExtPortsRequest()), r => ext.NumExtPorts = r.Byte()) ||
				!ParseAnswer(Request(connection, new GetExtSensorConfigNumCalcChannelsRequest()), r => ext.NumCalcChannels = r.Byte()))
			{
				return false;
			}
			for (int i = 0; i < ext.NumExtPorts; i++)
			{
				IExtSensorPortConfig port = ext.ExtSensorPorts[i];
				// The first answer byte is the port index and is skipped.
				if (!ParseAnswer(Request(connection, new GetExtSensorPortConfigRequest((byte)i)), r => { r.Byte(); port.PortConfig = r.UInt32(); }))
				{
					return false;
				}
			}
			for (int i = 0; i < ext.NumCalcChannels; i++)
			{
				ICalcChannelConfig calc = ext.CalcChannels[i];
				if (!ParseAnswer(Request(connection, new GetExtSensorCalcChannelConfigRequest((byte)i)), r =>
					{
						r.Byte();
						calc.CalcSrcChannelGroup = r.Byte();
						calc.CalcOrderOffsetFirst = r.Byte();
						// Scale factor and offset each arrive as four raw bytes, which
						// BitConverter turns into a float in the machine's byte order.
						calc.CalcScaleFactor = BitConverter.ToSingle(r.Bytes(4), 0);
						calc.CalcOffset = BitConverter.ToSingle(r.Bytes(4), 0);
						calc.NumDecimals = r.Byte();
						calc.UnitCode = r.Byte();
						calc.SG3SensorType = (SensorTypeEnum)r.UInt16();
					}))
				{
					return false;
				}
			}
			return true;
		}
		#endregion

		#region write configuration
		/// <summary>
		/// Sends every edited setting to the device, saves the device's configuration to its EEPROM
		/// and takes the edited values over as current ones.
		/// </summary>
		public override bool WriteDeviceConfig(ISG3GuiClient client, IConnection connection)
		{
			ResetError();
			if (!CanWriteConfig)
			{
				return NotSupported("writing the configuration");
			}
			L2PDeviceConfigData cfg = L2PConfigData;
			IChangeableDeviceAttributes edited = cfg.EditedValues;
			// No request is sent until the whole list is built, and only settings whose edited
			// value differs from the current one get a request.
			List<BinaryFrame> requests = new List<BinaryFrame>();
			if (cfg.DeviceNameChanged)
				requests.Add(new SetDeviceConfigDeviceLabelRequest(edited.DeviceName ?? ""));
			if (cfg.StoreParamsChanged)
				requests.Add(new SetDeviceConfigStoreParamsRequest(edited.SampleInterval, edited.StoreInterval));
			if (cfg.StoreActiveChanged)
				requests.Add(new SetDeviceConfigStoreActiveRequest(cfg.EditedStoreActive));
			if (cfg.DeviceButtonDisabledChanged)
				requests.Add(new SetDeviceConfigDeviceButtonDisabledRequest(cfg.EditedDeviceButtonDisabled));
			if (cfg.SpeakerDisabledChanged)
				requests.Add(new SetDeviceConfigSpeakerDisabledRequest(cfg.EditedSpeakerDisabled));
			// The altitude is clamped to LocalAltitudeMin..LocalAltitudeMax and rounded before the
			// cast: 9123.4 becomes 9000, and -12.6 becomes -13.
			if (cfg.LocalAltitudeChanged)
				requests.Add(new SetDeviceConfigDeviceAltitudeRequest((short)Math.Round(Math.Max(LocalAltitudeMin, Math.Min(LocalAltitudeMax, edited.LocalAltitude)))));
			if (cfg.LicenseKeyChanged)
				requests.Add(new SetDeviceConfigLicenseRequest((byte)cfg.EditedLicenseKey.Length, cfg.EditedLicenseKey));
			// Channels of one group share its object, so Distinct yields each group once and its
			// changes are sent once; channels without a group are skipped.
			foreach (ISensorChannelGroupConfigData group in SensorList.Select(c => c.ChannelGroupConfigData).Where(g => g != null).Distinct())
			{
				byte group_nr = (byte)group.ChGroupId;
				IChangeableSensorChannelGroupAttributes g = group.EditedValues;
				// Only LoggerNG group data carries an alarm-value data type and a display line;
				// other group types send a fixed alarm data type and no display-line request.
				LoggerNGSensorChannelGroupConfigData ng_group = group as LoggerNGSensorChannelGroupConfigData;
				if (group.SensorNameChanged)
					requests.Add(new SetDeviceConfigChannelGroupLabelRequest(group_nr, g.SensorName ?? ""));
				if (group.DeviceAlarmConfigChanged)
					requests.Add(new SetDeviceConfigChGroupAlarmSettingsRequest(group_nr, g.AlarmActive, g.AlarmAtSample, ng_group != null ? ng_group.AlarmValuesDataType : (byte)22, g.AlarmMin, g.AlarmMax, g.AlarmHyst));
				if (group.ValueOffsetChanged)
					requests.Add(new SetDeviceConfigChGroupUserOffsetRequest(group_nr, group.ValOffsetDataType, g.ValOffset));
				if (ng_group != null && ng_group.AssignedDisplayLineNrChanged)
					requests.Add(new SetDeviceConfigChGroupDisplayLineRequest(group_nr, g.AssignedDisplayLineNr));
			}
			// Only channels whose edited active state differs from the current one are switched.
			foreach (ISensorChannel channel in SensorList.Where(c => c.IsActive != c.EditedIsActive))
				requests.Add(new SetDeviceConfigChannelStoreActiveRequest(channel.ChannelNr, channel.EditedIsActive));
			// Once any port or calculated channel differs, every entry of that kind is sent, not
			// just the changed one.
			if (cfg.ExtSensorConfigPortConfigChanged)
			{
				IExtSensorConfigAttributes ext = cfg.EditedExtSensorConfig;
				for (int i = 0; i < ext.NumExtPorts; i++)
					requests.Add(new SetExtSensorPortConfigRequest((byte)i, ext.ExtSensorPorts[i].PortConfig));
			}
			if (cfg.ExtSensorConfigCalcChannelsChanged)
			{
				IExtSensorConfigAttributes ext = cfg.EditedExtSensorConfig;
				for (int i = 0; i < ext.NumCalcChannels; i++)
				{
					ICalcChannelConfig c = ext.CalcChannels[i];
					requests.Add(new SetExtSensorCalcChannelConfigRequest((byte)i, c.CalcSrcChannelGroup, c.CalcOrderOffsetFirst, c.CalcScaleFactor, c.CalcOffset, c.NumDecimals, c.UnitCode, c.SG3SensorType));
				}
			}
			// The EEPROM save goes last, after all the settings in the list.
			requests.Add(new SetDeviceConfigSaveConfigToEEPromRequest());

			// Requests go out in list order, and the first one without an answer stops the write.
			// Requests already sent are not undone here, and because SetChangedValues is skipped,
			// the edits still count as changed.
			foreach (BinaryFrame request in requests)
			{
				if (Request(connection, request) == null)
				{
					return false;
				}
			}
			// The network settings follow in a separate request, sent only when the device
			// supports IP configuration and an IP value was edited.
			if (IPConfigSupported && cfg.IpConfigChanged && !WriteNetworkConfig(connection))
			{
				return false;
			}

			// Edited values become current only after every request has succeeded, for the device,
			// each channel and each channel's group.
			cfg.SetChangedValues();
			foreach (ISensorChannel channel in SensorList)
			{
				channel.SetChangedValues();
				if (channel.ChannelGroupConfigData != null)
				{
					channel.ChannelGroupConfigData.SetChangedGroupValues();
				}
			}
			ulong id = 0;
			ushort crc = 0;
			// Fetches the configuration CRC again after the write; if this fails, the write still
			// counts as successful and the old CRC stays.
			if (GetDeviceId(client, null, connection, ref id, ref crc))
			{
				cfg.ConfigCRC = crc;
			}
			return true;
		}

		private bool WriteNetworkConfig(IConnection connection)
		{
			INetworkConfigAttributes net = L2PConfigData.EditedNetworkConfig;
			// The stored MAC goes into the request, and the write counts only if the answer echoes
			// that same MAC.
			BinaryFrame answer = Request(connection, new SetIPConfigRequest(L2PConfigData.MacAddr, false, net.DHCPActive, net.IpAddress, net.SubnetMask, net.DefaultGateway,
																			 net.PrimaryDNS, net.SecondaryDNS, net.DeviceUDPPort, net.PCUDPPort, net.DeviceTCPPort));
			ulong mac;
			return answer != null && answer.ParseSetIPConfigResponse(out mac) && mac == L2PConfigData.MacAddr;
		}
		#endregion

		#region binary configuration (EEPROM configuration area)
		public override bool ReadBinaryConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, IConnection connection, IBinaryDeviceConfigFile config_file)
		{
			ResetError();
			SetStatus(client, device_status_sender, DeviceStatusEnum.StatusReadingConfig, 0.0);
			// The device is first asked to save its configuration to the EEPROM, and the area is
			// read only after that.
			if (Request(connection, new SetDeviceConfigSaveConfigToEEPromRequest()) == null)
			{
				return false;
			}
			// Reads twice from offset 0 in chunks of at most EEPromChunk bytes: first the 4-byte
			// header for the blob length, then header and blob together. With a length of 300, the
			// second read fetches 304 bytes.
			byte[] header = ReadEEProm(connection, 0, 4, EEPromChunk);
			if (header == null)
			{
				return false;
			}
			int length = BitConverter.ToUInt16(header, 0);
			byte[] image = ReadEEProm(connection, 0, 4 + length, EEPromChunk);
			if (image == null)
			{
				return false;
			}
			// A length of zero counts as empty. Otherwise the CRC-16 over the blob, bytes 4 to
			// 4+length-1, must equal the UInt16 at offset 2.
			if (length == 0 || BinaryFrame.Crc16(image, 4, length) != BitConverter.ToUInt16(image, 2))
			{
				SetError(SG3ErrorCodeEnum.ErrorFileCorrupt, "configuration area of the EEPROM is empty or its CRC is wrong");
				return false;
			}
			config_file.ConfigData = image;
			// Project number, variety and software version are stored with the image;
			// WriteBinaryConfig refuses a file whose project or variety differs from the target
			// device.
			config_file.ProjectNr = ConfigData.ProjectNumber;
			config_file.DeviceVariety = (uint)ConfigData.DeviceVariety;
			config_file.SoftwareVersion = ConfigData.SoftwareVersion;
			SetStatus(client, device_status_sender, DeviceStatusEnum.StatusIdle, 0.0);
			return true;
		}

		public override bool WriteBinaryConfig(ISG3GuiClient client, IDeviceStatusSender device_status_sender, IConnection connection, IBinaryDeviceConfigFile config_file)
		{
			ResetError();
			byte[] image = config_file.ConfigData;
			if (config_file.ProjectNr != ConfigData.ProjectNumber || config_file.DeviceVariety != (uint)ConfigData.DeviceVariety)
			{
				SetError(SG3ErrorCodeEnum.ErrorWrongDevice, String.Format("configuration of project {0}/{1} does not fit this device", config_file.ProjectNr, config_file.DeviceVariety));
				return false;
			}
			// The Length < 4 test comes first, so the header reads after it never run past a short
			// array. The image must hold exactly the header plus the length it states, fit within
			// EESize and carry a matching CRC.
			if (image == null || image.Length < 4 || image.Length != 4 + BitConverter.ToUInt16(image, 0) || image.Length > ConfigData.EESize ||
				BinaryFrame.Crc16(image, 4, image.Length - 4) != BitConverter.ToUInt16(image, 2))
			{
				SetError(SG3ErrorCodeEnum.ErrorFileCorrupt, "binary configuration is corrupt");
				return false;
			}
			SetStatus(client, device_status_sender, DeviceStatusEnum.StatusWritingConfig, 0.0);
			// The device's write block size is limited to 1..EEPromChunk, and 0 means EEPromChunk.
			// For example, a block size of 64 and a 304-byte image give writes at 0, 64, 128, 192
			// and 256, the last one of 48 bytes.
			int block = (int)Math.Max(1, Math.Min(EEPromChunk, L2PConfigData.EEWriteBlockSize == 0 ? EEPromChunk : L2PConfigData.EEWriteBlockSize));
			for (int offset = 0; offset < image.Length; offset += block)
			{
				// At most EEPromChunk (128), so the byte cast never truncates.
				byte len = (byte)Math.Min(block, image.Length - offset);
				if (Request(connection, new WriteEEPromRequest((uint)offset, len, image, offset)) == null)
				{
					return false;
				}
			}
			// After all blocks are written, the device is told to take its configuration from the
			// EEPROM.
			bool ok = Request(connection, new SetDeviceConfigActivateConfigFromEEPromRequest()) != null;
			SetStatus(client, device_status_sender, ok ? DeviceStatusEnum.StatusIdle : DeviceStatusEnum.StatusDeviceError, 0.0);
			return ok;
		}
		#endregion
	}
}
