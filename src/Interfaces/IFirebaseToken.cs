/*
 * A contract with one method that returns a Firebase token as a string.
 */
namespace MelveLia.Interfaces
{
    public interface IFirebaseToken
    {
        string FirebaseTokenValue();
    }
}
