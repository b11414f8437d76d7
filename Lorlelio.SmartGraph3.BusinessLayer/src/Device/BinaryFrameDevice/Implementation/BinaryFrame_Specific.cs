/*
 * Each class here builds one outgoing binary frame in its constructor. The constructor lays out a
 * payload byte array field by field, then passes it to the BinaryFrame base's InitFrame along with
 * a command code, a protocol version (mostly VersionShort), the payload length and, for some
 * requests, `to` and `from` address values. Multi-byte numbers are written with BitConverter, so
 * they follow the host's byte order, which is little-endian on common platforms. Several requests
 * share one command code and are told apart by a leading sub-command byte. A get request (code 68
 * or 71) and its matching set request (69 or 72) use the same sub-command byte.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation
{
  // ******************************************
  // ***************** Requests ***************
  // ******************************************

  internal class SimpleResponse : BinaryFrame
  {
    /// <summary>
    /// Builds a reply frame whose payload is a single status byte. The caller supplies both the
    /// command code and the version, so the reply can echo whatever request it answers.
    /// </summary>
    public SimpleResponse( byte cmd, byte version, byte status)
    {
      byte[] simple_response = new byte[1];
      simple_response[0] = status;

      InitFrame(false, cmd, version, simple_response, 1);
    }
  }
  // *********** Generic Logger ***********
  public class GetIPConfigRequest : BinaryFrame
  {
    public GetIPConfigRequest()
    {
      // Command 30 with an empty payload and no addressing; the matching set request below uses
      // command 31.
      InitFrame(false, 30, VersionShort, null, 0);
    }
  }
  public class SetIPConfigRequest : BinaryFrame
  {
    /// <summary>
    /// The payload is MAC (6 bytes), an IPv6 flag byte, a DHCP flag byte, five addresses, and three
    /// 2-byte ports. Every address must belong to the family chosen by `ipv6`: GetAddressBytes
    /// returns 4 bytes for IPv4 and 16 for IPv6, and copying 16 bytes from a 4-byte array makes
    /// Buffer.BlockCopy throw.
    /// </summary>
    public SetIPConfigRequest(ulong mac_addr, bool ipv6, bool dhcp_active, IPAddress ip_addr, IPAddress subnet_mask, IPAddress default_gw, IPAddress pri_dns, IPAddress sec_dns, ushort device_udp_port, ushort pc_udp_port, ushort device_tcp_port)
    {
      // BitConverter.GetBytes on a ulong yields 8 bytes, and only the first six are copied below.
      // On little-endian hosts these are the six low-order bytes of `mac_addr`.
      byte[] mac_addr_bytes = BitConverter.GetBytes(mac_addr);
      UInt16 num_bytes = 0;
      // For IPv4 the size is 6+2+5*4+3*2 = 34 bytes; for IPv6 it is 6+2+5*16+3*2 = 94 bytes. It
      // must match the sum of the index steps below, or the copies overrun or leave trailing zero
      // bytes.
      num_bytes = (ushort)(ipv6 ? 6 + 2 + 16 + 16 + 16 + 16 + 16 + 2 + 2 + 2 : 6 + 2 + 4 + 4 + 4 + 4 + 4 + 2 + 2 + 2);
      byte[] data_buf = new byte[num_bytes];
      int num_addr_bytes = 0;
      int index = 0;
      num_addr_bytes = ipv6 ? 16 : 4;
      index = 0;

      Buffer.BlockCopy(mac_addr_bytes, 0, data_buf, 0, 6);
      index += 6;
      // The flags are sent as literal 1 or 0 bytes: the IPv6 flag at offset 6 and the DHCP flag at
      // offset 7.
      if (ipv6)
        data_buf[index] = 1;
      else
        data_buf[index] = 0;
      index++;
      if (dhcp_active)
        data_buf[index] = 1;
      else
        data_buf[index] = 0;
      index++;

      // The addresses start at offset 8, and each one takes num_addr_bytes (4 or 16).
      Buffer.BlockCopy(ip_addr.GetAddressBytes(), 0, data_buf, index, num_addr_bytes);
      index += num_addr_bytes;

      // On the wire the default gateway comes before the subnet mask, even though the constructor
      // takes them in the opposite order. Any change here must keep the field order the device
      // expects.
      Buffer.BlockCopy(default_gw.GetAddressBytes(), 0, data_buf, index, num_addr_bytes);
      index += num_addr_bytes;

      Buffer.BlockCopy(subnet_mask.GetAddressBytes(), 0, data_buf, index, num_addr_bytes);
      index += num_addr_bytes;

      Buffer.BlockCopy(pri_dns.GetAddressBytes(), 0, data_buf, index, num_addr_bytes);
      index += num_addr_bytes;

      Buffer.BlockCopy(sec_dns.GetAddressBytes(), 0, data_buf, index, num_addr_bytes);
      index += num_addr_bytes;

      // The three ports follow the addresses as 2-byte values. For IPv4 the device UDP port sits
      // at offset 28, the PC UDP port at 30 and the device TCP port at 32.
      Buffer.BlockCopy(BitConverter.GetBytes(device_udp_port), 0, data_buf, index, 2);
      index += 2;

      Buffer.BlockCopy(BitConverter.GetBytes(pc_udp_port), 0, data_buf, index, 2);
      index += 2;

      Buffer.BlockCopy(BitConverter.GetBytes(device_tcp_port), 0, data_buf, index, 2);
      index += 2;

      InitFrame(false, 31, VersionShort, data_buf, num_bytes);
    }
  }
  internal class GetCurrentDataSCRequest : BinaryFrame
  {
    /// <summary>
    /// Command 35 with a 2-byte channel number, taken from the first two bytes BitConverter
    /// produces for ChannelNr, sent to the given `to`/`from` addresses.
    /// </summary>
    public GetCurrentDataSCRequest(ISensorChannel channel, ushort to, ushort from)
    {
      byte[] data_buf = new byte[2];
      Buffer.BlockCopy(BitConverter.GetBytes(channel.ChannelNr), 0, data_buf, 0, 2);

      InitFrame(false, 35, VersionShort, data_buf, 2, to, from);
    }
  }
  internal class GetStoredDataStartRequest : BinaryFrame
  {
    /// <summary>
    /// Starts a stored-data transfer with command 36 and sub-command 16. The rest of the transfer
    /// is driven by GetStoredDataNextFrameRequest, which uses the same command code. A text trace
    /// of each field is collected in log_text as the payload is built.
    /// </summary>
    public GetStoredDataStartRequest(DateTime start_time, DateTime end_time, ISensorChannelList channel_list, ushort to, ushort from)
    {
      DateTimeCalculator dt_cal = new DateTimeCalculator();
      byte[] data_buf;
      int index = 0;
      UInt32 utc32_time = 0;
      bool send_all_channels = true;
      string log_text = "";
      // With all channels requested, the payload is the sub-command (1), the start time (4), the
      // end time (4) and a channel count (1) = 10 bytes.
      if (send_all_channels)
        data_buf = new byte[10];
      else
        data_buf = new byte[10 + channel_list.GetNumActiveChannels() * 2];


      index = 0;
      data_buf[index] = 16;
      log_text += string.Format("<sub_cmd:{0}>", data_buf[index]);
      index++;

      utc32_time = 0;
      // DateTime.MinValue means "no bound" and is sent as 0. Any later time is converted by
      // DateTime2UTC32 into the 4-byte value written at offset 1 for the start time, or offset 5
      // for the end time.
      if (start_time > DateTime.MinValue)
      {
        utc32_time = dt_cal.DateTime2UTC32(start_time);
        log_text += string.Format("<start_time:{0} {1} {2}>", utc32_time, start_time.ToShortDateString(), start_time.ToLongTimeString());
      }
      else
        log_text += string.Format("<start_time:{0}>", utc32_time);

      Buffer.BlockCopy(BitConverter.GetBytes(utc32_time), 0, data_buf, index, 4);
      index += 4;


      utc32_time = 0;
      if (end_time > DateTime.MinValue)
      {
        utc32_time = dt_cal.DateTime2UTC32(end_time);
        log_text += string.Format("<end_time:{0} {1} {2}>", utc32_time, end_time.ToShortDateString(), end_time.ToLongTimeString());
      }
      else
        log_text += string.Format("<end_time:{0}>", utc32_time);

      Buffer.BlockCopy(BitConverter.GetBytes(utc32_time), 0, data_buf, index, 4);
      index += 4;

      if (send_all_channels)
      {
        // A channel count of 0 at offset 9 is what the payload carries when all channels are
        // requested, and no channel numbers follow it.
        data_buf[index] = 0;
        index++;
        log_text += string.Format("<num_channels:{0}>", 0);
      }
      else
      {
        data_buf[index] = (byte)channel_list.GetNumActiveChannels();
        log_text += string.Format("<num_channels:{0}>", data_buf[index]);
        index++;
        foreach (ISensorChannel channel in channel_list)
        {
          if (channel.IsActive)
          {
            Buffer.BlockCopy(BitConverter.GetBytes(channel.ChannelNr), 0, data_buf, index, 2);
            log_text += string.Format("<channel_nr:{0}>", channel.ChannelNr);
            index += 2;
          }
        }
      }
      // Only the debug-level check gates the logging. The log_text string is built on every call
      // regardless.
      if (ErrorLog.IsDebugLevelActive(DebugFlags.F_CommandProcessor))
        ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): " + log_text);

      // The length is taken from the array itself, so it stays in step with whichever buffer size
      // was chosen above.
      InitFrame(false, 36, VersionShort, data_buf, (ushort)data_buf.Length, to, from);
    }
  }
  internal class GetStoredDataNextFrameRequest : BinaryFrame
  {
    /// <summary>
    /// Command 36 again, now with sub-command 32. It continues a transfer opened by
    /// GetStoredDataStartRequest, and the second byte is 1 when `get_next` is true and 0 when it is
    /// false.
    /// </summary>
    public GetStoredDataNextFrameRequest(bool get_next, ushort to, ushort from)
    {
      byte[] data_buf;
      int index = 0;

      data_buf = new byte[2];

      index = 0;
      data_buf[index] = 32;
      index++;

      data_buf[index] = get_next ? (byte)0x01 : (byte)0x00;
      index++;

      InitFrame(false, 36, VersionShort, data_buf, (ushort)data_buf.Length, to, from);
    }
  }
  internal class ResetRequest : BinaryFrame
  {
    /// <summary>
    /// Command 37 with the single sub-command byte 16, addressed through `to`/`from`.
    /// </summary>
    public ResetRequest(ushort to, ushort from)
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 16;

      InitFrame(false, 37, VersionShort, data_buf, 1, to, from);
    }
  }
  internal class GetStatusRequest : BinaryFrame
  {
    public GetStatusRequest(ushort to, ushort from)
    {
      // Command 38 with no payload, addressed through `to`/`from`.
      InitFrame(false, 38, VersionShort, null, 0, to, from);
    }
  }
  internal class SetTimeRequest : BinaryFrame
  {
    /// <summary>
    /// Command 39 with an 8-byte payload: a 4-byte time from DateTime2UTC32 at offset 0, then
    /// `local_offset` as a 4-byte signed int at offset 4.
    /// </summary>
    public SetTimeRequest(DateTime current_time, int local_offset, ushort to, ushort from)
    {
      int index = 0;
      byte[] data_buf = new byte[8];

      DateTimeCalculator dt_cal = new DateTimeCalculator();


      index = 0;
      Buffer.BlockCopy(BitConverter.GetBytes(dt_cal.DateTime2UTC32(current_time)), 0, data_buf, index, 4);
      index += 4;

      // BitConverter.GetBytes on an int gives exactly 4 bytes, so negative offsets go out as two's
      // complement. For example, -60 becomes C4 FF FF FF on a little-endian host.
      Buffer.BlockCopy(BitConverter.GetBytes(local_offset), 0, data_buf, index, 4);
      index += 4;

      InitFrame(false, 39, VersionShort, data_buf, (ushort)data_buf.Length, to, from);
    }
  }
  internal class GetTimeRequest : BinaryFrame
  {
    public GetTimeRequest(ushort to, ushort from)
    {
      InitFrame(false, 40, VersionShort, null, 0, to, from);
    }
  }
  internal class GetCurrentDataMCRequest : BinaryFrame
  {
    /// <summary>
    /// Command 47 asks for current data from several channels at once. The payload is a count byte
    /// followed by a 2-byte number for each active channel.
    /// </summary>
    public GetCurrentDataMCRequest(ISensorChannelList channel_list, ushort to, ushort from)
    {
      byte[] data_buf;
      int index = 0;


      // Three active channels give 1 + 3*2 = 7 bytes. If the loop below finds more IsActive
      // channels than GetNumActiveChannels reported, the extra copy runs past the array end and
      // throws.
      data_buf = new byte[1 + channel_list.GetNumActiveChannels() * 2];
      // The count is cast to a byte, so more than 255 active channels would wrap. For example, 256
      // would be sent as 0.
      data_buf[0] = (byte)channel_list.GetNumActiveChannels();
      index++;

      // Channel numbers are packed in list order, skipping channels that are not active.
      foreach (ISensorChannel channel in channel_list)
      {
        if (channel.IsActive)
        {
          Buffer.BlockCopy(BitConverter.GetBytes(channel.ChannelNr), 0, data_buf, index, 2);
          index += 2;
        }
      }

      InitFrame(false, 47, VersionShort, data_buf, (ushort)data_buf.Length, to, from);
    }
  }
  internal class GetDeviceInfoDeviceNameRequest : BinaryFrame
  {
    /// <summary>
    /// Command 49 is shared by the device-info queries, and the first payload byte selects the
    /// item: 16 here, 19 for version, 22 for channels, 48 for channel info, 23 for channel groups,
    /// 49 for group info, 96 for MAC and CRC.
    /// </summary>
    public GetDeviceInfoDeviceNameRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 16;

      InitFrame(false, 49, VersionShort, data_buf, 1, 0, 0);
    }
  }
  internal class GetDeviceInfoVersionRequest : BinaryFrame
  {
    public GetDeviceInfoVersionRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 19;

      InitFrame(false, 49, VersionShort, data_buf, 1, 0, 0);
    }
  }
  internal class GetDeviceInfoChannelsRequest : BinaryFrame
  {
    public GetDeviceInfoChannelsRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 22;

      InitFrame(false, 49, VersionShort, data_buf, 1, 0, 0);
    }
  }
  internal class GetDeviceInfoChannelInfoRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 48 is followed by the 2-byte channel number, making 3 bytes. It uses the
    /// InitFrame overload without `to`/`from`.
    /// </summary>
    public GetDeviceInfoChannelInfoRequest(ushort channel_nr)
    {
      byte[] data_buf;

      data_buf = new byte[3];
      data_buf[0] = 48;
      Buffer.BlockCopy(BitConverter.GetBytes(channel_nr), 0, data_buf, 1, 2);

      InitFrame(false, 49, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }
  internal class GetDeviceInfoChGroupsRequest : BinaryFrame
  {
    public GetDeviceInfoChGroupsRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 23;

      InitFrame(false, 49, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }
  internal class GetDeviceInfoChGroupInfoRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 49 is followed by the one-byte channel-group number.
    /// </summary>
    public GetDeviceInfoChGroupInfoRequest(byte chgrp_nr)
    {
      byte[] data_buf;

      data_buf = new byte[2];
      data_buf[0] = 49;
      data_buf[1] = chgrp_nr;

      InitFrame(false, 49, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }
  public class GetDeviceInfoMacAndCRCRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 96 alone, under the same command 49.
    /// </summary>
    public GetDeviceInfoMacAndCRCRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 96;

      InitFrame(false, 49, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }
  // *********** SimpleDevice *************
  internal class ReadEEPromRequest : BinaryFrame
  {
    /// <summary>
    /// Command 52 with a 4-byte start address followed by a one-byte length, 5 bytes in total.
    /// Because the length is a byte, at most 255 bytes can be requested per frame.
    /// </summary>
    public ReadEEPromRequest(UInt32 start_addr, byte data_len)
    {
      int index = 0;
      byte[] data_buf = new byte[5];
      Buffer.BlockCopy(BitConverter.GetBytes(start_addr), 0, data_buf, index, 4);
      index += 4;

      data_buf[index] = data_len;
      index += 1;

      InitFrame(false, 52, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }
  internal class WriteEEPromRequest : BinaryFrame
  {
    /// <summary>
    /// Command 53 writes `data_len` bytes taken from `data_buf` starting at `buffer_offset`. The
    /// header is the 4-byte address plus a 1-byte length, so the payload is 5 + data_len bytes, at
    /// most 260.
    /// </summary>
    public WriteEEPromRequest(UInt32 start_addr, byte data_len, byte[] data_buf, int buffer_offset)
    {
      int index = 0;
      byte[] bin_data_buf = new byte[5 + data_len];
      Buffer.BlockCopy(BitConverter.GetBytes(start_addr), 0, bin_data_buf, index, 4);
      index += 4;

      bin_data_buf[index] = data_len;
      index += 1;

      // `data_buf` must hold at least buffer_offset + data_len bytes, otherwise Buffer.BlockCopy
      // throws ArgumentException.
      Buffer.BlockCopy(data_buf, buffer_offset, bin_data_buf, index, data_len);
      index += data_len;

      InitFrame(false, 53, VersionShort, bin_data_buf, (ushort)bin_data_buf.Length);
    }
  }
  // *********** Firmeware Updates ************

  internal class StartUpdateFirmwareRequest : BinaryFrame
  {
    /// <summary>
    /// Command 55 carries the whole firmware-update sequence. This request opens it with
    /// sub-command 1, then sends size (4 bytes), software version (1), a 4-byte `sw_time` and a
    /// 2-byte CRC, 12 bytes in total.
    /// </summary>
    public StartUpdateFirmwareRequest(UInt32 fw_size, byte sw_ver, UInt32 sw_time, UInt16 crc)
    {
      int index = 0;
      byte[] data_buf = new byte[12];

      data_buf[index] = 1;//CodeStartFirmwareUpdate;
      index += 1;

      Buffer.BlockCopy(BitConverter.GetBytes(fw_size), 0, data_buf, index, 4);
      index += 4;

      data_buf[index] = sw_ver;
      index += 1;

      Buffer.BlockCopy(BitConverter.GetBytes(sw_time), 0, data_buf, index, 4);
      index += 4;

      Buffer.BlockCopy(BitConverter.GetBytes(crc), 0, data_buf, index, 2);
      index += 2;

      InitFrame(false, 55, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }
  internal class SendUpdateFirmwareDataRequest : BinaryFrame
  {
    /// <summary>
    /// Sends one firmware chunk under command 55 with sub-command 0x10 and a one-byte length. The
    /// chunk is copied from `data_buf` at `buffer_offset`.
    /// </summary>
    public SendUpdateFirmwareDataRequest(byte data_len, byte[] data_buf, UInt32 buffer_offset)
    {
      int index = 0;
      // A 200-byte chunk gives a 202-byte payload, and the one-byte length caps it at 255 + 2 =
      // 257.
      byte[] bin_data_buf = new byte[2 + data_len];
      index = 0;
      bin_data_buf[index] = 0x10;
      index++;
      bin_data_buf[index] = data_len;
      index++;

      // `buffer_offset` is cast to int, so values above int.MaxValue turn negative, which makes
      // BlockCopy throw. The copy ends the payload, so index is not advanced afterwards.
      Buffer.BlockCopy(data_buf, (int)buffer_offset, bin_data_buf, index, data_len);

      InitFrame(false, 55, VersionShort, bin_data_buf, (ushort)bin_data_buf.Length);
    }
  }
  internal class SendUpdateFirmwareDataRequestLongFrame : BinaryFrame
  {
    /// <summary>
    /// Same chunk message as the short variant, but the length field is 2 bytes, so the header
    /// grows to 3 bytes and chunks can be up to 65535 bytes.
    /// </summary>
    public SendUpdateFirmwareDataRequestLongFrame(UInt16 data_len, byte[] data_buf, UInt32 buffer_offset)
    {
      int index = 0;
      // InitFrame refuses a payload above 65535 bytes (data_len above 65532).
      byte[] bin_data_buf = new byte[3 + data_len];
      index = 0;
      bin_data_buf[index] = 0x10;
      index++;
      // The 2-byte length sits at offsets 1 and 2, and the data starts at offset 3.
      Buffer.BlockCopy(BitConverter.GetBytes(data_len), 0, bin_data_buf, index, 2);
      index += 2;

      Buffer.BlockCopy(data_buf, (int)buffer_offset, bin_data_buf, index, data_len);

      // This is the only request in the file that passes true as InitFrame's first argument. It
      // also passes the length as an int instead of casting it to ushort.
      InitFrame(true, 55, VersionShort, bin_data_buf, bin_data_buf.Length);
    }
  }
  internal class EndFirmwareUpdateRequest : BinaryFrame
  {
    /// <summary>
    /// Closes the firmware-update sequence under command 55 with sub-command 33, after the start
    /// request and the data chunks.
    /// </summary>
    public EndFirmwareUpdateRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 33;//CMD_EXPORT_MCU_STOP_FIRMWARE_UPDATE

      InitFrame(false, 55, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }

  // ******** Device Calibration ******
  internal class GetCalValueIDsRequest : BinaryFrame
  {
    /// <summary>
    /// Command 57 is shared by the calibration requests. Sub-command 0 lists the IDs, 1 queries one
    /// ID's info, and 0x10 sets values.
    /// </summary>
    public GetCalValueIDsRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 0;

      InitFrame(false, 57, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }
  internal class GetCalValueInfoRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 1 is followed by the single calibration-value ID, making 2 bytes.
    /// </summary>
    public GetCalValueInfoRequest(byte cal_value_id)
    {
      byte[] data_buf;

      data_buf = new byte[2];
      data_buf[0] = 1;
      data_buf[1] = cal_value_id;


      InitFrame(false, 57, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }
  internal class SetCalValuesRequest : BinaryFrame
  {
    /// <summary>
    /// The payload is written into a fixed 256-byte scratch buffer: sub-command 0x10, a count byte,
    /// then each value in list order.
    /// </summary>
    public SetCalValuesRequest(BinaryFrame.CalValueList cal_value_list)
    {
      int index = 0;
      byte[] data_buf = new byte[256];
      data_buf[index] = 0x10; index++;
      // The count is cast to a byte, so a list of 256 entries would be announced as 0.
      data_buf[index] = (byte)cal_value_list.Count; index++;

      foreach (BinaryFrame.CalValue cal_value in cal_value_list)
      {
        // Each CalValue writes its own encoding and advances `index` by reference, so after the
        // loop `index` is the number of bytes actually used.
        cal_value.WriteToBuffer(data_buf, ref index);
      }

      // Passing `index` rather than the array length keeps the unused tail of the 256-byte buffer
      // out of the frame.
      InitFrame(false, 57, VersionShort, data_buf, index);
    }
  }
  // ******** Device Config ***********
  internal class GetDeviceConfigChGroupAlarmSettingRequest : BinaryFrame
  {
    /// <summary>
    /// Command 68 is shared by the device-config get requests. Sub-command 18 is followed by the
    /// channel-group ID, and the matching set request under command 69 uses the same 18.
    /// </summary>
    public GetDeviceConfigChGroupAlarmSettingRequest(byte chgroup_id)
    {
      byte[] data_buf;

      data_buf = new byte[2];
      data_buf[0] = 18;
      data_buf[1] = chgroup_id;

      InitFrame(false, 68, VersionShort, data_buf, 2);
    }
  }
  internal class GetDeviceConfigChGroupUserOffsetRequest : BinaryFrame
  {
    public GetDeviceConfigChGroupUserOffsetRequest(byte chgroup_id)
    {
      byte[] data_buf;

      data_buf = new byte[2];
      data_buf[0] = 19;
      data_buf[1] = chgroup_id;

      InitFrame(false, 68, VersionShort, data_buf, 2);
    }
  }
  internal class GetDeviceConfigChannelGroupLabelRequest : BinaryFrame
  {
    public GetDeviceConfigChannelGroupLabelRequest(byte chgroup_id)
    {
      byte[] data_buf;

      data_buf = new byte[2];
      data_buf[0] = 33;
      data_buf[1] = chgroup_id;

      InitFrame(false, 68, VersionShort, data_buf, 2);
    }
  }
  internal class GetDeviceConfigChannelStoreActiveRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 34 is followed by a 2-byte channel number; since `index` ends at 3, the whole
    /// 3-byte buffer is sent.
    /// </summary>
    public GetDeviceConfigChannelStoreActiveRequest(UInt16 channel_nr)
    {
      byte[] data_buf = new byte[3];
      int index = 0;
      data_buf[index] = 34;//CBP_DEVICE_CONFIG_GET_SENSOR_STORE_ACTIVE; 
      index++;
      Buffer.BlockCopy(BitConverter.GetBytes(channel_nr), 0, data_buf, index, 2);
      index += 2;

      InitFrame(false, 68, VersionShort, data_buf, index);
    }
  }
  internal class GetDeviceConfigDeviceLabelRequest : BinaryFrame
  {
    public GetDeviceConfigDeviceLabelRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 49;

      InitFrame(false, 68, VersionShort, data_buf, 1);
    }
  }
  internal class GetDeviceConfigStoreParamsRequest : BinaryFrame
  {
    public GetDeviceConfigStoreParamsRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 65;
      InitFrame(false, 68, VersionShort, data_buf, 1);
    }
  }
  internal class GetDeviceConfigStoreActiveRequest : BinaryFrame
  {
    public GetDeviceConfigStoreActiveRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 67;
      InitFrame(false, 68, VersionShort, data_buf, 1);
    }
  }
  internal class GetDeviceConfigActiveChannelsRequest : BinaryFrame
  {
    public GetDeviceConfigActiveChannelsRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 35;

      // Unlike the neighbouring config gets, this one passes 0 and 0 explicitly as `to` and
      // `from`.
      InitFrame(false, 68, VersionShort, data_buf, 1, 0, 0);
    }
  }
  internal class GetDeviceConfigDeviceButtonDisabledRequest : BinaryFrame
  {
    public GetDeviceConfigDeviceButtonDisabledRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 97;

      InitFrame(false, 68, VersionShort, data_buf, 1);
    }
  }
  internal class GetDeviceConfigSpeakerDisabledRequest : BinaryFrame
  {
    public GetDeviceConfigSpeakerDisabledRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 98;

      InitFrame(false, 68, VersionShort, data_buf, 1);
    }
  }
  internal class GetDeviceConfigDeviceAltitudeRequest : BinaryFrame
  {
    public GetDeviceConfigDeviceAltitudeRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 112;

      InitFrame(false, 68, VersionShort, data_buf, 1);
    }
  }
  internal class GetDeviceConfigLicenseRequest : BinaryFrame
  {
    public GetDeviceConfigLicenseRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 129;

      InitFrame(false, 68, VersionShort, data_buf, 1);
    }
  }
  internal class SetDeviceConfigChGroupDisplayLineRequest : BinaryFrame
  {
    /// <summary>
    /// Command 69 is shared by the device-config set requests. Here sub-command 17, a channel-group
    /// ID and a display-line number make a 3-byte payload.
    /// </summary>
    public SetDeviceConfigChGroupDisplayLineRequest(byte chgroup_id, byte display_line_nr)
    {
      byte[] data_buf;

      data_buf = new byte[3];
      data_buf[0] = 17;
      data_buf[1] = chgroup_id;
      data_buf[2] = display_line_nr;

      InitFrame(false, 69, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }
  internal class SetDeviceConfigChGroupAlarmSettingsRequest : BinaryFrame
  {
    /// <summary>
    /// The payload is sub-command 18, the group ID, two flag bytes and a data-type byte, followed
    /// by min, max and hysteresis. Those three are each encoded by BinaryFrameValueFormatter
    /// according to `data_type`, into a 256-byte scratch buffer.
    /// </summary>
    public SetDeviceConfigChGroupAlarmSettingsRequest(byte chgroup_id, bool alarm_active, bool alarm_at_sample, byte data_type, double alarm_min, double alarm_max, double alarm_hyst)
    {
      int index = 0;
      byte[] data_buf = new byte[256];
      BinaryFrameValueFormatter value_formatter = new BinaryFrameValueFormatter();
      index = 0;
      data_buf[index] = 18;
      index++;

      data_buf[index] = chgroup_id;
      index++;

      // BitConverter.GetBytes on a bool yields one byte, 1 for true and 0 for false.
      Buffer.BlockCopy(BitConverter.GetBytes(alarm_active), 0, data_buf, index, 1);
      index += 1;

      // The sample flag is sent inverted: `alarm_at_sample` = true writes 0, and false writes 1.
      Buffer.BlockCopy(BitConverter.GetBytes(!alarm_at_sample), 0, data_buf, index, 1);
      index += 1;

      data_buf[index] = data_type;
      index++;

      // WriteValue advances `index` by the encoded size for `data_type`. A false return aborts
      // construction with a SmartGraphException, so no frame is built from a half-written payload.
      if (!value_formatter.WriteValue(data_type, data_buf, ref index, alarm_min))
        throw new SmartGraphException("Buffer Error");
      if (!value_formatter.WriteValue(data_type, data_buf, ref index, alarm_max))
        throw new SmartGraphException("Buffer Error");
      if (!value_formatter.WriteValue(data_type, data_buf, ref index, alarm_hyst))
        throw new SmartGraphException("Buffer Error");

      // Only the bytes actually written, counted by `index`, go into the frame, not the whole
      // 256-byte buffer.
      InitFrame(false, 69, VersionShort, data_buf, index);
    }
  }
  internal class SetDeviceConfigChannelGroupLabelRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 33 and the group ID are followed by the label in a fixed 80-byte field written
    /// by String2ByteArrayUni.
    /// </summary>
    public SetDeviceConfigChannelGroupLabelRequest(byte chgroup_id, string channel_label)
    {
      int index = 0;
      byte[] data_buf = new byte[256];

      index = 0;
      data_buf[index] = 33;
      index++;

      data_buf[index] = chgroup_id;
      index++;

      // `index` moves by 80 whatever the label's length, so the payload is always 1 + 1 + 80 = 82
      // bytes.
      m_string_util.String2ByteArrayUni(channel_label, data_buf, index, 80);
      index += 80;

      InitFrame(false, 69, VersionShort, data_buf, index);
    }
  }
  internal class SetDeviceConfigChannelStoreActiveRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 34, a 2-byte channel number and a one-byte flag make 4 bytes, mirroring the
    /// 3-byte get request that shares sub-command 34.
    /// </summary>
    public SetDeviceConfigChannelStoreActiveRequest(UInt16 channel_nr, bool store_active)
    {
      byte[] data_buf = new byte[4];
      int index = 0;
      data_buf[index] = 34;//CBP_DEVICE_CONFIG_SET_SENSOR_STORE_ACTIVE; 
      index++;
      Buffer.BlockCopy(BitConverter.GetBytes(channel_nr), 0, data_buf, index, 2);
      index += 2;
      Buffer.BlockCopy(BitConverter.GetBytes(store_active), 0, data_buf, index, 1);
      index++;

      InitFrame(false, 69, VersionShort, data_buf, index);
    }
  }
  internal class SetDeviceConfigChGroupUserOffsetRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 19, the group ID and the data-type byte are followed by the offset, encoded by
    /// WriteValue to suit `data_type`. The frame length is however many bytes that produced.
    /// </summary>
    public SetDeviceConfigChGroupUserOffsetRequest(byte chgroup_id, byte data_type, double chgroup_user_offset)
    {
      int index = 0;
      byte[] data_buf = new byte[256];
      BinaryFrameValueFormatter value_formatter = new BinaryFrameValueFormatter();
      data_buf[index] = 19;
      index++;

      data_buf[index] = chgroup_id;
      index++;

      data_buf[index] = data_type;
      index++;

      if (!value_formatter.WriteValue(data_type, data_buf, ref index, chgroup_user_offset))
        throw new SmartGraphException("Buffer Error");


      InitFrame(false, 69, VersionShort, data_buf, index);
    }
  }
  internal class SetDeviceConfigDeviceLabelRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 49 is followed by the same fixed 80-byte label field, giving 81 bytes.
    /// </summary>
    public SetDeviceConfigDeviceLabelRequest(string device_label)
    {
      byte[] data_buf = new byte[256];
      int index = 0;
      data_buf[index] = 49;
      index++;

      m_string_util.String2ByteArrayUni(device_label, data_buf, index, 80);
      index += 80;

      InitFrame(false, 69, VersionShort, data_buf, index);
    }
  }
  internal class SetDeviceConfigStoreParamsRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 65 is followed by two 4-byte unsigned intervals, sample then store, 9 bytes in
    /// total.
    /// </summary>
    public SetDeviceConfigStoreParamsRequest(UInt32 sample_interval, UInt32 store_interval)
    {
      byte[] data_buf = new byte[9];
      int index = 0;
      data_buf[index] = 65;
      index++;

      Buffer.BlockCopy(BitConverter.GetBytes(sample_interval), 0, data_buf, index, 4);
      index += 4;

      Buffer.BlockCopy(BitConverter.GetBytes(store_interval), 0, data_buf, index, 4);
      index += 4;

      InitFrame(false, 69, VersionShort, data_buf, index);
    }
  }
  internal class GetDeviceConfigChGroupDisplayLineRequest : BinaryFrame
  {
    /// <summary>
    /// The get counterpart of the display-line set request: command 68 with sub-command 17 and the
    /// group ID.
    /// </summary>
    public GetDeviceConfigChGroupDisplayLineRequest(byte chgroup_id)
    {
      byte[] data_buf;

      data_buf = new byte[2];
      data_buf[0] = 17;
      data_buf[1] = chgroup_id;

      InitFrame(false, 68, VersionShort, data_buf, 2);
    }
  }
  internal class SetDeviceConfigStoreActiveRequest : BinaryFrame
  {
    /// <summary>
    /// Sub-command 67 is followed by one flag byte. The button (97) and speaker (98) requests below
    /// use the same two-byte shape.
    /// </summary>
    public SetDeviceConfigStoreActiveRequest(bool store_active)
    {
      byte[] data_buf = new byte[2];
      int index = 0;
      data_buf[index] = 67;
      index++;
      Buffer.BlockCopy(BitConverter.GetBytes(store_active), 0, data_buf, index, 1);
      index++;

      InitFrame(false, 69, VersionShort, data_buf, index);
    }
  }
  internal class SetDeviceConfigDeviceButtonDisabledRequest : BinaryFrame
  {
    public SetDeviceConfigDeviceButtonDisabledRequest(bool button_disabled)
    {
      byte[] data_buf = new byte[2];
      int index = 0;
      data_buf[index] = 97;
      index++;
      Buffer.BlockCopy(BitConverter.GetBytes(button_disabled), 0, data_buf, index, 1);
      index++;

      InitFrame(false, 69, VersionShort, data_buf, index);
    }
  }
  internal class SetDeviceConfigSpeakerDisabledRequest : BinaryFrame
  {
    public SetDeviceConfigSpeakerDisabledRequest(bool speaker_disabled)
    {
      byte[] data_buf = new byte[2];
      int index = 0;
      data_buf[index] = 98;
      index++;
      Buffer.BlockCopy(BitConverter.GetBytes(speaker_disabled), 0, data_buf, index, 1);
      index++;

      InitFrame(false, 69, VersionShort, data_buf, index);
    }
  }
  internal class SetDeviceConfigSaveConfigToEEPromRequest : BinaryFrame
  {
    /// <summary>
    /// These three requests carry only their sub-command byte (100, 101 or 102) under command 69.
    /// </summary>
    public SetDeviceConfigSaveConfigToEEPromRequest()
    {
      byte[] data_buf = new byte[1];
      data_buf[0] = 100; //CBP_DEVICE_CONFIG_SAVE_CONFIG_TO_EEPROM

      InitFrame(false, 69, VersionShort, data_buf, data_buf.Length);
    }
  }
  internal class SetDeviceConfigClearEEPromRequest : BinaryFrame
  {
    public SetDeviceConfigClearEEPromRequest()
    {
      byte[] data_buf = new byte[1];
      data_buf[0] = 101; //CBP_DEVICE_CONFIG_CLEAR_EEPROM

      InitFrame(false, 69, VersionShort, data_buf, data_buf.Length);
    }
  }
  internal class SetDeviceConfigActivateConfigFromEEPromRequest : BinaryFrame
  {
    public SetDeviceConfigActivateConfigFromEEPromRequest()
    {
      byte[] data_buf = new byte[1];
      data_buf[0] = 102; //CBP_DEVICE_CONFIG_ACTIVATE_CONFIG_FROM_EEPROM

      InitFrame(false, 69, VersionShort, data_buf, data_buf.Length);
    }
  }
  internal class SetDeviceConfigDeviceAltitudeRequest : BinaryFrame
  {
    /// <summary>
    /// The altitude is a signed 16-bit value, so -5 is sent as FB FF on a little-endian host, after
    /// sub-command 112.
    /// </summary>
    public SetDeviceConfigDeviceAltitudeRequest(Int16 device_altitude)
    {
      byte[] data_buf = new byte[3];
      int index = 0;
      data_buf[index] = 112; //CBP_DEVICE_CONFIG_SET_DEVICE_ALTITIUDE            
      index++;
      Buffer.BlockCopy(BitConverter.GetBytes(device_altitude), 0, data_buf, index, 2);
      index += 2;

      InitFrame(false, 69, VersionShort, data_buf, index);
    }
  }
  internal class SetDeviceConfigLicenseRequest : BinaryFrame
  {
    /// <summary>
    /// The payload is sub-command 129, a key-length byte, then the key bytes.
    /// </summary>
    public SetDeviceConfigLicenseRequest(byte keylen, byte[] license_key)
    {
      byte num_bytes = keylen;
      // A null key is sent as a zero-length key, whatever `keylen` says.
      if (license_key == null)
        num_bytes = 0;

      // A 16-byte key gives 18 bytes. If `keylen` exceeds the key array's length, the copy below
      // throws.
      byte[] data_buf = new byte[num_bytes + 2];
      int index = 0;
      data_buf[index] = 129; //CBP_DEVICE_CONFIG_SET_LICENSE_KEY            
      index++;
      data_buf[index] = num_bytes;
      index++;
      // The copy is skipped for an empty key, so only the two header bytes are sent.
      if (num_bytes > 0)
      {
        Buffer.BlockCopy(license_key, 0, data_buf, index, num_bytes);
        index += num_bytes;
      }
      InitFrame(false, 69, VersionShort, data_buf, (ushort)data_buf.Length);
    }
  }

  // ************** Data/File Management **************
  internal class ClearDataStoreRequest : BinaryFrame
  {
    /// <summary>
    /// Command 70 with no payload, addressed through `to`/`from`.
    /// </summary>
    public ClearDataStoreRequest(ushort to, ushort from)
    {
      InitFrame(false, 70, VersionShort, null, 0, to, from);
    }
  }
  internal class ClearFilesRequest : BinaryFrame
  {
    /// <summary>
    /// Command 71 with no payload, addressed through `to`/`from`.
    /// </summary>
    public ClearFilesRequest(ushort to, ushort from)
    {
      InitFrame(false, 71, VersionShort, null, 0, to, from);
    }
  }
  //SEC_MCU_CONFIG    
  internal class GetExtSensorConfigNumExtPortsRequest : BinaryFrame
  {
    /// <summary>
    /// The external-sensor config queries use command 71 with a sub-command byte and `to`/`from`
    /// set to 0. Sub-command 16 asks for the number of ports.
    /// </summary>
    public GetExtSensorConfigNumExtPortsRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 16;

      InitFrame(false, 71, VersionShort, data_buf, 1, 0, 0);
    }
  }
  internal class GetExtSensorPortConfigRequest : BinaryFrame
  {
    public GetExtSensorPortConfigRequest(byte port_index)
    {
      byte[] data_buf;

      data_buf = new byte[2];
      data_buf[0] = 17;
      data_buf[1] = port_index;

      InitFrame(false, 71, VersionShort, data_buf, 2, 0, 0);
    }
  }
  internal class SetExtSensorPortConfigRequest : BinaryFrame
  {
    /// <summary>
    /// Command 72 sets a port: sub-command 17, the port index, then a 4-byte config word, 6 bytes
    /// in total.
    /// </summary>
    public SetExtSensorPortConfigRequest(byte port_index, UInt32 port_config)
    {
      byte[] data_buf;

      data_buf = new byte[6];
      data_buf[0] = 17;
      data_buf[1] = port_index;
      Buffer.BlockCopy(BitConverter.GetBytes(port_config), 0, data_buf, 2, 4);

      InitFrame(false, 72, VersionShort, data_buf, 6, 0, 0);
    }
  }
  internal class GetExtSensorConfigNumCalcChannelsRequest : BinaryFrame
  {
    public GetExtSensorConfigNumCalcChannelsRequest()
    {
      byte[] data_buf;

      data_buf = new byte[1];
      data_buf[0] = 64;

      InitFrame(false, 71, VersionShort, data_buf, 1, 0, 0);
    }
  }
  internal class GetExtSensorCalcChannelConfigRequest : BinaryFrame
  {
    public GetExtSensorCalcChannelConfigRequest(byte channel_index)
    {
      byte[] data_buf;

      data_buf = new byte[2];
      data_buf[0] = 65;
      data_buf[1] = channel_index;

      InitFrame(false, 71, VersionShort, data_buf, 2, 0, 0);
    }
  }
  internal class SetExtSensorCalcChannelConfigRequest : BinaryFrame
  {
    /// <summary>
    /// Command 72 with sub-command 65 sets one calculated channel, using the fixed 16-byte layout
    /// described below.
    /// </summary>
    public SetExtSensorCalcChannelConfigRequest(byte channel_index, byte calc_srcchgrp, byte calc_order, float calc_scale_factor,
                                                float calc_offset, byte num_decimals, byte unit_code, SensorTypeEnum sensor_type)
    {
      // The enum's numeric value is cast to 16 bits, so only the low 16 bits of the value reach
      // the wire.
      UInt16 sensor_type_code = (UInt16)sensor_type;
      // Fixed layout: sub, calc channel, source group, order, scale(float 4), offset(float 4), decimals,
      // unit, sensor type(2) = 16 bytes.
      byte[] data_buf = new byte[16];

      data_buf[0] = 65;
      data_buf[1] = channel_index;
      data_buf[2] = calc_srcchgrp;
      data_buf[3] = calc_order;
      // Each float is written as its 4-byte IEEE 754 single-precision pattern. For example, 1.0f
      // becomes 00 00 80 3F on a little-endian host.
      Buffer.BlockCopy(BitConverter.GetBytes(calc_scale_factor), 0, data_buf, 4, 4);
      Buffer.BlockCopy(BitConverter.GetBytes(calc_offset), 0, data_buf, 8, 4);
      data_buf[12] = num_decimals;
      data_buf[13] = unit_code;
      Buffer.BlockCopy(BitConverter.GetBytes(sensor_type_code), 0, data_buf, 14, 2);

      InitFrame(false, 72, VersionShort, data_buf, 16, 0, 0);
    }
  }
}
