/*
 * Wraps a single role value and turns it into a translated display text. ToString returns that
 * text, so a list or combo box that shows these objects shows the translated role name.
 */
using System;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.User.Implementation
{
    /// <summary>
    /// A role with its display text, e.g. for the role choice of the user dialog.
    /// </summary>
    [Serializable]
    public class SG3UserRole : ISG3UserRole
    {
        /// <summary>
        /// The role is fixed once constructed.
        /// </summary>
        private readonly SG3UserRoleTypeEnum m_role;

        public SG3UserRole(SG3UserRoleTypeEnum role)
        {
            m_role = role;
        }

        public SG3UserRoleTypeEnum UserRole
        {
            get { return m_role; }
        }

        public string Description
        {
            get
            {
                // Unknown and any value without its own case, including an undefined number cast
                // to the enum, get the unknown text.
                switch (m_role)
                {
                    case SG3UserRoleTypeEnum.DataViewer: return TransLator.TransLate("USER_ROLE_DATA_VIEWER", "<data viewer>");
                    case SG3UserRoleTypeEnum.DeviceManager: return TransLator.TransLate("USER_ROLE_DEVICE_MANAGER", "<device manager>");
                    case SG3UserRoleTypeEnum.Administrator: return TransLator.TransLate("USER_ROLE_ADMINISTRATOR", "<administrator>");
                    default: return TransLator.TransLate("USER_ROLE_UNKNOWN", "<unknown>");
                }
            }
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
