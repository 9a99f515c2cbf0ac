/*
 * A contract to read a pending notification type as a string and to clear it.
 */
namespace MelveLia.Interfaces
{
    public interface IPushNotification
    {
        string GetNotificationType();
        void ClearNotificationType();
    }
}
