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
			string exe = Path.Combine(RepoDir, "stubs", "StandInDevice", "bin", "Debug", "net48", "StandInDevice.exe");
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

		/// <summary>Sends a control line ("fault crc", "fault short").</summary>
		public void Command(string line)
		{
			m_process.StandardInput.WriteLine(line);
			m_process.StandardInput.Flush();
			Thread.Sleep(100);
		}

		/// <summary>The (time, channel, value) triples of the stdout lines starting with kind ("LOG", "CUR").</summary>
		public List<Tuple<uint, ushort, double>> Reported(string kind)
		{
			lock (m_lines)
				return m_lines.Where(l => l.StartsWith(kind + " ")).Select(l => l.Split(' '))
					.Select(p => Tuple.Create(uint.Parse(p[1]), ushort.Parse(p[2]), double.Parse(p[3], CultureInfo.InvariantCulture))).ToList();
		}

		public bool Printed(string prefix)
		{
			lock (m_lines)
				return m_lines.Any(l => l.StartsWith(prefix));
		}

		/// <summary>Waits until a line starting with prefix is read (it may come after the device's answer).</summary>
		public bool WaitPrinted(string prefix, int timeout_ms = 10000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			lock (m_lines)
			{
				while (!m_lines.Any(l => l.StartsWith(prefix)))
				{
					int left = timeout_ms - (int)watch.ElapsedMilliseconds;
					if (left <= 0 || !Monitor.Wait(m_lines, left))
						return m_lines.Any(l => l.StartsWith(prefix));
				}
				return true;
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
}
