/*
 * Round-trips settings through an INI file in a temporary folder. The tests cover background
 * settings with a moved data folder and a serial port, IPC keys written directly into the file,
 * and the chosen language. Reading program settings reconfigures the process-wide ErrorLog, so
 * these tests share a non-parallel collection with the other log tests. Dispose points the log
 * back to the file found at construction, then deletes the folder.
 */
namespace SmartGraph3.Tests.Settings
{
	using System;
	using System.IO;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
	using Lorlelio.Tools.IniFile;
	using Lorlelio.Tools.Logging;
	using Lorlelio.Tools.Translator;
	using SmartGraph3.Tests.Engine;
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
		private readonly TempDir m_temp = new TempDir();
		/// <summary>
		/// Taken at construction, before the test reads any settings, so Dispose can restore it.
		/// </summary>
		private readonly string m_old_log_file = ErrorLog.LogFileName;

		public void Dispose()
		{
			// reading program settings configures the process-wide log: give it back
			ErrorLog.Configure(m_old_log_file, 0, false, false);
			m_temp.Dispose();
		}

		[Fact]
		public void ProgramIpcAndBackgroundSettingsWrittenAndReadBack()
		{
			string ini_name = Path.Combine(m_temp.Path, "SmartGraph3.ini");
			string data_dir = Path.Combine(m_temp.Path, "data");
			// AppDataPath is set only on the writing side; the reader below must get it from the
			// INI.
			BackgroundSetgs settings = new BackgroundSetgs(new ProgSettings { IniFileName = ini_name, AppDataPath = data_dir });
			settings.SerialPortConfig.ConfiguredSerialPorts.Add(new SerialPortInfo("COM3") { IsConfigured = true, IsActive = true });
			Assert.True(settings.WriteBackgroundSettings());
			IniFile ini_file = new IniFile(ini_name);
			// IPC keys are written straight into the same INI, beside the settings written above.
			ini_file.IniWriteUniString("IPC", "ServiceHost", "localhost");
			ini_file.IniWriteUInt16("IPC", "ServicePort", 50123);
			ini_file.IniWriteBool("IPC", "UseService", true);

			IBackgroundSettings read_back = new BackgroundSetgs(new ProgSettings { IniFileName = ini_name });
			Assert.True(read_back.ReadBackgroundSettings());
			// every path follows the moved data folder, and the log goes there
			Assert.Equal(data_dir, read_back.ProgramSettings.AppDataPath);
			Assert.Equal(Path.Combine(data_dir, "PollConfig"), read_back.ProgramSettings.PollConfigDataPath);
			Assert.Equal(Path.Combine(data_dir, "Log", "SmartGraph3.txt"), ErrorLog.LogFileName);
			// Looked up in lower case: the port is found although it was added as COM3.
			SerialPortInfo port = read_back.SerialPortConfig.ConfiguredSerialPorts.GetPortByName("com3");
			Assert.True(port.IsConfigured && port.IsActive);

			// Built on the read-back program settings, so it reads the same INI file.
			IPCSettings ipc_settings = new IPCSettings(read_back.ProgramSettings);
			Assert.True(ipc_settings.ReadSettings());
			Assert.Equal("localhost", ipc_settings.ServiceHost);
			Assert.Equal(50123, ipc_settings.ServicePort);
			Assert.True(ipc_settings.UseService);
		}

		[Fact]
		public void ChosenLanguageTranslatesAndIsKeptForNextStart()
		{
			ProgSettings program_settings = new ProgSettings { IniFileName = Path.Combine(m_temp.Path, "SmartGraph3.ini") };
			try
			{
				// Language\nl.lng beside the program, as the language dialog loads it
				new LangSettings(program_settings).InitTranslator("nl");
				// The status text now comes from the loaded Dutch language file.
				Assert.Equal("gegevens lezen", new DeviceStatus { StatusEnum = DeviceStatusEnum.StatusReadingData }.ToString());
				// A new LangSettings reads the choice back from the INI, as the next start would.
				Assert.Equal("nl", new LangSettings(program_settings).GetLanguage());
			}
			finally
			{
				// Called with null in finally, so later tests get the translator without this
				// language.
				TransLator.LoadLanguageFile(null);
			}
		}
	}
}
