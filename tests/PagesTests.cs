// Jobs 21-23: function check, resources, response training, disclaimer, app tutorials, bottom navigation.
using MelveLia.Host;
using MelveLia.Models;
using MelveLia.Views;
using MelveLia.Views.Training;
using MelveLia.Views.Tutorials;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelveLia.Tests
{
    /// <summary>
    /// Most tests start from a fresh user at home and open pages through home buttons, the flyout
    /// menu or the bottom bar.
    /// </summary>
    public sealed class PagesTests : PhoneTest
    {
        /// <summary>
        /// These are the names of the Grids in BottomNavView, in order. Highlighted reports the
        /// ones whose background is the AccentSecondary color.
        /// </summary>
        private static readonly string[] Tabs = { "FunctionCheck", "RadioCheck", "SquadChat", "Resources" };

        public PagesTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void FunctionCheckHoldsTheSixGroundingPagesAndShowsItsIntroOnce()
        {
            var home = SignIn();
            Phone.Click(Phone.Find<ImageButton>(home, "BtnFunctionCheck"));
            // The first tap on Function Check shows the intro popup and sets the
            // FunctionCheckTutorial flag.
            var popup = WaitForPage<FunctionCheckPopupView>();
            Assert.True(Phone.Run(() => (bool)Application.Current.Properties["FunctionCheckTutorial"]));
            Phone.Click(Phone.Find<ImageButton>(popup, "FunctionInfoClose"));
            var page = WaitForPage<FunctionCheckPage>();
            // The labels are grouped by their shared FunctionCheckModel. The first and last label
            // of each group give the question and its "n of 6" counter.
            var pages = Phone.Run(() => Phone.FindAll<Label>(page).Where(label => label.BindingContext is FunctionCheckModel)
                .GroupBy(label => label.BindingContext).Select(item => item.First().Text + " " + item.Last().Text).ToList());
            Assert.Equal(new[]
            {
                "What can you see? 1 of 6", "What can you feel? 2 of 6", "What can you hear? 3 of 6",
                "What can you smell? 4 of 6", "What can you taste? 5 of 6", "How are you doing now? 6 of 6"
            }, pages);

            // The flag is kept across Restart, so the second tap goes straight to the page.
            Phone.Restart();
            Phone.Click(Phone.Find<ImageButton>(WaitForPage<HomePage>(), "BtnFunctionCheck"));
            WaitForPage<FunctionCheckPage>(); // with no intro popup above it
            AssertNoErrors();
        }

        [Fact]
        public void ResourcesDialBrowseAndTextEachTheirOwnAddress()
        {
            Phone.Click(Phone.Find<ImageButton>(SignIn(), "BtnSupport"));
            var page = WaitForPage<SupportPage>();
            // DeviceStandIn.Calls is static, and the PhoneTest constructor does not reset it. The
            // count taken here skips calls made by earlier tests.
            var before = DeviceStandIn.Calls.Count;
            // Only buttons with text are clicked, in the order FindAll returns them, and that
            // order must match the expected list.
            foreach (var button in Phone.Run(() => Phone.FindAll<Button>(page).Where(b => !string.IsNullOrEmpty(b.Text)).ToList()))
            {
                Phone.Click(button);
            }
            // Seven buttons must produce seven recorded calls, one each.
            Assert.True(Phone.WaitFor(() => DeviceStandIn.Calls.Count == before + 7));
            Assert.Equal(new[]
            {
                "dial 1-855-838-8255", "browse https://www.vets4warriors.com/",
                "dial 1-800-273-8255", "browse https://suicidepreventionlifeline.org/",
                "dial 1-800-273-8255", "browse https://www.veteranscrisisline.net/", "sms 838255 "
            }, DeviceStandIn.Calls.Skip(before));
            AssertNoErrors();
        }

        [Fact]
        public void ResponseTrainingOpensItsThreePages()
        {
            SignIn();
            ButtonsOpen(FromMenu<ResponseTrainingPage>("Response Training"),
                ("Responding to Red & White Smoke", typeof(RedWhiteSmokeTrainingPage)),
                ("Resources & Tips", typeof(ResourcesAndTipsPage)),
                ("Suicide Warning Signs", typeof(SuicideWarningSignPage)));
            AssertNoErrors();
        }

        [Fact]
        public void DisclaimerOpensOneEntryAtATime()
        {
            SignIn();
            var page = FromMenu<DisclaimerPage>("Disclaimer");
            var list = Phone.Find<ListView>(page, "lvDisclaimers");
            var items = Phone.Run(() => list.ItemsSource.Cast<DisclaimerModel>().ToList());
            List<string> Open() => Phone.Texts(page).Where(text => items.Any(item => item.Content == text)).ToList();
            // The list holds six entries. Open returns the content of every entry currently shown
            // on the page.
            Assert.Equal(6, items.Count);
            Assert.Empty(Open());
            Phone.Tap(list, items[0]);
            Assert.Equal(new[] { items[0].Content }, Open());
            // Tapping a second entry closes the first, and tapping the open entry again closes it,
            // which leaves nothing shown.
            Phone.Tap(list, items[1]);
            Assert.Equal(new[] { items[1].Content }, Open());
            Phone.Tap(list, items[1]);
            Assert.Empty(Open());
            AssertNoErrors();
        }

        [Fact]
        public void AppTutorialsOpenTheirThreePages()
        {
            SignIn();
            ButtonsOpen(FromMenu<AppTutorialsPage>("App Tutorials"),
                ("Red and white smoke tutorial", typeof(RedWhiteTutorialPage)),
                ("Function check tutorial", typeof(FunctionCheckInfoPage)),
                ("Radio check tutorial", typeof(RadioCheckTutorialPage)));
            AssertNoErrors();
        }

        [Fact]
        public void BottomNavigationPushesEachTabAndHighlightsTheActiveOne()
        {
            SignIn();
            // App Tutorials is the start point because its bar has no tab highlighted.
            Page page = FromMenu<AppTutorialsPage>("App Tutorials");
            Assert.Empty(Highlighted(page));
            page = Tab<FunctionCheckPage>(page, "btnFunctionCheck", "FunctionCheck");
            page = Tab<RadioCheckPage>(page, "btnRadioCheck", "RadioCheck");
            // SquadChat passes null, so its highlight is not checked. Its pushed page is also not
            // kept, so page stays on RadioCheckPage.
            Tab<SquadChatPage>(page, "btnSquadChat", null);
            // Popping the chat must return to the same RadioCheckPage, and the Resources tab is
            // then pushed from there.
            Phone.Run(() => page.Navigation.PopAsync());
            Assert.Same(page, WaitForPage<RadioCheckPage>());
            Tab<SupportPage>(page, "btnSupport", "Resources");
            AssertNoErrors();
        }

        private HomePage SignIn()
        {
            // The user is "pat" and 8 hex digits with no hyphen, so it is unique on the shared
            // server.
            var user = "pat" + Guid.NewGuid().ToString("N").Substring(0, 8);
            return People.SignInToHome(Server, user, user + "@example.org");
        }

        private static T FromMenu<T>(string title) where T : Page
        {
            // This helper reaches the menu through the FlyoutPage that is
            // Application.Current.MainPage.
            var menu = Phone.Run(() => ((FlyoutPage)Application.Current.MainPage).Flyout);
            var list = Phone.Find<ListView>(menu, "MelveLiaMenu");
            // Single fails when no menu item, or more than one, has the given title.
            Phone.Tap(list, Phone.Run(() => list.ItemsSource.Cast<MenuItemModel>().Single(item => item.Title == title)));
            return WaitForPage<T>();
        }

        /// <summary>
        /// Each button is clicked from the same list page. The target is then popped, and the
        /// helper waits to be back on the list before the next click.
        /// </summary>
        private static void ButtonsOpen(Page page, params (string Text, Type Page)[] targets)
        {
            foreach (var (text, type) in targets)
            {
                Click(page, text);
                // On failure the message names the page type that actually opened.
                Assert.True(Phone.WaitFor(() => Phone.CurrentPage.GetType() == type), text + " opened " + Phone.CurrentPage.GetType().Name);
                Phone.Run(() => page.Navigation.PopAsync());
                Assert.True(Phone.WaitFor(() => Phone.CurrentPage == page));
            }
        }

        // Clicks a tab of the page's bottom bar; the pushed page's bar highlights only its own tab.
        private static Page Tab<T>(Page page, string button, string active) where T : Page
        {
            Phone.Click(Phone.Find<Button>(Phone.FindAll<BottomNavView>(page).Single(), button));
            // The Function Check tab can show the intro popup first, as the home button does.
            // Closing it reveals FunctionCheckPage.
            if (Phone.CurrentPage is FunctionCheckPopupView)
            {
                Phone.Click(Phone.Find<ImageButton>(Phone.CurrentPage, "FunctionInfoClose"));
            }
            var pushed = WaitForPage<T>();
            if (active != null)
            {
                Assert.Equal(new[] { active }, Highlighted(pushed));
            }
            return pushed;
        }

        private static List<string> Highlighted(Page page) => Phone.Run(() =>
        {
            var bar = Phone.FindAll<BottomNavView>(page).Single();
            var accent = (Color)Application.Current.Resources["AccentSecondary"];
            // Colors are compared by value against the AccentSecondary resource.
            return Tabs.Where(tab => bar.FindByName<Grid>(tab).BackgroundColor == accent).ToList();
        });
    }
}
