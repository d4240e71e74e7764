/*
 * Rebuilds the menu's Activity card from l_MenuActivities each time DrawActivityFrame runs. The
 * card's grid is wiped and filled with three rows: a title header, a body with one row per
 * activity (icon, text and creation date), and a "View All" footer that opens an ActivityCenter
 * page. The tablet flag chooses which scroller holds the card and whether 10-unit side gutters are
 * drawn. Colours and fonts come from o_options, and the pushed page receives DataManager.
 */
using System;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;
using Plugin.Media;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    public partial class MainMenuV3 : BaseMenuData
    {
        private void DrawActivityFrame()
        {
            // The card is child index 1 of the chosen scroller. If that child is not a Grid, the
            // cast yields null and nothing is drawn.
            Grid gActivity = b_TabletView ? sl_MainScroller.Children[1] as Grid : cv_MainScroller.Children[1] as Grid;
            if (gActivity != null)
            {
                // Clearing children and definitions first lets the method run again without
                // stacking a second layout on the first.
                gActivity.Children.Clear();
                gActivity.RowDefinitions.Clear();
                gActivity.ColumnDefinitions.Clear();
                // The header is fixed at 30 units, and the body and footer share the rest 6:1.
                // With 700 units left, the body gets 600 and the footer 100.
                gActivity.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
                gActivity.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(6, GridUnitType.Star) });
                gActivity.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                // The outer columns are 10-unit gutters on phone and zero width on tablet, so
                // content always sits in column 1.
                gActivity.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(b_TabletView ? 0 : 10) });
                gActivity.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                gActivity.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(b_TabletView ? 0 : 10) });

                gActivity.Children.Add(new Label() { Margin = new Thickness(10, 0), Text = "Activity", TextColor = o_options.DarkText, FontFamily = o_options.TextFamilyBold, FontSize = 18, VerticalTextAlignment = TextAlignment.Center }, 1, 0);
                // The line shares the title's cell and is aligned to End, so it underlines the
                // header.
                gActivity.Children.Add(new BoxView() { HeightRequest = 1, Color = o_options.LightGrey, VerticalOptions = LayoutOptions.End }, 1, 0);

                // The body defines five equal-height rows, one slot per activity.
                Grid g = new Grid() { Margin = new Thickness(10, 0)};
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                int iIndex = 0;
                foreach (ActivityView av in l_MenuActivities)
                {
                    // Each item has a 50-unit icon column beside a text column, split 2:1 into a
                    // title row and a date row.
                    Grid gActivityItem = new Grid() { Margin = 5 };
                    gActivityItem.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50) });
                    gActivityItem.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                    gActivityItem.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
                    gActivityItem.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                    CachedImage cImage = new SvgCachedImage() { DownsampleToViewSize = true };
                    // The extension check ignores case, so "icon.SVG" also loads through the SVG
                    // source. av.Path must be an absolute URI, or the Uri constructor throws.
                    if (av.Path.ToLower().EndsWith(".svg"))
                        cImage.Source = SvgImageSource.FromUri(new Uri(av.Path));
                    else
                        cImage.Source = ImageSource.FromUri(new Uri(av.Path));

                    // The arguments are left, right, top and bottom, so the icon fills column 0
                    // across both rows.
                    gActivityItem.Children.Add(cImage, 0, 1, 0, 2);
                    gActivityItem.Children.Add(
                        new Label()
                        {
                            Text = av.Text,
                            FontFamily = o_options.TextFamilyBold,
                            VerticalTextAlignment = TextAlignment.Center,
                            TextColor = o_options.DarkText
                        }
                        , 1, 0);
                    // The date uses the default ToString, so its format follows the current
                    // culture.
                    gActivityItem.Children.Add(
                        new Label()
                        {
                            Text = av.UTC_Create_Date.ToString(),
                            FontFamily = o_options.TextFamily,
                            VerticalTextAlignment = TextAlignment.Center,
                            TextColor = o_options.DarkText
                        }
                        , 1, 1);

                    g.Children.Add(gActivityItem, 0, iIndex);
                    // Each separator sits in its item's row, anchored to the bottom, and the last
                    // item gets none. With three activities, lines appear under rows 0 and 1.
                    if (iIndex < (l_MenuActivities.Count - 1)) g.Children.Add(new BoxView() { HeightRequest = 1, Color = o_options.LightGrey, VerticalOptions = LayoutOptions.End }, 0, iIndex);

                    iIndex++;
                }

                gActivity.Children.Add(g, 1, 1);

                Grid gFooter = new Grid();
                gFooter.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                gFooter.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });

                // The top border spans both footer columns. The label below has no position, so it
                // lands in cell 0,0.
                gFooter.Children.Add(new BoxView() { HeightRequest = 1, Color = o_options.LightGrey, VerticalOptions = LayoutOptions.Start }, 0, 2, 0, 1);
                gFooter.Children.Add(new Label() { Margin = new Thickness(25, 5), Text = "View All", TextColor = o_options.DarkText, FontFamily = o_options.TextFamilyBold, VerticalTextAlignment = TextAlignment.Center });
                gFooter.Children.Add(new BoxView() { Color = o_options.LightGrey }, 1, 0);
                // The arrow image is rotated 180 degrees and drawn over the grey box in the
                // 40-unit right column.
                gFooter.Children.Add(new CachedImage() { Rotation = 180, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.navigation_arrow_black.png"), DownsampleToViewSize = true }, 1, 0);
                // The recognizer is on the whole footer, so a tap anywhere sets FooterFocus before
                // the push. The cast requires the app's main page to be a NavigationPage.
                gFooter.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => {
                    o_options.FooterFocus = "Activity";
                    ((NavigationPage)Application.Current.MainPage).Navigation.PushAsync(new ActivityCenter(DataManager));
                }) });

                gActivity.Children.Add(gFooter, 1, 2);

                if (!b_TabletView)
                {
                    // On phone, these boxes fill the gutter columns 0 and 2 across all three rows
                    // with the page background colour.
                    gActivity.Children.Add(new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = o_options.AppPageBackgroundColor }, 0, 1, 0, 3);
                    gActivity.Children.Add(new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = o_options.AppPageBackgroundColor }, 2, 3, 0, 3);
                }
            }
        }
    }
}
