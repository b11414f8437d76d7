namespace SmartGraph3.Tests.Devices
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading;

	/// <summary>
	/// Runs stubs/StandInDevice (the stand-in measuring device) on a free loopback port for one
	/// test, collects what it reports on stdout and stops it again.
	/// </summary>
	public sealed class StandInDevice : IDisposable
	{
		private readonly Process m_process;
		private readonly List<string> m_lines = new List<string>();
		private readonly ManualResetEventSlim m_ready = new ManualResetEventSlim(false);

		public int TcpPort { get; private set; }
		public ulong DeviceId { get; private set; }

		public static string RepoDir
		{
			get
			{
				DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
				while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs")))
					dir = dir.Parent;
				return dir == null ? null : dir.FullName;
			}
		}

		public StandInDevice(string args)
		{
			// built with the tests, in their configuration (bin/<config>/net48)
			string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
			string exe = Path.Combine(RepoDir, "stubs", "StandInDevice", "bin", config, "net48", "StandInDevice.exe");
			ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" --tcp 0 " + args)
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			m_process = Process.Start(psi);
			// a thread of its own: the thread pool's async reads lag behind under load
			new Thread(ReadOutput) { IsBackground = true }.Start();
			m_process.BeginErrorReadLine();
			if (!m_ready.Wait(TimeSpan.FromSeconds(30)))
				throw new InvalidOperationException("stand-in device did not start: " + exe);
		}

		private void ReadOutput()
		{
			try
			{
				string line;
				while ((line = m_process.StandardOutput.ReadLine()) != null)
				{
					lock (m_lines)
					{
						m_lines.Add(line);
						Monitor.PulseAll(m_lines);
					}
					Match m = Regex.Match(line, @"^READY tcp=(\d+) .* id=(\d+)");
					if (m.Success)
					{
						TcpPort = int.Parse(m.Groups[1].Value);
						DeviceId = ulong.Parse(m.Groups[2].Value);
						m_ready.Set();
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>Sends a control line ("fault crc", "fault short"); the stand-in takes it up a little later.</summary>
		public void Command(string line)
		{
			m_process.StandardInput.WriteLine(line);
			m_process.StandardInput.Flush();
		}

		/// <summary>
		/// The value of the first stdout line "kind t channel value" (kind "LOG" or "CUR") whose time
		/// and value fit; waits for it, as the stand-in may print it after its answer. NaN if none comes.
		/// </summary>
		public double WaitReported(string kind, ushort channel, Func<uint, double, bool> fits)
		{
			string line = WaitLine(l =>
			{
				string[] p = l.Split(' ');
				return p[0] == kind && ushort.Parse(p[2]) == channel && fits(uint.Parse(p[1]), double.Parse(p[3], CultureInfo.InvariantCulture));
			}, 10000);
			return line == null ? double.NaN : double.Parse(line.Split(' ')[3], CultureInfo.InvariantCulture);
		}

		/// <summary>Waits until a line starting with prefix is read (it may come after the device's answer).</summary>
		public bool WaitPrinted(string prefix, int timeout_ms = 10000)
		{
			return WaitLine(l => l.StartsWith(prefix), timeout_ms) != null;
		}

		private string WaitLine(Func<string, bool> fits, int timeout_ms)
		{
			Stopwatch watch = Stopwatch.StartNew();
			lock (m_lines)
			{
				string line;
				while ((line = m_lines.FirstOrDefault(fits)) == null)
				{
					int left = timeout_ms - (int)watch.ElapsedMilliseconds;
					if (left <= 0 || !Monitor.Wait(m_lines, left))
						return m_lines.FirstOrDefault(fits);
				}
				return line;
			}
		}

		public void Dispose()
		{
			try
			{
				if (!m_process.HasExited)
				{
					m_process.StandardInput.WriteLine("quit");
					if (!m_process.WaitForExit(3000))
						m_process.Kill();
				}
			}
			catch (Exception)
			{
			}
			m_process.Dispose();
		}
	}

	/// <summary>
	/// A serial port for a stand-in serial logger: socat links a pty (at Path) to the stand-in's TCP
	/// port. Mono's SerialPort opens a pty only with stubs/ptyshim preloaded (README).
	/// </summary>
	public sealed class SerialPty : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sg3_logger_" + Guid.NewGuid().ToString("N"));
		private readonly Process m_socat;

		public SerialPty(StandInDevice stand_in)
		{
			if (!(Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains("libtiocmshim.so"))
				throw new InvalidOperationException("run the tests with LD_PRELOAD=stubs/ptyshim/libtiocmshim.so (see README): Mono's SerialPort needs it on a pty");
			m_socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Path + " tcp:127.0.0.1:" + stand_in.TcpPort) { UseShellExecute = false });
			Stopwatch watch = Stopwatch.StartNew();
			while (!File.Exists(Path) && watch.ElapsedMilliseconds < 10000)
				Thread.Sleep(50);
		}

		/// <summary>socat killed leaves its link behind: it goes too.</summary>
		public void Dispose()
		{
			try { m_socat.Kill(); m_socat.WaitForExit(3000); } catch (Exception) { }
			m_socat.Dispose();
			File.Delete(Path);
		}
	}

	/// <summary>A fact that is skipped where socat (the serial link to the stand-in) is missing.</summary>
	public sealed class SocatFactAttribute : Xunit.FactAttribute
	{
		public SocatFactAttribute()
		{
			if (!File.Exists("/usr/bin/socat"))
				Skip = "needs socat: the stand-in serial logger is reached through a pty";
		}
	}
}
