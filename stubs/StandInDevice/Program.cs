// STAND-IN for a real measuring device of the SmartGraph3 family, which cannot be had here:
// a network/USB logger or handheld (LoggerNG, HandheldNG, XC2x, XP100) reached over TCP/IP and UDP,
// or a serial logger (Logger 2C, Logger 4C, A1-SDI) reached over RS-232 (here: socat links a pty
// to the TCP port, e.g. `socat pty,link=/tmp/ttyLogger,raw,echo=0 tcp:127.0.0.1:PORT`).
//
// It speaks the binary frames written down at the top of 003's BinaryFrame.cs (independently coded
// here, so that a test through the project's classes checks both sides), keeps its own state
// (identity, configuration, clock, channels, logged values, firmware, EEPROM image, network
// settings) and answers every request from that state.
//
// Start:  mono StandInDevice.exe --tcp PORT [--kind loggerng|handheld|xc|xp|logger2c|logger4c|a1sdi]
//           [--bind 127.0.0.1] [--udp PORT --udp-bind ADDR] [--id N] [--mac HEX] [--name TEXT]
//           [--sample S] [--store N] [--history N] [--clock-offset S] [--blank]
// stdout: "READY tcp=P udp=U", and one line per value it logs ("LOG t ch value"), per current value
//         it reports ("CUR t ch value"), per clock set ("CLOCK t"), per changed network setting ("NET ...").
// stdin:  "fault crc" (next answer gets a wrong checksum), "fault short" (next answer is cut short),
//         "quit". Times t are UTC32 (seconds since 1970-01-01 UTC).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInDevice
{
	class Channel
	{
		public ushort Nr; public byte Group; public byte MeasType; public byte DataType;
		public string TypeName; public string Unit; public double Min, Max; public bool StoreActive = true;
		public double Base, Amp; public byte SensorPcb, SensorType, StorageMode, AlarmMode;
	}

	class Group
	{
		public byte Nr; public string Label = ""; public bool AlarmActive; public bool AlarmNotAtSample;
		public byte AlarmDataType = 22; public double AlarmMin, AlarmMax, AlarmHyst;
		public byte OffsetDataType = 22; public double UserOffset; public byte DisplayLine; public byte[] ValidLines = { 0, 1, 2 };
	}

	struct Record { public uint Time; public ushort Ch; public double Value; }

	class Device
	{
		public readonly object Lock = new object();
		public string Kind;
		public bool IsLogger;          // serial logger: configuration lives in the EEPROM image
		public byte LoggerTypeCode;    // 5 = 2C, 40 = 4C, 50 = A1-SDI
		public bool CanSetClock = true, CanStore = true, CanReset = true, CanWriteConfig = true;
		public ushort BusAddress = 1;
		public ulong DeviceId; public ulong Mac;
		public string Name = "StandIn"; public string Label = "";
		public byte SwVersion = 12, HwRevision = 3, EeVersion = 2, CircuitRev = 1, PartsList = 1, Variety = 0;
		public ushort ProjectNr = 1234, SerialNr = 77, MonthYear = 2403, UsbVid = 9169, UsbPid = 4097, NgVersion = 0x0200;
		public uint EeSize = 4096, StoreCapacity = 20000, EeWriteBlock = 64; public byte MaxActive = 8;
		public uint SampleInterval = 2, StoreInterval = 5; public bool StoreActive = true;
		public bool ButtonDisabled, SpeakerDisabled; public short Altitude = 120; public byte[] License = new byte[0];
		public List<Channel> Channels = new List<Channel>();
		public List<Group> Groups = new List<Group>();
		public List<Record> Records = new List<Record>();
		public long ClockOffsetTicks; public int LocalOffset;
		public ushort ResetCount;
		public byte[] Eeprom;
		public byte[] Firmware = new byte[0]; public uint FirmwareTime;
		public MemoryStream FwUpload; public uint FwSize; public byte FwVersion; public uint FwTime; public ushort FwCrc;
		public List<Record> Transfer; public int TransferPos;
		public Dictionary<byte, double> CalValues = new Dictionary<byte, double> { { 1, 1.0 }, { 2, 0.0 } };
		// network settings
		public bool Dhcp; public IPAddress Ip = IPAddress.Loopback, Mask = IPAddress.Parse("255.0.0.0"), Gw = IPAddress.Any,
			Dns1 = IPAddress.Any, Dns2 = IPAddress.Any;
		public ushort UdpDevPort = 5001, UdpPcPort = 5002, TcpDevPort;
		public bool Blank;

		/// <summary>
		/// The device clock is the host's UTC clock shifted by ClockOffsetTicks, so setting the
		/// time (command 39) only changes that offset. A real logger keeps time on its own hardware
		/// clock.
		/// </summary>
		public DateTime Now { get { return DateTime.UtcNow.AddTicks(ClockOffsetTicks); } }
		public uint NowUtc32 { get { return Utc32(Now); } }
		public static uint Utc32(DateTime utc) { return (uint)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
		public uint LogPeriod { get { return Math.Max(1, SampleInterval * Math.Max(1, StoreInterval)); } }

		/// <summary>The measured quantity of a channel at device time t (a slow wave, 2 decimals) plus the group's user offset.</summary>
		public double Measure(Channel ch, uint t)
		{
			// Values are computed, not measured. Each reading is a sine wave with a 600-second
			// period, shifted by the channel number, around the channel's Base with amplitude Amp,
			// so the same channel and time always give the same value. A real device reads its
			// sensors instead.
			double v = ch.Base + ch.Amp * Math.Sin(2 * Math.PI * (t % 600) / 600.0 + ch.Nr);
			Group g = Groups.FirstOrDefault(x => x.Nr == ch.Group);
			if (g != null) v += g.UserOffset;
			return Math.Round(v, 2);
		}

		/// <summary>Serial loggers report a raw 16-bit reading, spread over the channel's range.</summary>
		public double Wire(Channel ch, double v)
		{
			if (!IsLogger) return v;
			double raw = Math.Round((v - ch.Min) / (ch.Max - ch.Min) * 65535.0);
			return Math.Max(0, Math.Min(65535, raw));
		}

		public uint NextLog;

		/// <summary>Logs one record per stored channel at each multiple of the log period up to t_now (a clock set re-aligns).</summary>
		public void LogUntil(uint t_now)
		{
			if (NextLog == 0 || NextLog > t_now + LogPeriod || t_now - NextLog > 10 * LogPeriod)
				NextLog = t_now - t_now % LogPeriod + LogPeriod;
			for (; NextLog <= t_now; NextLog += LogPeriod)
				if (StoreActive && CanStore) LogAt(NextLog);
		}

		public void LogAt(uint t)
		{
			foreach (Channel ch in Channels.Where(c => c.StoreActive))
			{
				double v = Wire(ch, Measure(ch, t));
				Records.Add(new Record { Time = t, Ch = ch.Nr, Value = v });
				Program.Out("LOG {0} {1} {2}", t, ch.Nr, v.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			}
			while (Records.Count > StoreCapacity) Records.RemoveAt(0);
		}

		// ---- configuration blob (NG devices keep it in the EEPROM image: [len 2][crc 2][blob]) ----
		public byte[] ConfigBlob()
		{
			MemoryStream ms = new MemoryStream(); BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
			w.Write(Label); w.Write(SampleInterval); w.Write(StoreInterval); w.Write(StoreActive);
			w.Write(ButtonDisabled); w.Write(SpeakerDisabled); w.Write(Altitude); w.Write((byte)License.Length); w.Write(License);
			foreach (Group g in Groups)
			{
				w.Write(g.Label); w.Write(g.AlarmActive); w.Write(g.AlarmNotAtSample); w.Write(g.AlarmMin); w.Write(g.AlarmMax);
				w.Write(g.AlarmHyst); w.Write(g.UserOffset); w.Write(g.DisplayLine);
			}
			foreach (Channel c in Channels) w.Write(c.StoreActive);
			w.Flush(); return ms.ToArray();
		}

		public void LoadConfigBlob(byte[] blob)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(blob), Encoding.UTF8);
			Label = r.ReadString(); SampleInterval = r.ReadUInt32(); StoreInterval = r.ReadUInt32(); StoreActive = r.ReadBoolean();
			ButtonDisabled = r.ReadBoolean(); SpeakerDisabled = r.ReadBoolean(); Altitude = r.ReadInt16(); License = r.ReadBytes(r.ReadByte());
			foreach (Group g in Groups)
			{
				g.Label = r.ReadString(); g.AlarmActive = r.ReadBoolean(); g.AlarmNotAtSample = r.ReadBoolean(); g.AlarmMin = r.ReadDouble();
				g.AlarmMax = r.ReadDouble(); g.AlarmHyst = r.ReadDouble(); g.UserOffset = r.ReadDouble(); g.DisplayLine = r.ReadByte();
			}
			foreach (Channel c in Channels) c.StoreActive = r.ReadBoolean();
		}

		public ushort ConfigCrc()
		{
			if (Blank) return 0;
			return IsLogger ? Frame.Crc16(Eeprom, 0, 94) : Frame.Crc16(ConfigBlob(), 0, ConfigBlob().Length);
		}

		public void SaveConfigToEeprom()
		{
			if (IsLogger) { WriteLoggerEeprom(); return; }
			byte[] blob = ConfigBlob();
			Array.Clear(Eeprom, 0, Eeprom.Length);
			BitConverter.GetBytes((ushort)blob.Length).CopyTo(Eeprom, 0);
			BitConverter.GetBytes(Frame.Crc16(blob, 0, blob.Length)).CopyTo(Eeprom, 2);
			blob.CopyTo(Eeprom, 4);
		}

		public bool ActivateConfigFromEeprom()
		{
			if (IsLogger) { ReadLoggerEeprom(); return true; }
			int len = BitConverter.ToUInt16(Eeprom, 0);
			if (len == 0 || len + 4 > Eeprom.Length || Frame.Crc16(Eeprom, 4, len) != BitConverter.ToUInt16(Eeprom, 2)) return false;
			byte[] blob = new byte[len]; Array.Copy(Eeprom, 4, blob, 0, len);
			LoadConfigBlob(blob); return true;
		}

		// ---- serial logger EEPROM layout (the same as 003's LoggerDevice reads) ----
		//  0 type code | 1-8 device id | 9 sw ver | 10 hw rev | 11 EE ver | 12-13 month/year | 14-15 serial nr
		// 16-39 device name (ASCII, 24) | 40-63 reserved | 64-67 sample interval s | 68-71 store interval
		// 72 store active | 73 channel count | 74+4*i: sensor PCB, sensor type, storage mode, alarm mode | 94 bytes in all
		public void WriteLoggerEeprom()
		{
			Eeprom[0] = LoggerTypeCode; BitConverter.GetBytes(DeviceId).CopyTo(Eeprom, 1);
			Eeprom[9] = SwVersion; Eeprom[10] = HwRevision; Eeprom[11] = EeVersion;
			BitConverter.GetBytes(MonthYear).CopyTo(Eeprom, 12); BitConverter.GetBytes(SerialNr).CopyTo(Eeprom, 14);
			byte[] name = new byte[24]; Encoding.ASCII.GetBytes(Name.Length > 24 ? Name.Substring(0, 24) : Name).CopyTo(name, 0); name.CopyTo(Eeprom, 16);
			BitConverter.GetBytes(SampleInterval).CopyTo(Eeprom, 64); BitConverter.GetBytes(StoreInterval).CopyTo(Eeprom, 68);
			Eeprom[72] = (byte)(StoreActive ? 1 : 0); Eeprom[73] = (byte)Channels.Count;
			for (int i = 0; i < Channels.Count; i++)
			{
				Eeprom[74 + 4 * i] = Channels[i].SensorPcb; Eeprom[75 + 4 * i] = Channels[i].SensorType;
				Eeprom[76 + 4 * i] = Channels[i].StorageMode; Eeprom[77 + 4 * i] = Channels[i].AlarmMode;
			}
		}

		public void ReadLoggerEeprom()
		{
			Name = Encoding.ASCII.GetString(Eeprom, 16, 24).TrimEnd('\0');
			SampleInterval = BitConverter.ToUInt32(Eeprom, 64); StoreInterval = BitConverter.ToUInt32(Eeprom, 68);
			StoreActive = Eeprom[72] != 0;
			for (int i = 0; i < Channels.Count; i++)
			{
				Channels[i].SensorType = Eeprom[75 + 4 * i]; Channels[i].StorageMode = Eeprom[76 + 4 * i]; Channels[i].AlarmMode = Eeprom[77 + 4 * i];
				Channels[i].StoreActive = Channels[i].SensorType != 0;
			}
		}
	}

	static class Frame
	{
		public const byte SOH = 0x01;

		/// <summary>CRC-16, polynomial 0x8408 LSB first, seed 0 (CRC-16/KERMIT), as 003's CheckSumCalculator.UpdCRC16.</summary>
		public static ushort Crc16(byte[] buf, int offset, int len)
		{
			ushort crc = 0;
			for (int i = offset; i < offset + len; i++)
			{
				byte val = buf[i];
				for (int b = 0; b < 8; b++)
				{
					ushort y = (ushort)((((crc & 1) ^ (val & 1)) != 0) ? 0x8408 : 0);
					crc = (ushort)((crc >> 1) ^ y); val >>= 1;
				}
			}
			return crc;
		}

		/// <summary>Builds a frame: short (0x10) when the payload fits one length byte, else long (0x20).</summary>
		public static byte[] Build(byte cmd, ushort to, ushort from, byte[] payload, bool long_frame)
		{
			int hdr = long_frame ? 11 : 10;
			byte[] f = new byte[hdr + payload.Length + 2];
			f[0] = SOH; f[1] = (byte)(long_frame ? 0x20 : 0x10);
			BitConverter.GetBytes(to).CopyTo(f, 2); BitConverter.GetBytes(from).CopyTo(f, 4);
			if (long_frame) { BitConverter.GetBytes((ushort)payload.Length).CopyTo(f, 6); f[8] = cmd; }
			else { f[6] = (byte)payload.Length; f[7] = cmd; }
			BitConverter.GetBytes(Crc16(f, 0, hdr - 2)).CopyTo(f, hdr - 2);
			payload.CopyTo(f, hdr);
			BitConverter.GetBytes(Crc16(f, 0, f.Length - 2)).CopyTo(f, f.Length - 2);
			return f;
		}

		/// <summary>Checks a complete frame; gives its command, addresses and payload.</summary>
		public static bool Parse(byte[] f, int len, out byte cmd, out ushort to, out ushort from, out byte[] payload, out bool long_frame)
		{
			cmd = 0; to = from = 0; payload = null; long_frame = false;
			if (len < 12 || f[0] != SOH || (f[1] != 0x10 && f[1] != 0x20)) return false;
			long_frame = f[1] == 0x20;
			int hdr = long_frame ? 11 : 10;
			int n = long_frame ? BitConverter.ToUInt16(f, 6) : f[6];
			if (len != hdr + n + 2) return false;
			if (Crc16(f, 0, hdr - 2) != BitConverter.ToUInt16(f, hdr - 2)) return false;
			if (Crc16(f, 0, len - 2) != BitConverter.ToUInt16(f, len - 2)) return false;
			to = BitConverter.ToUInt16(f, 2); from = BitConverter.ToUInt16(f, 4);
			cmd = f[hdr - 3];
			payload = new byte[n]; Array.Copy(f, hdr, payload, 0, n);
			return true;
		}
	}

	/// <summary>Writes response payloads: status, optional sub-command echo, then the data.</summary>
	class Answer
	{
		readonly MemoryStream m_ms = new MemoryStream();
		public readonly BinaryWriter W;
		public Answer(byte status) { W = new BinaryWriter(m_ms); W.Write(status); }
		public Answer(byte status, byte sub) : this(status) { W.Write(sub); }
		public byte[] Bytes { get { W.Flush(); return m_ms.ToArray(); } }
		public void Label(string s) { byte[] b = new byte[80]; byte[] t = Encoding.Unicode.GetBytes(s ?? ""); Array.Copy(t, b, Math.Min(80, t.Length)); W.Write(b); }
		public void Text(string s) { byte[] t = Encoding.UTF8.GetBytes(s ?? ""); W.Write((byte)t.Length); W.Write(t); }
		public void Addr(IPAddress a) { W.Write(a.GetAddressBytes()); }
		public void Value(byte data_type, double v)
		{
			switch (data_type)
			{
				case 0: W.Write((int)Math.Round(v)); break;
				case 1: case 21: W.Write((float)v); break;
				default: W.Write(v); break;
			}
		}
	}

	static class Program
	{
		public const byte ST_OK = 0, ST_UNKNOWN = 1, ST_PARAM = 2, ST_STATE = 3;
		static readonly object s_out_lock = new object();
		static Device s_dev;
		static string s_fault = "none";
		static volatile bool s_quit;

		public static void Out(string fmt, params object[] args)
		{
			lock (s_out_lock) { Console.Out.WriteLine(fmt, args); Console.Out.Flush(); }
		}

		static int Main(string[] args)
		{
			Dictionary<string, string> opt = new Dictionary<string, string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (!args[i].StartsWith("--")) continue;
				string key = args[i].Substring(2);
				opt[key] = (i + 1 < args.Length && !args[i + 1].StartsWith("--")) ? args[++i] : "1";
			}
			if (!opt.ContainsKey("tcp")) { Console.Error.WriteLine("usage: StandInDevice.exe --tcp PORT [--kind loggerng|handheld|xc|xp|logger2c|logger4c|a1sdi] ..."); return 2; }
			s_dev = MakeDevice(opt);
			IPAddress bind = IPAddress.Parse(Opt(opt, "bind", "127.0.0.1"));
			TcpListener listener = new TcpListener(bind, int.Parse(opt["tcp"]));
			listener.Start();
			s_dev.TcpDevPort = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
			int udp_port = 0;
			if (opt.ContainsKey("udp"))
			{
				UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(Opt(opt, "udp-bind", "127.0.0.1")), int.Parse(opt["udp"])));
				udp.EnableBroadcast = true;
				udp_port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
				s_dev.UdpDevPort = (ushort)udp_port;
				new Thread(() => UdpLoop(udp)) { IsBackground = true }.Start();
			}
			new Thread(() => { while (!s_quit) { lock (s_dev.Lock) s_dev.LogUntil(s_dev.NowUtc32); Thread.Sleep(200); } }) { IsBackground = true }.Start();
			new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
			Out("READY tcp={0} udp={1} kind={2} id={3} mac={4:X12}", s_dev.TcpDevPort, udp_port, s_dev.Kind, s_dev.DeviceId, s_dev.Mac);
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				line = line.Trim();
				if (line == "quit") { s_quit = true; break; }
				if (line.StartsWith("fault ")) lock (s_dev.Lock) s_fault = line.Substring(6).Trim();
			}
			if (!s_quit) Thread.Sleep(Timeout.Infinite);   // no control input: run until killed
			s_quit = true;
			listener.Stop();
			return 0;
		}

		static string Opt(Dictionary<string, string> opt, string key, string def) { string v; return opt.TryGetValue(key, out v) ? v : def; }

		static Device MakeDevice(Dictionary<string, string> opt)
		{
			Device d = new Device();
			d.Kind = Opt(opt, "kind", "loggerng");
			d.Mac = Convert.ToUInt64(Opt(opt, "mac", "0050C2A1B2C3"), 16);
			d.DeviceId = opt.ContainsKey("id") ? ulong.Parse(opt["id"]) : d.Mac;
			d.SampleInterval = uint.Parse(Opt(opt, "sample", "2"));
			d.StoreInterval = uint.Parse(Opt(opt, "store", "5"));
			d.ClockOffsetTicks = TimeSpan.FromSeconds(double.Parse(Opt(opt, "clock-offset", "0"))).Ticks;
			d.Blank = opt.ContainsKey("blank");
			d.Ip = IPAddress.Parse(Opt(opt, "ip", Opt(opt, "udp-bind", "127.0.0.1")));
			d.UdpPcPort = ushort.Parse(Opt(opt, "pc-udp", "5002"));
			switch (d.Kind)
			{
				case "logger2c": case "logger4c": case "a1sdi":
					d.IsLogger = true; d.EeSize = 256;
					d.LoggerTypeCode = (byte)(d.Kind == "logger2c" ? 5 : d.Kind == "logger4c" ? 40 : 50);
					d.Name = Opt(opt, "name", d.Kind == "a1sdi" ? "A1-SDI" : "Logger");
					int n = d.Kind == "logger4c" ? 4 : 2;
					for (int i = 0; i < n; i++)
					{
						bool hum = i % 2 == 1;
						d.Channels.Add(new Channel
						{
							Nr = (ushort)(i + 1), Group = (byte)(i + 1), DataType = 0, TypeName = hum ? "Humidity" : "Temperature", Unit = hum ? "%" : "°C",
							Min = hum ? 0 : -30, Max = hum ? 100 : 70, Base = hum ? 45 : 21, Amp = hum ? 5 : 2,
							SensorPcb = (byte)(d.Kind == "a1sdi" ? 14 : i < 2 ? 0 : 1), SensorType = (byte)(hum ? 3 : 1)
						});
					}
					if (d.Kind == "a1sdi") { d.CanSetClock = false; d.CanStore = false; d.CanReset = false; d.CanWriteConfig = false; }
					break;
				default:
					d.Name = Opt(opt, "name", d.Kind == "loggerng" ? "LoggerNG" : d.Kind == "xc" ? "XC200" : d.Kind == "xp" ? "XP100" : "HandheldNG");
					d.UsbPid = (ushort)(d.Kind == "loggerng" ? 2050 : d.Kind == "xc" ? 4359 : d.Kind == "xp" ? 4626 : 4097);
					d.Channels.Add(new Channel { Nr = 100, Group = 1, MeasType = 16, DataType = 22, TypeName = "temperature", Unit = "°C", Min = -20, Max = 50, Base = 21.5, Amp = 1.5 });
					d.Channels.Add(new Channel { Nr = 200, Group = 2, MeasType = 16, DataType = 1, TypeName = "Humidity", Unit = "%", Min = 0, Max = 100, Base = 31, Amp = 2 });
					break;
			}
			d.Label = d.Name;
			foreach (Channel c in d.Channels)
				d.Groups.Add(new Group { Nr = c.Group, Label = c.TypeName, AlarmMin = c.Min, AlarmMax = c.Max, AlarmHyst = 0.5 });
			d.Eeprom = new byte[d.EeSize];
			d.SaveConfigToEeprom();
			if (d.Blank) d.DeviceId = 0;
			uint history = uint.Parse(Opt(opt, "history", "20"));
			uint now = d.NowUtc32, first = now - now % d.LogPeriod - history * d.LogPeriod;
			if (d.CanStore && d.StoreActive)
				for (uint k = 1; k <= history; k++) d.LogAt(first + k * d.LogPeriod);
			return d;
		}

		static void AcceptLoop(TcpListener listener)
		{
			while (!s_quit)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); } catch { return; }
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		static bool ReadExact(Stream s, byte[] buf, int offset, int count)
		{
			while (count > 0)
			{
				int n = s.Read(buf, offset, count);
				if (n <= 0) return false;
				offset += n; count -= n;
			}
			return true;
		}

		/// <summary>One connection: resynchronise on SOH, check header and frame checksums, answer valid frames addressed to us.</summary>
		static void Serve(TcpClient client)
		{
			using (client)
			{
				NetworkStream s = client.GetStream();
				byte[] buf = new byte[70000];
				try
				{
					while (!s_quit)
					{
						if (!ReadExact(s, buf, 0, 1)) return;
						if (buf[0] != Frame.SOH) continue;
						if (!ReadExact(s, buf, 1, 1)) return;
						if (buf[1] != 0x10 && buf[1] != 0x20) continue;
						int hdr = buf[1] == 0x20 ? 11 : 10;
						if (!ReadExact(s, buf, 2, hdr - 2)) return;
						if (Frame.Crc16(buf, 0, hdr - 2) != BitConverter.ToUInt16(buf, hdr - 2))
						{
							Drain(client, s); continue;     // garbled header: its length cannot be trusted
						}
						int n = buf[1] == 0x20 ? BitConverter.ToUInt16(buf, 6) : buf[6];
						if (!ReadExact(s, buf, hdr, n + 2)) return;
						byte cmd; ushort to, from; byte[] payload; bool long_frame;
						if (!Frame.Parse(buf, hdr + n + 2, out cmd, out to, out from, out payload, out long_frame)) continue;
						if (to != 0 && to != 0xFFFF && to != s_dev.BusAddress) continue;
						byte[] answer;
						string fault;
						lock (s_dev.Lock) { answer = Handle(cmd, payload); fault = s_fault; s_fault = "none"; }
						if (answer == null) continue;
						byte[] f = Frame.Build(cmd, from, s_dev.BusAddress, answer, answer.Length > 255);
						if (fault == "crc") f[f.Length - 1] ^= 0x5A;
						int len = fault == "short" ? f.Length - 3 : f.Length;
						s.Write(f, 0, len); s.Flush();
					}
				}
				catch (IOException) { }
				catch (ObjectDisposedException) { }
			}
		}

		static void Drain(TcpClient client, NetworkStream s)
		{
			Thread.Sleep(50);
			byte[] junk = new byte[4096];
			while (client.Available > 0) s.Read(junk, 0, junk.Length);
		}

		static void UdpLoop(UdpClient udp)
		{
			while (!s_quit)
			{
				IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
				byte[] data;
				try { data = udp.Receive(ref remote); } catch { return; }
				byte cmd; ushort to, from; byte[] payload; bool long_frame;
				if (!Frame.Parse(data, data.Length, out cmd, out to, out from, out payload, out long_frame)) continue;
				if (cmd != 30 && cmd != 31) continue;
				byte[] answer; ushort pc_port;
				lock (s_dev.Lock) { pc_port = s_dev.UdpPcPort; answer = Handle(cmd, payload); }
				if (answer == null) continue;
				byte[] f = Frame.Build(cmd, from, s_dev.BusAddress, answer, false);
				// answered to the sender's address on the PC UDP port of its settings (the PC's server
				// listens there; it sends from another, short-lived socket), never broadcast
				try { udp.Send(f, f.Length, new IPEndPoint(remote.Address, pc_port)); } catch { }
			}
		}

		// ------------------------------------------------------------------ requests
		static byte[] Handle(byte cmd, byte[] p)
		{
			Device d = s_dev;
			byte sub = p.Length > 0 ? p[0] : (byte)0;
			switch (cmd)
			{
				case 30: return IpConfig(new Answer(ST_OK));
				case 31: return SetIpConfig(p);
				case 35:
				{
					Channel ch = d.Channels.FirstOrDefault(c => c.Nr == BitConverter.ToUInt16(p, 0));
					if (ch == null) return new Answer(ST_PARAM).Bytes;
					Answer a = new Answer(ST_OK); uint t = d.NowUtc32; a.W.Write(t);
					CurrentValue(a, ch, t);
					return a.Bytes;
				}
				case 47:
				{
					List<Channel> list = new List<Channel>();
					for (int i = 0; i < p[0]; i++)
					{
						Channel ch = d.Channels.FirstOrDefault(c => c.Nr == BitConverter.ToUInt16(p, 1 + 2 * i));
						if (ch == null) return new Answer(ST_PARAM).Bytes;
						list.Add(ch);
					}
					Answer a = new Answer(ST_OK); uint t = d.NowUtc32; a.W.Write(t); a.W.Write((byte)list.Count);
					foreach (Channel ch in list) CurrentValue(a, ch, t);
					return a.Bytes;
				}
				case 36: return StoredData(p);
				case 37:
					if (sub != 16) return new Answer(ST_UNKNOWN, sub).Bytes;
					if (!d.CanReset) return new Answer(ST_STATE, sub).Bytes;
					d.ResetCount++; d.Transfer = null; d.FwUpload = null;
					return new Answer(ST_OK, sub).Bytes;
				case 38:
				{
					Answer a = new Answer(ST_OK);
					a.W.Write((byte)((d.StoreActive ? 1 : 0) | (d.FwUpload != null ? 2 : 0) | (d.Transfer != null ? 4 : 0)));
					a.W.Write((uint)d.Records.Count); a.W.Write(d.ResetCount);
					return a.Bytes;
				}
				case 39:
				{
					if (!d.CanSetClock) return new Answer(ST_STATE).Bytes;
					uint t = BitConverter.ToUInt32(p, 0);
					d.ClockOffsetTicks = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(t).Ticks - DateTime.UtcNow.Ticks;
					d.LocalOffset = BitConverter.ToInt32(p, 4);
					Out("CLOCK {0} {1}", t, d.LocalOffset);
					return new Answer(ST_OK).Bytes;
				}
				case 40: { Answer a = new Answer(ST_OK); a.W.Write(d.NowUtc32); a.W.Write(d.LocalOffset); return a.Bytes; }
				case 49: return DeviceInfo(sub, p);
				case 52:
				{
					uint addr = BitConverter.ToUInt32(p, 0); byte len = p[4];
					if (addr + len > d.Eeprom.Length) return new Answer(ST_PARAM).Bytes;
					Answer a = new Answer(ST_OK); a.W.Write(addr); a.W.Write(len); a.W.Write(d.Eeprom, (int)addr, len);
					return a.Bytes;
				}
				case 53:
				{
					uint addr = BitConverter.ToUInt32(p, 0); byte len = p[4];
					if (addr + len > d.Eeprom.Length || p.Length < 5 + len) return new Answer(ST_PARAM).Bytes;
					if (d.IsLogger && !d.CanWriteConfig) return new Answer(ST_STATE).Bytes;
					Array.Copy(p, 5, d.Eeprom, addr, len);
					if (d.IsLogger) d.ReadLoggerEeprom();
					Answer a = new Answer(ST_OK); a.W.Write(addr); a.W.Write(len);
					return a.Bytes;
				}
				case 55: return FirmwareUpdate(sub, p);
				case 57:
				{
					Answer a;
					if (sub == 0) { a = new Answer(ST_OK, sub); a.W.Write((byte)d.CalValues.Count); foreach (byte id in d.CalValues.Keys) a.W.Write(id); return a.Bytes; }
					if (sub == 1)
					{
						if (!d.CalValues.ContainsKey(p[1])) return new Answer(ST_PARAM, sub).Bytes;
						a = new Answer(ST_OK, sub); a.W.Write(p[1]); a.W.Write((byte)22); a.W.Write(d.CalValues[p[1]]); return a.Bytes;
					}
					if (sub == 0x10)
					{
						int idx = 2;
						for (int i = 0; i < p[1]; i++)
						{
							byte id = p[idx]; byte dt = p[idx + 1]; idx += 2;
							d.CalValues[id] = ReadValue(dt, p, ref idx);
						}
						return new Answer(ST_OK, sub).Bytes;
					}
					return new Answer(ST_UNKNOWN, sub).Bytes;
				}
				case 68: return GetConfig(sub, p);
				case 69: return SetConfig(sub, p);
				case 70: if (!d.CanStore) return new Answer(ST_STATE).Bytes; d.Records.Clear(); d.Transfer = null; return new Answer(ST_OK).Bytes;
				case 71:
					if (p.Length == 0) { d.Records.Clear(); return new Answer(ST_OK).Bytes; }
					if (sub == 16) { Answer a = new Answer(ST_OK, sub); a.W.Write((byte)0); return a.Bytes; }
					if (sub == 64) { Answer a = new Answer(ST_OK, sub); a.W.Write((byte)0); return a.Bytes; }
					return new Answer(ST_PARAM, sub).Bytes;   // no external ports / calc channels on this device
				case 72: return new Answer(ST_PARAM, sub).Bytes;
			}
			return new Answer(ST_UNKNOWN).Bytes;
		}

		static void CurrentValue(Answer a, Channel ch, uint t)
		{
			double v = s_dev.Wire(ch, s_dev.Measure(ch, t));
			a.W.Write(ch.Nr); a.W.Write(ch.DataType); a.Value(ch.DataType, v); a.W.Write((byte)0);
			Out("CUR {0} {1} {2}", t, ch.Nr, v.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
		}

		static double ReadValue(byte dt, byte[] p, ref int idx)
		{
			double v;
			switch (dt)
			{
				case 0: v = BitConverter.ToInt32(p, idx); idx += 4; break;
				case 1: case 21: v = BitConverter.ToSingle(p, idx); idx += 4; break;
				default: v = BitConverter.ToDouble(p, idx); idx += 8; break;
			}
			return v;
		}

		static int ValueSize(byte dt) { return dt == 22 ? 8 : 4; }

		static byte[] IpConfig(Answer a)
		{
			Device d = s_dev;
			a.W.Write(BitConverter.GetBytes(d.Mac), 0, 6); a.W.Write((byte)0); a.W.Write((byte)(d.Dhcp ? 1 : 0));
			a.Addr(d.Ip); a.Addr(d.Gw); a.Addr(d.Mask); a.Addr(d.Dns1); a.Addr(d.Dns2);
			a.W.Write(d.UdpDevPort); a.W.Write(d.UdpPcPort); a.W.Write(d.TcpDevPort);
			return a.Bytes;
		}

		static byte[] SetIpConfig(byte[] p)
		{
			Device d = s_dev;
			byte[] mac = new byte[8]; Array.Copy(p, 0, mac, 0, 6);
			if (BitConverter.ToUInt64(mac, 0) != d.Mac) return null;       // meant for another device
			Answer refuse = new Answer(ST_PARAM); refuse.W.Write(BitConverter.GetBytes(d.Mac), 0, 6);
			if (p[6] != 0 || p.Length != 34) return refuse.Bytes;           // this device has no IPv6
			byte[] a4 = new byte[4];
			Func<int, IPAddress> addr = i => { Array.Copy(p, i, a4, 0, 4); return new IPAddress(a4); };
			d.Dhcp = p[7] != 0; d.Ip = addr(8); d.Gw = addr(12); d.Mask = addr(16); d.Dns1 = addr(20); d.Dns2 = addr(24);
			d.UdpDevPort = BitConverter.ToUInt16(p, 28); d.UdpPcPort = BitConverter.ToUInt16(p, 30); d.TcpDevPort = BitConverter.ToUInt16(p, 32);
			Out("NET ip={0} mask={1} gw={2} dhcp={3} udp={4} pc={5} tcp={6}", d.Ip, d.Mask, d.Gw, d.Dhcp, d.UdpDevPort, d.UdpPcPort, d.TcpDevPort);
			Answer a = new Answer(ST_OK); a.W.Write(BitConverter.GetBytes(d.Mac), 0, 6);
			return a.Bytes;
		}

		static byte[] StoredData(byte[] p)
		{
			Device d = s_dev;
			byte sub = p[0];
			if (!d.CanStore) return new Answer(ST_STATE, sub).Bytes;
			if (sub == 16)
			{
				uint start = BitConverter.ToUInt32(p, 1), end = BitConverter.ToUInt32(p, 5);
				HashSet<ushort> chs = new HashSet<ushort>();
				for (int i = 0; i < p[9]; i++) chs.Add(BitConverter.ToUInt16(p, 10 + 2 * i));
				d.Transfer = d.Records.Where(r => (start == 0 || r.Time >= start) && (end == 0 || r.Time <= end) && (chs.Count == 0 || chs.Contains(r.Ch))).ToList();
				d.TransferPos = 0;
			}
			else if (sub == 32)
			{
				if (d.Transfer == null) return new Answer(ST_STATE, sub).Bytes;
				if (p[1] == 0) { d.Transfer = null; Answer done = new Answer(ST_OK, sub); done.W.Write((byte)0); done.W.Write((byte)0); return done.Bytes; }
			}
			else return new Answer(ST_UNKNOWN, sub).Bytes;
			// [st][sub][more][count] then count x (time 4, channel 2, data type 1, value, error 1), at most 255 bytes
			Answer a = new Answer(ST_OK, sub);
			List<Record> batch = new List<Record>();
			int size = 4;
			while (d.TransferPos < d.Transfer.Count)
			{
				Record r = d.Transfer[d.TransferPos];
				int rs = 8 + ValueSize(DataTypeOf(r.Ch));
				if (size + rs > 255) break;
				size += rs; batch.Add(r); d.TransferPos++;
			}
			bool more = d.TransferPos < d.Transfer.Count;
			a.W.Write((byte)(more ? 1 : 0)); a.W.Write((byte)batch.Count);
			foreach (Record r in batch)
			{
				byte dt = DataTypeOf(r.Ch);
				a.W.Write(r.Time); a.W.Write(r.Ch); a.W.Write(dt); a.Value(dt, r.Value); a.W.Write((byte)0);
			}
			if (!more) d.Transfer = null;
			return a.Bytes;
		}

		static byte DataTypeOf(ushort ch_nr) { Channel c = s_dev.Channels.FirstOrDefault(x => x.Nr == ch_nr); return c == null ? (byte)22 : c.DataType; }

		static byte[] DeviceInfo(byte sub, byte[] p)
		{
			Device d = s_dev;
			Answer a = new Answer(ST_OK, sub);
			switch (sub)
			{
				case 16: a.Text(d.Name); break;
				case 19:
					a.W.Write(d.SwVersion); a.W.Write(d.HwRevision); a.W.Write(d.EeVersion); a.W.Write(d.CircuitRev); a.W.Write(d.PartsList);
					a.W.Write(d.ProjectNr); a.W.Write(d.SerialNr); a.W.Write(d.MonthYear);
					a.W.Write(d.EeSize); a.W.Write(d.StoreCapacity); a.W.Write(d.EeWriteBlock);
					a.W.Write(d.UsbVid); a.W.Write(d.UsbPid); a.W.Write(d.NgVersion); a.W.Write(d.MaxActive); a.W.Write(d.Variety);
					break;
				case 22: a.W.Write((byte)d.Channels.Count); foreach (Channel c in d.Channels) a.W.Write(c.Nr); break;
				case 48:
				{
					Channel c = d.Channels.FirstOrDefault(x => x.Nr == BitConverter.ToUInt16(p, 1));
					if (c == null) return new Answer(ST_PARAM, sub).Bytes;
					a.W.Write(c.Nr); a.W.Write(c.Group); a.W.Write(c.MeasType); a.W.Write(c.DataType); a.W.Write(c.Min); a.W.Write(c.Max);
					a.Text(c.TypeName); a.Text(c.Unit);
					break;
				}
				case 23: a.W.Write((byte)d.Groups.Count); break;
				case 49:
				{
					Group g = d.Groups.FirstOrDefault(x => x.Nr == p[1]);
					if (g == null) return new Answer(ST_PARAM, sub).Bytes;
					a.W.Write(g.Nr); a.W.Write(g.AlarmDataType); a.W.Write(g.OffsetDataType); a.W.Write((byte)g.ValidLines.Length); a.W.Write(g.ValidLines);
					break;
				}
				case 96: a.W.Write(d.DeviceId); a.W.Write(d.ConfigCrc()); break;
				default: return new Answer(ST_UNKNOWN, sub).Bytes;
			}
			return a.Bytes;
		}

		static byte[] FirmwareUpdate(byte sub, byte[] p)
		{
			Device d = s_dev;
			switch (sub)
			{
				case 1:
					d.FwSize = BitConverter.ToUInt32(p, 1); d.FwVersion = p[5]; d.FwTime = BitConverter.ToUInt32(p, 6); d.FwCrc = BitConverter.ToUInt16(p, 10);
					d.FwUpload = new MemoryStream();
					return new Answer(ST_OK, sub).Bytes;
				case 0x10:
				{
					if (d.FwUpload == null) return new Answer(ST_STATE, sub).Bytes;
					bool long_chunk = p.Length >= 3 && BitConverter.ToUInt16(p, 1) == p.Length - 3;
					int len = long_chunk ? BitConverter.ToUInt16(p, 1) : p[1];
					d.FwUpload.Write(p, long_chunk ? 3 : 2, len);
					Answer a = new Answer(ST_OK, sub); a.W.Write((uint)d.FwUpload.Length); return a.Bytes;
				}
				case 33:
				{
					if (d.FwUpload == null) return new Answer(ST_STATE, sub).Bytes;
					byte[] img = d.FwUpload.ToArray(); d.FwUpload = null;
					if (img.Length != d.FwSize || Frame.Crc16(img, 0, img.Length) != d.FwCrc) return new Answer(ST_PARAM, sub).Bytes;
					// The uploaded image is only kept as bytes and never run. Only SwVersion,
					// FirmwareTime and ResetCount change. A real device would go on to run the new
					// firmware.
					d.Firmware = img; d.SwVersion = d.FwVersion; d.FirmwareTime = d.FwTime; d.ResetCount++;
					if (d.Blank) { d.Blank = false; d.DeviceId = d.Mac; }
					Out("FIRMWARE version={0} size={1}", d.SwVersion, img.Length);
					return new Answer(ST_OK, sub).Bytes;
				}
			}
			return new Answer(ST_UNKNOWN, sub).Bytes;
		}

		static Group GroupOf(byte nr) { return s_dev.Groups.FirstOrDefault(g => g.Nr == nr); }

		static byte[] GetConfig(byte sub, byte[] p)
		{
			Device d = s_dev;
			Answer a = new Answer(ST_OK, sub);
			Group g = p.Length > 1 ? GroupOf(p[1]) : null;
			switch (sub)
			{
				case 17: if (g == null) return new Answer(ST_PARAM, sub).Bytes; a.W.Write(g.Nr); a.W.Write(g.DisplayLine); break;
				case 18:
					if (g == null) return new Answer(ST_PARAM, sub).Bytes;
					a.W.Write(g.Nr); a.W.Write(g.AlarmActive); a.W.Write(g.AlarmNotAtSample); a.W.Write(g.AlarmDataType);
					a.Value(g.AlarmDataType, g.AlarmMin); a.Value(g.AlarmDataType, g.AlarmMax); a.Value(g.AlarmDataType, g.AlarmHyst);
					break;
				case 19: if (g == null) return new Answer(ST_PARAM, sub).Bytes; a.W.Write(g.Nr); a.W.Write(g.OffsetDataType); a.Value(g.OffsetDataType, g.UserOffset); break;
				case 33: if (g == null) return new Answer(ST_PARAM, sub).Bytes; a.W.Write(g.Nr); a.Label(g.Label); break;
				case 34:
				{
					Channel c = d.Channels.FirstOrDefault(x => x.Nr == BitConverter.ToUInt16(p, 1));
					if (c == null) return new Answer(ST_PARAM, sub).Bytes;
					a.W.Write(c.Nr); a.W.Write(c.StoreActive); break;
				}
				case 35:
				{
					List<Channel> act = d.Channels.Where(c => c.StoreActive).ToList();
					a.W.Write((byte)act.Count); foreach (Channel c in act) a.W.Write(c.Nr); break;
				}
				case 49: a.Label(d.Label); break;
				case 65: a.W.Write(d.SampleInterval); a.W.Write(d.StoreInterval); break;
				case 67: a.W.Write(d.StoreActive); break;
				case 97: a.W.Write(d.ButtonDisabled); break;
				case 98: a.W.Write(d.SpeakerDisabled); break;
				case 112: a.W.Write(d.Altitude); break;
				case 129: a.W.Write((byte)d.License.Length); a.W.Write(d.License); break;
				default: return new Answer(ST_UNKNOWN, sub).Bytes;
			}
			return a.Bytes;
		}

		static byte[] SetConfig(byte sub, byte[] p)
		{
			Device d = s_dev;
			Group g = p.Length > 1 ? GroupOf(p[1]) : null;
			int idx;
			switch (sub)
			{
				case 17: if (g == null || Array.IndexOf(g.ValidLines, p[2]) < 0) return new Answer(ST_PARAM, sub).Bytes; g.DisplayLine = p[2]; break;
				case 18:
					if (g == null) return new Answer(ST_PARAM, sub).Bytes;
					g.AlarmActive = p[2] != 0; g.AlarmNotAtSample = p[3] != 0; g.AlarmDataType = p[4]; idx = 5;
					g.AlarmMin = ReadValue(p[4], p, ref idx); g.AlarmMax = ReadValue(p[4], p, ref idx); g.AlarmHyst = ReadValue(p[4], p, ref idx);
					break;
				case 19: if (g == null) return new Answer(ST_PARAM, sub).Bytes; g.OffsetDataType = p[2]; idx = 3; g.UserOffset = ReadValue(p[2], p, ref idx); break;
				case 33: if (g == null) return new Answer(ST_PARAM, sub).Bytes; g.Label = Encoding.Unicode.GetString(p, 2, 80).TrimEnd('\0'); break;
				case 34:
				{
					Channel c = d.Channels.FirstOrDefault(x => x.Nr == BitConverter.ToUInt16(p, 1));
					if (c == null) return new Answer(ST_PARAM, sub).Bytes;
					c.StoreActive = p[3] != 0; break;
				}
				case 49: d.Label = Encoding.Unicode.GetString(p, 1, 80).TrimEnd('\0'); break;
				case 65:
				{
					uint si = BitConverter.ToUInt32(p, 1), st = BitConverter.ToUInt32(p, 5);
					if (si == 0 || st == 0) return new Answer(ST_PARAM, sub).Bytes;
					d.SampleInterval = si; d.StoreInterval = st; break;
				}
				case 67: d.StoreActive = p[1] != 0; break;
				case 97: d.ButtonDisabled = p[1] != 0; break;
				case 98: d.SpeakerDisabled = p[1] != 0; break;
				case 100: d.SaveConfigToEeprom(); break;
				case 101: Array.Clear(d.Eeprom, 0, d.Eeprom.Length); break;
				case 102: if (!d.ActivateConfigFromEeprom()) return new Answer(ST_PARAM, sub).Bytes; break;
				case 112: d.Altitude = BitConverter.ToInt16(p, 1); break;
				case 129: d.License = new byte[p[1]]; Array.Copy(p, 2, d.License, 0, p[1]); break;
				default: return new Answer(ST_UNKNOWN, sub).Bytes;
			}
			return new Answer(ST_OK, sub).Bytes;
		}
	}
}
