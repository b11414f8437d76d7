/*
 * Exposes the CSV export parameters with bool-returning read and write methods; having no access
 * modifier, the interface is internal to its assembly.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Export.Model;

namespace Lorlelio.SmartGraph3.AppConfig.Model
{
    interface IExportConfigDataProxy
    {
        ICSVExportParams ExportParams { get; }

        bool ReadExportParams();

        bool WriteExportParams();
    }
}
