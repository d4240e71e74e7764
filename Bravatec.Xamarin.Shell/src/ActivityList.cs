/*
 * Models an activity feed row and draws it as a list cell. ActivityView holds the raw activity
 * data. ActivityListItem adds display settings, row colours and a relative date label.
 * ListViewActivityCenter builds a grid whose controls bind by property name to an
 * ActivityListItem. Setting Acknowledged raises change notices for both colour properties, so
 * bound views read them again and an acknowledged row loses its stripe and tint. The flags
 * ShowDefault, ShowDate, ShowDefaultSVG and ShowDefaultCached pick which of the cell's overlapping
 * controls are visible.
 */
using FFImageLoading.Svg.Forms;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;


namespace Bravatec.Xamarin.Shell
{
    public class ActivityListItem : ActivityView
    {
        /// <summary>
        /// Read by HighlightColor for the primary colour, so it must be set whenever ShowDefault is
        /// true and Acknowledged is 0.
        /// </summary>
        public DataManager dataM { get; set; }
        /// <summary>
        /// Colour of the narrow stripe at the left edge of the cell. It takes the primary colour
        /// only for a default-style row that is not acknowledged; otherwise it is transparent, so
        /// the stripe disappears.
        /// </summary>
        public Color HighlightColor
        {
            get
            {
                if (!ShowDefault || Acknowledged != 0)
                {
                    return Color.Transparent;
                }

                return dataM.Options.Primary;
            }
        }

        /// <summary>
        /// Row background: a light tint for a default-style row that is not acknowledged, otherwise
        /// plain white.
        /// </summary>
        public Color GridBackgroundColor
        {
            get
            {
                if (!ShowDefault || Acknowledged != 0)
                {
                    return Color.White;
                }

                return Color.FromHex("F9F9FC");
            }
        }

        public SvgImageSource imgIcon { get; set; }
        public ImageSource imgCachedIcon { get; set; }
        public string TitleText { get; set; }
        public Color TitleTextColor { get; set; }
        public Color DateTextColor { get; set; } = Color.FromHex("a9a9a9");
        public string FontFamily { get; set; }
        public string FontFamilyTitle { get; set; }
        public bool ShowDefault { get; set; } = true;
        public bool ShowDate { get; set; }
        public bool ShowDefaultCached { get; set; }
        public bool ShowDefaultSVG { get; set; }
        public Thickness DayDateMargin { get; set; } = new Thickness(15, 10, 0, 8);
        /// <summary>
        /// Turns UTC_Create_Date into a relative label by checking, in this order: same day,
        /// previous day, within the last six days (weekday name), a week count, "Older", and
        /// finally a month count.
        /// </summary>
        public string DateOfActivityFormat
        {
            get
            {
                if (UTC_Create_Date.Date == DateTime.Now.Date)
                {
                    return "Today";
                }
                if (UTC_Create_Date.Date.AddDays(1) == DateTime.Now.Date)
                {
                    return "Yesterday";
                }
                // Any date reaching this check is at least two days old, so a date up to six days
                // old shows its weekday name, for example "Monday".
                if (UTC_Create_Date.Date.AddDays(6) >= DateTime.Now.Date)
                {
                    return UTC_Create_Date.DayOfWeek.ToString();
                }
                if (DateTime.Now.Year == UTC_Create_Date.Year)
                {
                    // Reached only for dates seven or more days old in the current year, when they
                    // fall in the same month or less than 28 days back.
                    if (DateTime.Now.Month == UTC_Create_Date.Month || UTC_Create_Date.Date.AddDays(28) > DateTime.Now.Date)
                    {
                        var increment = Math.Truncate((DateTime.Now - UTC_Create_Date.Date).TotalDays);
                        var Frame = "Last week";
                        // The loop leaves Frame at the label of the largest multiple of 7 below
                        // increment. Example: increment 10 runs i = 0 and 7, giving "1 week ago".
                        // Increment 7 runs only i = 0, giving "Last week". Values from 29 upward
                        // end on "4 weeks ago", because later steps match no case.
                        for (int i = 0; i < increment; i += 7)
                        {
                            switch (i)
                            {
                                case 0: Frame = "Last week"; break;
                                case 7: Frame = "1 week ago"; break;
                                case 14: Frame = "2 weeks ago"; break;
                                case 21: Frame = "3 weeks ago"; break;
                                case 28: Frame = "4 weeks ago"; break;

                            }
                        }
                        return Frame;
                    }
                }

                


                // Years is the day span divided by 365 and rounded half away from zero, so "Older"
                // starts at about 1.5 years. Example: 500 days gives 1.37, which rounds to 1 and
                // is not older; 548 days gives 1.50..., which rounds to 2 and is older.
                var Years = Math.Round((DateTime.Now - UTC_Create_Date.Date).TotalDays / 365, 0, MidpointRounding.AwayFromZero);
                if (Years > 1)
                {
                    return "Older";
                }
                // Counts calendar months: the month difference plus 12 for each year between the
                // two dates. Example: March of last year seen in November gives 8 + 12 = 20, so
                // "20 months ago".
                var process = DateTime.Now.Month - UTC_Create_Date.Month;
                for (int i = 0; i < DateTime.Now.Year - UTC_Create_Date.Year; i++)
                {
                    process = process + 12;
                }
                if (process == 1)
                {
                    return process + " month ago";
                }
                else
                {
                    return process + " months ago";
                }
            }
        }
    }
    public class ActivityView : Bravatec.Xamarin.Forms.NotifyChangedProperty
    {
        /// <summary>
        /// The only input to DateOfActivityFormat.
        /// </summary>
        public DateTime UTC_Create_Date;
        public string Path;
        public string Text;
        public string Detail;
        public string Action;
        public int Id;
        public int Total_Count;
        public int Unseen_Count;
        public int UnAcknowledged_Count;
        public byte Seen { get; set; }
        private byte _acknowledged;
        /// <summary>
        /// The getters of HighlightColor and GridBackgroundColor read this value, so its setter
        /// notifies both of them.
        /// </summary>
        public byte Acknowledged
        {
            get
            {
                return _acknowledged;
            }
            set
            {
                _acknowledged = value;
                OnPropertyChanged("HighlightColor");
                OnPropertyChanged("GridBackgroundColor");
            }
        }


    }
    public class ListViewActivityCenter : ViewCell
    {
        public ListViewActivityCenter()
        {
            // Two rows (content of automatic height, then 5 units) and two columns (a 65-unit icon
            // column, then the rest of the width).
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(65, GridUnitType.Absolute)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            grid.SetBinding(BoxView.BackgroundColorProperty, new Binding("GridBackgroundColor"));

            var DateLable = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 14,
            };
            DateLable.VerticalOptions = LayoutOptions.Center;
            DateLable.SetBinding(View.MarginProperty, new Binding("DayDateMargin"));
            DateLable.SetBinding(Label.TextProperty, new Binding("DateOfActivityFormat"));
            DateLable.SetBinding(Label.IsVisibleProperty, new Binding("ShowDate"));
            DateLable.SetBinding(Label.TextColorProperty, new Binding("DateTextColor"));
            DateLable.SetBinding(Label.FontFamilyProperty, new Binding("FontFamily"));
            // The date label spans both columns of row 0 and sits over the icon and title.
            // ShowDate and the other flags decide which of them show.
            grid.Children.Add(DateLable, 0, 2, 0, 1);


