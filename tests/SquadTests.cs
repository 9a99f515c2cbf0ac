// Jobs 16-18: the squad page (members, nickname, leave), creating a squad with invitations, and the invitation inbox.
using MelveLia.CustomControls;
using MelveLia.Host;
using MelveLia.Models;
using MelveLia.Views;
using Xamarin.Forms;

namespace MelveLia.Tests
{
    /// <summary>
    /// Tests the squad page, squad creation with invitations, and the invitations inbox: squads and
    /// invitations are built through back-end Mate clients, then the phone's pages are driven. Each
    /// test signs the phone user in to the home page and reaches pages through the side menu with
    /// Open. Checks read screen text through Shows, alert titles and counts through Alerted,
    /// members through a Mate's squad request, and invitations straight from the server store under
    /// its Gate lock. The id suffix gives each test instance its own user names, so tests on the
    /// shared server do not see each other's squads.
    /// </summary>
    public sealed class SquadTests : PhoneTest
    {
        /// <summary>
        /// Eight hex digits of a new GUID that make every user name in this instance unique.
        /// </summary>
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        public SquadTests(ServerFixture fixture) : base(fixture)
        {
        }

        private string Ann => "ann" + id;

        private string Email => Ann + "@example.org";

        [Fact]
        public void SquadPageShowsTheMembersUpdatesTheNicknameAndLeavesOnlyWhenConfirmed()
        {
            var hank = Mate("hank");
            var squad = hank.CreateSquad("Bravo", "Hank");
            hank.Invite(squad, Email);
            Mate("ann").Join(squad, "Annie");
            People.SignInToHome(Server, Ann, Email);
            var page = Open<SquadPage>("Squad");
            Shows(page, "Bravo", "Hank", "Annie");
            var nickname = Phone.Find<CustEntry>(page, "Nickname");
            // An empty nickname is refused with an alert and nothing is sent.
            Phone.SetText(nickname, "");
            Click(page, "Update");
            Alerted("Nickname Required", 1);

            // Queues a No answer for the next confirmation, so the first Leave request is
            // declined.
            Phone.AlertAnswers.Enqueue(false);
            Click(page, "Leave Squad");
            Alerted("Leave Squad", 1);
            Assert.Equal("Yes, leave squad", Phone.Alerts.Last().Accept);
            Phone.SetText(nickname, "Ace");
            Click(page, "Update");
            // The nickname change is checked on the back end, where the member list now reads Hank
            // then Ace.
            Assert.True(Phone.WaitFor(() => Nicknames(hank, squad).SequenceEqual(new[] { "Hank", "Ace" })));

            // No answer is queued this time, and the checks below show the squad was left.
            Click(page, "Leave Squad");
            Shows(page, "You have not joined a squad yet");
            Assert.Equal(new[] { "Hank" }, Nicknames(hank, squad));
            // Leaving clears the app's active squad.
            Assert.Null(App.ActiveSquad.Guid);
            AssertNoErrors();
        }

        [Fact]
        public void CreatingASquadNeedsANicknameMakesItActiveAndInvitesTheEmails()
        {
            People.SignInToHome(Server, Ann, Email);
            var squadPage = Open<SquadPage>("Squad");
            Shows(squadPage, "You have not joined a squad yet");
            Click(squadPage, "Create Squad");
            var page = People.Wait<CreateSquadPage>();
            // Creating with no nickname is refused and the page stays open.
            Click(page, "CREATE SQUAD");
            Alerted("Nickname Required", 1);
            Assert.Same(page, Phone.CurrentPage);

            Phone.SetText(Phone.Find<CustEntry>(page, "squadName"), "Delta");
            Phone.SetText(Phone.Find<CustEntry>(page, "nickname"), "Annie");
            // The page starts with one e-mail row; this click adds a second, so two addresses can
            // be typed.
            Click(page, "+ Add Another Email");
            TypeEmails(page, "bob@example.org", "cy@example.org");
            Click(page, "CREATE SQUAD");
            // After creating, the app returns to the same squad page instance and shows the new
            // squad.
            Assert.Same(squadPage, People.Wait<SquadPage>());
            Shows(squadPage, "Delta", "Annie");
            var squad = App.ActiveSquad.Guid;
            Assert.Equal("Delta", App.ActiveSquad.Name);
            Assert.Equal(new[] { "Annie" }, Nicknames(Mate("ann"), squad));
            Assert.Equal(new[] { "bob@example.org", "cy@example.org" }, Invited(squad));

            Click(squadPage, "Invite to Squad");
            var invite = People.Wait<InviteSquadMemberPage>();
            TypeEmails(invite, "dee@example.org");
            Click(invite, "Send Invite");
            People.Wait<SquadPage>();
            Assert.True(Phone.WaitFor(() => Invited(squad).Contains("dee@example.org")));
            // Three invitations in all: the two from creation and the one sent just now.
            Assert.Equal(3, Invited(squad).Length);
            AssertNoErrors();
        }

