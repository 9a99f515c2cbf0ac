/*
 * Offers a yearly subscription. Declining shows an error page. Accepting awaits a purchase and
 * then replaces the app's main page: the login page on success, the error page on failure.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionsPage : ContentPage
    {
        public SubscriptionsPage()
        {
            InitializeComponent();
        }

        private void subDeny_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new ErrorPage("Subscription");
        }

        private async void subAccept_Clicked(object sender, EventArgs e)
        {
            bool subscriptionPurchased = false;

            try
            {
                // Returns true only when the purchase went through; any other outcome falls to the
                // error page below.
                subscriptionPurchased = await App.PurchaseSubscription("melvelia.subscription.year", "");
                await System.Threading.Tasks.Task.Delay(500);

                if (subscriptionPurchased)
                {
                    Application.Current.MainPage = new LoginPage();
                }
                else
                {
                    Application.Current.MainPage = new ErrorPage("Subscription");
                }
            }
            catch (Exception ex)
            {
                // On an exception only the message is logged, and no navigation happens, so the
                // user stays on this page.
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
