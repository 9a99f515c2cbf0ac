/*
 * Code-behind for a popup page that loads its compiled XAML layout when constructed and, when its
 * close handler runs, pops the topmost popup off the shared popup stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FunctionCheckPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public FunctionCheckPopupView()
        {
            InitializeComponent();
        }        

        private void FunctionInfoClose_Clicked(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }
    }
}
