/*
 * Builds a horizontal scrolling strip of tab labels, one per pathway item passed in, shown inside
 * a PathwayAction page. Each tab is a white Grid whose ClassId is the item's AlternativeAction.
 * The tab matching the current page gets the primary text colour and an underline BoxView. The
 * other tabs share one tap handler that calls PathwayCarousel.SwitchPage with their ClassId. After
 * the tabs are built, a timer scrolls the strip toward the underlined tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using Xamarin.Essentials;
namespace Bravatec.Xamarin.Shell
{
    public class PathwayTerms : ScrollView
    {
        PathwayAction sp_CurrentPage;
        StackLayout sl;
        PathwayCarousel pc_Parent;
        double d_DeviceWidth;

        internal double PathwayActionsWidth
        {
            get { return sl.Width; }
        }

        public PathwayTerms(DataManager dm, List<PathwayItem> l_Folders, PathwayCarousel pc, PathwayAction CurrentPage, string ActionTypes = "")
        {
            pc_Parent = pc;
            sp_CurrentPage = CurrentPage;
            Padding = 0;
            HeightRequest = 45;
            this.Orientation = ScrollOrientation.Horizontal;

            sl = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0
            };

            Content = sl;

            var tap = new TapGestureRecognizer();

            // Tabs appear in ascending GroupOrder.
            foreach (PathwayItem pFolder in l_Folders.OrderBy(o => o.GroupOrder))
            {
                string Title;
                // With an ActionTypes filter, items whose AlternativeAction lacks that substring
                // are skipped; items with a null AlternativeAction are kept.
                if ((ActionTypes != "") && pFolder.AlternativeAction != null && !pFolder.AlternativeAction.Contains(ActionTypes))
                {
                    continue;
                }

                Grid g = new Grid()  // (have a grid in case we want any extra padding/spacing)
                {
                    ClassId = pFolder.AlternativeAction,
                    Padding = new Thickness(25, 5),
                    BackgroundColor = Color.White
                };

                Label l = new Label
                {
                    XAlign = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 12,
                    TextColor = CurrentPage.ClassId == pFolder.AlternativeAction ? dm.Options.Primary : dm.Options.Secondary
                };

                // When the carousel categorises, the label shows CategoryAction, but the ClassId
                // and tap target still use AlternativeAction.
                Title = pFolder.AlternativeAction;
                if (pc.b_CategoriseItems)
                    Title = pFolder.CategoryAction;

                // Two names are mapped case-insensitively to display text, e.g. "ELearning" shows
                // "Courses"; any other title is shown as is.
                switch (Title.ToLower())
                {
                    case "elearning":
                        l.Text = "Courses";
                        break;
                    case "authorisationgroups":
                        l.Text = "Authorisation Groups";
                        break;
                    default:
                        l.Text = Title;
                        break;
                }

                g.Children.Add(l);

                // The underline marks the active tab; ScrollIntoView finds it by the type name of
                // the grid's children.
                if (CurrentPage.ClassId == pFolder.AlternativeAction)
                {
                    g.Children.Add(new BoxView
                    {
                        HeightRequest = 2,
                        BackgroundColor = dm.Options.PageBackground,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(0, 0, 0, 5),
                        VerticalOptions = LayoutOptions.End
                    });
                }
                sl.Children.Add(g);

                // The active tab gets no tap handler, so tapping it does nothing.
                if (CurrentPage.ClassId != g.ClassId)
                {
                    g.GestureRecognizers.Add(tap);
                }
            }
            // One recognizer is shared by every tab, so sender tells which tab was tapped; the tab
            // dims and then fades back over 250 ms while the carousel swaps pages.
            tap.Tapped += (sender, e) =>
            {
                Grid g = (Grid)sender;
                g.Opacity = 0.5;
                g.FadeTo(1, 250);
                pc_Parent.SwitchPage(g.ClassId);
            };

            // d_DeviceWidth has not been assigned yet, so 0 is passed; the method only stores it,
            // and ScrollIntoView does not read it.
            DelayedScrollIntoView(d_DeviceWidth);
        }

        internal void DelayedScrollIntoView(double DeviceWidth)
        {
            d_DeviceWidth = DeviceWidth;

            // Runs ScrollIntoView once after 0.75 seconds; it returns false, so the timer does not
            // repeat.
            Device.StartTimer(TimeSpan.FromSeconds(0.75), ScrollIntoView);

        }
        private bool ScrollIntoView()
        {

            // Each tab is counted as 90 units wide, and pos adds 90 for each tab before the active
            // one. For example, an active third tab gives 180, which is reset to 0, while an
            // active fifth tab gives 360. With no active tab, pos is 90 times the tab count.
            double pos = 0;

            foreach (Grid g in sl.Children)
            {
                if (g.Children.Count(cw => cw.GetType().ToString().EndsWith("BoxView")) > 0)
                {
                    break;
                }
                pos = pos + 90;
            }

            if (pos <= 180)
                pos = 0;

            // The scroll is animated and is not awaited.
            this.ScrollToAsync(pos, 0, true);

            return false;
        }
    }
}
