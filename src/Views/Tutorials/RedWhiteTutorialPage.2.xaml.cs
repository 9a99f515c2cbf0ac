using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.Tutorials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedWhiteTutorialPage : ContentPage
    {
        /// <summary>
        /// Code-behind only loads XAML; button handling must be wired in markup.
        /// </summary>
        public RedWhiteTutorialPage()
        {
            // Must run first; it builds the XAML-declared controls before use.
            InitializeComponent();
        }
    }
}
