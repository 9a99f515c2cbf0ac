// Jobs 1-3: the splash and the EULA on a first start, accepting it, and the subscription check or offer.
using MelveLia.Host;
using MelveLia.Views;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace MelveLia.Tests
{
    public sealed class StartTests : PhoneTest
    {
        /// <summary>
        /// The exact message expected on ErrorPage; since Phone.Texts is searched as a collection
        /// here, one text on the page must equal this string as a whole.
        /// </summary>
        private const string SubscriptionError = "Use of this app requires a subscription. Please restart the app and try again.";

        /// <summary>
        /// Each title is searched as a substring of the disclaimer's joined texts, so only its
        /// presence is checked, not its order or position.
        /// </summary>
        private static readonly string[] DisclaimerTitles =
        {
            "Legal Disclaimer", "Terms and Conditions", "Disclaimer of Liability",
            "User Content and Submissions", "Privacy Policy", "Intellectual Property"
        };

        public StartTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void FirstStartShowsTheSplashThenTheDisclaimerWithEveryText()
        {
            Start();
            var disclaimer = WaitForPage<InitialDisclaimer>();
            // Phone.Shown lists the pages in the order they appeared; index 0 being the splash and
            // index 1 the disclaimer proves no page came between them.
            var shown = Phone.Shown;
            Assert.IsType<PlaceholderPage>(shown[0]);
            Assert.Same(disclaimer, shown[1]);
            var text = string.Join("\n", Phone.Texts(disclaimer));
            Assert.All(DisclaimerTitles, title => Assert.Contains(title, text));
            Assert.NotNull(Phone.FindByText<Button>(disclaimer, "ACCEPT"));
            AssertNoErrors();
        }

        [Fact]
        public void AcceptingOnAndroidUnpaidStoresTheEulaAndShowsTheSubscriptionError()
        {
            // The platform name picks the flow: on Android, accepting goes straight to the
            // purchase check, while on iOS it first offers SubscriptionsPage.
            Start("Android");
            Click(WaitForPage<InitialDisclaimer>(), "ACCEPT");
            Assert.Contains(SubscriptionError, Phone.Texts(WaitForPage<ErrorPage>()));

            // The restart keeps Application.Current.Properties, so the flag stored on accept must
            // still read true and the app must skip the disclaimer.
            Phone.Restart();
            Assert.True(Phone.Run(() => (bool)Application.Current.Properties["EulaAccepted"]));
            Assert.Contains(SubscriptionError, Phone.Texts(WaitForPage<ErrorPage>()));
            Assert.True(App.IsEulaAccpeted);
            Assert.DoesNotContain(Phone.Shown, page => page is InitialDisclaimer);
            AssertNoErrors();
        }

        [Fact]
        public void AcceptingOnAndroidPaidShowsTheLoginPage()
        {
            // The purchase is recorded before Start, so the check made on ACCEPT finds it.
            CrossInAppBilling.Current.RecordPurchase("melvelia.subscription");
            Start("Android");
            Click(WaitForPage<InitialDisclaimer>(), "ACCEPT");
            WaitForPage<LoginPage>();
            AssertNoErrors();
        }

        [Fact]
        public void AcceptingOnIosUnpaidOffersTheSubscriptionAndSubscribingUnpaidShowsTheError()
        {
            Start("iOS");
            Click(WaitForPage<InitialDisclaimer>(), "ACCEPT");
            Click(WaitForPage<SubscriptionsPage>(), "Subscribe");
            Assert.Contains(SubscriptionError, Phone.Texts(WaitForPage<ErrorPage>()));
            AssertNoErrors();
        }

        [Fact]
        public void SubscribingOnIosWithAPurchaseShowsTheLoginPage()
        {
            Start("iOS");
            Click(WaitForPage<InitialDisclaimer>(), "ACCEPT");
            var offer = WaitForPage<SubscriptionsPage>();
            // The purchase is recorded only after the offer is on screen, so just the Subscribe
            // click can see it.
            CrossInAppBilling.Current.RecordPurchase("melvelia.subscription.year");
            Click(offer, "Subscribe");
            WaitForPage<LoginPage>();
            AssertNoErrors();
        }

        [Fact]
        public void DenyingTheSubscriptionOnIosShowsTheError()
        {
            Start("iOS");
            Click(WaitForPage<InitialDisclaimer>(), "ACCEPT");
            // Deny leads to the same error as subscribing without a purchase.
            Click(WaitForPage<SubscriptionsPage>(), "Deny");
            Assert.Contains(SubscriptionError, Phone.Texts(WaitForPage<ErrorPage>()));
            AssertNoErrors();
        }
    }
}
