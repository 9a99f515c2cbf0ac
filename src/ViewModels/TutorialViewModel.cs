using MelveLia.Views;
using MelveLia.Views.Tutorials;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelveLia.ViewModels
{
    /// <summary>
    /// Finishing the red and white smoke tutorial stores MelveLiaTutorial, then opens home when the
    /// tutorial is the app's root page, or goes back when App Tutorials opened it.
    /// </summary>
    public class TutorialViewModel : BaseViewModel
    {
        public ICommand CompleteTutorialCommand { get; private set; }

        public TutorialViewModel()
        {
            CompleteTutorialCommand = new Command(async () => await CompleteTutorial());
        }

        private async Task CompleteTutorial()
        {
            Application app = Application.Current;

            if (app.Properties.ContainsKey("MelveLiaTutorial"))
            {
                app.Properties["MelveLiaTutorial"] = true;
            }
            else
            {
                app.Properties.Add("MelveLiaTutorial", true);
            }

            await app.SavePropertiesAsync();

            if (app.MainPage is RedWhiteTutorialPage)
            {
                app.MainPage = new MainPage();
            }
            else
            {
                await App.RootPage.Detail.Navigation.PopAsync();
            }
        }
    }
}
