/*
 * Runs a background thread that wakes once a second and checks for an update when ManualCheck is
 * set or the next automatic check time has passed. CheckForUpdate hands the update address, the
 * executing assembly's version and a temp file to SoftwareAutoUpdate. It turns the outcome into
 * one of three texts, stores LastCheck in the settings and recomputes the next due time. Progress
 * and the result go out through StatusChanged, which is raised on the worker thread. A handler
 * that touches WPF controls therefore has to dispatch to the UI thread.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.AutoUpdate.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.AutoUpdate.Implementation
{
	/// <summary>
	/// Looks for a new program version on a thread of its own: when the user asks (ManualCheck) or,
	/// with the automatic check on, every CheckIntervalDays days. Each step is reported through
	/// StatusChanged(text, update url, update available, finished, percent).
	/// </summary>
	public class AutoUpdateManager : IAutoUpdateManager
	{
		/// <summary>
		/// This is passed as the timeout of CheckForSoftwareUpdate.
		/// </summary>
		private const int TIMEOUT_MS = 30000;

		private readonly IAppSettings m_app_settings;
		/// <summary>
		/// MaxValue means no automatic check is due, since DateTime.Now never reaches it.
		/// </summary>
		private DateTime m_next_auto_check = DateTime.MaxValue;
		private Thread m_thread;

		public AutoUpdateManager(IAppSettings app_settings)
		{
			m_app_settings = app_settings;
			// The first due time is known before the thread starts.
			CalcNextAutoCheck();
		}

		private IAutoUpdateSettings Settings { get { return m_app_settings.AutoUpdateSettings; } }

		public event Action<string, string, bool, bool, int> StatusChanged;

		public bool ManualCheck { get; set; }

		/// <summary>
		/// True while a status window shows this manager's reports.
		/// </summary>
		public bool StatusWindowOpen { get; set; }

		public void OnCloseStatusWindow(object sender, EventArgs ea)
		{
			StatusWindowOpen = false;
		}

		public void CalcNextAutoCheck()
		{
			// With the check off or no URL, the result is MaxValue. With no earlier check
			// (MinValue), the check is due at once. Otherwise the due time is LastCheck plus at
			// least one day: LastCheck on the 10th with interval 7 gives the 17th, and interval 0
			// gives the 11th.
			m_next_auto_check = Settings.AutoCheckActive && !String.IsNullOrEmpty(Settings.UpdateUrl)
				? (Settings.LastCheck == DateTime.MinValue ? DateTime.Now : Settings.LastCheck.AddDays(Math.Max(1, Settings.CheckIntervalDays)))
				: DateTime.MaxValue;
		}

		public void StartAutoUpdateManagerThread()
		{
			// As a background thread it does not keep the process alive at exit.
			m_thread = new Thread(Run) { Name = "AutoUpdateManager", IsBackground = true };
			m_thread.Start();
		}

		private void Run()
		{
			// The loop ends within about a second after AppCntl.Instance.KeepRunning turns false.
			while (AppCntl.Instance.KeepRunning)
			{
				if (ManualCheck || DateTime.Now >= m_next_auto_check)
				{
					CheckForUpdate();
					ManualCheck = false;
				}
				Thread.Sleep(1000);
			}
		}

		private void CheckForUpdate()
		{
			try
			{
				// Without a URL, automatic checks are scheduled at MaxValue, so this mainly
				// answers a manual check. It reports finished with no progress.
				if (String.IsNullOrEmpty(Settings.UpdateUrl))
				{
					RaiseStatusChanged(TransLator.TransLate("AUTO_UPDATE_NO_URL", "<no update address configured>"), "", false, true, 0);
					return;
				}
				SoftwareAutoUpdate auto_update = new SoftwareAutoUpdate();
				// Download progress is forwarded as unfinished reports carrying its percent.
				auto_update.UpdateStatusChange += (sender, status, file, percent) =>
					RaiseStatusChanged(TransLator.TransLate("AUTO_UPDATE_RECEIVING", "<receiving update information>"), "", false, false, percent);
				SoftwareAutoUpdate.SoftwareUpdateStatus status_result;
				string update_url;
				Version update_version;
				// Each check reuses the same temp file name and overwrites the previous one.
				string local_file = Path.Combine(Path.GetTempPath(), "SmartGraph3Update.xml");
				auto_update.CheckForSoftwareUpdate(TIMEOUT_MS, Assembly.GetExecutingAssembly().GetName().Version, Settings.UpdateUrl, local_file,
				                                   out status_result, out update_url, out update_version);
				// Besides available and up to date, every other status counts as failed and adds
				// auto_update.LastError to the text.
				bool available = status_result == SoftwareAutoUpdate.SoftwareUpdateStatus.StatusUpdateAvailable;
				string text = available
					? String.Format("{0} {1}", TransLator.TransLate("AUTO_UPDATE_AVAILABLE", "<new version available:>"), update_version)
					: status_result == SoftwareAutoUpdate.SoftwareUpdateStatus.StatusSoftwareUpToDate
						? TransLator.TransLate("AUTO_UPDATE_UP_TO_DATE", "<the program is up to date>")
						: TransLator.TransLate("AUTO_UPDATE_ERROR", "<update check failed:>") + " " + auto_update.LastError;
				// A completed call, even a failed one, counts as a check, so the next automatic
				// check is one interval from now.
				Settings.LastCheck = DateTime.Now;
				Settings.WriteIni();
				CalcNextAutoCheck();
				RaiseStatusChanged(text, update_url, available, true, 100);
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				// LastCheck is not updated here, so the due time is computed from the previous
				// check.
				CalcNextAutoCheck();
			}
		}

		private void RaiseStatusChanged(string text, string update_url, bool update_available, bool finished, int percent)
		{
			// With no subscriber the report is dropped.
			if (StatusChanged != null)
				StatusChanged(text, update_url, update_available, finished, percent);
		}
	}
}
