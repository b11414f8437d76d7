namespace SmartGraph3.Tests.Udp
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Threading;
	using Xunit;

	/// <summary>
	/// A private network made only inside network namespaces of its own, so that no broadcast
	/// leaves this machine: namespace "srv" holds a bridge with 10.231.0.1/24 and the default route
	/// (which the limited broadcast follows); each device namespace is joined to the bridge by a veth
	/// pair and has 10.231.0.N/24. Nothing is added to the machine's own interfaces.
	/// A thread enters a namespace with setns(2); the sockets, threads and processes it then creates
	/// belong to that namespace.
	/// </summary>
	public sealed class NetNamespaces : IDisposable
	{
		[DllImport("libc", SetLastError = true)]
		private static extern int setns(int fd, int nstype);

		[DllImport("libc", SetLastError = true)]
		private static extern int open(string path, int flags);

		[DllImport("libc")]
		private static extern int close(int fd);

		[DllImport("libc")]
		private static extern uint geteuid();

		private const int CLONE_NEWNET = 0x40000000;

		private static readonly Lazy<bool> s_available = new Lazy<bool>(() =>
		{
			try
			{
				return geteuid() == 0 && Ip("-V", false) == 0;
			}
			catch (Exception)
			{
				return false;
			}
		});

		private readonly string m_prefix = "sg3udp" + Process.GetCurrentProcess().Id + "_";
		private readonly List<string> m_names = new List<string>();

		public readonly string Server;

		/// <summary>Root and iproute2: what the namespaces need.</summary>
		public static bool Available
		{
			get { return s_available.Value; }
		}

		public NetNamespaces()
		{
			Server = Make("srv");
			Ip("-n " + Server + " link add br0 type bridge");
			Ip("-n " + Server + " addr add 10.231.0.1/24 dev br0");
			Ip("-n " + Server + " link set br0 up");
			Ip("-n " + Server + " route add default dev br0");
		}

		/// <summary>A device namespace with address 10.231.0.host on the bridge.</summary>
		public string AddDevice(int host)
		{
			string ns = Make("d" + host);
			Ip("-n " + Server + " link add p" + host + " type veth peer name eth0 netns " + ns);
			Ip("-n " + Server + " link set p" + host + " master br0 up");
			Ip("-n " + ns + " addr add 10.231.0." + host + "/24 dev eth0");
			Ip("-n " + ns + " link set eth0 up");
			return ns;
		}

		private string Make(string name)
		{
			string ns = m_prefix + name;
			Ip("netns add " + ns);
			m_names.Add(ns);
			Ip("-n " + ns + " link set lo up");
			return ns;
		}

		/// <summary>Runs action on a new thread inside namespace ns; the calling thread stays where it is.</summary>
		public static void Run(string ns, Action action)
		{
			Exception error = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					int fd = open("/run/netns/" + ns, 0);
					int result = fd < 0 ? -1 : setns(fd, CLONE_NEWNET);
					int errno = Marshal.GetLastWin32Error();
					if (fd >= 0)
						close(fd);
					if (result != 0)
						throw new InvalidOperationException("cannot enter network namespace " + ns + ": errno " + errno);
					action();
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			thread.Start();
			thread.Join();
			if (error != null)
				throw new InvalidOperationException("in " + ns + ": " + error.Message, error);
		}

		private static int Ip(string args, bool check = true)
		{
			ProcessStartInfo psi = new ProcessStartInfo("ip", args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
			using (Process process = Process.Start(psi))
			{
				string error = process.StandardError.ReadToEnd();
				process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (check && process.ExitCode != 0)
					throw new InvalidOperationException("ip " + args + ": " + error);
				return process.ExitCode;
			}
		}

		public void Dispose()
		{
			foreach (string ns in m_names)
				Ip("netns del " + ns, false);
		}
	}

	/// <summary>A fact that is skipped, with the reason, where network namespaces cannot be made.</summary>
	public sealed class NetnsFactAttribute : FactAttribute
	{
		public NetnsFactAttribute()
		{
			if (!NetNamespaces.Available)
				Skip = "needs root and iproute2: UDP broadcast tests run only inside network namespaces they make (ip netns)";
		}
	}
}
