/*
 * Builds an "Activity" card as a Grid with three rows: a header with a title and underline, a body
 * listing activity entries, and a tappable footer that opens the full activity page. The
 * constructor copies the first five entries of the data manager's activity list, decides phone or
 * tablet layout from the main page width, and then draws everything once. Later changes to the
 * source list are not reflected unless DrawActivityFrame runs again. All colours and fonts come
 * from dataManager.Options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Controls.Widgets
{
    public class ActivityWidget : Grid
    {
        DataManager dataManager;
        bool b_TabletView;
        /// <summary>
        /// Snapshot of at most five entries, set in the constructor; the body draws only these.
        /// </summary>
        List<ActivityView> l_MenuActivities = new List<ActivityView>();
        public ActivityWidget(DataManager dm)
        {
            dataManager = dm;
            // If MainPage is null, the lifted comparison yields false, so the phone layout is
            // used. The width is read once, so later rotation or resizing has no effect.
            b_TabletView = Application.Current.MainPage?.Width > 500;
            l_MenuActivities = dataManager.l_ActivityEvents.Take(5).ToList();
            DrawActivityFrame();
        }

        /// <summary>
        /// Clears the children and the row and column definitions first, so a repeat call rebuilds
        /// the card instead of stacking a second copy. Rows are a fixed 30-unit header, then body
        /// and footer sharing the rest 6:1; the outer columns are 10-unit gutters on phone and
        /// zero-width on tablet.
        /// </summary>
        private void DrawActivityFrame()
        {
            if ((Grid)this != null)
            {
                ((Grid)this).Children.Clear();
                ((Grid)this).RowDefinitions.Clear();
                ((Grid)this).ColumnDefinitions.Clear();
                ((Grid)this).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
                ((Grid)this).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(6, GridUnitType.Star) });
                ((Grid)this).RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                ((Grid)this).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength((b_TabletView ? 0 : 10)) });
                ((Grid)this).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                ((Grid)this).ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength((b_TabletView ? 0 : 10)) });
                ((Grid)this).Children.Add(new Label() { Text = "Activity", Margin = new Thickness(10, 0), TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, FontSize = 18, VerticalTextAlignment = TextAlignment.Center }, 1, 0);
                ((Grid)this).Children.Add(new BoxView() { Color = dataManager.Options.LightGrey, HeightRequest = 1, VerticalOptions = LayoutOptions.End }, 1, 0);
                // Five equal star rows match the Take(5) limit. With fewer entries, the unused
                // rows stay empty but still take their share of the height.
                Grid stacker = new Grid() { Margin = new Thickness(10, 0) };
                stacker.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                stacker.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                stacker.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                stacker.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                stacker.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                int i = 0;
                foreach (ActivityView view in l_MenuActivities)
                {
                    Grid subgrid = new Grid() { Margin = new Thickness(5) };
                    subgrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50) });
                    subgrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    subgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
                    subgrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    FFImageLoading.Svg.Forms.SvgCachedImage image = new FFImageLoading.Svg.Forms.SvgCachedImage() { DownsampleToViewSize = true };

                    // The lower-cased comparison makes the extension check case-insensitive.
                    // Either branch needs Path to be an absolute URI, since the Uri constructor
                    // throws otherwise.
                    if (view.Path.ToLower().EndsWith(".svg"))
                    {
                        ((FFImageLoading.Forms.CachedImage)image).Source = FFImageLoading.Svg.Forms.SvgImageSource.FromUri(new Uri(view.Path));
                    }
                    else
                    {
                        ((FFImageLoading.Forms.CachedImage)image).Source = ImageSource.FromUri(new Uri(view.Path));
                    }

                    // The image spans column 0 across both rows; the entry text sits in the top
                    // row and the creation time in the bottom row, with heights split 2:1.
                    subgrid.Children.Add(image, 0, 1, 0, 2);
                    subgrid.Children.Add(new Label() { Text = view.Text, FontFamily = dataManager.Options.TextFamilyBold, VerticalTextAlignment = TextAlignment.Center, TextColor = dataManager.Options.DarkText }, 1, 0);
                    // ToString uses the current culture's default date format.
                    subgrid.Children.Add(new Label() { Text = view.UTC_Create_Date.ToString(), FontFamily = dataManager.Options.TextFamily, VerticalTextAlignment = TextAlignment.Center, TextColor = dataManager.Options.DarkText }, 1, 1);


                    stacker.Children.Add(subgrid, 0, i);
                    // Adds a divider at the bottom of every row except the last. For three
                    // entries, rows 0 and 1 get one and row 2 does not.
                    if (i < l_MenuActivities.Count - 1)
                    {
                        stacker.Children.Add(new BoxView() { HeightRequest = 1, Color = dataManager.Options.LightGrey, VerticalOptions = LayoutOptions.End }, 0, i);
                    }

                    i++;
                }
                ((Grid)this).Children.Add(stacker, 1, 1);

                // The footer has a stretching label column and a 40-unit column holding a grey box
                // under an arrow image rotated 180 degrees.
                Grid GViewFooter = new Grid();
                GViewFooter.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                GViewFooter.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
                // Spans both footer columns as the top divider line.
                GViewFooter.Children.Add(new BoxView() { Color = dataManager.Options.LightGrey, HeightRequest = 1, VerticalOptions = LayoutOptions.Start }, 0, 2, 0, 1);
                GViewFooter.Children.Add(new Label() { Text = "View All", TextColor = dataManager.Options.DarkText, FontFamily = dataManager.Options.TextFamilyBold, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(25, 5) });
                GViewFooter.Children.Add(new BoxView() { Color = dataManager.Options.LightGrey }, 1, 0);
                GViewFooter.Children.Add(new CachedImage() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.navigation_arrow_black.png"), Rotation = 180, DownsampleToViewSize=true }, 1, 0);
                GViewFooter.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() =>
                {
                    // FooterFocus is set before the push. The cast requires MainPage to be a
                    // NavigationPage.
                    dataManager.Options.FooterFocus = "Activity";
                    ((NavigationPage)Application.Current.MainPage).Navigation.PushAsync(new ActivityCenter(dataManager));
                }) });
                ((Grid)this).Children.Add(GViewFooter, 1, 2);
                // On phone, both 10-unit gutter columns are filled with the page background across
                // all three rows.
                if (!b_TabletView)
                {
                    ((Grid)this).Children.Add(new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = dataManager.Options.AppPageBackgroundColor }, 0, 1, 0, 3);
                    ((Grid)this).Children.Add(new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = dataManager.Options.AppPageBackgroundColor }, 2, 3, 0, 3);
                }

            }
        }


    }
}
