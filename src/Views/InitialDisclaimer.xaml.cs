/*
 * Shows a disclaimer whose content the view model loads when the page is built. Accepting it
 * stores the acceptance in the persisted application properties and shows a placeholder page. It
 * then checks the subscription in a way that depends on the platform, and replaces the main page
 * with the login page, an error page or the subscriptions page.
 */
using MelveLia.ViewModels;
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitialDisclaimer : ContentPage
    {
        DisclaimerViewModel vm;
        public InitialDisclaimer()
        {
            InitializeComponent();

            BindingContext = vm = new DisclaimerViewModel();
            vm.GetDislaimerContent();
        }

        async void AcceptEula_Clicked(object sender, EventArgs e)
        {
            // Shows the placeholder right away, while the properties are saved and the
            // subscription is checked.
            Application.Current.MainPage = new PlaceholderPage();

            // Stays false on any platform other than Android or iOS, so neither branch below runs
            // and the placeholder stays.
            bool subscriptionPurchased = false;

            // Add throws if the key is already present, so this expects acceptance not yet stored.
            Application.Current.Properties.Add("EulaAccepted", true);
            await Application.Current.SavePropertiesAsync();

            Device.BeginInvokeOnMainThread(async () =>
            {
                if(Device.RuntimePlatform == "Android")
                {
                    // Android starts a purchase, while iOS only verifies an existing yearly
                    // subscription.
                    subscriptionPurchased = await App.PurchaseItem("melvelia.subscription", "");
                }
                else if (Device.RuntimePlatform == "iOS")
                {
                    subscriptionPurchased =  await App.VerifySubscription("melvelia.subscription.year");
                }

                await Task.Delay(500);

                if (subscriptionPurchased)
                {
                    Application.Current.MainPage = new LoginPage();
                }
                else
                {
                    if(Device.RuntimePlatform == "Android")
                    {
                        Application.Current.MainPage = new ErrorPage("Subscription");
                    }
                    else if (Device.RuntimePlatform == "iOS")
                    {
                        Application.Current.MainPage = new SubscriptionsPage();
                    }


                }
            });
        }
    }
}
