/*
 * Uses Xamarin.Essentials to open a link in the system-preferred browser and to open the SMS
 * composer for one recipient. Any exception, such as a platform without SMS support, is caught and
 * printed, so these calls never throw to their callers.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MelveLia.Utils
{
    public static class CommunicationUtil
    {
        public static async Task OpenBrowser(Uri uri)
        {
            try
            {
                await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public static async Task SendSms(string messageText, string recipient)
        {
            try
            {
                // Only opens the composer with the text filled in; the user still has to send the
                // message.
                await Sms.ComposeAsync(new SmsMessage(messageText, new[] { recipient }));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
