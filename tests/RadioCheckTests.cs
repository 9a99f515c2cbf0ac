// Jobs 19-20: radio check (check in, the squad's last check-ins) and the weekly check-in reminder.
using MelveLia.Host;
using MelveLia.Models;
using MelveLia.Views;
using Xamarin.Forms;

namespace MelveLia.Tests
{
    /// <summary>
    /// The radio check and reminder pages are opened from home, and the results are checked against
    /// both the page and the server.
    /// </summary>
    public sealed class RadioCheckTests : PhoneTest
    {
        public RadioCheckTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void CheckInListsEachMembersLastCheckIn()
        {
            // One suffix serves both names, so each test's Hank and Ann are new on the shared
            // server.
            var id = Guid.NewGuid().ToString("N").Substring(0, 8);
            var hank = new Mate(Server, "hank" + id, "hank" + id + "@example.org");
            var squad = hank.CreateSquad("Bravo", "Hank");
            // Ann joins from her other phone; Hank checked in two days ago and again now.
            new Mate(Server, "ann" + id, "ann" + id + "@example.org").Join(squad, "Ann");
            // Shifting the store clock back two days stamps this check-in as two days old. The
            // finally block restores the real clock even if the call fails, so later calls and
            // tests are not affected.
            Server.Store.ClockOffset = TimeSpan.FromDays(-2);
            try
            {
                hank.CheckIn(squad);
            }
            finally
            {
                Server.Store.ClockOffset = TimeSpan.Zero;
            }
            hank.CheckIn(squad);
            var page = OpenRadioCheck(People.SignInToHome(Server, "ann" + id, "ann" + id + "@example.org"));
            Assert.True(Phone.WaitFor(() => Phone.Texts(page).Contains("Hank")));
            // Ann has not checked in yet, so only Hank is listed.
            Assert.DoesNotContain("Ann", Phone.Texts(page));

            Click(page, "CHECK IN");
            Assert.True(Phone.WaitFor(() => Phone.Texts(page).Contains("Ann")));
            var checkIns = hank.Get("squad/checkin?squad=" + squad).EnumerateArray()
                .Select(c => (Name: c.GetProperty("Nickname").GetString(), Time: c.GetProperty("CheckTime").GetDateTime())).ToList();
            // The server lists one entry per member, Hank then Ann. All entries being within the
            // last hour shows that Hank's two-day-old check-in was replaced by his latest one.
            Assert.Equal(new[] { "Hank", "Ann" }, checkIns.Select(c => c.Name));
            Assert.All(checkIns, c => Assert.True(c.Time > DateTime.UtcNow.AddHours(-1)));
            // Each row is the nickname and the local time in M/d/yy h:mm tt form, joined by "|".
            var rows = checkIns.Select(c => c.Name + "|" + string.Format("{0:M/d/yy h:mm tt}", c.Time.ToLocalTime())).ToList();
            Assert.Equal(rows, Rows(page));
            AssertNoErrors();
        }

        [Fact]
        public void WithoutASquadCheckInIsDisabledAndTheListStaysEmpty()
        {
            var id = Guid.NewGuid().ToString("N").Substring(0, 8);
            var page = OpenRadioCheck(People.SignInToHome(Server, "ann" + id, "ann" + id + "@example.org"));
            var checkIn = Phone.FindByText<Button>(page, "CHECK IN");
            Assert.True(Phone.WaitFor(() => !checkIn.IsEnabled));
            Assert.Contains("There are no check-in's", Phone.Texts(page));
            Assert.Empty(Rows(page));
            AssertNoErrors();
        }

