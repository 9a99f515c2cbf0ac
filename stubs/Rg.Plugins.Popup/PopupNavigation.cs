// Stand-in for the Rg.Plugins.Popup package (not served): popup pages shown above the main page.
// Nothing renders; a pushed popup joins the application's logical tree, appears, and is kept on a stack.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }

        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popped;
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public class PopupNavigation : IPopupNavigation
    {
        private readonly List<PopupPage> stack = new List<PopupPage>();

        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        public event EventHandler<PopupNavigationEventArgs> Pushed;

        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(() => Push(page, animate));
        }

        public Task PopAsync(bool animate = true)
        {
            return OnMainThread(() => Pop(animate));
        }

        // Popups are views: like the package, the stack is changed on the main thread only.
        private static Task OnMainThread(Action action)
        {
            if (!Device.IsInvokeRequired)
            {
                action();
                return Task.CompletedTask;
            }
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// The animate flag only reaches the event arguments and nothing is animated, whereas the
        /// package plays the popup's animation when it is true.
        /// </summary>
        private void Push(PopupPage page, bool animate)
        {
            // A page that is already on the stack is added a second time here, whereas the
            // package's PushAsync throws InvalidOperationException for a page that has been pushed
            // already.
            stack.Add(page);
            page.Parent = Application.Current;
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            page.SendAppearing();
        }

        private void Pop(bool animate)
        {
            if (stack.Count == 0)
            {
                throw new IndexOutOfRangeException("No Page in PopupStack");
            }
            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            page.SendDisappearing();
            page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }
    }
}
