/*
 * Page for creating a squad. The constructor makes a SquadViewModel the binding context and
 * prepares its email entries. The add button appends blank entries, and confirm requires a
 * nickname before saving the squad name and nickname and closing the page.
 */
using MelveLia.CustomControls;
using MelveLia.ViewModels;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateSquadPage : ContentPage
    {
        SquadViewModel vm;
        public CreateSquadPage()
        {
            InitializeComponent();
            Title = "CREATE SQUAD";
            // The field and the BindingContext hold the same instance, so the handlers act on the
            // model the XAML binds to.
            BindingContext = vm = new SquadViewModel();

            NavigationPage.SetBackButtonTitle(this, "Back");
            vm.InitObjSquadEmails();
        }

        private async void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            // A null or empty nickname only shows an alert, and the page stays open.
            if (nickname.Text == null || nickname.Text == "")
            {
                await DisplayAlert("Nickname Required", "Please provide a nickname to use in your squad", "OK");
            }
            else
            {
                var validEmails = new ObservableCollection<string>();
                if (vm.ObjSquadEmails.Count > 0)
                {
                    foreach (CustEntry obj in vm.ObjSquadEmails)
                    {
                        // Blank entries are skipped. For example, entries holding "a@x", "" and
                        // null yield one item.
                        if (obj.Text != "" && obj.Text != null)
                        {
                            validEmails.Add(obj.Text);
                        }
                    }
                }
                // The save is awaited before PopAsync, so the page closes only after the save
                // completes.
                await vm.SaveSquad(squadName.Text,nickname.Text);
                await Navigation.PopAsync();
            }
        }

        private void btnAddEmail_Clicked(object sender, EventArgs e)
        {
            // Each click adds one empty entry to the view model's collection.
            vm.ObjSquadEmails.Add(new CustEntry() );
        }
    }
}
