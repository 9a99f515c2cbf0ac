/*
 * Shows a fixed error message on a Xamarin.Forms page, chosen once at construction from the type
 * string the caller passes in.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ErrorPage : ContentPage
	{
		private readonly string type = "";
		public ErrorPage (string type)
		{
			// This must run before ShowError, because it creates the ErrorText label that
			// ShowError writes to.
			InitializeComponent ();

            this.type = type;

            ShowError();
        }

        private void ShowError()
        {
            switch(type)
            {
                case "Login":
                    ErrorText.Text = "There was an issue logging in to MelveLia. Please restart the app and try again.";
                    break;
                case "Subscription":
                    ErrorText.Text = "Use of this app requires a subscription. Please restart the app and try again.";
                    break;
                // Any other type, including null, leaves the label blank.
                default:
                    ErrorText.Text = "";
                    break;
            }
        }
	}
}
