/*
 * Holds the settings of a CSV export and saves and loads the lasting ones to and from an INI file.
 * The main settings go in the CSVExport section, and each header line gets one on/off entry in
 * CSVExportHeader, keyed by its Name. The constructor fills the header list and defaults from the
 * current culture. ReadExportConfig passes each current value as the fallback, so a missing key
 * keeps it. The time range and channel list are never written or read, and both file methods log
 * exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Export.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Export.Implementation
{
    /// <summary>
    /// The settings of a CSV export. The formats, separators, file and header choices are kept in
    /// an INI file; the time range and the channels are chosen for each export. The defaults follow
    /// the current culture.
    /// </summary>
    public class CSVExportParams : ICSVExportParams
    {
        private const string INI_SECTION = "CSVExport";
        private const string INI_SECTION_HEADER = "CSVExportHeader";

        /// <summary>
        /// The list of header lines is created once. The read and write loops walk it, so an INI
        /// entry whose name is not in the list is never read.
        /// </summary>
        private readonly ObservableCollection<CSVExportHeaderParam> m_header_params = new ObservableCollection<CSVExportHeaderParam>();

        public CSVExportParams()
        {
            // the header lines: which device, which channel, which unit
            m_header_params.Add(new CSVExportHeaderParam("Device", true));
            m_header_params.Add(new CSVExportHeaderParam("Channel", true));
            m_header_params.Add(new CSVExportHeaderParam("Unit", true));

            // The culture is taken once at construction; a later change of culture does not change
            // these defaults.
            CultureInfo culture = CultureInfo.CurrentCulture;
            IncludeHeader = true;
            // MinValue to MaxValue leaves the time range open until a range is chosen.
            ExportStartDate = DateTime.MinValue;
            ExportEndDate = DateTime.MaxValue;
            ExportSensorList = new List<ISensorChannel>();
            DateFormat = culture.DateTimeFormat.ShortDatePattern;
            TimeFormat = culture.DateTimeFormat.LongTimePattern;
            DecimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
            // The culture's list separator becomes the column separator, alongside the culture's
            // decimal separator.
            CSVSeparator = culture.TextInfo.ListSeparator;
            ErrorValue = "";
            ExportFileName = "";
        }

        public ObservableCollection<CSVExportHeaderParam> ExportHeaderParams
        {
            get { return m_header_params; }
        }

        public bool IncludeHeader { get; set; }
        public DateTime ExportStartDate { get; set; }
        public DateTime ExportEndDate { get; set; }
        public IList<ISensorChannel> ExportSensorList { get; set; }
        public string DateFormat { get; set; }
        public string TimeFormat { get; set; }
        public bool TimeInUTC { get; set; }
        public string DecimalSeparator { get; set; }
        public string CSVSeparator { get; set; }
        public string ErrorValue { get; set; }
        public string ExportFileName { get; set; }
        public bool AppendFile { get; set; }
        public bool ValuesInQuotes { get; set; }

        /// <summary>
        /// The folder of ExportFileName; empty while no file is chosen.
        /// </summary>
        public string ExportFolder
        {
            get
            {
                try
                {
                    // GetDirectoryName gives null for a root path, which is turned into empty. For
                    // example, "C:\data\out.csv" gives "C:\data".
                    return string.IsNullOrEmpty(ExportFileName) ? "" : (Path.GetDirectoryName(ExportFileName) ?? "");
                }
                catch (ArgumentException)
                {
                    // Path.GetDirectoryName can throw ArgumentException for a malformed path; the
                    // folder is then reported as empty.
                    return "";
                }
            }
        }

        /// <summary>
        /// False when a value could not be written; the values after it are not written.
        /// </summary>
        public bool WriteExportConfig(string filename)
        {
            try
            {
                IniFile ini = new IniFile(filename);
                // The && chain stops at the first write that returns false, so later keys keep
                // whatever the file held before.
                bool ok = ini.IniWriteBool(INI_SECTION, "IncludeHeader", IncludeHeader)
                    && ini.IniWriteUniString(INI_SECTION, "DateFormat", DateFormat)
                    && ini.IniWriteUniString(INI_SECTION, "TimeFormat", TimeFormat)
                    && ini.IniWriteBool(INI_SECTION, "TimeInUTC", TimeInUTC)
                    && ini.IniWriteUniString(INI_SECTION, "DecimalSeparator", DecimalSeparator)
                    && ini.IniWriteUniString(INI_SECTION, "CSVSeparator", CSVSeparator)
                    && ini.IniWriteUniString(INI_SECTION, "ErrorValue", ErrorValue)
                    && ini.IniWriteUniString(INI_SECTION, "ExportFileName", ExportFileName)
                    && ini.IniWriteBool(INI_SECTION, "AppendFile", AppendFile)
                    && ini.IniWriteBool(INI_SECTION, "ValuesInQuotes", ValuesInQuotes);
                foreach (CSVExportHeaderParam header_param in m_header_params)
                {
                    // The ok && guard skips every header write once any write has failed, matching
                    // the main chain.
                    ok = ok && ini.IniWriteBool(INI_SECTION_HEADER, header_param.Name, header_param.Include);
                }
                return ok;
            }
            catch (Exception ex)
            {
                // Exceptions, for example from opening the file, are logged with the class and
                // method name and reported as false.
                ErrorLog.WriteLog("{0}.{1}(): exception writing {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, filename, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Values missing from the file keep their current setting.
        /// </summary>
        public void ReadExportConfig(string filename)
        {
            try
            {
                IniFile ini = new IniFile(filename);
                // Each read passes the current value as the fallback, so on a fresh object the
                // culture defaults fill any key the file lacks.
                IncludeHeader = ini.IniReadBool(INI_SECTION, "IncludeHeader", IncludeHeader);
                DateFormat = ini.IniReadUniString(INI_SECTION, "DateFormat", DateFormat);
                TimeFormat = ini.IniReadUniString(INI_SECTION, "TimeFormat", TimeFormat);
                TimeInUTC = ini.IniReadBool(INI_SECTION, "TimeInUTC", TimeInUTC);
                DecimalSeparator = ini.IniReadUniString(INI_SECTION, "DecimalSeparator", DecimalSeparator);
                CSVSeparator = ini.IniReadUniString(INI_SECTION, "CSVSeparator", CSVSeparator);
                ErrorValue = ini.IniReadUniString(INI_SECTION, "ErrorValue", ErrorValue);
                ExportFileName = ini.IniReadUniString(INI_SECTION, "ExportFileName", ExportFileName);
                AppendFile = ini.IniReadBool(INI_SECTION, "AppendFile", AppendFile);
                ValuesInQuotes = ini.IniReadBool(INI_SECTION, "ValuesInQuotes", ValuesInQuotes);
                foreach (CSVExportHeaderParam header_param in m_header_params)
                {
                    // Only header names already in the list are looked up.
                    header_param.Include = ini.IniReadBool(INI_SECTION_HEADER, header_param.Name, header_param.Include);
                }
            }
            catch (Exception ex)
            {
                // A failure part way through is logged and swallowed. Settings read before it keep
                // their new values, and the rest keep the old ones.
                ErrorLog.WriteLog("{0}.{1}(): exception reading {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, filename, ex.ToString());
            }
        }
    }
}
