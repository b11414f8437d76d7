/*
 * Declares the user management calls made for a GUI client. It covers checking whether
 * authorization is enabled, adding, deleting and updating users with an error result, listing
 * users, finding a user by name or id, and disabling authentication.
 */
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.User.Model
{
    public interface IIPCSmartGraphUserManager
    {
        bool GetUserAuthorizationEnabled(ISG3GuiClient client);
        SG3UserErrorEnum AddUser(ISG3GuiClient client, ISG3User user);
        SG3UserErrorEnum DeleteUser(ISG3GuiClient client, ISG3User user);
        SG3UserErrorEnum UpdateUser(ISG3GuiClient client, ISG3User user);
        ISG3UserDictionary GetUserList(ISG3GuiClient client);
        ISG3User GetUserByName(ISG3GuiClient client, string name);
        ISG3User GetUserById(ISG3GuiClient client, System.Guid user_id);
        SG3UserErrorEnum DisableUserAuthentication(ISG3GuiClient client);
    }
}
