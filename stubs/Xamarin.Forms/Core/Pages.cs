// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Pages without a screen: Appearing/Disappearing follow what would be visible, alerts and action sheets
// are answered through hooks that a host or test sets, NavigationPage keeps a real stack.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>Answers DisplayAlert: true for accept. For the one-button alert, accept is null.</summary>
    public delegate Task<bool> AlertHandler(Page page, string title, string message, string accept, string cancel);

    /// <summary>Answers DisplayActionSheet with the text of the chosen button (or cancel/destruction).</summary>
    public delegate Task<string> ActionSheetHandler(Page page, string title, string cancel, string destruction, string[] buttons);

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create("BackgroundImage", typeof(string), typeof(Page), null);
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create("BackgroundImageSource", typeof(ImageSource), typeof(Page), null);

        /// <summary>Set by the host or a test; with none, an alert takes its accept (or only) button.</summary>
        public static AlertHandler AlertHandler { get; set; }

        /// <summary>Set by the host or a test; with none, an action sheet takes its first button.</summary>
        public static ActionSheetHandler ActionSheetHandler { get; set; }

        readonly ElementCollection<ToolbarItem> toolbarItems;

        public Page()
        {
            toolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public string BackgroundImage { get { return (string)GetValue(BackgroundImageProperty); } set { SetValue(BackgroundImageProperty, value); } }
        public ImageSource BackgroundImageSource { get { return (ImageSource)GetValue(BackgroundImageSourceProperty); } set { SetValue(BackgroundImageSourceProperty, value); } }

        public IList<ToolbarItem> ToolbarItems
        {
            get { return toolbarItems; }
        }

        public override IEnumerable<Element> LogicalChildren
        {
            get { return toolbarItems.ToList(); }
        }

        /// <summary>True between Appearing and Disappearing.</summary>
        public bool IsAppeared { get; private set; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        internal override Thickness ChildInset
        {
            get { return Padding; }
        }

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        /// <summary>True when the page handled the back button itself.</summary>
        protected virtual bool OnBackButtonPressed()
        {
            var app = Parent as Application;
            if (app != null && app.ModalStack.Contains(this))
            {
                app.PopModal();
                return true;
            }
            return false;
        }

        /// <summary>What the platform does for the hardware back button; the host calls it on the top page.</summary>
        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        public void SendAppearing()
        {
            if (IsAppeared)
                return;
            IsAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var child in VisibleChildPages)
                child.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!IsAppeared)
                return;
            foreach (var child in VisibleChildPages)
                child.SendDisappearing();
            IsAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        internal virtual IEnumerable<Page> VisibleChildPages
        {
            get { return Enumerable.Empty<Page>(); }
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return Shown(() => AlertHandler == null ? Task.FromResult(true) : AlertHandler(this, title, message, null, cancel));
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return Shown(() => AlertHandler == null ? Task.FromResult(true) : AlertHandler(this, title, message, accept, cancel));
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            buttons = buttons ?? new string[0];
            return Shown(() => ActionSheetHandler != null ? ActionSheetHandler(this, title, cancel, destruction, buttons)
                : Task.FromResult(buttons.Length > 0 ? buttons[0] : destruction ?? cancel));
        }

        // As on a phone, the dialog shows once the main thread is free, and the call returns before it is answered
        static Task<T> Shown<T>(Func<Task<T>> answer)
        {
            var done = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(async () => done.SetResult(await answer()));
            return done.Task;
        }
    }

    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) =>
            {
                var self = (ContentPage)b;
                if (o != null)
                    self.ChildRemoved((View)o);
                if (n != null)
                    self.ChildAdded((View)n);
            });

        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                var c = Content;
                return c == null ? base.LogicalChildren : new Element[] { c }.Concat(base.LogicalChildren);
            }
        }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page)
        {
            Page = page;
        }

        public Page Page { get; private set; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.Create("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.Create("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.Create("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create("BarTextColor", typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            stack.Add(root);
            ChildAdded(root);
        }

        public Color BarBackgroundColor { get { return (Color)GetValue(BarBackgroundColorProperty); } set { SetValue(BarBackgroundColorProperty, value); } }
        public Color BarTextColor { get { return (Color)GetValue(BarTextColorProperty); } set { SetValue(BarTextColorProperty, value); } }

        public Page CurrentPage
        {
            get { return stack.Count == 0 ? null : stack[stack.Count - 1]; }
        }

        public Page RootPage
        {
            get { return stack.Count == 0 ? null : stack[0]; }
        }

        internal IReadOnlyList<Page> Stack
        {
            get { return stack.AsReadOnly(); }
        }

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;

        public static void SetHasNavigationBar(BindableObject page, bool value) { page.SetValue(HasNavigationBarProperty, value); }
        public static void SetHasBackButton(Page page, bool value) { page.SetValue(HasBackButtonProperty, value); }
        public static void SetBackButtonTitle(BindableObject page, string value) { page.SetValue(BackButtonTitleProperty, value); }

        public override IEnumerable<Element> LogicalChildren
        {
            get { return stack.Cast<Element>().Concat(base.LogicalChildren).ToList(); }
        }

        internal override IEnumerable<Page> VisibleChildPages
        {
            get
            {
                var current = CurrentPage;
                return current == null ? Enumerable.Empty<Page>() : new[] { current };
            }
        }

        public Task PushAsync(Page page)
        {
            return PushAsync(page, true);
        }

        public Task PushAsync(Page page, bool animated)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            // Only this stack is checked, so a page that already has another parent is accepted;
            // Xamarin.Forms throws this exception for any page that has a parent.
            if (stack.Contains(page))
                throw new InvalidOperationException("Page must not already have a parent.");
            var old = CurrentPage;
            stack.Add(page);
            ChildAdded(page);
            if (IsAppeared)
            {
                if (old != null)
                    old.SendDisappearing();
                page.SendAppearing();
            }
            OnPropertyChanged(nameof(CurrentPage));
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            // The animated flag is ignored, and the task is already complete on return; in
            // Xamarin.Forms it completes only after the platform has finished the push.
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            return PopAsync(true);
        }

        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            stack.RemoveAt(stack.Count - 1);
            if (IsAppeared)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            // as on a phone, the page leaves once its pop has run: a push it asks for right after goes to this stack
            Device.BeginInvokeOnMainThread(() => { if (!stack.Contains(page)) ChildRemoved(page); });
            OnPropertyChanged(nameof(CurrentPage));
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync()
        {
            return PopToRootAsync(true);
        }

        public Task PopToRootAsync(bool animated)
        {
            if (stack.Count <= 1)
                return Task.CompletedTask;
            var top = CurrentPage;
            var removed = stack.Skip(1).ToList();
            stack.RemoveRange(1, stack.Count - 1);
            if (IsAppeared)
            {
                top.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            foreach (var page in removed)
                ChildRemoved(page);
            OnPropertyChanged(nameof(CurrentPage));
            return Task.CompletedTask;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            int index = stack.IndexOf(before);
            if (index < 0)
                throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            if (stack.Contains(page))
                throw new ArgumentException("Cannot insert page which is already in the navigation stack");
            stack.Insert(index, page);
            ChildAdded(page);
        }

        internal void RemovePage(Page page)
        {
            if (page == CurrentPage && stack.Count == 1)
                throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (page == CurrentPage)
            {
                PopAsync();
                return;
            }
            if (!stack.Remove(page))
                throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            ChildRemoved(page);
        }

        protected override bool OnBackButtonPressed()
        {
            var current = CurrentPage;
            if (current != null && current.SendBackButtonPressed())
                return true;
            if (stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ObservableCollection<T> children = new ObservableCollection<T>();
        T currentPage;

        protected MultiPage()
        {
            children.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (T page in e.OldItems)
                        ChildRemoved(page);
                if (e.NewItems != null)
                    foreach (T page in e.NewItems)
                        ChildAdded(page);
                if (currentPage == null || !children.Contains(currentPage))
                    CurrentPage = children.FirstOrDefault();
            };
        }

        public IList<T> Children
        {
            get { return children; }
        }

        public T CurrentPage
        {
            get { return currentPage; }
            set
            {
                if (currentPage == value)
                    return;
                var old = currentPage;
                OnPropertyChanging(nameof(CurrentPage));
                currentPage = value;
                if (IsAppeared)
                {
                    if (old != null)
                        old.SendDisappearing();
                    if (value != null)
                        value.SendAppearing();
                }
                OnPropertyChanged(nameof(CurrentPage));
                CurrentPageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CurrentPageChanged;

        public override IEnumerable<Element> LogicalChildren
        {
            get { return children.Cast<Element>().Concat(base.LogicalChildren).ToList(); }
        }

        internal override IEnumerable<Page> VisibleChildPages
        {
            get { return currentPage == null ? Enumerable.Empty<Page>() : new Page[] { currentPage }; }
        }
    }

    public class CarouselPage : MultiPage<ContentPage>
    {
    }
}
