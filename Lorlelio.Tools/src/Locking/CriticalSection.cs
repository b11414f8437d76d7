namespace Lorlelio.Tools.Locking
{
	using System;
	using System.Runtime.Serialization;
	using System.Threading;
	using Lorlelio.Tools.Logging;

	/// <summary>
	/// A named lock with a wait limit. LockSection waits up to the timeout and answers false when
	/// it runs out; the thread that holds the section may lock it again (each lock needs its
	/// release). ReleaseSection from a thread that does not hold it (after a failed lock) does
	/// nothing. Serializable so that classes copied by value across remoting can hold one: the copy
	/// gets a lock of its own, free.
	/// </summary>
	[Serializable]
	public class CriticalSection
	{
		private readonly string m_name;
		private readonly int m_timeout_ms;
		private readonly DebugFlags m_log_flag;		///< traces each lock and release when active
		[NonSerialized]
		private object m_lock_obj = new object();

		public CriticalSection(string name, int timeout_ms, DebugFlags log_flag)
		{
			m_name = name;
			m_timeout_ms = timeout_ms;
			m_log_flag = log_flag;
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			m_lock_obj = new object();
		}

		public bool LockSection(string caller)
		{
			if (ErrorLog.IsDebugLevelActive(m_log_flag))
				ErrorLog.WriteLog("CriticalSection.LockSection(): [{0}] requested by {1}", m_name, caller);

			if (!Monitor.TryEnter(m_lock_obj, m_timeout_ms))
			{
				ErrorLog.WriteLog("CriticalSection.LockSection(): [{0}] timeout after {1} ms for {2}", m_name, m_timeout_ms, caller);
				return false;
			}

			if (ErrorLog.IsDebugLevelActive(m_log_flag))
				ErrorLog.WriteLog("CriticalSection.LockSection(): [{0}] locked by {1}", m_name, caller);
			return true;
		}

		public void ReleaseSection(string caller)
		{
			if (!Monitor.IsEntered(m_lock_obj))
			{
				if (ErrorLog.IsDebugLevelActive(m_log_flag))
					ErrorLog.WriteLog("CriticalSection.ReleaseSection(): [{0}] not held by {1}", m_name, caller);
				return;
			}

			Monitor.Exit(m_lock_obj);

			if (ErrorLog.IsDebugLevelActive(m_log_flag))
				ErrorLog.WriteLog("CriticalSection.ReleaseSection(): [{0}] released by {1}", m_name, caller);
		}
	}
}
