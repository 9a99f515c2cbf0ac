/*
 * Builds a fixed list of menu destinations, shows it in the MelveLiaMenu list with Home
 * preselected, and passes each selected entry's numeric id to the root MainPage for navigation.
 * Any exception during setup is only written to the console.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelveLia.Models;

namespace MelveLia.Views
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        List<MenuItemModel> menuItems;
        /// <summary>
        /// Looked up on each access; it is null if the app's main page is not a MainPage.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public MenuPage()
        {
            // Must run first so that MelveLiaMenu exists before it is used below.
            InitializeComponent();

            try {
                menuItems = new List<MenuItemModel>
                {
                    new MenuItemModel { Id = MenuItemType.Home, Title="Home" },
                    new MenuItemModel { Id = MenuItemType.ProfileSettings, Title="Profile" },
                    new MenuItemModel { Id = MenuItemType.SquadList, Title="Squad" },
                    new MenuItemModel { Id = MenuItemType.InvitationList, Title="Invitations" },
                    new MenuItemModel { Id = MenuItemType.ResponseTrainingPage, Title="Response Training" },
                    new MenuItemModel { Id = MenuItemType.DisclaimerPage, Title="Disclaimer" },
                    new MenuItemModel { Id = MenuItemType.AppTutorials, Title="App Tutorials" },
                    new MenuItemModel { Id = MenuItemType.Logout, Title="Logout" },
                };

                MelveLiaMenu.ItemsSource=menuItems;
                // This is set before the handler is attached, so preselecting Home does not
                // navigate.
                MelveLiaMenu.SelectedItem = menuItems[0];
                MelveLiaMenu.ItemSelected += async (sender, e) => {
                    // A null selection, such as a cleared one, is ignored.
                    if(e.SelectedItem == null) {
                        return;
                    }
                    // The enum value is cast to its underlying int before it is handed to
                    // NavigateFromMenu.
                    var id = (int)((MenuItemModel)e.SelectedItem).Id;
                    await RootPage.NavigateFromMenu(id);
                };
            } catch(Exception e) {
                Console.WriteLine(e.Message);
            }
        }
    }
}
