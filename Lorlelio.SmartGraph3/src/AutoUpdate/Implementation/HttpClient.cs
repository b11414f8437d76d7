/*
 * Performs one synchronous download. It first checks for a network (skipped for file: URLs), then
 * connects through WebRequest, then copies the response to the local file in 8 KB blocks. Each
 * block reports its percent, and a final report says the file was received. Every report goes
 * through SetStatus, which updates Status before raising DownloadStatusChange on the calling
 * thread. A failure sets LastError and a failure status and returns false instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.AutoUpdate.Implementation
{
	/// <summary>
	/// Downloads one file to a local path and reports its progress through DownloadStatusChange;
	/// Status and LastError tell the outcome of the last download.
	/// </summary>
	public class HttpClient
	{
		public enum DownloadStatus
		{
			StatusUnknown,
			StatusNoInternet,
			StatusConnectError,
			StatusReceivingFile,
			StatusFileReceived,
			StatusFileError
		}

		public event Action<object, DownloadStatus, string, int> DownloadStatusChange;

		public DownloadStatus Status { get; private set; }

		public string LastError { get; private set; }

		/// <summary>
		/// Fetches url (http, https or file) into local_file; timeout in milliseconds. A partly
		/// received file is removed.
		/// </summary>
		public bool HttpGetFile(string url, string local_file, int timeout)
		{
			LastError = "";
			// HasActiveConnection only checks that some network interface is up. A file: URL needs
			// no network, so it skips the check.
			if (!InternetConnectionStatus.HasActiveConnection() && !url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				SetStatus(DownloadStatus.StatusNoInternet, local_file, 0);
				return false;
			}
			WebResponse response;
			try
			{
				// WebRequest.Create picks the handler from the URL scheme, and Timeout covers
				// getting the response.
				WebRequest request = WebRequest.Create(url);
				request.Timeout = timeout;
				response = request.GetResponse();
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception connecting {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, url, ex.ToString());
				LastError = ex.Message;
				SetStatus(DownloadStatus.StatusConnectError, local_file, 0);
				return false;
			}
			try
			{
				// The nested usings dispose the file first, so it is closed before
				// StatusFileReceived is reported.
				using (response)
				using (Stream input = response.GetResponseStream())
				using (FileStream output = new FileStream(local_file, FileMode.Create, FileAccess.Write))
				{
					byte[] buffer = new byte[8192];
					// ContentLength is -1 when the server does not send a length; every block then
					// reports 0 percent.
					long total = response.ContentLength;
					long received = 0;
					int count;
					while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, count);
						received += count;
						// The multiplication is done in long. For example, 16384 of 20000 bytes
						// gives 1638400 / 20000 = 81.
						SetStatus(DownloadStatus.StatusReceivingFile, local_file, total > 0 ? (int)(received * 100 / total) : 0);
					}
				}
				SetStatus(DownloadStatus.StatusFileReceived, local_file, 100);
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception receiving {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, url, ex.ToString());
				LastError = ex.Message;
				SetStatus(DownloadStatus.StatusFileError, local_file, 0);
				// Any error while removing the partial file is ignored, so the reported failure
				// stays the receive error.
				try
				{
					if (File.Exists(local_file))
						File.Delete(local_file);
				}
				catch (Exception)
				{
				}
				return false;
			}
		}

		public void ClearStatusChange()
		{
			// This removes every subscriber, not only the caller's.
			DownloadStatusChange = null;
		}

		private void SetStatus(DownloadStatus status, string file, int percent)
		{
			Status = status;
			if (DownloadStatusChange != null)
				DownloadStatusChange(this, status, file, percent);
		}
	}
}
