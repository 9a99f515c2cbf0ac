/*
 * Code-behind for a XAML page whose constructor builds its view from compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.Tutorials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FunctionCheckInfoPage : ContentPage
    {
        public FunctionCheckInfoPage()
        {
            // Builds the markup's view tree; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