        [Fact]
        public void InvitationsShowTheSquadsJoinWithANicknameOnceAndDeclineOnlyWhenConfirmed()
        {
            var hank = Mate("hank");
            var cy = Mate("cy");
            var bravo = hank.CreateSquad("Bravo", "Hank");
            var charlie = cy.CreateSquad("Charlie", "Cy");
            var dee = Mate("dee");
            var delta = dee.CreateSquad("Delta", "Dee");
            hank.Invite(bravo, Email);
            cy.Invite(charlie, Email);
            dee.Invite(delta, Email);
            People.SignInToHome(Server, Ann, Email);
            var page = Open<InvitationsPage>("Invitations");
            Shows(page, "Bravo", "Hank", "Charlie", "Cy", "Delta", "Dee");

            // Delta is gone from the back end by the time Ann accepts, so the join is refused.
            lock (Server.Store.Gate)
            {
                // Removed under the Gate lock because the server's threads read the store.
                Server.Store.Squads.Remove(delta);
            }
            var row = Row(page, delta);
            Phone.SetText(row.Nickname, "Annie");
            Phone.Click(row.Accept);
            // The refused join removes the row for that squad and sets no active squad.
            Assert.True(Phone.WaitFor(() => !Phone.Texts(page).Contains("Delta")));
            Assert.Null(App.ActiveSquad.Guid);

            Phone.Click(Row(page, bravo).Accept);
            // Accepting without a nickname raises the alert and does not join.
            Alerted("Missing Nickname", 1);
            Phone.AlertAnswers.Enqueue(false);
            // The queued No answer declines the confirmation, so the invitation is kept.
            Phone.Click(Row(page, charlie).Decline);
            Alerted("Decline Invitation?", 1);

            row = Row(page, bravo);
            Phone.SetText(row.Nickname, "Annie");
            Phone.Click(row.Accept);
            Assert.True(Phone.WaitFor(() => App.ActiveSquad.Guid == bravo));
            Assert.Equal(new[] { "Hank", "Annie" }, Nicknames(hank, bravo));
            Assert.True(Phone.WaitFor(() => !Phone.Texts(page).Contains("Bravo")));
            Shows(page, "Charlie");

            row = Row(page, charlie);
            Phone.SetText(row.Nickname, "Annie");
            Phone.Click(row.Accept);
            // The user already belongs to a squad, so a second join is refused and the other
            // squad's members are unchanged.
            Alerted("Existing Squad", 1);
            Assert.Equal(new[] { "Cy" }, Nicknames(cy, charlie));

            // No answer is queued, and this decline goes through: the inbox empties and the
            // invitation is removed on the server.
            Phone.Click(Row(page, charlie).Decline);
            Shows(page, "You currently have no invitations");
            // Two decline confirmations in all, the declined one and this one.
            Assert.Equal(2, Phone.Alerts.Count(a => a.Title == "Decline Invitation?"));
            Assert.Equal(new[] { "Cy" }, Nicknames(cy, charlie));
            Assert.Empty(Invited(charlie));

            // The list is loaded again while the back end answers with an empty body.
            App.ApiEndpointUrl = Server.Url + "/gone/";
            Open<HomePage>("Home");
            Shows(Open<InvitationsPage>("Invitations"), "You currently have no invitations");
            // Waits one second and expects no error to be recorded while the empty answer is
            // handled.
            Assert.False(Phone.WaitFor(() => Phone.Errors.Count > 0, 1000));
            AssertNoErrors();
        }

        /// <summary>
        /// A back-end client whose user name and e-mail carry the test's id suffix.
        /// </summary>
        private Mate Mate(string name) => new Mate(Server, name + id, name + id + "@example.org");

        private static T Open<T>(string title) where T : Page
        {
            // Selects the menu item with this title on the UI thread, just as a tap would, then
            // waits for the page of type T.
            Phone.Run(() =>
            {
                var menu = App.RootPage.Master.FindByName<ListView>("MelveLiaMenu");
                menu.SelectedItem = ((IEnumerable<MenuItemModel>)menu.ItemsSource).First(item => item.Title == title);
            });
            return People.Wait<T>();
        }

        private static void Shows(Page page, params string[] texts) =>
            Assert.True(Phone.WaitFor(() => texts.All(Phone.Texts(page).Contains)), "shown: " + string.Join(" | ", Phone.Texts(page)));

        private static void Alerted(string title, int count) =>
            Assert.True(Phone.WaitFor(() => Phone.Alerts.Count(a => a.Title == title) == count), "alerts: " + string.Join(" | ", Phone.Alerts.Select(a => a.Title)));

        // Types into the e-mail rows the page's CollectionView shows, as a person would.
        private static void TypeEmails(Page page, params string[] emails)
        {
            // Only entries with the Email placeholder count, and their number must match the
            // addresses given; one click on the add button, for example, makes two rows.
            var rows = Phone.FindAll<CustEntry>(page).Where(e => e.Placeholder == "Email").ToList();
            Assert.Equal(emails.Length, rows.Count);
            for (var i = 0; i < emails.Length; i++)
            {
                Phone.SetText(rows[i], emails[i]);
            }
        }

        private static (CustEntry Nickname, Button Accept, Button Decline) Row(Page page, string squad) => Phone.Run(() =>
        {
            // The accept and decline buttons of a row carry the squad GUID as their command
            // parameter.
            var buttons = Phone.FindAll<Button>(page).Where(b => Equals(b.CommandParameter, squad)).ToList();
            // The nickname entry sits in the same StackLayout as the row's buttons.
            var entry = ((StackLayout)buttons[0].Parent).Children.OfType<CustEntry>().Single();
            // Single throws if a row has more or fewer than one button of each text.
            return (entry, buttons.Single(b => b.Text == "ACCEPT"), buttons.Single(b => b.Text == "DECLINE"));
        });

        private static string[] Nicknames(Mate mate, string squad) =>
            mate.Get("squad?squad=" + squad).EnumerateArray().Select(m => m.GetProperty("Nickname").GetString()).ToArray();

        private string[] Invited(string squad)
        {
            // Reads the invitations under the Gate lock and copies the addresses into an array.
            lock (Server.Store.Gate)
            {
                return Server.Store.Invitations.Where(i => i.SquadGuid == squad).Select(i => i.Email).ToArray();
            }
        }
    }
}
