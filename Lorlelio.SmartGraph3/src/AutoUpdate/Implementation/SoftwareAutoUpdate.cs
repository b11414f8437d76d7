/*
 * Checks a web server for a newer program version and tracks the outcome in a single status field.
 * CheckForSoftwareUpdate downloads an update descriptor via HttpGetFile, deserialises it with
 * ParseUpdateFile, compares its version with the running one and deletes the downloaded file on
 * each exit path. HttpGetFile wraps the HttpClient used here, relays its progress events as
 * UpdateStatusChange after mapping them with ConvertDownloadStatus, and copies the client's final
 * status and error text into this object. UpdateStatus and LastError therefore report whatever the
 * most recent step set.
 */
using System;
using Lorlelio.Tools.Logging;
using System.IO;
using System.Xml.Serialization;

namespace Lorlelio.SmartGraph3.AutoUpdate.Implementation
{
    public class SoftwareAutoUpdate
    {
        /// <summary>
        /// Six values share names with HttpClient.DownloadStatus and are produced by
        /// ConvertDownloadStatus; StatusSoftwareUpToDate, StatusUpdateAvailable and
        /// StatusParseFileError are set only by this class.
        /// </summary>
        public enum SoftwareUpdateStatus
        {
            StatusUnknown = 0,
            StatusNoInternet = 1,
            StatusConnectError = 2,
            StatusSoftwareUpToDate = 3,
            StatusUpdateAvailable = 4,
            StatusParseFileError = 5,
            StatusReceivingFile = 6,
            StatusFileReceived = 7,
            StatusFileError = 8,

        };

        /// <summary>
        /// Shared by all methods: each step overwrites it, and CheckForSoftwareUpdate copies it
        /// into its out parameter on failure, so the reported status is the one left by the step
        /// that failed.
        /// </summary>
        private SoftwareUpdateStatus m_update_status = SoftwareUpdateStatus.StatusUnknown;
        public SoftwareUpdateStatus UpdateStatus
        {
            get { return m_update_status; }
        }

        /// <summary>
        /// A missing connection sets StatusNoInternet; an available one leaves the previous status
        /// unchanged.
        /// </summary>
        public bool InternetConnectionAvailable()
        {
            bool bInternetAvailable = InternetConnectionStatus.HasActiveConnection();

            if (!bInternetAvailable)
                m_update_status = SoftwareUpdateStatus.StatusNoInternet;

            return bInternetAvailable;
        }

        /// <summary>
        /// HttpGetFile stores the client's error or the full ex.ToString(), while
        /// CheckForSoftwareUpdate and ParseUpdateFile keep only ex.Message.
        /// </summary>
        private string m_last_error;
        public string LastError { get { return m_last_error; } }

