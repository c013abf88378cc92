// Stand-in for Xamarin.Forms pages: Page, ContentPage, NavigationPage (page stack, Appearing/Disappearing) and alerts answered by the host.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class ToolbarItem : Element
    {
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs()
        {
        }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }

        void RemovePage(Page page);
    }

    /// <summary>A screen. Appearing/Disappearing follow what is shown (Application.MainPage, the top of a
    /// NavigationPage); the host sends the back key with SendBackButtonPressed.</summary>
    public partial class Page : VisualElement
    {
        private static readonly INavigation NoNavigation = new NavigationPage.Stack(null);
        private bool shown;

        public event EventHandler Appearing;

        public event EventHandler Disappearing;

        /// <summary>
        /// A plain property here, so changing it raises no property change, whereas Title is
        /// bindable in Xamarin.Forms.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// A plain list, so added items get no Parent or binding context from the page.
        /// Xamarin.Forms makes the page the parent of each toolbar item.
        /// </summary>
        public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();

        /// <summary>The stack of the NavigationPage holding this page (an empty one outside any).</summary>
        public INavigation Navigation => this is NavigationPage self ? self.stack
            : Parent is NavigationPage np ? np.stack : NoNavigation;

        /// <summary>True between Appearing and Disappearing.</summary>
        internal bool IsShown => shown;

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return FormsHost.Show(new Alert(this, AlertKind.Alert, title, message, null, cancel, null, new string[0]));
        }

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            string answer = await FormsHost.Show(new Alert(this, AlertKind.Confirm, title, message, accept, cancel, null,
                new string[0]));
            return answer == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return FormsHost.Show(new Alert(this, AlertKind.ActionSheet, title, null, null, cancel, destruction,
                buttons ?? new string[0]));
        }

        /// <summary>Host: the back key. True when the page (or its stack) handled it; false lets the app go back.</summary>
        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }

        internal virtual void SendAppearing()
        {
            if (shown)
                return;
            shown = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        internal virtual void SendDisappearing()
        {
            if (!shown)
                return;
            shown = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ContentPage : Page
    {
        private View content;

        public View Content
        {
            get => content;
            set
            {
                Release(content);
                content = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<BindableObject> ContextChildren()
        {
            yield return content;
        }
    }

    /// <summary>A stack of pages: only the top one (CurrentPage) is shown.</summary>
    public class NavigationPage : Page
    {
        internal static readonly BindableProperty HasBackButtonProperty =
            BindableProperty.Create("HasBackButton", typeof(bool), typeof(NavigationPage), true);

        internal static readonly BindableProperty HasNavigationBarProperty =
            BindableProperty.Create("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        internal static readonly BindableProperty TitleIconImageSourceProperty =
            BindableProperty.Create("TitleIconImageSource", typeof(ImageSource), typeof(NavigationPage));

        internal static readonly BindableProperty TitleViewProperty =
            BindableProperty.Create("TitleView", typeof(View), typeof(NavigationPage));

        internal readonly Stack stack;

        public NavigationPage(Page root)
        {
            stack = new Stack(this);
            stack.Pages.Add(root);
            Adopt(root);
        }

        public event EventHandler<NavigationEventArgs> Popped;

        public Page CurrentPage => stack.Pages.Count == 0 ? null : stack.Pages[stack.Pages.Count - 1];

        public Color BarBackgroundColor { get; set; }

        public Color BarTextColor { get; set; }

        public static void SetHasBackButton(Page page, bool value)
        {
            page.SetValue(HasBackButtonProperty, value);
        }

        public static void SetHasNavigationBar(BindableObject page, bool value)
        {
            page.SetValue(HasNavigationBarProperty, value);
        }

        public static void SetTitleIconImageSource(BindableObject bindable, ImageSource value)
        {
            bindable.SetValue(TitleIconImageSourceProperty, value);
        }

        public static void SetTitleView(BindableObject bindable, View value)
        {
            bindable.SetValue(TitleViewProperty, value);
        }

        /// <summary>
        /// Raises no Pushed event here, unlike Xamarin.Forms.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            Page old = CurrentPage;
            stack.Pages.Add(page);
            Adopt(page);
            if (IsShown)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        /// <summary>Removes the top page (not the root); null when only the root is left.</summary>
        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Pages.Count < 2)
                return Task.FromResult<Page>(null);
            Page page = CurrentPage;
            stack.Pages.RemoveAt(stack.Pages.Count - 1);
            if (IsShown)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            Release(page);
            // The args carry no page here, while in Xamarin.Forms NavigationEventArgs.Page is the
            // popped page.
            Popped?.Invoke(this, new NavigationEventArgs());
            return Task.FromResult(page);
        }

        /// <summary>
        /// Raises no PoppedToRoot event here, unlike Xamarin.Forms.
        /// </summary>
        public Task PopToRootAsync(bool animated)
        {
            if (stack.Pages.Count < 2)
                return Task.CompletedTask;
            Page top = CurrentPage;
            var removed = stack.Pages.GetRange(1, stack.Pages.Count - 1);
            stack.Pages.RemoveRange(1, stack.Pages.Count - 1);
            if (IsShown)
            {
                top.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            foreach (Page p in removed)
                Release(p);
            return Task.CompletedTask;
        }

        /// <summary>The top page handles the back key first; otherwise the stack pops while it has more than the root.</summary>
        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
                return true;
            if (stack.Pages.Count < 2)
                return false;
            PopAsync(true);
            return true;
        }

        internal override void SendAppearing()
        {
            if (IsShown)
                return;
            base.SendAppearing();
            CurrentPage?.SendAppearing();
        }

        internal override void SendDisappearing()
        {
            if (!IsShown)
                return;
            CurrentPage?.SendDisappearing();
            base.SendDisappearing();
        }

        internal override IEnumerable<BindableObject> ContextChildren() => stack.Pages;

        internal sealed class Stack : INavigation
        {
            private readonly NavigationPage owner;

            internal Stack(NavigationPage owner)
            {
                this.owner = owner;
            }

            internal List<Page> Pages { get; } = new List<Page>();

            public IReadOnlyList<Page> NavigationStack => Pages;

            /// <summary>Removes a page below the top without events; the top page is popped instead.</summary>
            public void RemovePage(Page page)
            {
                if (owner == null)
                    throw new InvalidOperationException("The page is not in a NavigationPage.");
                int i = Pages.IndexOf(page);
                if (i < 0)
                    throw new ArgumentException("Page to remove must be contained on this Navigation Page.");
                if (i == Pages.Count - 1)
                {
                    if (i == 0)
                        throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
                    owner.PopAsync(false);
                    return;
                }
                Pages.RemoveAt(i);
                Release(page);
            }
        }
    }
}
