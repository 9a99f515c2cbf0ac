/*
 * Resources page where each button's CommandParameter holds a target string, which the click
 * handlers read from the sending button and pass to the dialer, browser or SMS helpers.
 */
using MelveLia.Utils;
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : ContentPage
    {
        public SupportPage()
        {
            InitializeComponent();
            // Sets the back-button label shown on pages pushed above this one.
            NavigationPage.SetBackButtonTitle(this, "Back");
            Title = "Resources";
        }

        void MakePhoneCall_Clicked(object sender, EventArgs e)
        {
            PhoneDialer.Open(((Button)sender).CommandParameter.ToString());
        }

        async void WebNavigate_Clicked(object sender, EventArgs e)
        {
            // The Uri constructor throws if the parameter is not a valid absolute URI.
            await CommunicationUtil.OpenBrowser(new Uri(((Button)sender).CommandParameter.ToString()));
        }

        async void SendText_Clicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;

            await CommunicationUtil.SendSms("", button.CommandParameter.ToString());
        }
    }
}
