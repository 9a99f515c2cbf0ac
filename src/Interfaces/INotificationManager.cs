/*
 * A contract with one method that schedules a notification from a title and a message.
 */
namespace MelveLia.Interfaces
{
    public interface INotificationManager
    {
        void ScheduleNotifications(string title, string message);
    }
}