        [Fact]
        public void ReminderIsScheduledStoredSwitchedAndRemovedAfterAsking()
        {
            var id = Guid.NewGuid().ToString("N").Substring(0, 8);
            var page = OpenReminder(People.SignInToHome(Server, "ann" + id, "ann" + id + "@example.org"));
            Assert.True(Phone.WaitFor(() => Phone.Texts(page).Contains("Nothing is scheduled")));
            Click(page, "SCHEDULE CHECK IN");
            // Saving without changes gives the defaults, Friday at 1:00 PM.
            Click(WaitForPage<RadioCheckSchedulePage>(), "SAVE");
            Assert.Same(page, WaitForPage<RadioCheckReminderPage>());
            Assert.True(Phone.WaitFor(() => Shows(page, "Friday", "1:00 PM", "REMOVE CHECK IN REMINDER")));
            Assert.DoesNotContain("Nothing is scheduled", Phone.Texts(page));
            Assert.DoesNotContain("SCHEDULE CHECK IN", Phone.Texts(page));
            // Scheduling also posts a local notification with this title and text.
            Assert.Contains(("Radio Check", "Time for your weekly check-in"), Phone.Notifications);
            Toggle(page, false);

            Phone.Restart();
            page = OpenReminder(WaitForPage<HomePage>());
            Assert.True(Phone.WaitFor(() => Shows(page, "Friday", "1:00 PM")));
            // After Restart the reminder is still there, with the switch off as left.
            Assert.False(Phone.Run(() => Phone.Find<Switch>(page, "ReminderState").IsToggled));
            Toggle(page, true);
            // The reminder is stored as a string in Application.Current.Properties, and the switch
            // state is written into it.
            Assert.Contains("\"Active\":true", Phone.Run(() => (string)Application.Current.Properties["CheckInReminder"]));

            // The queued false answers the first confirm with Cancel, so the reminder must stay
            // shown for 300 ms.
            Phone.AlertAnswers.Enqueue(false);
            Click(page, "REMOVE CHECK IN REMINDER");
            Assert.True(Phone.WaitFor(() => Phone.Alerts.Count == 1));
            Assert.Equal(("Remove Check-in Reminder", "OK", "Cancel"), (Phone.Alerts[0].Title, Phone.Alerts[0].Accept, Phone.Alerts[0].Cancel));
            Assert.False(Phone.WaitFor(() => !Shows(page, "Friday", "1:00 PM"), 300));
            // With the queue empty, the answer comes from Phone.AnswerAlert, which PhoneTest
            // resets to Phone.DefaultAnswer. With that answer the reminder is removed.
            Click(page, "REMOVE CHECK IN REMINDER");
            Assert.True(Phone.WaitFor(() => Shows(page, "Nothing is scheduled", "SCHEDULE CHECK IN")));
            Assert.False(Phone.Run(() => Application.Current.Properties.ContainsKey("CheckInReminder")));
            // Each of the two remove clicks raised one alert.
            Assert.Equal(2, Phone.Alerts.Count);
            AssertNoErrors();
        }

        private static RadioCheckPage OpenRadioCheck(HomePage home)
        {
            Phone.Click(Phone.Find<ImageButton>(home, "BtnRadioCheck"));
            return WaitForPage<RadioCheckPage>();
        }

        private static RadioCheckReminderPage OpenReminder(HomePage home)
        {
            // The reminder is reached through a link on the radio check page.
            Click(OpenRadioCheck(home), "Schedule a squad check-in");
            return WaitForPage<RadioCheckReminderPage>();
        }

        // Nickname|time of each row the check-in list shows.
        private static List<string> Rows(Page page) => Phone.Run(() => Phone.FindAll<Label>(page)
            .Where(label => label.BindingContext is CheckInModel)
            .GroupBy(label => label.BindingContext)
            .Select(row => string.Join("|", row.Select(label => label.Text))).ToList());

        /// <summary>
        /// This is true only when every text given is shown on the page.
        /// </summary>
        private static bool Shows(Page page, params string[] texts) => texts.All(Phone.Texts(page).Contains);

        /// <summary>
        /// The switch is flipped the way a renderer reports a user's flip, not by setting IsToggled
        /// from code.
        /// </summary>
        private static void Toggle(Page page, bool on) => Phone.Run(() =>
            ((IElementController)Phone.Find<Switch>(page, "ReminderState")).SetValueFromRenderer(Switch.IsToggledProperty, on));
    }
}