            var boxview = new BoxView()
            {
                WidthRequest = 5,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            boxview.SetBinding(BoxView.BackgroundColorProperty, new Binding("HighlightColor"));
            boxview.SetBinding(BoxView.IsVisibleProperty, new Binding("ShowDefault"));
            // The 5-wide highlight stripe spans both rows of column 0, pinned to the left edge.
            grid.Children.Add(boxview, 0, 1, 0, 2);

            var image = new SvgCachedImage()
            {
                HeightRequest = 45,
                WidthRequest = 45,
                Margin = new Thickness(10, 10, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
            };
            image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("imgIcon"));
            image.SetBinding(Label.IsVisibleProperty, new Binding("ShowDefaultSVG"));
            // Added without a position, so it goes to column 0, row 0. The cached image below goes
            // to the same cell, and the two flags choose which one is visible.
            grid.Children.Add(image);

            var Cachedimage = new FFImageLoading.Forms.CachedImage()
            {
                HeightRequest = 45,
                WidthRequest = 45,
                Margin = new Thickness(10, 10, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
            };
            Cachedimage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("imgCachedIcon"));
            Cachedimage.SetBinding(Label.IsVisibleProperty, new Binding("ShowDefaultCached"));
            grid.Children.Add(Cachedimage);

            Label FriendlyName = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(5, 10, 10, 5),
                MaxLines = 2, 
            };
            FriendlyName.SetBinding(Label.TextProperty, new Binding("TitleText"));
            FriendlyName.SetBinding(Label.FontFamilyProperty, new Binding("FontFamilyTitle"));
            FriendlyName.SetBinding(Label.IsVisibleProperty, new Binding("ShowDefault"));
            FriendlyName.SetBinding(Label.TextColorProperty, new Binding("TitleTextColor"));
            // Title text in the wide column, cut off with an ellipsis after two lines.
            grid.Children.Add(FriendlyName, 1, 0);


            var box = new BoxView()
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("F0F0F0"),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
            };
            box.SetBinding(BoxView.IsVisibleProperty, new Binding("ShowDefault"));

            // One-unit separator line across both columns along the bottom of the 5-unit row.
            grid.Children.Add(box, 0, 2, 1, 2);

            View = grid;
        }
    }
}
