// Stands in for the platform renderers and the person's fingers: pages become platform-enabled when shown, get
// Appearing/Disappearing as a renderer would raise them, and taps, holds, typing and web view redirects reach the
// app's controls. Also finds controls and reads the texts on a page.
using System.Reflection;
using System.Runtime.CompilerServices;
using MelveLia.Effects;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MelveLia.Host
{
    public static partial class Phone
    {
        private static readonly FieldInfo hasAppeared = typeof(Page).GetField("_hasAppeared", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly ConditionalWeakTable<Page, object> tracked = new ConditionalWeakTable<Page, object>();

        // The top popup if any, else the page shown inside the main page.
        public static Page CurrentPage => Run(() =>
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                return popups[popups.Count - 1];
            }
            var main = Application.Current?.MainPage;
            var modals = main?.Navigation.ModalStack;
            return Inner(modals?.Count > 0 ? modals[modals.Count - 1] : main);
        });

        internal static void Attach(Application app)
        {
            Watch(app, nameof(Application.MainPage), () => app.MainPage, () => true);
            app.DescendantAdded += (sender, e) => Track(e.Element);
            app.PageAppearing += (sender, page) => OnShown(page);
        }

        // A renderer swaps what it shows when the main page or a flyout's detail changes.
        private static void Watch(BindableObject owner, string property, Func<Page> page, Func<bool> visible)
        {
            owner.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == property && page() != null && visible())
                {
                    Disappear(page());
                }
            };
            owner.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == property && visible())
                {
                    TrackTree(page());
                    Appear(page());
                }
            };
        }

        private static Page Inner(Page page) => page switch
        {
            FlyoutPage flyout => Inner(flyout.Detail),
            NavigationPage navigation => Inner(navigation.CurrentPage),
            TabbedPage tabs => Inner(tabs.CurrentPage),
            _ => page
        };

        private static bool HasAppeared(Page page) => (bool)hasAppeared.GetValue(page);

        // Page.SendAppearing passes on to a NavigationPage's current page but not into a FlyoutPage.
        private static void Appear(Page page)
        {
            page.SendAppearing();
            if (page is FlyoutPage flyout)
            {
                Appear(flyout.Flyout);
                Appear(flyout.Detail);
            }
        }

        private static void Disappear(Page page)
        {
            if (page is FlyoutPage flyout)
            {
                Disappear(flyout.Detail);
                Disappear(flyout.Flyout);
            }
            page.SendDisappearing();
        }

        private static void TrackTree(Element element)
        {
            Track(element);
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                TrackTree(child);
            }
        }

        private static void Track(Element element)
        {
            if (!(element is Page page))
            {
                return;
            }
            page.IsPlatformEnabled = true;
            if (!tracked.TryAdd(page, null))
            {
                return;
            }
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) => Swap(navigation, navigation.Navigation.NavigationStack.SkipLast(1).LastOrDefault(), e.Page);
                navigation.Popped += (sender, e) => Swap(navigation, e.Page, navigation.CurrentPage);
                navigation.PoppedToRoot += (sender, e) => Swap(navigation, ((PoppedToRootEventArgs)e).PoppedPages.LastOrDefault(), navigation.CurrentPage);
            }
            if (page is FlyoutPage flyout)
            {
                Watch(flyout, nameof(FlyoutPage.Detail), () => flyout.Detail, () => HasAppeared(flyout));
            }
        }

        // A navigation page on screen shows its new top page in place of the old one.
        private static void Swap(NavigationPage navigation, Page old, Page top)
        {
            if (HasAppeared(navigation))
            {
                if (old != null)
                {
                    Disappear(old);
                }
                Appear(top);
            }
        }

        private static void OnPopupPushed(object sender, PopupNavigationEventArgs e)
        {
            TrackTree(e.Page);
            Log("popup pushed: " + e.Page.GetType().Name);
        }

        private static void OnPopupPopped(object sender, PopupNavigationEventArgs e) => Log("popup popped: " + e.Page.GetType().Name);

        private static void OnShown(Page page)
        {
            Record(() => shown.Add(page));
            if (!(page is IPageContainer<Page> || page is FlyoutPage))
            {
                var texts = Texts(page).Select(t => "\n    | " + t.TrimEnd().Replace("\n", "\n    | "));
                Log($"page: {page.GetType().Name} \"{page.Title}\"{string.Concat(texts)}");
            }
        }

        public static void Click(Button button) => Run(() =>
        {
            Usable(button);
            ((IButtonController)button).SendClicked();
        });

        public static void Click(ImageButton button) => Run(() =>
        {
            Usable(button);
            ((IButtonController)button).SendClicked();
        });

        // The platform's press-and-hold (the app's LongPressEffect).
        public static void Hold(View view) => Run(() =>
        {
            Usable(view);
            // Runs the long-press command at once, with no press time and no touch events.
            LongPressEffect.GetCommand(view).Execute(LongPressEffect.GetCommandParameter(view));
        });

        public static void SetText(InputView input, string text) => Run(() =>
        {
            Usable(input);
            ((IElementController)input).SetValueFromRenderer(InputView.TextProperty, text);
        });

        /// <summary>
        /// Only Navigating is raised here. Nothing loads and no Navigated event follows, unlike a
        /// real web view.
        /// </summary>
        public static void Navigating(WebView webView, string url) => Run(() =>
        {
            ((IWebViewController)webView).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, url));
        });

        public static void Tap(ListView list, object item) => Run(() =>
        {
            Usable(list);
            list.NotifyRowTapped(((ITemplatedItemsView<Cell>)list).TemplatedItems.GetGlobalIndexOfItem(item), null);
        });

        public static T Find<T>(Element root, string name) where T : Element => Run(() => root.FindByName<T>(name));

        // The first visible T (Button, Label, ...) whose text is the given one.
        public static T FindByText<T>(Element root, string text) where T : Element =>
            Run(() => Walk(root).OfType<T>().FirstOrDefault(e => TextOf(e)?.Trim() == text));

        public static IReadOnlyList<T> FindAll<T>(Element root) where T : Element => Run(() => Walk(root).OfType<T>().ToList());

        // The texts of the visible labels and buttons, in visual-tree order.
        public static IReadOnlyList<string> Texts(Element root) =>
            Run(() => Walk(root).Select(TextOf).Where(t => !string.IsNullOrEmpty(t)).ToList());

        private static string TextOf(Element element) => element switch
        {
            Label label when label.FormattedText != null => label.FormattedText.ToString(),
            Label label => label.Text,
            Button button => button.Text,
            _ => null
        };

        private static List<Element> Walk(Element root)
        {
            var found = new List<Element>();
            Collect(root, found);
            return found;
        }

        private static void Collect(Element element, List<Element> found)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            found.Add(element);
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Collect(child, found);
            }
            if (element is ListView list && !list.IsGroupingEnabled)
            {
                foreach (var cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems)
                {
                    Collect(cell, found);
                }
            }
            else if (element is ItemsView items)
            {
                foreach (var view in Realize(items))
                {
                    Collect(view, found);
                }
            }
        }

        // What a CollectionView renderer would show: one templated view per item, or the empty view.
        private static IEnumerable<Element> Realize(ItemsView view)
        {
            // Builds a view for every item, while a CollectionView renderer creates them only as
            // they scroll into view.
            var items = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                return view.EmptyView is View empty ? new[] { empty }
                    : view.EmptyView is string text ? new[] { new Label { Text = text } }
                    : Array.Empty<Element>();
            }
            return items.Select(item =>
            {
                var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                var content = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                content.BindingContext = item;
                return (Element)content;
            }).ToList();
        }

        /// <summary>
        /// Throws for a hidden or disabled control, where a real screen would just not pass the
        /// touch on.
        /// </summary>
        private static void Usable(VisualElement element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                {
                    throw new InvalidOperationException($"{element.GetType().Name} is hidden.");
                }
            }
            if (!element.IsEnabled)
            {
                throw new InvalidOperationException($"{element.GetType().Name} is disabled.");
            }
        }
    }
}
