/*
 * A contract with one method, taking no arguments and returning nothing, for clearing web view
 * cookies.
 */
namespace MelveLia.Interfaces
{
    public interface IClearWebViewCookies
    {
        void ClearAllWebViewCookies();
    }
}
