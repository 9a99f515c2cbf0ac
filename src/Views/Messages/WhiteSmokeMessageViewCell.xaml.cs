/*
 * A Xamarin.Forms list cell whose layout comes entirely from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.Messages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhiteSmokeMessageViewCell : ViewCell
    {
        public WhiteSmokeMessageViewCell()
        {
            // Builds the XAML-declared content; without this call the cell would show nothing.
            InitializeComponent();
        }
    }
}
