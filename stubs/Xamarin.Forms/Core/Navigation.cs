// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// INavigation of a page or view: the stack belongs to the NavigationPage it sits in, the modal stack to the Application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        void InsertPageBefore(Page page, Page before);
        void RemovePage(Page page);
    }

    internal class NavigationProxy : INavigation
    {
        readonly Element owner;

        public NavigationProxy(Element owner)
        {
            this.owner = owner;
        }

        /// <summary>The NavigationPage itself, or the nearest one above the element.</summary>
        NavigationPage FindNavigationPage()
        {
            for (Element e = owner; e != null; e = e.Parent)
            {
                var nav = e as NavigationPage;
                if (nav != null)
                    return nav;
            }
            return null;
        }

        NavigationPage RequireNavigationPage()
        {
            var nav = FindNavigationPage();
            if (nav == null)
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            return nav;
        }

        static Application App
        {
            get
            {
                var app = Application.Current;
                if (app == null)
                    throw new InvalidOperationException("There is no Application.");
                return app;
            }
        }

        public IReadOnlyList<Page> NavigationStack
        {
            get
            {
                var nav = FindNavigationPage();
                return nav == null ? new List<Page>() : nav.Stack.ToList();
            }
        }

        public IReadOnlyList<Page> ModalStack
        {
            get { return Application.Current == null ? new List<Page>() : Application.Current.ModalStack.ToList(); }
        }

        public Task PushAsync(Page page) { return RequireNavigationPage().PushAsync(page, true); }
        public Task PushAsync(Page page, bool animated) { return RequireNavigationPage().PushAsync(page, animated); }
        public Task<Page> PopAsync() { return RequireNavigationPage().PopAsync(true); }
        public Task<Page> PopAsync(bool animated) { return RequireNavigationPage().PopAsync(animated); }
        public Task PopToRootAsync() { return RequireNavigationPage().PopToRootAsync(true); }
        public Task PopToRootAsync(bool animated) { return RequireNavigationPage().PopToRootAsync(animated); }
        public void InsertPageBefore(Page page, Page before) { RequireNavigationPage().InsertPageBefore(page, before); }
        public void RemovePage(Page page) { RequireNavigationPage().RemovePage(page); }

        public Task PushModalAsync(Page page) { return PushModalAsync(page, true); }

        public Task PushModalAsync(Page page, bool animated)
        {
            // The animated flag is ignored, and the task is already complete once the page is on
            // the modal stack; Xamarin.Forms completes it only after the platform has shown the
            // page.
            App.PushModal(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() { return PopModalAsync(true); }

        public Task<Page> PopModalAsync(bool animated)
        {
            return Task.FromResult(App.PopModal());
        }
    }
}
