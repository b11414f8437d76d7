using System;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.BusinessLayer.Export.Implementation
{
    /// <summary>
    /// One header line a CSV export can write above the values, on or off.
    /// </summary>
    public class CSVExportHeaderParam
    {
        public CSVExportHeaderParam(string name, bool include)
        {
            Name = name;
            Include = include;
        }

        /// <summary>
        /// Key in the export settings and in the translation ("CSV_HEADER_" + Name).
        /// </summary>
        public string Name { get; private set; }

        public bool Include { get; set; }

        public string Description
        {
            get { return TransLator.TransLate("CSV_HEADER_" + Name.ToUpperInvariant(), "<" + Name.ToLowerInvariant() + ">"); }
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
