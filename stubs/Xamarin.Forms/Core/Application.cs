// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Application: Current, MainPage and the modal stack (with Appearing/Disappearing of the visible page),
// and the lifecycle calls a host makes (SendStart/SendSleep/SendResume).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        /// <summary>The size pages get when shown, as a phone screen in device-independent units.</summary>
        internal static readonly Rectangle ScreenBounds = new Rectangle(0, 0, 360, 640);

        readonly List<Page> modalStack = new List<Page>();
        Page mainPage;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (mainPage == value)
                    return;
                var old = mainPage;
                OnPropertyChanging(nameof(MainPage));
                var visible = VisiblePage;
                mainPage = value;
                value.Parent = this;
                value.Layout(ScreenBounds);
                // as on Android, a new main page replaces the whole navigation, modal pages included
                var modals = modalStack.ToList();
                modalStack.Clear();
                if (visible != null)
                    visible.SendDisappearing();
                foreach (var page in modals)
                {
                    if (page.Parent == this)
                        page.Parent = null;
                }
                if (old != null && old.Parent == this)
                    old.Parent = null;
                value.SendAppearing();
                OnPropertyChanged(nameof(MainPage));
            }
        }

        public IReadOnlyList<Page> ModalStack
        {
            get { return modalStack.AsReadOnly(); }
        }

        /// <summary>The page on top: the last modal page, or MainPage.</summary>
        public Page VisiblePage
        {
            get { return modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : mainPage; }
        }

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                var list = new List<Element>();
                if (mainPage != null)
                    list.Add(mainPage);
                list.AddRange(modalStack);
                return list;
            }
        }

        internal void PushModal(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            var old = VisiblePage;
            modalStack.Add(page);
            page.Parent = this;
            page.Layout(ScreenBounds);
            if (old != null)
                old.SendDisappearing();
            page.SendAppearing();
        }

        internal Page PopModal()
        {
            if (modalStack.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = modalStack[modalStack.Count - 1];
            modalStack.RemoveAt(modalStack.Count - 1);
            page.SendDisappearing();
            var now = VisiblePage;
            if (now != null)
                now.SendAppearing();
            if (page.Parent == this)
                page.Parent = null;
            return page;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>Called by the host when the app starts.</summary>
        public void SendStart()
        {
            OnStart();
        }

        /// <summary>Called by the host when the app goes to the background.</summary>
        public void SendSleep()
        {
            OnSleep();
        }

        /// <summary>Called by the host when the app comes back.</summary>
        public void SendResume()
        {
            OnResume();
        }
    }
}
