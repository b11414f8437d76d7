namespace Lorlelio.Tools.Logging
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Threading;

	/// <summary>
	/// The process-wide log: every call appends one timestamped line to the log file. Until
	/// Configure() hands it the program settings it writes to the default file
	/// &lt;common application data&gt;\SmartGraph3\Log\SmartGraph3.txt (the temp folder when that
	/// cannot be written). Writing never throws, so a log call cannot break its caller.
	/// </summary>
	public static class ErrorLog
	{
		private static readonly object m_lock = new object();
		private static string m_log_file_name;		///< null until first use or Configure
		private static ulong m_max_log_size;		///< bytes; 0 lets the file grow
		private static bool m_archive_log;			///< keep a full file under a dated name instead of dropping it
		private static long m_debug_flags;			///< active DebugFlags bits

		/// <summary>
		/// Takes the log settings of the program (IProgramSettings: LogFileName, MaxLogSize,
		/// ArchiveLog, DebugMode). An empty file name keeps the current file; debug_mode turns on
		/// every debug category, false turns them all off.
		/// </summary>
		public static void Configure(string log_file_name, ulong max_log_size, bool archive_log, bool debug_mode)
		{
			lock (m_lock)
			{
				if (!string.IsNullOrEmpty(log_file_name))
				{
					m_log_file_name = log_file_name;
				}
				m_max_log_size = max_log_size;
				m_archive_log = archive_log;
				Interlocked.Exchange(ref m_debug_flags, debug_mode ? -1L : 0L);
			}
		}

		/// <summary>
		/// The file the log lines go to (the default one until Configure names another).
		/// </summary>
		public static string LogFileName
		{
			get
			{
				lock (m_lock)
				{
					return GetLogFileName();
				}
			}
		}

		public static bool IsDebugLevelActive(DebugFlags flag)
		{
			return (Interlocked.Read(ref m_debug_flags) & (long)flag) != 0;
		}

		/// <summary>
		/// Formats only when args are given, so ready-made text with braces passes unchanged. A
		/// format that does not fit its args is written as it is, followed by the args.
		/// </summary>
		public static void WriteLog(string format, params object[] args)
		{
			string text;

			try
			{
				text = format ?? "";
				if (args != null && args.Length > 0)
				{
					try
					{
						text = string.Format(CultureInfo.InvariantCulture, text, args);
					}
					catch (FormatException)
					{
						text = text + " [" + string.Join(", ", args) + "]";
					}
				}

				string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1,3}] {2}{3}",
					DateTime.Now, Thread.CurrentThread.ManagedThreadId, text, Environment.NewLine);
				byte[] data = Encoding.UTF8.GetBytes(line);

				lock (m_lock)
				{
					string file_name = GetLogFileName();
					LimitLogSize(file_name);
					using (FileStream fs = new FileStream(file_name, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
					{
						fs.Write(data, 0, data.Length);
					}
				}
			}
			catch (Exception)
			{
				// nowhere left to report it
			}
		}

		/// <summary>
		/// When the file has reached MaxLogSize it is renamed to name_yyyyMMdd_HHmmss.ext if
		/// ArchiveLog is set, else deleted; the next line starts a new file.
		/// </summary>
		private static void LimitLogSize(string file_name)
		{
			if (m_max_log_size == 0)
				return;

			try
			{
				FileInfo info = new FileInfo(file_name);
				if (!info.Exists || (ulong)info.Length < m_max_log_size)
					return;

				if (m_archive_log)
				{
					string archive_name = Path.Combine(info.DirectoryName,
						Path.GetFileNameWithoutExtension(file_name) + DateTime.Now.ToString("_yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + info.Extension);
					if (File.Exists(archive_name))
						File.Delete(archive_name);
					File.Move(file_name, archive_name);
				}
				else
				{
					File.Delete(file_name);
				}
			}
			catch (Exception)
			{
				// file held by another process: the line goes to the full file, the next one tries again
			}
		}

		/// <summary>
		/// Called under m_lock. Makes the folder of a configured file; picks the default file on
		/// first use.
		/// </summary>
		private static string GetLogFileName()
		{
			if (m_log_file_name == null)
			{
				m_log_file_name = DefaultLogFileName();
			}
			else
			{
				string dir_name = Path.GetDirectoryName(Path.GetFullPath(m_log_file_name));
				if (!Directory.Exists(dir_name))
					Directory.CreateDirectory(dir_name);
			}
			return m_log_file_name;
		}

		private static string DefaultLogFileName()
		{
			string[] base_dirs = { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.GetTempPath() };

			foreach (string base_dir in base_dirs)
			{
				try
				{
					if (string.IsNullOrEmpty(base_dir))
						continue;
					string dir_name = Path.Combine(Path.Combine(base_dir, "SmartGraph3"), "Log");
					Directory.CreateDirectory(dir_name);
					string file_name = Path.Combine(dir_name, "SmartGraph3.txt");
					// proves the folder can be written before it is chosen
					using (new FileStream(file_name, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
					{
					}
					return file_name;
				}
				catch (Exception)
				{
					// try the next folder
				}
			}
			return Path.Combine(Path.GetTempPath(), "SmartGraph3.txt");
		}
	}
}
