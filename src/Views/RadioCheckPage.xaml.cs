/*
 * Runs a radio check screen whose single view model serves both as binding source and as the
 * target of button handlers. On appearing it loads the active squad's check-ins, or disables the
 * check-in button when no squad Guid exists; another button opens a reminder page.
 */
using Plugin.InAppBilling;
using MelveLia.Models;
using MelveLia.ViewModels;
using System;
using Xamarin.Forms;

namespace MelveLia.Views
{
    public partial class RadioCheckPage : ContentPage
    {
        RadioCheckViewModel vm;
        public RadioCheckPage()
        {
            InitializeComponent();
            // The same instance goes into vm so the handlers act on the bound view model.
            BindingContext = vm = new RadioCheckViewModel();
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "Back");
            this.Title = "Radio Check";
        }
        private async void CheckIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                await vm.SendSquadCheckin();
            }
            catch (Exception ex)

            {
                // Send failures are only logged; the page shows nothing to the user.
                Console.WriteLine(ex.Message);
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (App.ActiveSquad != null && App.ActiveSquad.Guid != null)
                await vm.LoadSquadCheckins();
            else
                CheckIn.IsEnabled = false;
        }
        void ScheduleCheckIn_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new RadioCheckReminderPage());
        }
    }
}
