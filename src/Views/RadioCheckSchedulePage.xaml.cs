/*
 * Lets the user pick a weekday and time for a weekly radio check-in reminder and save it. The
 * constructor binds a new RadioCheckViewModel and fills the day picker. Tapping a row toggles
 * focus on its picker, and each focus change turns that row's arrow. Saving stores the reminder in
 * the view model, schedules a local notification and then leaves the page.
 */
using MelveLia.Interfaces;
using MelveLia.Models;
using MelveLia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioCheckSchedulePage : ContentPage
    {
        RadioCheckViewModel vm;
        INotificationManager notificationManager;
        public RadioCheckSchedulePage()
        {
            InitializeComponent();

            // The view model is both the BindingContext and the field, so XAML bindings and this
            // code-behind share one state.
            BindingContext = vm = new RadioCheckViewModel();
            NavigationPage.SetBackButtonTitle(this, "Back");
            Title = "RADIO CHECK";

            Init();
        }

        void Init()
        {
            vm.DaysOfWeek.AddRange(new string[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" });
            ReminderDay.ItemsSource = vm.DaysOfWeek;
            // Preselecting Friday gives the save handler a selected day even if the user never
            // opens the picker.
            ReminderDay.SelectedItem = "Friday"; 
        }

        void ReminderDayTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            if (ReminderDay.IsFocused)
            {
                ReminderDay.Unfocus();
            }
            else
            {
                ReminderDay.Focus();
            }
        }

        void ReminderTimeTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            if (ReminderTime.IsFocused)
            {
                ReminderTime.Unfocus();
            }
            else
            {
                ReminderTime.Focus();
            }
        }

        void ReminderTime_Focused(object sender, FocusEventArgs e)
        {
            // Turns the arrow to 180 degrees over 250 ms, and Unfocused turns it back to 0, so the
            // arrow follows the picker's open state.
            ReminderTimeArrow.RotateXTo(180, 250);
        }

        void ReminderTime_Unfocused(object sender, FocusEventArgs e)
        {
            ReminderTimeArrow.RotateXTo(0, 250);
        }

        void ReminderDay_Focused(object sender, FocusEventArgs e)
        {
            ReminderDayArrow.RotateXTo(180, 250);
        }

        void ReminderDay_Unfocused(object sender, FocusEventArgs e)
        {
            ReminderDayArrow.RotateXTo(0, 250);
        }

        void SaveRadioCheckReminder_Clicked(object sender, System.EventArgs e)
        {
            vm.Reminder = new ReminderModel()
            {
                ReminderDay = ReminderDay.SelectedItem.ToString(),
                ReminderTime = ReminderTime.Time,
                Active = true
            };

            // The reminder is stored first, then the notification is scheduled, then the page is
            // popped.
            vm.SetCheckInReminder();
            GenerateLocalNotification();
            Navigation.PopAsync();
        }

        void GenerateLocalNotification()
        {
            notificationManager = DependencyService.Get<INotificationManager>();
            try
            {
                string title = "Radio Check";
                string message = "Time for your weekly check-in";

                notificationManager.ScheduleNotifications(title, message);
            }
            catch (Exception e)
            {
                // Exceptions are only written to the console, so a failed schedule still lets the
                // save handler pop the page.
                Console.WriteLine(e.Message);
            }
        }
    }
}
