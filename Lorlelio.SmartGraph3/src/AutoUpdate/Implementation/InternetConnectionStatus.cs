using System.Net.NetworkInformation;

namespace Lorlelio.SmartGraph3.AutoUpdate.Implementation
{
	/// <summary>
	/// Whether the machine has a network connection at all (an interface that is up).
	/// </summary>
	public static class InternetConnectionStatus
	{
		public static bool HasActiveConnection()
		{
			return NetworkInterface.GetIsNetworkAvailable();
		}
	}
}
