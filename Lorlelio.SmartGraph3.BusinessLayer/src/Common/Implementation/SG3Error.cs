using System;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
    /// <summary>
    /// Display texts of the SG3 error codes, through the translator.
    /// </summary>
    public static class SG3Error
    {
        /// <summary>
        /// The translation key is "SG3_ERROR_" plus the code name in upper case; the built-in
        /// default is the name split into words, e.g. ErrorOpeningFile gives "&lt;error opening
        /// file&gt;". A value without a name gives its number.
        /// </summary>
        public static string Description(SG3ErrorCodeEnum error_code)
        {
            string name = error_code.ToString();
            if (!Enum.IsDefined(typeof(SG3ErrorCodeEnum), error_code))
                return TransLator.TransLate("SG3_ERROR_UNDEFINED", "<undefined error>") + " " + name;
            return TransLator.TransLate("SG3_ERROR_" + name.ToUpperInvariant(), "<" + EnumText.Words(name) + ">");
        }
    }
}
