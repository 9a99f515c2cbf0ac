/*
 * A Xamarin.Forms page whose content comes entirely from its build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaceholderPage : ContentPage
    {
        public PlaceholderPage()
        {
            // Builds the XAML layout, so it must run before any named elements are used.
            InitializeComponent();
        }
    }
}
