using System;
using System.Runtime.Serialization;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
    /// <summary>
    /// Error of the program's own making (store not initialized, unknown device type, broken file).
    /// Serializable, so it reaches a remoting client intact.
    /// </summary>
    [Serializable]
    public class SmartGraphException : Exception
    {
        public SmartGraphException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The message is formatted only when arguments are given; a format that does not fit its
        /// arguments keeps the bare text followed by the arguments.
        /// </summary>
        public SmartGraphException(string format, params object[] args)
            : base(FormatMessage(format, args))
        {
        }

        protected SmartGraphException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        private static string FormatMessage(string format, object[] args)
        {
            if (args == null || args.Length == 0 || format == null)
                return format;
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(" ", args);
            }
        }
    }
}
