/*
 * Shows a page for entering squad emails; its handlers share one view model, which is also the
 * binding context, and sending pops the page before saving the squad's members.
 */
using MelveLia.CustomControls;
using MelveLia.Models;
using MelveLia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InviteSquadMemberPage : ContentPage
    {
        public SquadViewModel vm;
        public SquadModel Squad { get; set; }

        public InviteSquadMemberPage(SquadModel squad)
        {
            InitializeComponent();

            BindingContext = vm = new SquadViewModel();
            this.Squad = squad;
            vm.InitObjSquadEmails();
        }

        private async void BtnSendInvite_Clicked(object sender, EventArgs e)
        {
            // Popping first means the save runs after the page has left the navigation stack.
            await Navigation.PopAsync(true);
            await vm.SaveSquadMembers(this.Squad);
        }

        private void BtnAddEmail_Clicked(object sender, EventArgs e)
        {
            // Each click adds one empty entry to the list of email fields.
            vm.ObjSquadEmails.Add(new CustEntry());
        }
    }
}
