/*
 * Holds a line number fixed at construction and exposes it both as an int and as display text
 * formatted with the current culture, where zero shows as a dash. It also implements
 * property-change notification for bindings.
 */
using System.ComponentModel;
using System.Globalization;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
    public class LineNumber : INotifyPropertyChanged
    {
        #region Member Variables

        /// <summary>
        /// Readonly, so it is set once in the constructor and holds a value from 0 to 255.
        /// </summary>
        private readonly byte m_number;

        #endregion

        #region Constructors

        public LineNumber(byte number)
        {
            m_number = number;
        }

        #endregion

        #region Properties

        public int TheNumber
        {
            get { return m_number; }
        }

        public string NumberString
        {
            get
            {
                // Zero stands for no number, so 0 displays as "-" while 12 displays as "12".
                if (m_number != 0)
                    return m_number.ToString(CultureInfo.CurrentCulture);

                return "-";
            }
        }
        #endregion

        #region Event Handling

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies subscribes of the PropertyChanged event that the specified property has changed
        /// </summary>
        private void NotifyPropertyChanged(string property_name)
        {
            // A null event means there are no subscribers, so nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property_name));
        }
        #endregion
    }
}
