/*
 * A Xamarin.Forms list cell whose layout is defined in its paired XAML and compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views.Messages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncomingMessageViewCell : ViewCell
    {
        public IncomingMessageViewCell()
        {
            // Loads the views declared in the XAML into this cell.
            InitializeComponent();
        }
    }
}
