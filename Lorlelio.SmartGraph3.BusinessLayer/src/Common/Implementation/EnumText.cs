using System.Text;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
    /// <summary>
    /// Built-in default texts made from enum member names.
    /// </summary>
    internal static class EnumText
    {
        /// <summary>
        /// Splits a member name into lower-case words: "ErrorOpeningFile" gives "error opening file",
        /// "CO2Concentration" gives "co2 concentration".
        /// </summary>
        internal static string Words(string name)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]) && name[i - 1] != '_')
                    text.Append(' ');
                text.Append(name[i] == '_' ? ' ' : char.ToLowerInvariant(name[i]));
            }
            return text.ToString();
        }
    }
}
