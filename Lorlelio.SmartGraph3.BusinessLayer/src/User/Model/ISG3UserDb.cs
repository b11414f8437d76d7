/*
 * Declares the user store: adding, deleting, updating and finding users with results, exposing the
 * user dictionary, and disabling user authentication.
 */
namespace Lorlelio.SmartGraph3.BusinessLayer.User.Model
{
    public interface ISG3UserDb
    {
        bool AddUser(ISG3User user);
        bool DeleteUser(System.Guid user_id);
        bool UpdateUser(ISG3User user);
        ISG3User GetUserByName(string name);
        ISG3User GetUserById(System.Guid id);

        ISG3UserDictionary UserDictionary { get; }
        bool DisableUserAuth();
    }
}
