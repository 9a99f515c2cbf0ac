// Jobs 11-15: white and red smoke, smoke alerts from squad mates, escalation, squad chat.
using System.Globalization;
using MelveLia.Host;
using MelveLia.Server;
using MelveLia.Views;
using MelveLia.Views.Messages;
using MelveLia.Views.SmokeViews;
using MelveLia.Views.Training;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace MelveLia.Tests
{
    /// <summary>
    /// Tests the home page's white and red smoke buttons, alerts raised by a squad mate's posts,
    /// the red escalation and the squad chat, all against the test server's message store. Home
    /// builds a fresh squad through the back end with a mate and the phone user, can post something
    /// first, then signs the phone in to the home page; the mate and squad fields it sets are used
    /// by the helpers afterwards. The per-instance id suffix keeps each test's users and squad
    /// apart on the shared server. Helpers read the server store under its Gate lock, shift the
    /// server clock with Old, and switch the phone's time zone or culture for the length of one
    /// test.
    /// </summary>
    public sealed class SmokeTests : PhoneTest
    {
        /// <summary>
        /// The first eight hex digits of a new GUID, appended to every user name so this instance's
        /// users and squad do not clash with others on the shared server.
        /// </summary>
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// The back-end client of the squad's creator; Home sets it, and the tests post through it.
        /// </summary>
        private Mate mate;
        /// <summary>
        /// The squad GUID that Home creates; Messages and Removed look it up in the server store.
        /// </summary>
        private string squad;

        public SmokeTests(ServerFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// The page on top of the detail navigation stack, read on the UI thread.
        /// </summary>
        private static Page Detail => Phone.Run(() => App.RootPage.Detail.Navigation.NavigationStack.Last());

        /// <summary>
        /// How many popups are open, read on the UI thread.
        /// </summary>
        private static int Popups => Phone.Run(() => PopupNavigation.Instance.PopupStack.Count);

        // Hank makes the squad and Ann joins it through the back end; then Ann signs in on the phone.
        private HomePage Home(Action before = null)
        {
            mate = new Mate(Server, "hank" + id, "hank" + id + "@example.org");
            // Creates the squad, invites the phone user's e-mail and has that user join under the
            // nickname Ann, all on the back end, so the phone signs in already a member.
            squad = mate.CreateSquad("Bravo", "Hank");
            mate.Invite(squad, "ann" + id + "@example.org");
            new Mate(Server, "ann" + id, "ann" + id + "@example.org").Join(squad, "Ann");
            // Runs before sign-in, so anything posted here is already on the server when the app
            // first polls.
            before?.Invoke();
            return People.SignInToHome(Server, "ann" + id, "ann" + id + "@example.org");
        }

        private List<ChatMessage> Messages()
        {
            lock (Server.Store.Gate)
            {
                // Copies the squad's messages under the lock, so the caller can count and read
                // them after the lock is released.
                return Server.Store.Messages[squad].ToList();
            }
        }

        // Posts made while this runs are stamped six minutes ago.
        private void Old(Action post)
        {
            // The offset is put back in finally, so a failing post cannot leave later posts
            // stamped in the past.
            Server.Store.ClockOffset = TimeSpan.FromMinutes(-6);
            try
            {
                post();
            }
            finally
            {
                Server.Store.ClockOffset = TimeSpan.Zero;
            }
        }

        private T Hold<T>(HomePage home, string grenade, int messages) where T : Page
        {
            // Holds the named button on the home page, waits for the popup of type T, then polls
            // until the server holds exactly the given number of messages; a second hold, for
            // example, expects 2.
            Phone.Hold(Phone.Find<ImageButton>(home, grenade));
            var popup = WaitForPage<T>();
            Assert.True(Phone.WaitFor(() => Messages().Count == messages));
            return popup;
        }

        private static void Shows<T>() where T : Page =>
            Assert.True(Phone.WaitFor(() => Detail is T && Popups == 0), $"expected {typeof(T).Name}, shown: {Detail.GetType().Name}, popups: {Popups}");

        /// <summary>
        /// Pops the top detail page on the UI thread.
        /// </summary>
        private static void Back() => Phone.Run(() => App.RootPage.Detail.Navigation.PopAsync());

        /// <summary>
        /// Clicks the popup's close button.
        /// </summary>
        private static void Close(Page popup) => Phone.Click(Phone.Find<ImageButton>(popup, "CloseSmokeSignal"));

        /// <summary>
        /// True once any alert with this title has been shown.
        /// </summary>
        private static bool Alerted(string title) => Phone.Alerts.Any(a => a.Title == title);

        // Runs the test with the phone five and a half hours east of UTC, so local times differ from UTC.
        private static void InIndia(Action test)
        {
            // On Unix the runtime reads the TZ variable for the local zone, and ClearCachedData
            // makes TimeZoneInfo.Local read it again.
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            TimeZoneInfo.ClearCachedData();
            try
            {
                // Fails fast if the zone change did not take effect, since the date checks would
                // otherwise pass without proving anything.
                Assert.NotEqual(TimeSpan.Zero, TimeZoneInfo.Local.BaseUtcOffset);
                test();
            }
            finally
            {
                // Resets the variable and the cache in finally, so later tests get the usual zone
                // even if this one fails.
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }
        }

        // Runs the test with the phone set to German, which writes decimals with a comma.
        private static void InGermany(Action test)
        {
            // Sets the default culture for threads that have not set their own, which covers code
            // that formats numbers without passing a culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Fails fast if the culture change did not take effect; with it, 0.5 is written
                // "0,5".
                Assert.Equal("0,5", 0.5.ToString());
                test();
            }
            finally
            {
                // A null default culture restores the usual culture in later tests.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        // Ann is taken off the squad on the back end, which then refuses her posts.
        private void Removed()
        {
            lock (Server.Store.Gate)
            {
                // Removing the member under the Gate lock makes the server refuse the phone user's
                // next post.
                Server.Store.Squads[squad].Members.RemoveAll(m => m.Nickname == "Ann");
            }
        }

        /// <summary>
        /// How many open popups are of type T, read on the UI thread.
        /// </summary>
        private static int Count<T>() => Phone.Run(() => PopupNavigation.Instance.PopupStack.Count(p => p is T));

        private void ShowsSender(Page alert)
        {
            // The newest message is the one that raised the alert; its creation time is turned to
            // local time and formatted with the day name, month name and day, then as a 12-hour
            // time with AM or PM, as the alert must show it.
            var created = Messages().Last().Created.ToLocalTime();
            Assert.Equal(new[] { created.ToString("dddd MMMM d"), created.ToString("h:mm tt"), "Hank" },
                new[] { "CreationDate", "CreationTime", "UserNickname" }.Select(name => Phone.Run(() => alert.FindByName<Label>(name).Text)));
        }

        [Fact]
        public void ChatLoadsTheHistoryWithACellPerTypeSendsAndPolls()
        {
            // Three old posts, a chat line, a white smoke and a red smoke with coordinates, are on
            // the server before sign-in, so the chat must load them as history.
            var home = Home(() => Old(() =>
            {
                mate.Say(squad, "Radio check");
                mate.Smoke(squad, "white");
                mate.Smoke(squad, "red", "51.5", "-0.12");
            }));
            Phone.Click(Phone.Find<ImageButton>(home, "BtnSquadChat"));
            var chat = WaitForPage<SquadChatPage>();
            var list = Phone.Find<ListView>(chat, "LvChatMessages");
            // Reads the cells the list has built from its item templates, on the UI thread.
            Func<List<Cell>> cells = () => Phone.Run(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList());
            Assert.True(Phone.WaitFor(() => cells().Count == 3));
            // Each message type gets its own cell type, in the order the messages were posted.
            Assert.Equal(new[] { typeof(IncomingMessageViewCell), typeof(WhiteSmokeMessageViewCell), typeof(RedSmokeMessageViewCell) }, cells().Select(c => c.GetType()));
            Assert.Contains("Radio check", Phone.Texts(list));

            var editor = Phone.Find<Editor>(chat, "ChatMessage");
            Phone.SetText(editor, "On my way");
            Phone.Click(Phone.Find<ImageButton>(chat, "SendMessage"));
            Assert.True(Phone.WaitFor(() => Phone.Texts(list).Contains("On my way")));
            // A sent message clears the editor.
            Assert.Equal("", Phone.Run(() => editor.Text));
            var sent = Messages().Last();
            Assert.Equal(("chat", "On my way", "Ann"), (sent.MessageType, sent.Message, sent.UserNickname));

            mate.Say(squad, "Copy that");
            Assert.True(Phone.WaitFor(() => Phone.Texts(list).Contains("Copy that")));
            // Five cells: the three history messages, the sent message and the mate's reply found
            // by the poll.
            Assert.Equal(5, cells().Count);

            Removed();
            Phone.SetText(editor, "Still there?");
            Phone.Click(Phone.Find<ImageButton>(chat, "SendMessage"));
            // A refused post leaves the text in the editor; WaitFor gives up after 1000 ms and
            // returns false when the text does not change.
            Assert.False(Phone.WaitFor(() => editor.Text != "Still there?", 1000));
            // The server still holds five messages, so the refused post was not stored.
            Assert.Equal(5, Messages().Count);
            AssertNoErrors();
        }

        [Fact]
        public void AnEmptyChatLeftAndOpenedAgainKeepsOnePollThatBringsNewMessages()
        {
            var home = Home();
            Phone.Click(Phone.Find<ImageButton>(home, "BtnSquadChat"));
            WaitForPage<SquadChatPage>();
            // Waits until the chat's poll timer is running before leaving the page.
            Assert.True(Phone.WaitFor(() => App.IsChatTimerRunning));
            // Back home and into the chat again, five times, each within one poll interval.
            for (var i = 0; i < 5; i++)
            {
                // Going back and reopening the chat in one UI-thread step makes each round happen
                // quickly, well within one poll interval.
                Phone.Run(() =>
                {
                    Back();
                    Phone.Click(Phone.Find<ImageButton>(home, "BtnSquadChat"));
                });
                WaitForPage<SquadChatPage>();
                Assert.True(Phone.WaitFor(() => App.IsChatTimerRunning));
            }
            // The home page's smoke poll and one chat poll.
            Assert.InRange(MessageReadsPerSecond(), 1, 2 * OnePoll);

            mate.Say(squad, "Anyone up?");
            // Finds the message list on the page that is now current, since the chat was opened
            // again.
            var list = Phone.Find<ListView>(Phone.CurrentPage, "LvChatMessages");
            Assert.True(Phone.WaitFor(() => Phone.Texts(list).Contains("Anyone up?")));
            AssertNoErrors();
        }

        [Fact]
        public void HoldingWhitePostsItOnceAndItsButtonsCloseThePopup()
        {
            var home = Home();
            var popup = Hold<WhiteSmokeSendPage>(home, "ImgPopWhite", 1);
            // A second hold while the popup is open must not post again, which the Single below
            // checks.
            Phone.Hold(Phone.Find<ImageButton>(home, "ImgPopWhite"));
            var sent = Messages().Single();
            Assert.Equal(("white", "Ann", (double?)null), (sent.MessageType, sent.UserNickname, sent.Latitude));
            // The app's last seen message id moves to 1 after its own post, so that post is not
            // raised to the sender as an alert.
            Assert.True(Phone.WaitFor(() => App.MessageId == 1));
            // Only one popup is open despite the second hold.
            Assert.Equal(1, Popups);
            Close(popup);
            Shows<HomePage>();

            Click(Hold<WhiteSmokeSendPage>(home, "ImgPopWhite", 2), "GET IMMEDIATE SUPPORT");
            Shows<SupportPage>();
            Back();
            Click(Hold<WhiteSmokeSendPage>(home, "ImgPopWhite", 3), "FUNCTION CHECK");
            // Function check is shown and the white popup has closed.
            Assert.True(Phone.WaitFor(() => Detail is FunctionCheckPage && !PopupNavigation.Instance.PopupStack.Any(p => p is WhiteSmokeSendPage)));

            Removed();
            // After the removal the hold is refused: the server count stays at 3 and the alert
            // below appears.
            Hold<WhiteSmokeSendPage>(home, "ImgPopWhite", 3);
            Assert.True(Phone.WaitFor(() => Alerted("Smoke Signal Not Sent")));
            AssertNoErrors();
        }

        [Fact]
        public void HoldingRedStartsTheEscalationAndPostsTheLocation() => InGermany(() =>
        {
            // The device's location answers with these coordinates for the red post.
            DeviceStandIn.Location = new Location(51.5, -0.12);
            var home = Home();
            var popup = Hold<RedSmokeSendPage>(home, "ImgPopRed", 1);
            Assert.True(App.EscalateAlert);
            var sent = Messages().Single();
            // Under the German culture the coordinates must still reach the server as 51.5 and
            // -0.12, so they are not written with a comma.
            Assert.Equal(("red", "Ann", 51.5, -0.12), (sent.MessageType, sent.UserNickname, sent.Latitude, sent.Longitude));
            Click(popup, "GET IMMEDIATE SUPPORT");
            Shows<SupportPage>();

            Back();
            // With no location available the red post still goes through, with both coordinates at
            // zero.
            DeviceStandIn.Location = null;
            Close(Hold<RedSmokeSendPage>(home, "ImgPopRed", 2));
            Assert.Equal((0.0, 0.0), (Messages()[1].Latitude, Messages()[1].Longitude));
            // Closing the red popup leads to the function check page.
            Assert.True(Phone.WaitFor(() => Detail is FunctionCheckPage));
            AssertNoErrors();
        });

        [Fact]
        public void RecentWhiteSmokeOfAMateOpensTheAlertWithChatHelpAndClose() => InIndia(() =>
        {
            // A white smoke posted six minutes earlier is seen, moving the app's message id to 1,
            // but it raises no popup.
            Home(() => Old(() => mate.Smoke(squad, "white")));
            Assert.True(Phone.WaitFor(() => App.MessageId == 1));
            Assert.Equal(0, Popups);

            // A fresh white smoke from the mate opens the alert popup.
            mate.Smoke(squad, "white");
            var alert = WaitForPage<WhiteSmokeAlertPage>();
            ShowsSender(alert);
            Click(alert, "GO TO SQUAD CHAT");
            Shows<SquadChatPage>();

            mate.Smoke(squad, "white");
            Click(WaitForPage<WhiteSmokeAlertPage>(), "HOW TO HELP");
            Shows<ResponseTrainingPage>();

            mate.Smoke(squad, "white");
            Close(WaitForPage<WhiteSmokeAlertPage>());
            Assert.True(Phone.WaitFor(() => Popups == 0));
            // Closing the alert leaves the page from the help button in place.
            Assert.IsType<ResponseTrainingPage>(Detail);
            AssertNoErrors();
        });

        [Fact]
        public void RedSmokeOfAMateOpensTheAlertWithAMapThatOpensTheMapsApp() => InIndia(() =>
        {
            Home();
            mate.Smoke(squad, "red", "51.5", "-0.12");
            var alert = WaitForPage<RedSmokeAlertPage>();
            ShowsSender(alert);
            var map = Phone.Find<Xamarin.Forms.Maps.Map>(alert, "SmokeSignalMap");
            Assert.True(map.IsVisible);
            var pin = Assert.Single(map.Pins);
            Assert.Equal((51.5, -0.12, "Hank"), (pin.Position.Latitude, pin.Position.Longitude, pin.Label));
            // The click is at a different spot from the pin, and the maps app must open at the
            // pin's coordinates, 51.5,-0.12, with the sender's nickname.
            Phone.Run(() => map.SendMapClicked(new Position(51.6, -0.1)));
            Assert.True(Phone.WaitFor(() => DeviceStandIn.Calls.Contains($"maps {51.5},{-0.12} Hank")));
            Click(alert, "GO TO SQUAD CHAT");
            Shows<SquadChatPage>();

            // A red smoke without coordinates shows the alert with its map hidden.
            mate.Smoke(squad, "red");
            alert = WaitForPage<RedSmokeAlertPage>();
            Assert.False(Phone.Find<Xamarin.Forms.Maps.Map>(alert, "SmokeSignalMap").IsVisible);
            Click(alert, "HOW TO HELP");
            // The help button on a red alert opens the tutorials page, unlike the white alert's
            // training page.
            Shows<AppTutorialsPage>();

            mate.Smoke(squad, "red");
            Close(WaitForPage<RedSmokeAlertPage>());
            Assert.True(Phone.WaitFor(() => Popups == 0));
            AssertNoErrors();
        });

        [Fact]
        public void ARedSmokeOfAMateShowsOnceThoughTheEscalationFetchesItAgain()
        {
            var home = Home();
            // The phone user's own red smoke starts the escalation, which fetches messages as
            // well.
            Hold<RedSmokeSendPage>(home, "ImgPopRed", 1);
            mate.Smoke(squad, "red");
            // The mate's red smoke must open exactly one alert.
            Assert.True(Phone.WaitFor(() => Count<RedSmokeAlertPage>() == 1));
            // It must stay one for a second, so the escalation's fetch of the same message does
            // not open a second alert.
            Assert.False(Phone.WaitFor(() => Count<RedSmokeAlertPage>() > 1, 1000));
            AssertNoErrors();
        }

        [Fact]
        public void AMateAnsweringARedSmokeBringsHelpAndTheChat()
        {
            var home = Home();
            Hold<RedSmokeSendPage>(home, "ImgPopRed", 1);
            // A chat reply from the mate during the escalation counts as help arriving.
            mate.Say(squad, "On my way");
            Assert.True(Phone.WaitFor(() => Alerted("Help Has Arrived")));
            Assert.True(Phone.WaitFor(() => Detail is SquadChatPage));
            // Once help has arrived the crisis line alert must not appear.
            Assert.False(Alerted("Call Vets4Warrior Line"));
            AssertNoErrors();
        }

        [Fact]
        public void FiveSilentMinutesAfterARedSmokeCallTheCrisisLine()
        {
            var home = Home();
            // The red smoke is stamped six minutes ago, so the escalation finds more than five
            // silent minutes already passed and dials at once.
            Old(() => Hold<RedSmokeSendPage>(home, "ImgPopRed", 1));
            Assert.True(Phone.WaitFor(() => DeviceStandIn.Calls.Contains("dial 855-838-8255")));
            Assert.True(Alerted("Call Vets4Warrior Line"));
            Assert.False(Alerted("Help Has Arrived"));
            AssertNoErrors();
        }
    }
}
