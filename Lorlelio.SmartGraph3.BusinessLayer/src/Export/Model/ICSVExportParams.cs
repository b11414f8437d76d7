/*
 * Declares the settings for a CSV export: which sensor channels and date range to write, and how
 * dates, times, decimals, separators and error values are formatted. It also holds whether to add
 * a header, quote values or append to an existing file, plus the file name and folder. The
 * settings can be written to a config file, with a success result, and read back from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Export.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Export.Model
{
    public interface ICSVExportParams
    {
        ObservableCollection<CSVExportHeaderParam> ExportHeaderParams { get; }

        bool IncludeHeader { get; set; }
        DateTime ExportStartDate { get; set; }
        DateTime ExportEndDate { get; set; }
        IList<ISensorChannel> ExportSensorList { get; set; }
        string DateFormat { get; set; }
        string TimeFormat { get; set; }
        bool TimeInUTC { get; set; }
        string DecimalSeparator { get;set; }
        string CSVSeparator { get; set; }
        string ErrorValue { get;set; }
        string ExportFileName { get; set; }
        bool AppendFile { get; set; }
        bool ValuesInQuotes { get; set; }
        string ExportFolder { get; }

        bool WriteExportConfig(string filename);
        void ReadExportConfig(string filename);

    }
}
