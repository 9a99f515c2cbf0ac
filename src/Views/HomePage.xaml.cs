/*
 * Home screen page that binds a HomeViewModel, waits for shared app info to load, shows the active
 * squad's name as its title, and opens a page for any pending push notification. Once a pending
 * "smoke" or "check_in" type is routed, it is cleared, and buttons push the other pages.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelveLia.ViewModels;
using MelveLia.Effects;

namespace MelveLia.Views
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Shared by the constructor and Init so Init can toggle IsBusy on the bound model.
        /// </summary>
        HomeViewModel vm;
        public HomePage()
        {
            InitializeComponent();

            BindingContext = vm = new HomeViewModel();

            NavigationPage.SetBackButtonTitle(this, "Back");

            // Init is not awaited, so the constructor returns once Init reaches its first await;
            // IsBusy stays true until loading and any routing finish.
            Init();
            InitLongPressEffect();
        }

        private async Task Init()
        {
            vm.IsBusy = true;

            // Title reads App.ActiveSquad, so this load must come first.
            await App.VerifyInfoLoad();

            Title = App.ActiveSquad.Name;

            var notificationType = DependencyService.Get<Interfaces.IPushNotification>().GetNotificationType();
            // Types other than these two fall through to default, are not cleared and stay
            // pending.
            if (notificationType != null)
            {
                switch (notificationType)
                {
                    case "smoke":
                        await Navigation.PushAsync(new SquadChatPage());
                        DependencyService.Get<Interfaces.IPushNotification>().ClearNotificationType();
                        break;
                    case "check_in":
                        await Navigation.PushAsync(new RadioCheckPage());
                        DependencyService.Get<Interfaces.IPushNotification>().ClearNotificationType();
                        break;
                    default:
                        break;
                }
            }

            vm.IsBusy = false;
        }

        private void InitLongPressEffect()
        {
            try
            {
                // The Count check keeps a repeat call from adding a second effect to the same
                // image.
                if (ImgPopWhite.Effects.Count == 0)
                {
                    var longPressEffect = new LongPressEffect();
                    ImgPopWhite.Effects.Add(longPressEffect);
                }
                if (ImgPopRed.Effects.Count == 0)
                {
                    var longPressEffect = new LongPressEffect();
                    ImgPopRed.Effects.Add(longPressEffect);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        async void BtnSquadChat_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SquadChatPage());
        }

        async void BtnRadioCheck_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RadioCheckPage());
        }

        async void BtnFunctionCheck_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new FunctionCheckPage());
        }

        async void BtnSupport_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SupportPage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-reads the squad name each time the page shows, so the title follows
            // App.ActiveSquad after returning from pushed pages.
            Title = App.ActiveSquad.Name;
        }
    }
}
