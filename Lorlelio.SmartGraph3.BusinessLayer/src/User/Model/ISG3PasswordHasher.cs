/*
 * Declares password hashing and a check of a provided password against a hash, returning an error
 * code.
 */
namespace Lorlelio.SmartGraph3.BusinessLayer.User.Model
{
    public interface ISG3PasswordHasher
    {
        string HashPassword(string password);
        SG3UserErrorEnum VerifyHashedPassword(string hashed_password, string provided_password);
    }
}
