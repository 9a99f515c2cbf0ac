/*
 * Profile screen that loads the user's profile through its view model each time it appears and
 * saves it when the save button is clicked. A persisted "ProfileCompleted" flag, read once in the
 * constructor, decides whether navigation is shown and whether the first save swaps the app's root
 * page, going to the tutorial or to the main page depending on the "MelveLiaTutorial" flag.
 */
using MelveLia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfilePage : ContentPage
    {
        UserProfileViewModel vm;
        /// <summary>
        /// Read only at construction and never updated here, so OnAppearing uses the value from
        /// when this page instance was created.
        /// </summary>
        bool profileCompleted = false;
        public UserProfilePage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
            Title = "YOUR PROFILE";
            BindingContext = vm = new UserProfileViewModel();

            if (Application.Current.Properties.ContainsKey("ProfileCompleted"))
            {
                profileCompleted = (bool)Application.Current.Properties["ProfileCompleted"];                
            }            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            NavigationPage.SetHasBackButton(this, true);

            // Runs on every appearance, so returning to this page refreshes the fields from the
            // view model.
            vm.LoadUserProfileCommand.Execute(null);

            if(profileCompleted)
            {
                vm.ShowNav = true;
            }                                    
        }

        private async void SaveProfile_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(UserProfileName.Text) || string.IsNullOrEmpty(UserProfileEmail.Text))
                {
                    await DisplayAlert("Missing Information", "Please provide a name and email address.", "OK");
                    return;
                }

                await vm.SaveProfile();

                await DisplayAlert("Profile Updated", "Your profile has been updated", "OK");

                // Only a save while the flag was false at construction reaches this branch; later
                // saves just show the confirmation.
                if (!profileCompleted)
                {
                    Application.Current.Properties.Add("ProfileCompleted", true);
                    await Application.Current.SavePropertiesAsync();

                    bool pageShown = false;
                    if (Application.Current.Properties.ContainsKey("MelveLiaTutorial"))
                    {
                        pageShown = (bool)Application.Current.Properties["MelveLiaTutorial"];
                    }

                    // A missing "MelveLiaTutorial" key counts as not shown, so new users see the
                    // tutorial first.
                    if (!pageShown)
                    {                        
                        Application.Current.MainPage = new Tutorials.RedWhiteTutorialPage();                        
                    } 
                    else
                    {
                        Application.Current.MainPage = new MainPage();
                    }
                }
            } 
            catch (Exception ex)
            {
                // Failures from the view model save or the property writes both end here with the
                // same network message.
                System.Console.WriteLine(ex.Message);
                await DisplayAlert("Profile Not Saved", "Your profile could not be saved. Please verify you have a network connection and try again.", "OK");
            }            
        }

        private void StateArrowTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The arrow tap hands focus to the picker.
            pickState.Focus();
        }

        private void ServiceDateArrowTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ServiceDate.Focus();
        }
    }
}
