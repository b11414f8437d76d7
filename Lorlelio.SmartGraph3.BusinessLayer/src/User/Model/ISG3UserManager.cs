/*
 * Joins two inherited user manager contracts into one interface and adds one read-only flag saying
 * whether user authorization is on.
 */
using System.Security.Principal;

using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;


namespace Lorlelio.SmartGraph3.BusinessLayer.User.Model
{
    /// <summary>
    /// Implementers must satisfy both base interfaces.
    /// </summary>
    public interface ISG3UserManager : ISmartGraphUserManager, IIPCSmartGraphUserManager
    {
        /// <summary>
        /// Read-only here. DisableUserAuthentication changes it.
        /// </summary>
        bool UserAuthorizationEnabled { get; }
    }
}
