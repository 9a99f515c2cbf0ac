/*
 * Shows squad invitations and lets the user accept or decline each one, with an
 * InvitationViewModel as both binding context and worker. Invitations reload whenever the page
 * appears, and the button handlers pass the invitation id from the button's CommandParameter to
 * the view model.
 */
using System;
using MelveLia.Models;
using MelveLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvitationsPage : ContentPage
    {
        private readonly InvitationViewModel vm;

        public InvitationsPage()
        {
            InitializeComponent();
            BindingContext = vm = new InvitationViewModel();
            NavigationPage.SetBackButtonTitle(this, "Back");
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning to the page refreshes the list.
            vm.LoadInvitationsCommand.Execute(null);
        }

        private async void BtnAcceptInvite_Clicked(object sender, EventArgs e)
        {
            // Looks up the nickname entry by name in the button's parent StackLayout, so each
            // row's button reads its own row's entry.
            var nickNameEntry = (((Button)sender).Parent as StackLayout).FindByName("UserNickname") as CustomControls.CustEntry;
            // Text made only of spaces still passes this check.
            if (nickNameEntry.Text == null || nickNameEntry.Text == "")
            {
                await DisplayAlert("Missing Nickname", "Please provide your nickname for the squad.", "OK");
                return;
            }
            string guid = ((Button)sender).CommandParameter.ToString();
            await vm.AcceptInvitation(guid, nickNameEntry.Text);
        }

        private async void BtnDeclineInvite_Clicked(object sender, EventArgs e)
        {
            // Confirm intentions
            bool confirmDecline = await DisplayAlert("Decline Invitation?",
                                                     "Are you sure you want to decline this invitation?",
                                                     "Yes",
                                                     "No");

            // Choosing No leaves the invitation untouched.
            if (!confirmDecline)
            {
                return;
            }
            string guid = ((Button)sender).CommandParameter.ToString();
            await vm.DeclineInvitation(guid);
        }
    }
}
