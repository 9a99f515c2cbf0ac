/*
 * Opens the white or red smoke send popup from a bound command and does not stack a second copy of
 * a page that is already open. A red request also starts App.StartEscalationTimer just before its
 * page is pushed, and any other parameter does nothing.
 */
using MelveLia.Views;
using MelveLia.Views.SmokeViews;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
namespace MelveLia.ViewModels
{
    public class SmokeViewModel : BaseViewModel
    {
        public ICommand ShowAlertCommand { get; private set; }

        private MainPage RootPage => Application.Current.MainPage as MainPage;
        public SmokeViewModel()
        {
            try
            {
                // The command parameter must be exactly "White" or "Red", capital letter included,
                // because the switch ignores anything else.
                ShowAlertCommand = new Command<string>(async (string popType) => await ShowAlertExec(popType));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }         
        }

        private async Task ShowAlertExec(string popType)
        {
            var currentPopupStack = PopupNavigation.Instance.PopupStack;
            switch (popType)
            {
                case "White":
                    // Scans the current popup stack and returns if a white send page is already
                    // open, so repeated taps do not stack copies.
                    for (int i = 0; i < currentPopupStack.Count; i++)
                    {
                        if (currentPopupStack[i] is WhiteSmokeSendPage)
                        {
                           return;
                        }
                    }
                    await PopupNavigation.Instance.PushAsync(new WhiteSmokeSendPage(), true);
                    break;
                case "Red":
                    // Applies the same duplicate check to the red send page.
                    for (int i = 0; i < currentPopupStack.Count; i++)
                    {
                        if (currentPopupStack[i] is RedSmokeSendPage)
                        {
                            return;
                        }
                    }
                    // The escalation timer starts only when a new red page is about to be pushed,
                    // not when one is already showing.
                    App.StartEscalationTimer();
                    await PopupNavigation.Instance.PushAsync(new RedSmokeSendPage(), true);
                    break;
                default:
                    break;
            }
        }
    }
}