        /// <summary>
        /// The handler is attached only for this call, so progress reaches UpdateStatusChange only
        /// while the download runs; afterwards the client's Status and LastError are copied here.
        /// Any exception becomes StatusConnectError with a false result.
        /// </summary>
        public bool HttpGetFile(string remote_url, string local_file, int timeout)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DownloadStatusChange += OnDownloadStatusChange;
                bool is_done = client.HttpGetFile(remote_url, local_file, timeout);
                m_update_status = ConvertDownloadStatus(client.Status);
                m_last_error = client.LastError;
                client.DownloadStatusChange -= OnDownloadStatusChange;
                client.ClearStatusChange();
                return is_done;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
                m_last_error = ex.ToString();
                m_update_status = SoftwareUpdateStatus.StatusConnectError;
                return false;
            }
        }

        /// <summary>
        /// Returns true when the check completed, whatever its answer, and false when the download,
        /// parsing or anything else failed; update_status tells which. The out values are preset so
        /// that callers see an empty URL and a null version on failure.
        /// </summary>
        public bool CheckForSoftwareUpdate(int timeout, Version current_app_version, string remote_url, string local_file,
                                           out SoftwareUpdateStatus update_status, out string update_url, out Version update_version)
        {
            update_status = SoftwareUpdateStatus.StatusUnknown;
            update_url = "";
            update_version = null;

            try
            {
                if (!HttpGetFile(remote_url, local_file, timeout))
                {
                    if (File.Exists(local_file))
                        File.Delete(local_file);
                    update_status = m_update_status;
                    return false;
                }

                // ParseUpdateFile sets StatusParseFileError itself when deserialising fails, and
                // that status is then copied out below.
                if (!ParseUpdateFile(local_file, out update_version, out update_url))
                {
                    if (File.Exists(local_file))
                        File.Delete(local_file);
                    update_status = m_update_status;
                    return false;
                }

                if (current_app_version.CompareTo(update_version) < 0)
                {
                    update_status = m_update_status = SoftwareUpdateStatus.StatusUpdateAvailable;
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.XML))
                    {
                        ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): update available: current version {0} update version {1} update url {2}",
                        current_app_version, update_version, update_url);
                    }
                }
                else
                {
                    update_status = m_update_status = SoftwareUpdateStatus.StatusSoftwareUpToDate;
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.XML))
                    {
                        ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): software up to date: current version {0} update version {1} update url {2}",
                        current_app_version, update_version, update_url);
                    }
                }

                // The descriptor is needed only for parsing, so it is removed after a successful
                // check too.
                if (File.Exists(local_file))
                    File.Delete(local_file);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
                m_last_error = ex.Message;
                update_status = m_update_status = SoftwareUpdateStatus.StatusConnectError;
                // Deletion has its own try, so a failure to remove the temp file is only logged
                // and the method still returns false with StatusConnectError.
                try
                {
                    if (!String.IsNullOrEmpty(local_file) && File.Exists(local_file))
                        File.Delete(local_file);
                }
                catch (Exception ex2)
                {
                    ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): exception removing temp file {0}", ex2.ToString());
                }
            }

            return false;
        }

        /// <summary>
        /// Shape of the XML descriptor: with default XmlSerializer naming, the root element is
        /// UpdateInformation, with FileVersion and FileUrl child elements.
        /// </summary>
        [Serializable]
        public class UpdateInformation
        {
            public string FileVersion { get; set; }
            public string FileUrl { get; set; }
        }

        /// <summary>
        /// A missing file returns false without changing status or error text. FileShare.None opens
        /// the file exclusively. FileVersion must be valid Version text with at least a major and a
        /// minor part, e.g. "3.2"; "3" or a missing element makes new Version throw, which the
        /// catch turns into StatusParseFileError.
        /// </summary>
        private bool ParseUpdateFile(string update_info_filename, out Version update_version, out string update_url)
        {
            update_version = null;
            update_url = null;

            if (!File.Exists(update_info_filename))
                return false;

            try
            {
                UpdateInformation update_information;
                XmlSerializer ser = new XmlSerializer(typeof(UpdateInformation));
                using (Stream reader = new FileStream(update_info_filename, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    update_information = (UpdateInformation)ser.Deserialize(reader);
                }
                update_version = new Version(update_information.FileVersion);
                update_url = update_information.FileUrl;
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
                m_last_error = ex.Message;
                m_update_status = SoftwareUpdateStatus.StatusParseFileError;
            }

            return false;
        }

        #region Update status change

        /// <summary>
        /// Arguments are the sender, the mapped status, the file name and the percent complete, as
        /// received from the HTTP client's progress event.
        /// </summary>
        public event Action<object, SoftwareUpdateStatus, string, int> UpdateStatusChange;

        /// <summary>
        /// Maps by matching name; a status with no counterpart in the switch falls to StatusUnknown
        /// through the default case.
        /// </summary>
        private SoftwareUpdateStatus ConvertDownloadStatus(HttpClient.DownloadStatus download_status)
        {
            switch (download_status)
            {
                case HttpClient.DownloadStatus.StatusConnectError:
                    return SoftwareUpdateStatus.StatusConnectError;
                case HttpClient.DownloadStatus.StatusFileError:
                    return SoftwareUpdateStatus.StatusFileError;
                case HttpClient.DownloadStatus.StatusFileReceived:
                    return SoftwareUpdateStatus.StatusFileReceived;
                case HttpClient.DownloadStatus.StatusNoInternet:
                    return SoftwareUpdateStatus.StatusNoInternet;
                case HttpClient.DownloadStatus.StatusReceivingFile:
                    return SoftwareUpdateStatus.StatusReceivingFile;
                case HttpClient.DownloadStatus.StatusUnknown:
                    return SoftwareUpdateStatus.StatusUnknown;
                default:
                    return SoftwareUpdateStatus.StatusUnknown;
            }
        }

        private void OnDownloadStatusChange(object sender, HttpClient.DownloadStatus status, string filename, int percent_complete)
        {
            RaiseStatusChange(ConvertDownloadStatus(status), filename, percent_complete);
        }

        /// <summary>
        /// Raised synchronously on the thread that runs the download; nothing happens when no
        /// handler is attached.
        /// </summary>
        private void RaiseStatusChange(SoftwareUpdateStatus status, string filename, int percent)
        {
            if (UpdateStatusChange != null)
                UpdateStatusChange(this, status, filename, percent);
        }

        #endregion
    }

}
