namespace SmartGraph3.Tests.Settings
{
	using System;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
	using Lorlelio.Tools.IniFile;
	using Lorlelio.Tools.Logging;
	using Xunit;

	/// <summary>
	/// Reading program settings configures the process-wide ErrorLog: these tests run alone, so a
	/// log test in another class never sees its log file change under it.
	/// </summary>
	[CollectionDefinition("ErrorLogSettings", DisableParallelization = true)]
	public class ErrorLogSettingsCollection
	{
	}

	[Collection("ErrorLogSettings")]
	public class SettingsTests : IDisposable
	{
		private readonly string m_temp_dir = Path.Combine(Path.GetTempPath(), "sg3settings_" + Guid.NewGuid().ToString("N"));
		private readonly string m_old_log_file = ErrorLog.LogFileName;

		private string IniName
		{
			get { return Path.Combine(m_temp_dir, "SmartGraph3.ini"); }
		}

		public void Dispose()
		{
			// reading program settings configures the process-wide log: give it back
			ErrorLog.Configure(m_old_log_file, 0, false, false);
			try { Directory.Delete(m_temp_dir, true); } catch (Exception) { }
		}

		[Fact]
		public void ProgramAndBackgroundSettingsWrittenAndReadBack()
		{
			string data_dir = Path.Combine(m_temp_dir, "data");
			BackgroundSetgs settings = new BackgroundSetgs(new ProgSettings { IniFileName = IniName, AppDataPath = data_dir });
			settings.SerialPortConfig.ConfiguredSerialPorts.Add(new SerialPortInfo("COM3") { IsConfigured = true, IsActive = true });
			Assert.True(settings.WriteBackgroundSettings());

			IBackgroundSettings read_back = new BackgroundSetgs(new ProgSettings { IniFileName = IniName });
			Assert.True(read_back.ReadBackgroundSettings());

			// every path follows the moved data folder, and the log goes there
			Assert.Equal(data_dir, read_back.ProgramSettings.AppDataPath);
			Assert.Equal(Path.Combine(data_dir, "PollConfig"), read_back.ProgramSettings.PollConfigDataPath);
			Assert.Equal(Path.Combine(data_dir, "Log", "SmartGraph3.txt"), ErrorLog.LogFileName);
			SerialPortInfo port = read_back.SerialPortConfig.ConfiguredSerialPorts.GetPortByName("com3");
			Assert.True(port.IsConfigured && port.IsActive);

			// remoting hands the settings over by value
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream stream = new MemoryStream())
			{
				formatter.Serialize(stream, read_back);
				stream.Position = 0;
				IBackgroundSettings copy = (IBackgroundSettings)formatter.Deserialize(stream);
				Assert.Equal(data_dir, copy.ProgramSettings.AppDataPath);
				Assert.Single(copy.SerialPortConfig.ConfiguredSerialPorts);
			}
		}

		[Fact]
		public void MissingFileGivesDefaults()
		{
			ProgSettings program_settings = new ProgSettings { IniFileName = Path.Combine(m_temp_dir, "missing.ini") };
			BackgroundSetgs settings = new BackgroundSetgs(program_settings);
			IPCSettings ipc_settings = new IPCSettings(program_settings);

			Assert.True(settings.ReadBackgroundSettings());
			Assert.True(ipc_settings.ReadSettings());

			string default_dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SmartGraph3");
			Assert.Equal(default_dir, program_settings.AppDataPath);
			Assert.Equal(Path.Combine(default_dir, "User"), program_settings.UserSpecificDataPath);
			Assert.Equal(5001, settings.DeviceSettings.DefaultDeviceUDPPort);
			Assert.Empty(settings.SerialPortConfig.ConfiguredSerialPorts);
			Assert.Equal("127.0.0.1", ipc_settings.ServiceHost);
			Assert.Equal(8765, ipc_settings.ServicePort);
			Assert.False(ipc_settings.UseService);
			Assert.False(File.Exists(program_settings.IniFileName));
		}

		[Fact]
		public void IPCSettingsReadFromProgramIni()
		{
			ProgSettings program_settings = new ProgSettings { IniFileName = IniName };
			Assert.True(program_settings.WriteProgramSettings());
			IniFile ini_file = new IniFile(IniName);
			ini_file.IniWriteUniString("IPC", "ServiceHost", "localhost");
			ini_file.IniWriteUInt16("IPC", "ServicePort", 50123);
			ini_file.IniWriteBool("IPC", "UseService", true);

			IPCSettings ipc_settings = new IPCSettings(program_settings);
			Assert.True(ipc_settings.ReadSettings());
			Assert.Equal("localhost", ipc_settings.ServiceHost);
			Assert.Equal(50123, ipc_settings.ServicePort);
			Assert.True(ipc_settings.UseService);
		}

		[Fact]
		public void EventTypeNamesOfDispatcherAndProxiesAgree()
		{
			ISG3BackgroundEvent evt = new SG3BackgroundEvent((IProtocolEvent)null);
			Assert.Equal(SG3BackgroundEventTypeEnum.ProtocolManager_ProtocolStatusChanged_Event, evt.EventType);
			Assert.Equal(SG3BackgroundEventTypeEnum.DataSource_DataChanged_Event, SG3BackgroundEventTypeEnum.DataSourceChange);
			Assert.Equal(SG3BackgroundEventTypeEnum.DeviceManager_DeviceStatusChange_Event, SG3BackgroundEventTypeEnum.DeviceStatusChange);
			Assert.Equal(SG3BackgroundEventTypeEnum.USBMonitor_NewDeviceNeedsFirmware_Event, SG3BackgroundEventTypeEnum.NewDeviceNeedsFirmwareEvent);
			Assert.Equal(SG3BackgroundEventTypeEnum.UDPServer_UDPDeviceListChanged_Event, SG3BackgroundEventTypeEnum.UDPDeviceListChanged);
		}
	}
}
