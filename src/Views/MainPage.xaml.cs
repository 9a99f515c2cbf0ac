/*
 * Serves as the master-detail shell whose menu calls NavigateFromMenu with a MenuItemType id.
 * Detail pages are created the first time they are chosen and cached in MenuPages by id, so
 * returning to an item shows the same NavigationPage with its stack intact. Detail is swapped only
 * while App.IsUserLoggedIn is true. Logout clears that flag, the web view cookies and some stored
 * properties, then calls App.AppInit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using MelveLia.Models;
using MelveLia.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [DesignTimeVisible(false)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Each id maps to one NavigationPage, built once and reused for the life of this MainPage.
        /// </summary>
        Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        public MainPage()
        {
            InitializeComponent();
            // Popover makes the menu overlay the detail rather than sit beside it.
            MasterBehavior = MasterBehavior.Popover;

            // Home's key holds the HomePage from the XAML, so Home is not rebuilt from the menu.
            MenuPages.Add((int)MenuItemType.Home, (NavigationPage)Detail);
        }

        /// <summary>
        /// Opens the shell with a given page as the detail.
        /// </summary>
        public MainPage(Page detailPage)
        {
            InitializeComponent();
            MasterBehavior = MasterBehavior.Popover;

            // Home's key takes the XAML home page before Detail is replaced, so choosing Home from
            // the menu brings that page back rather than detailPage.
            MenuPages.Add((int)MenuItemType.Home, (NavigationPage)Detail);

            Detail = new NavigationPage(detailPage);
        }

        public async Task NavigateFromMenu(int id)
        {
            try
            {
                // An id with no case adds no entry, so the MenuPages[id] lookup below throws and
                // is logged. Logout adds no entry either, but it clears IsUserLoggedIn before its
                // first await, so the lookup is skipped.
                if (!MenuPages.ContainsKey(id))
                {
                    switch (id)
                    {
                        case (int)MenuItemType.Home:
                            MenuPages.Add(id, new NavigationPage(new HomePage()));
                            break;
                        case (int)MenuItemType.ProfileSettings:
                            MenuPages.Add(id, new NavigationPage(new UserProfilePage()));
                            break;
                        case (int)MenuItemType.SquadList:
                            MenuPages.Add(id, new NavigationPage(new SquadPage()));
                            break;
                        case (int)MenuItemType.InvitationList:
                            MenuPages.Add(id, new NavigationPage(new InvitationsPage()));
                            break;
                        case (int)MenuItemType.ResponseTrainingPage:
                            MenuPages.Add(id, new NavigationPage(new Training.ResponseTrainingPage()));
                            break;
                        case (int)MenuItemType.DisclaimerPage:
                            MenuPages.Add(id, new NavigationPage(new DisclaimerPage()));
                            break;
                        case (int)MenuItemType.AppTutorials:
                            MenuPages.Add(id, new NavigationPage(new AppTutorialsPage()));
                            break;
                        case (int)MenuItemType.Logout:
                            Logout();
                            break;
                    }
                }

                if (App.IsUserLoggedIn)
                {
                    var newPage = MenuPages[id];

                    // Choosing the page already shown changes nothing and leaves the menu open.
                    if (newPage != null && Detail != newPage)
                    {
                        // CurrentPage is the top of the stack, so Home gets BackgroundPrimary only
                        // while HomePage is on top; any other page gets AccentSecondary. A missing
                        // resource key throws into the catch.
                        if (newPage.CurrentPage is HomePage)
                        {
                            newPage.BarBackgroundColor = (Color)Application.Current.Resources["BackgroundPrimary"];
                        }
                        else
                        {
                            newPage.BarBackgroundColor = (Color)Application.Current.Resources["AccentSecondary"];
                        }

                        Detail = newPage;

                        // On Android the menu closes 100 ms after the swap; other platforms close
                        // it at once.
                        if (Device.RuntimePlatform == Device.Android)
                            await Task.Delay(100);

                        IsPresented = false;
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Because this is async void, NavigateFromMenu does not wait for it, and its failures are
        /// only logged. The login flag is cleared first, then the cookies and the Cognito session,
        /// then the stored properties.
        /// </summary>
        async void Logout()
        {
            try
            {
                App.IsUserLoggedIn = false;

                Xamarin.Forms.DependencyService.Get<Interfaces.IClearWebViewCookies>().ClearAllWebViewCookies();
                await CognitoHelperUtil.Logout();

                Application.Current.Properties.Remove("TokenExpiration");
                Application.Current.Properties.Remove("UserGuid");
                Application.Current.Properties.Remove("SquadGuid");
                Application.Current.Properties.Remove("SquadName");
                await Application.Current.SavePropertiesAsync();

                App.UserGuid = "";
                App.ActiveSquad = new SquadModel();
                // AppInit runs only after the user and squad state has been reset.
                App.AppInit();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Replaces the shell with a fresh MainPage, dropping every cached menu page.
        /// </summary>
        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new MainPage();
        }
    }
}
