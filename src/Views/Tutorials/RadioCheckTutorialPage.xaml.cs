/*
 * Code-behind for a XAML page compiled at build time, whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.Tutorials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RadioCheckTutorialPage : ContentPage {
        public RadioCheckTutorialPage() {
            InitializeComponent();
        }
    }
}
