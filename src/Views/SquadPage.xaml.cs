/*
 * Shows a squad screen backed by one SquadViewModel, which is both the XAML binding context and
 * the target of every button handler. Each time the page appears, squads are reloaded; buttons
 * push the create and invite pages, confirm before leaving, or update the nickname.
 */
using MelveLia.CustomControls;
using MelveLia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MelveLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SquadPage : ContentPage
	{
		SquadViewModel vm;

		public SquadPage ()
		{
			InitializeComponent ();
			Title = "SQUAD";
			// Assigning the same instance to both keeps the bound controls and the handlers
			// working on shared state.
			BindingContext = vm = new SquadViewModel ();
			NavigationPage.SetBackButtonTitle (this, "Back");
		}

		private void BtnCreateSquad_Clicked (object sender, System.EventArgs e)
		{
			Navigation.PushAsync (new CreateSquadPage ());
		}

        protected override void OnAppearing ()
        {
            base.OnAppearing ();
			NavigationPage.SetHasBackButton (this, true);
			// Runs on every appearance, so returning from a pushed page such as CreateSquadPage
			// refreshes the list.
			vm.LoadSquadsCommand.Execute (null);
		}

        private void BtnInviteMembers_Clicked (object sender, System.EventArgs e)
        {
			// Passes whatever squad the view model currently holds.
			Navigation.PushAsync (new InviteSquadMemberPage (vm.Squad));
		}

        private async void BtnLeaveSquad_Clicked (object sender, System.EventArgs e)
        {
            bool userConfirmed = await DisplayAlert("Leave Squad", "Are you sure you want to leave this squad?", "Yes, leave squad", "Cancel");
            if (userConfirmed)
			{
				vm.DeleteSquadCommand.Execute(vm.Squad);
            }
        }

        async void UpdateNickname_Clicked (object sender, System.EventArgs e)
        {
			try
			{
                if (Nickname.Text != "")
                {
                    await vm.UpdateNickname(Nickname.Text);
                }
                else
                {
					await DisplayAlert("Nickname Required", "Your nickname cannot be empty", "OK");
                }
			}
			catch (System.Exception ex)
			{
				// Failures are only written to the console; the user sees no alert.
				System.Console.WriteLine(ex.Message);
			}

        }
    }
}
