using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation
{
	/// <summary>
	/// The one keep-running flag of the process: the UDP, USB and event loops run while it is
	/// set; ShutDown clears it for good.
	/// </summary>
	public class AppCntl : IAppControl
	{
		private static readonly AppCntl m_instance = new AppCntl();

		private volatile bool m_keep_running = true;

		private AppCntl()
		{
		}

		public static AppCntl Instance
		{
			get { return m_instance; }
		}

		public bool KeepRunning
		{
			get { return m_keep_running; }
		}

		public void ShutDown()
		{
			ErrorLog.WriteLog("{0}.{1}(): shutting down", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
			m_keep_running = false;
		}
	}
}
