namespace Lorlelio.Tools.StopWatch
{
	using System;
	using System.Diagnostics;

	/// <summary>
	/// Times a step for log lines such as "... after {0} sec".
	/// </summary>
	public class StopWatch
	{
		private readonly Stopwatch m_watch = new Stopwatch();

		/// <summary>
		/// Starts timing from zero, also when it already runs.
		/// </summary>
		public void Start()
		{
			m_watch.Restart();
		}

		/// <summary>
		/// Seconds since the last Start().
		/// </summary>
		public double Elapsed
		{
			get { return m_watch.Elapsed.TotalSeconds; }
		}
	}
}
