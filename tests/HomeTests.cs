// Jobs 7-10 and 24: profile, red and white smoke tutorial, home, menu pages, sleep and resume.
using MelveLia.Host;
using MelveLia.Models;
using MelveLia.Views;
using MelveLia.Views.Training;
using MelveLia.Views.Tutorials;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace MelveLia.Tests
{
    public sealed class HomeTests : PhoneTest
    {
        public HomeTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ProfileLoadsTheSignInEmailAndTheFirstSaveStoresItAndOpensTheTutorial()
        {
            var user = Someone("ann");
            // Only the monthly subscription is recorded here, whereas SignInToHome records both
            // plans. Start then runs the app on this test's own DataFolder.
            CrossInAppBilling.Current.RecordPurchase("melvelia.subscription");
            Start();
            Click(WaitForPage<InitialDisclaimer>(), "ACCEPT");
            People.SignIn(Server, WaitForPage<LoginPage>(), user, user + "@example.org");
            var profile = WaitForPage<UserProfilePage>();
            // The e-mail field is filled from the sign-in after the page appears, so the test
            // waits for it rather than reading it once.
            Assert.True(Phone.WaitFor(() => Phone.Find<Entry>(profile, "UserProfileEmail").Text == user + "@example.org"));

            // Only the e-mail is filled at this point, so SAVE must raise "Missing Information"
            // and leave the profile page in place.
            Click(profile, "SAVE");
            Assert.True(Phone.WaitFor(() => Phone.Alerts.Any(a => a.Title == "Missing Information")));
            Assert.Same(profile, Phone.CurrentPage);

            Phone.SetText(Phone.Find<Entry>(profile, "UserProfileName"), "Ann Lee");
            Phone.SetText(Phone.FindAll<Entry>(profile).First(e => e.Placeholder == "City"), "Tulsa");
            Phone.SetText(Phone.FindAll<Entry>(profile).First(e => e.Placeholder == "Rank"), "Sergeant");
            var state = Phone.Find<Picker>(profile, "pickState");
            var date = Phone.Find<DatePicker>(profile, "ServiceDate");
            Phone.Run(() => state.SelectedItem = "OK");
            Phone.Run(() => date.Date = new DateTime(2004, 6, 1));
            Click(profile, "SAVE");
            WaitForPage<RedWhiteTutorialPage>();
            Assert.Contains(Phone.Alerts, a => a.Title == "Profile Updated");
            var stored = Server.Store.Profiles.Values.Single(p => p.CognitoId == user);
            Assert.Equal(stored.Guid, App.UserGuid);
            Assert.Equal(("Ann Lee", user + "@example.org", "Tulsa", "Sergeant"), (stored.Name, stored.Email, stored.City, stored.Rank));
            // The date picked as 1 June 2004 is expected back as midnight UTC of that same day, so
            // the stored value keeps the calendar day and has kind Utc.
            Assert.Equal(("OK", new DateTime(2004, 6, 1, 0, 0, 0, DateTimeKind.Utc)), (stored.State, stored.ServiceDate));
            // The app records the completed profile as a flag in Application.Current.Properties.
            Assert.True(Phone.Run(() => (bool)Application.Current.Properties["ProfileCompleted"]));
            AssertNoErrors();
        }

        [Fact]
        public void ProfileOpenedLaterFromTheMenuLoadsTheSavedNameAndSavesInPlace()
        {
            var user = Someone("fay");
            People.SignInToHome(Server, user, user + "@example.org");
            // Choose returns the detail NavigationPage, and its RootPage is the profile page
            // opened from the menu.
            var profile = (UserProfilePage)Choose(MenuItemType.ProfileSettings, typeof(UserProfilePage)).RootPage;
            Assert.True(Phone.WaitFor(() => Phone.Find<Entry>(profile, "UserProfileName").Text == user));
            var city = Phone.FindAll<Entry>(profile).First(e => e.Placeholder == "City");
            Phone.SetText(city, "Reno");
            Click(profile, "SAVE");
            // SignInToHome already saved the profile once, so this save takes the count of
            // "Profile Updated" alerts from 1 to 2.
            Assert.True(Phone.WaitFor(() => Phone.Alerts.Count(a => a.Title == "Profile Updated") == 2));
            Assert.Equal("Reno", Server.Store.Profiles.Values.Single(p => p.CognitoId == user).City);
            Assert.Same(profile, Phone.CurrentPage);
            // A profile opened from the menu carries exactly one bottom navigation bar.
            Assert.NotNull(Phone.FindAll<BottomNavView>(profile).SingleOrDefault());

            // With the API pointed at a loopback port where nothing listens, the next save fails.
            App.ApiEndpointUrl = Unreachable() + "/dev/";
            Phone.SetText(city, "Elko");
            Click(profile, "SAVE");
            Assert.True(Phone.WaitFor(() => Phone.Alerts.Any(a => a.Title == "Profile Not Saved")));
            // The count stays at 2, so the failed save showed no success alert. AssertNoErrors
            // then checks that the failure reached the user as an alert and not through
            // Phone.Errors.
            Assert.Equal(2, Phone.Alerts.Count(a => a.Title == "Profile Updated"));
            AssertNoErrors();
        }

        [Fact]
        public void FinishingTheTutorialOpensHomeForLaterStartsAndFromAppTutorialsGoesBack()
        {
            var user = Someone("bea");
            People.SignInToHome(Server, user, user + "@example.org");
            Assert.IsType<MainPage>(Phone.Run(() => Application.Current.MainPage));
            Assert.True(Phone.Run(() => (bool)Application.Current.Properties["MelveLiaTutorial"]));

            // The tutorial flag is kept across Restart, so the app opens straight on home.
            // Phone.Shown must list none of the first-run pages.
            Phone.Restart();
            var home = WaitForPage<HomePage>();
            Assert.True(Phone.WaitFor(() => !((HomeViewModel)home.BindingContext).IsBusy));
            Assert.DoesNotContain(Phone.Shown, p => p is RedWhiteTutorialPage || p is UserProfilePage || p is LoginPage);

            // The flag is cleared here so the test can check that finishing the tutorial from App
            // Tutorials sets it again.
            Phone.Run(() => Application.Current.Properties.Remove("MelveLiaTutorial"));
            var tutorials = (AppTutorialsPage)Choose(MenuItemType.AppTutorials, typeof(AppTutorialsPage)).RootPage;
            Click(tutorials, "Red and white smoke tutorial");
            Click(WaitForPage<RedWhiteTutorialPage>(), "GOT IT");
            // Finishing returns to the same AppTutorialsPage instance and keeps MainPage as the
            // root, instead of starting home over.
            Assert.Same(tutorials, WaitForPage<AppTutorialsPage>());
            Assert.IsType<MainPage>(Phone.Run(() => Application.Current.MainPage));
            Assert.True(Phone.Run(() => (bool)Application.Current.Properties["MelveLiaTutorial"]));
            AssertNoErrors();
        }

        [Fact]
        public void HomeLoadsTheUserAndTheSquadRegistersThePushTokenAndPolls()
        {
            var mate = Someone("hank");
            var hank = new Mate(Server, mate, mate + "@example.org");
            var squad = hank.CreateSquad("Bravo", "Hank");
            var user = Someone("ann");
            // Hank invites Ann's e-mail, and Ann joins from her own Mate client before the app
            // signs in, so home already has a squad to load.
            hank.Invite(squad, user + "@example.org");
            var ann = new Mate(Server, user, user + "@example.org");
            ann.Join(squad, "Ann");

            var home = People.SignInToHome(Server, user, user + "@example.org");
            Assert.Equal(ann.Guid, App.UserGuid);
            Assert.Equal((squad, "Bravo"), (App.ActiveSquad.Guid, App.ActiveSquad.Name));
            Assert.Equal("Bravo", Phone.Run(() => home.Title));
            Assert.Empty(Phone.FindAll<ActivityIndicator>(home));
            // PhoneTest sets the push token to "host-device-token", and the default Android
            // platform is expected to register as type "android".
            Assert.True(Phone.WaitFor(() => Server.Store.Devices[ann.Guid].Token == "host-device-token" && Server.Store.Devices[ann.Guid].Type == "android"));
            Assert.True(App.IsSmokeTimerRunning);

            // Each message Hank posts should raise App.MessageId by one, to 1 and then 2, which
            // shows the running poll fetches new messages.
            hank.Say(squad, "Morning");
            Assert.True(Phone.WaitFor(() => App.MessageId == 1));
            hank.Say(squad, "Coffee?");
            Assert.True(Phone.WaitFor(() => App.MessageId == 2));
            AssertNoErrors();
        }

        [Fact]
        public void StartedFromAPushHomeOpensTheChatOrTheRadioCheckAndClearsTheType()
        {
            var user = Someone("cal");
            new Mate(Server, user, user + "@example.org").CreateSquad("Charlie", "Cal");
            People.SignInToHome(Server, user, user + "@example.org");

            // A push type of "smoke" opens the squad chat and "check_in" opens the radio check.
            // Either way the type is cleared once it has been handled.
            Phone.NotificationType = "smoke";
            Phone.Restart();
            WaitForPage<SquadChatPage>();
            Assert.Null(Phone.NotificationType);

            Phone.NotificationType = "check_in";
            Phone.Restart();
            WaitForPage<RadioCheckPage>();
            Assert.Null(Phone.NotificationType);
            AssertNoErrors();
        }

        [Fact]
        public void EachMenuItemOpensItsPageAndChoosingItAgainKeepsIt()
        {
            var user = Someone("eve");
            var home = People.SignInToHome(Server, user, user + "@example.org");
            var pages = new[]
            {
                typeof(UserProfilePage), typeof(SquadPage), typeof(InvitationsPage), typeof(ResponseTrainingPage),
                typeof(DisclaimerPage), typeof(AppTutorialsPage), typeof(HomePage)
            };
            // (i + 1) % 7 turns the array indexes 0 to 5 into menu values 1 to 6 and index 6 into
            // 0, so HomePage is chosen through menu value 0.
            var first = pages.Select((type, i) => Choose((MenuItemType)((i + 1) % 7), type)).ToList();
            // The second pass returns to each item after the others were chosen. It must get back
            // the same detail pages the first pass got.
            var again = pages.Select((type, i) => Choose((MenuItemType)((i + 1) % 7), type)).ToList();
            Assert.Equal(first, again);
            // The HomePage detail is the very page that sign-in ended on, so choosing Home does
            // not build a new one.
            Assert.Same(home, first[6].RootPage);
            AssertNoErrors();
        }

        [Fact]
        public void SleepStopsTheSmokePollAndResumeStartsItAgain()
        {
            var user = Someone("dee");
            var dee = new Mate(Server, user, user + "@example.org");
            var squad = dee.CreateSquad("Delta", "Dee");
            People.SignInToHome(Server, user, user + "@example.org");
            dee.Say(squad, "One");
            Assert.True(Phone.WaitFor(() => App.MessageId == 1));

            Phone.Sleep();
            // WaitFor returns false when its condition never holds within the timeout. Here that
            // proves the timer stays off for 300 ms after Sleep.
            Assert.False(Phone.WaitFor(() => App.IsSmokeTimerRunning, 300));
            dee.Say(squad, "Two");
            // While the app sleeps, the second message must not be fetched within 500 ms.
            Assert.False(Phone.WaitFor(() => App.MessageId == 2, 500));

            Phone.Resume();
            Assert.True(Phone.WaitFor(() => App.MessageId == 2));

            // Repeated sleep and resume must not leave extra polls running. With TimerScale 0.01
            // the five-second poll runs every 50 ms, which is 20 reads a second and under OnePoll
            // (25). Two surviving timers would double that, and zero reads would mean polling
            // stopped.
            for (var i = 0; i < 5; i++)
            {
                Phone.Sleep();
                Phone.Resume();
            }
            Assert.InRange(MessageReadsPerSecond(), 1, OnePoll);
            AssertNoErrors();
        }

        /// <summary>
        /// The name gets a hyphen and the first 8 hex digits of a new Guid, for example "ann-"
        /// followed by eight characters.
        /// </summary>
        private static string Someone(string name) => name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        // Picks the menu item as a tap would and returns the detail it shows once its root page is the expected one.
        private static NavigationPage Choose(MenuItemType item, Type page)
        {
            // In this helper the menu list is found under App.RootPage.Master.
            var main = Phone.Run(() => App.RootPage);
            var menu = Phone.Find<ListView>(main.Master, "MelveLiaMenu");
            // Setting SelectedItem on the menu list stands in for the tap that picks the item.
            Phone.Run(() => menu.SelectedItem = menu.ItemsSource.Cast<MenuItemModel>().First(m => m.Id == item));
            // The detail changes asynchronously, so the helper waits for its root page type. On
            // failure it reports the item and the detail that was shown.
            Assert.True(Phone.WaitFor(() => ((NavigationPage)main.Detail).RootPage.GetType() == page), $"{item}: {main.Detail}");
            Assert.IsType(page, Phone.CurrentPage);
            return Phone.Run(() => (NavigationPage)main.Detail);
        }
    }
}
