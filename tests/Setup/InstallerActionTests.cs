namespace SmartGraph3.Tests.Setup
{
	using System;
	using System.Collections;
	using System.Configuration.Install;
	using System.IO;
	using Microsoft.Win32;
	using SetupExtentsion;
	using SmartGraph3.Tests.Engine;
	using Xunit;

	/// <summary>
	/// The setup's custom action (008 Installer1) run as its host would: an InstallContext holding
	/// ActionParam, then Commit / Uninstall. Mono keeps the registry in files under MONO_REGISTRY_PATH.
	/// </summary>
	public class InstallerActionTests : IDisposable
	{
		private const string REG_KEY = @"SOFTWARE\Obderia\SmartGraph3";
		private readonly TempDir m_temp = new TempDir();

		public InstallerActionTests()
		{
			// only takes effect before the first registry access of the process; Mono writes the
			// registry files until the process ends, so the folder stays (one for all runs)
			if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")))
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "sg3setup_registry"));
		}

		public void Dispose()
		{
			m_temp.Dispose();
		}

		private static object ReadFlag(string name)
		{
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(REG_KEY))
				return key == null ? null : key.GetValue(name);
		}

		[Fact]
		public void CommitCreatesDataDirAndRecordsDutch_UninstallRemovesIt()
		{
			string data_dir = Path.Combine(m_temp.Path, "Data");
			Installer1 installer = new Installer1();
			installer.Context = new InstallContext();
			installer.Context.Parameters["ActionParam"] = "DataDir=" + data_dir + ";EnableDutch=true;EnableFrench=false";

			installer.Commit(new Hashtable());

			Assert.True(Directory.Exists(data_dir));
			Assert.Equal(1, ReadFlag("EnableDutch"));
			Assert.Equal(0, ReadFlag("EnableFrench"));

			installer.Uninstall(new Hashtable());

			Assert.Null(ReadFlag("EnableDutch"));
			Assert.Null(ReadFlag("EnableFrench"));
		}

		[Fact]
		public void CommitWithoutActionParamIsReportedNotThrown()
		{
			// the report is a MessageBox; without a display it fails and Commit logs that instead
			Environment.SetEnvironmentVariable("DISPLAY", null);
			Installer1 installer = new Installer1();
			installer.Context = new InstallContext(null, new string[] { "LogToConsole=true" });
			TextWriter old_out = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try
			{
				installer.Commit(new Hashtable());
			}
			finally
			{
				Console.SetOut(old_out);
			}

			Assert.Contains("Commit() exception", log.ToString());
			Assert.Null(ReadFlag("EnableDutch"));
		}
	}
}
