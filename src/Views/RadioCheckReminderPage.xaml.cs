/*
 * Shows the radio check-in reminder, bound to a view model created once per page. The reminder is
 * reloaded each time the page appears. The buttons and the switch forward to that view model;
 * removal asks for confirmation first.
 */
namespace MelveLia.Views
{
    using MelveLia.ViewModels;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioCheckReminderPage : ContentPage
    {
        private readonly RadioCheckViewModel vm;

        public RadioCheckReminderPage()
        {
            InitializeComponent();

            // The same instance is the binding context and the field the handlers call, so
            // bindings and handlers act on one shared state.
            this.BindingContext = this.vm = new RadioCheckViewModel();
            NavigationPage.SetBackButtonTitle(this, "Back");
            this.Title = "RADIO CHECK";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, including the return from the schedule page, not only
            // the first.
            this.LoadReminder();
        }

        private void LoadReminder()
        {
            this.vm.GetCheckinReminder();
        }

        private void ScheduleCheckIn_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new RadioCheckSchedulePage());
        }

        private async void RemoveCheckIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                // DisplayAlert yields true only for OK, so Cancel leaves the reminder untouched.
                if (await this.DisplayAlert("Remove Check-in Reminder", "Are you sure you want to delete this reminder", "OK", "Cancel"))
                    this.vm.DeleteCheckInReminder();
            }
            catch (Exception) 
            {
                throw;
            }
        }

        private void ReminderState_Toggled(object sender, ToggledEventArgs e)
        {
            // e.Value is the switch's new state, so each toggle maps straight onto enabling or
            // disabling.
            if (e.Value)
            {
                this.vm.EnableCheckInReminder();
            }
            else
            {
                this.vm.DisableCheckInReminder();
            }
        }
    }
}
