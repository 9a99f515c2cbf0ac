/*
 * Code-behind for a disclaimer list page that binds to its own view model and forwards list taps
 * to it so the tapped entry expands or collapses.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelveLia.ViewModels;
using MelveLia.Models;

namespace MelveLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DisclaimerPage : ContentPage
	{
		DisclaimerViewModel vm;

		public DisclaimerPage()
		{
			InitializeComponent();
			// Keeping this instance in vm lets the tap handler reach the same object the page
			// binds to.
			BindingContext = vm = new DisclaimerViewModel();
			NavigationPage.SetBackButtonTitle(this, "Back");
		}

		private void LvDisclaimers_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The "as" cast yields null when the tapped item is not a DisclaimerModel, and that
			// null is passed on unchanged.
			var selectedDisclaimer = e.Item as DisclaimerModel;

			vm.ExpandOrCollapseSelectedDisclaimer(selectedDisclaimer);
		}
	}
}
