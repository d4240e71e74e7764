/*
 * Static helpers for a Xamarin.Forms app: rewriting and escaping media URLs, following redirects,
 * reading compact date strings, month-length and week-start calculations, turning an HTML fragment
 * into red FormattedString spans, English ordinal suffixes and picking a value per platform. The
 * helpers keep no shared state and can be called in any order. Two ViewCell classes build list
 * rows in code and get all their text, colours, images and tap commands by binding to named
 * properties of each row's BindingContext. The remaining classes are plain field holders, thin
 * control subclasses and a Map subclass that carries route coordinates.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using PCLStorage;
using System.Collections.Generic;
using Xamarin.Forms.Maps;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bravatec.Xamarin.Forms
{
    public class HelperMethods
    {

        /// <summary>
        /// Has three outcomes. Resource-storage URLs that have a query get only their last path
        /// segment escaped. Media-storage URLs and null come back unchanged. Any other URL has two
        /// legacy prefixes rewritten to the resource-storage host and is then escaped whole, but
        /// only when it has no '?'. For ".../media/a b.png?x=1" the text between the last '/' and
        /// the first '?' is "a b.png", which becomes "a%20b.png" while the query stays as it is.
        /// </summary>
        public static string GetUrl(string Url)
        {
            if(Url != null && Url.StartsWith("https://resourcestorage.example/", StringComparison.CurrentCulture))
            {
                if(Url.Contains("?"))
                {
                    // The segment is taken from after the last '/' up to the first '?', so the
                    // query must contain no '/'. Otherwise s_Start passes s_End, the length goes
                    // negative and Substring throws.
                    var s_Start = Url.LastIndexOf("/", StringComparison.CurrentCulture) + 1;
                    var s_End = Url.IndexOf("?", StringComparison.CurrentCulture);
                    var s_Partition = Url.Substring(s_Start, s_End - s_Start);
                    var Uri = System.Uri.EscapeUriString(s_Partition);

                    Url = Url.Substring(0, s_Start) + Uri + Url.Substring(s_End);
                }
            }
            else if(Url != null && !Url.StartsWith("https://mediastorage.example/", StringComparison.CurrentCulture))
            {
                Url = Url.Replace("http://www.learning-portal.example/ProductMedia/", "https://resourcestorage.example/media/");

                Url = Url.Replace("http://www.learning-portal.example/CustomCourseCreator/media/", "https://resourcestorage.example/custommedia/");

                // Whole-URL escaping is skipped when a query exists, so characters already in the
                // query are not escaped again.
                if(Url != null && !Url.Contains("?"))
                {
                    Url = System.Uri.EscapeUriString(Url);
                }
            }

            return Url;
        }

        /// <summary>
        /// Sends a GET and returns the absolute URI of the request that produced the final
        /// response, which is the redirected address when HttpClient followed redirects. A
        /// non-success status gives "". Any exception, including the one-minute timeout, is
        /// swallowed, and truePath stays "".
        /// </summary>
        public async static Task<string> GetFinalRedirect(string url)
        {
            var truePath = "";
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMinutes(1);
                try
                {
                    HttpResponseMessage response = await httpClient.GetAsync(url);
                    if ( response.IsSuccessStatusCode )
                    {
                        truePath = response.RequestMessage.RequestUri.AbsoluteUri;
                        response.Dispose();
                    }
                    else
                    {
                        return "";
                    }
                }
                catch (Exception)
                {
                }
            }
            return truePath;
        }
    
        /// <summary>
        /// Reads two compact forms by fixed character offsets. Eight characters is YYYYMMDD.
        /// Seventeen or more is YYYYMMDDThh:mm:ssZ, where offsets 9, 12 and 15 skip the 'T' and the
        /// colons. Null, blank or any other length (1–7 or 9–16) gives null. Non-digit text in a
        /// field makes int.Parse throw, and an impossible date makes the DateTime constructor
        /// throw.
        /// </summary>
        public static DateTime? GetMirivoDateTime(string Input)
        {
            DateTime? InputDate = null;
            if(!string.IsNullOrWhiteSpace(Input))
            {
                if(Input.Trim().Length == 8) // YYYYMMDD
                {
                    return new DateTime( int.Parse(Input.Substring(0,4)), int.Parse(Input.Substring(4,2)), int.Parse(Input.Substring(6,2)));
                }

                if(Input.Trim().Length >= 17) // YYYYMMDDThh:mm:ssZ
                {
                    return new DateTime(int.Parse(Input.Substring(0,4)), int.Parse(Input.Substring(4,2)), int.Parse(Input.Substring(6,2)), int.Parse(Input.Substring(9,2)), int.Parse(Input.Substring(12,2)), int.Parse(Input.Substring(15,2)));
                }
            }

            return InputDate;
        }
    
	    /// <summary>
	    /// Scales each 0–1 component to 0–255 and rounds it with Math.Round's default to-even
	    /// midpoint rule. For example, R=1, G=0.5, B=0 gives 255, 127.5→128 and 0, which yields
	    /// "rgb(255,128,0)". The text round trip through int.Parse drops the decimal part from the
	    /// output.
	    /// </summary>
	    public static string GetCssRgbString(Color Colour)
	    {
			return "rgb(" + int.Parse(Math.Round(Colour.R*255, 0).ToString()) + "," + int.Parse(Math.Round(Colour.G*255, 0).ToString()) + "," + int.Parse(Math.Round(Colour.B*255, 0).ToString()) + ")";
	    }

        /// <summary>
        /// Work is queued to the main thread. A failure inside the queued lambda, such as a
        /// malformed Uri or a launcher error, shows an alert. The outer catch only sees exceptions
        /// thrown while queuing; in that case the URL is loaded in an in-app WebView page pushed
        /// onto the main page's navigation stack.
        /// </summary>
        public static void OpenLinkInNewPage(string Url)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async ()=>
                {
                    try
                    {
                        
                        await Launcher.OpenAsync(new Uri(Url));
                    }
                    catch(Exception)
                    {
                        await Application.Current.MainPage.DisplayAlert("Warning", "Unable to open URL link","OK");
                    }
                });
            }
            catch(Exception)
            {
                Device.BeginInvokeOnMainThread(()=>
                {
                    var wv = new WebView
                    {
                        Source = Url
                    };

                    var webpage = new ContentPage{ Content = wv};
                    Application.Current.MainPage.Navigation.PushAsync(webpage);
                });
            }
        }

        /// <summary>
        /// Months not listed, including out-of-range values such as 0 or 13, fall to the default
        /// and get 31.
        /// </summary>
        public static int GetDaysInMonth(int Month, int Year)
        {
            switch(Month)
            {
                case 4:
                case 6:
                case 9:
                case 11:
                    return 30;

                case 2:
                    // Leap years are decided by divisibility by 4 alone. The quotient is formatted
                    // as text and tried as an int: Year 12 gives "3", which parses, so 29; Year 13
                    // gives "3.25", which fails, so 28.
                    double Leapyear = Year / 4d;
                    int i = 0;
                    if (int.TryParse(Leapyear.ToString(), out i))
                    {
                        // leap year
                        return 29;
                    } 
                    else 
                    {
                        // Not a leap year
                        return 28;
                    }

                default:
                    return 31;

                case 3:
                case 5:
                case 8:
                case 10:
                case 12:
                    return 31;
            }
        }

        /// <summary>
        /// Moves today by i_header days, which can be negative, then steps back one day at a time
        /// to the nearest Monday on or before it, at most six steps. The result keeps the current
        /// time of day, not midnight.
        /// </summary>
        public static DateTime GetStartDate(int i_header)
        {
            DayOfWeek firstDayOfWeek = DayOfWeek.Monday;
            DateTime startofWeek = System.DateTime.Now.AddDays(i_header);

            while (startofWeek.DayOfWeek != firstDayOfWeek)
            {
                 startofWeek = startofWeek.AddDays(-1);
            }
            return startofWeek;
        }

        /// <summary>
        /// Expects full English day or month names, matched exactly and case-sensitively. "May",
        /// "June", "July" and any other text reach the default and come back unchanged.
        /// </summary>
        public static string ShortenDayMonthText(string Text)
        {
            switch (Text)
            {
                // Day
                case "Monday" :
                    return "Mon";

                case "Tuesday":
                    return "Tues";

                case "Wednesday":
                    return "Weds";
            

                case "Thursday":
                    return "Thurs";

                case "Friday":
                    return "Fri";

                case "Saturday":
                    return "Sat";

                case "Sunday":
                    return "Sun";

                // Month
                case "January":
                    return "Jan";

                case "February":
                    return "Feb";

                case "March":
                    return "Mar";

                case "April":
                    return "Apr";

                case "August":
                    return "Aug";

                case "September":
                    return "Sept";

                case "October":
                    return "Oct";

                case "November":
                    return "Nov";

                case "December":
                    return "Dec";

                default:
                    return Text;
            }
        }

        /// <summary>
        /// Splits the HTML on the opening tags strong, u, em and a, dropping empty pieces, and
        /// turns each piece into one red 13-point span, so emphasis becomes span boundaries rather
        /// than styling. Closing tags stay inside the pieces and are removed by the final tag
        /// regex. For example, "Hi &lt;strong&gt;Bob&lt;/strong&gt;" gives the spans "Hi " and
        /// "Bob". Null input makes Split throw.
        /// </summary>
        public static FormattedString RemoveHTMLTags(string HTMLCode)
        {
            var removed = new[] {"<strong>", "<u>", "<em>", "<a>", "<a href"};

            var split = HTMLCode.Split(removed, StringSplitOptions.RemoveEmptyEntries);
            FormattedString fs = new FormattedString();

			foreach (var labelText in split)
			{
				var displayText = labelText;

				// Splitting on "<a href" leaves pieces that begin with the rest of the tag, such
				// as ="x">text. This pattern removes everything up to the first '>'.
				displayText = System.Text.RegularExpressions.Regex.Replace(displayText, "^\\s*=[^>]*>", "");

				// A newline goes before each br and p tag so that the line break survives when the
				// tags themselves are stripped later.
				displayText = displayText.Replace("<br>", "\n<br>");
				displayText = displayText.Replace("<br ", "\n<br ");
				displayText = displayText.Replace("<p>", "\n<p>");
				displayText = displayText.Replace("<p ", "\n<p ");

				displayText = System.Text.RegularExpressions.Regex.Replace(displayText, "<script.*?</script>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);

				// The two arrays are parallel: each entity is replaced by the string at the same
				// index. Entities are replaced before tags are stripped, so "&lt;b&gt;" becomes
				// "<b>" and is then removed as a tag.
				string[] msgProChar = { "&nbsp;", "&amp;", "&quot;", "&lt;", "&gt;", "&reg;", "&copy;", "&bull;", "&trade;" };
                string[] replaceProChar = { " ", "&", "\"", "<", ">", "Â®", "Â©", "â€¢", "â„¢" };

                if (displayText != null) {
                    for (var i = 0; i < msgProChar.Length; i++) {
                        displayText = displayText.Replace(msgProChar[i], replaceProChar[i]);
                    }
                }

                displayText = System.Text.RegularExpressions.Regex.Replace(displayText, "<[^>]*>", "");


                // Drops the single newline that a leading br or p tag would otherwise put at the
                // top of the span.
                if(displayText.StartsWith("\n", StringComparison.CurrentCulture))
                {
                    displayText = displayText.Substring(1);
                }

                fs.Spans.Add( new Span{ Text = displayText,  ForegroundColor = Color.Red, FontSize = 13});
			}


            return fs;
        }

        public static string StripHTMLXamlFromString(string s_FullString)
        {
           // Removes every match of the pattern held in RegexDefaults.HTMLTags and adds no
           // line-break handling.
           return System.Text.RegularExpressions.Regex.Replace(s_FullString, RegexDefaults.HTMLTags, String.Empty);
        }

        /// <summary>
        /// Picks an English ordinal suffix from the last digits of the text. The teen endings must
        /// be tested before "1", "2" and "3", so "112" gets "th" and "22" gets "nd". Text
        /// containing '=' gives "", and null input throws.
        /// </summary>
        public static string ReturnAbbreviation(string Number)
        {
            if(Number.Contains("="))
            {
                return "";
            }

            if( Number.EndsWith("11", StringComparison.CurrentCulture) || Number.EndsWith("12", StringComparison.CurrentCulture) || Number.EndsWith("13", StringComparison.CurrentCulture) )
            {
                return "th";
            }
            else if( Number.EndsWith("1", StringComparison.CurrentCulture) )
            {
                return "st";
            }
            else if( Number.EndsWith("2", StringComparison.CurrentCulture) )
            {
                return "nd";
            }
            else if( Number.EndsWith("3", StringComparison.CurrentCulture) )
            {
                return "rd";
            }
            else
            {
                return "th";
            }
        }

        /// <summary>
        /// WPF and UWP share the Windows value. Any other platform gets default(T), which is null
        /// for reference types and 0 for numbers.
        /// </summary>
        public static T OnPlatform<T>(T onIOS, T onAndroid, T onWindows)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return onIOS;

                case Device.Android:
                    return onAndroid;

                case Device.WPF:
                case Device.UWP:
                    return onWindows;

                default:
                    return default(T);
            }
        }
    }

    /// <summary>
    /// Holds public fields only, with no logic, so every value comes from whatever fills the
    /// instance.
    /// </summary>
    public class GetMultiUserPassDatesResult
    {
        public int MultiUserId;
        public int ProductId;
        public int CustomCourseId;
        public int FakedPass;
        public int CertId;
        public int EventCourseId;
        public DateTime PassDate;
        public string ImageUrl;
    }

    public class GetSingleUserPassDatesResult
    {
        public int SingleId;
        public int ProductId;
        public DateTime PassDate;
    }

    /// <summary>
    /// Builds a 55-unit-high row with a fixed icon column, a star-width course name, an auto-width
    /// date and a fixed share cell. Every visible value is bound, so the BindingContext must expose
    /// iconUrl, IconMargin, CourseNameText, DateText, TextColour, ShareIcon, ShareItem and
    /// DividerColour.
    /// </summary>
    public class ListViewCerts : ViewCell
    {
        public ListViewCerts()
        {
            var Grid = new Grid
                {
                    BackgroundColor = Color.White
                };

            Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });

            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });
            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });

			// A zero CacheDuration is passed so product icons are not held in the cache for any
			// days.
			var ProductIcon = new CachedImage
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				DownsampleWidth = 55,
                DownsampleHeight = 55,
                DownsampleToViewSize = true,
                CacheDuration = TimeSpan.FromDays(0)
			};
            ProductIcon.SetBinding(CachedImage.SourceProperty, "iconUrl");
            ProductIcon.SetBinding(View.MarginProperty, "IconMargin");

            Grid.Children.Add(ProductIcon);

			var CourseLbl = new Label
			{
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 16,
                LineBreakMode = LineBreakMode.TailTruncation,
			};
            CourseLbl.SetBinding(Label.TextProperty, "CourseNameText");
            CourseLbl.SetBinding(Label.TextColorProperty, "TextColour");
            Grid.Children.Add(CourseLbl, 1, 0);

            var DateLbl = new Label
			{
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 13,
                MaxLines = 2
			};
            DateLbl.SetBinding(Label.TextProperty, "DateText");
            DateLbl.SetBinding(Label.TextColorProperty, "TextColour");
            Grid.Children.Add(DateLbl, 2, 0);

            // The tap recogniser sits on the whole share cell, not just the icon, so a tap on the
            // grey margin also runs the bound ShareItem command.
            var tap = new TapGestureRecognizer();

            var TapGrid = new Grid 
            {
                Padding = 0,
                Margin = 0,
            };

            TapGrid.Children.Add(new BoxView{ HeightRequest = 55, WidthRequest = 55, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.LightGray});

            var ShareIcon = new CachedImage
            {
                Margin = 10,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				DownsampleWidth = 55,
                DownsampleHeight = 55,
                DownsampleToViewSize = true,
            };
            ShareIcon.SetBinding(CachedImage.SourceProperty, "ShareIcon");
            TapGrid.Children.Add(ShareIcon);

            Grid.Children.Add(TapGrid, 3,0);

            TapGrid.GestureRecognizers.Add(tap);
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "ShareItem");

            BoxView divider = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand };
            divider.SetBinding(VisualElement.BackgroundColorProperty, "DividerColour");
            // Spans columns 0–3 of row 0. End alignment keeps the 1-unit line at the bottom of the
            // 55-unit row, drawn over the other cells.
            Grid.Children.Add(divider, 0, 4, 0, 1);

            View = Grid;
        }
    }

    public class CheckCourseHasOnlineCertificateResult
    {
        public int HasOnlineCertificate;
    }

    public class NewPicker : Picker
    {
        public NewPicker()
        {
        }
    }

    public class BackgroundButton : Button
    {
        public BackgroundButton()
        {
        }
    }

    public class BackgroundButtonLabel : Label
    {
        public BackgroundButtonLabel()
        {
        }
    }

    /// <summary>
    /// Each named property reads and writes one of the short-named fields, so both access the same
    /// value. Only Sitename changes a value, turning a null c1 into "".
    /// </summary>
    public class MIRIVOMobileSiteHierarchyStatsQueryResult
    {
        public int c5;
		public string c1;
		public double c6;
		public double c7;
        public double c8;
        public double c9;

        public string Sitename
        {
            get
            {
                return c1 ?? "";
            }

            set
            {
                c1 = value;
            }
        }

		public int TotalCourses
		{
			get
			{
				return c5;
			}

			set
			{
				c5 = value;
			}
		}

		public double CompletePercentage
		{
			get
			{
				return c6;
			}

			set
			{
				c6 = value;
			}
		}

		public double FailPercentage
		{
			get
			{
				return c7;
			}

			set
			{
				c7 = value;
			}
		}

        public double PartCompletePercentage
        {
            get
            {
                return c8;
            }

            set
            {
                c8 = value;
            }
        }

        public double NotStartedPercentage
        {
            get
            {
                return c9;
            }

            set
            {
                c9 = value;
            }
        }
    }
    /// <summary>
    /// Keeps the span given to the base constructor in the Span field. RouteCoordinates starts as
    /// an empty list, never null, and callers fill it.
    /// </summary>
    public class CustomMapTest : Map
    {
        public List<CustomCoords> RouteCoordinates { get; set; }

        public CustomCoords Coords { get; set; }

        public MapSpan Span;

        public CustomMapTest(MapSpan span) : base (span)
        {
            RouteCoordinates = new List<CustomCoords>();
            Span = span;
        }
    }

    public class CustomCoords
    {
        public double Lat { get; set; }
        public double Long { get; set; }
    }

    /// <summary>
    /// The inner grid has four columns: a 40-unit event image, a star-width stack with the bold Day
    /// over StartDate, a 5-unit empty gap and a 30-unit status image. Both the inner grid and the
    /// divider sit in the outer grid's single cell. The End-aligned divider overlays the bottom
    /// edge, and only the inner grid gets the bound BackgroundColour.
    /// </summary>
    public class ListViewDate : ViewCell
    {
        public ListViewDate()
        {
            var OuterGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            var Grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                Padding = 10, 
                RowSpacing = 0,
            };


            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) });
            Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });

            var Container = new StackLayout
            {
                Margin = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical
            };

            var lbl = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
            };            

            var dtLbl = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
            };  

            lbl.SetBinding(Label.TextColorProperty, "TextColour");
            lbl.SetBinding(Label.TextProperty, "Day");

            dtLbl.SetBinding(Label.TextColorProperty, "TextColour");
            dtLbl.SetBinding(Label.TextProperty, "StartDate");

            Container.Children.Add(lbl);
            Container.Children.Add(dtLbl);               

            // Status Image
            var EventStatusImage = new Image
            {
               HeightRequest = 15,
               WidthRequest = 15,
            };
            EventStatusImage.SetBinding(Image.SourceProperty, "CurrentEventStatus");

            var EventImage = new CachedImage
            {
                DownsampleToViewSize = true,
                Source = ImageSource.FromResource("Bravatec.Xamarin.Forms.Images.calanderEvent.png", null)
            };

            Grid.Children.Add(EventStatusImage, 3, 0);
            Grid.Children.Add(Container, 1, 0);
            Grid.Children.Add(EventImage, 0, 0);

            OuterGrid.Children.Add(Grid);
            // Has no width request, so it stretches to the row width through the grid's default
            // fill alignment.
            var divider = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.End, };
            divider.SetBinding(VisualElement.BackgroundColorProperty, "DividerColour");
            OuterGrid.Children.Add(divider);
            Grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");
            
            View = OuterGrid ;
        }
    }

    /// <summary>
    /// Exposes the protected InvalidateMeasure so outside code can force a layout pass after
    /// changing children's sizes.
    /// </summary>
    public class StackLayoutExtended : StackLayout
    {
        public StackLayoutExtended()
        {
        }

        public void ForceInvalidateMeasure()
        {
            this.InvalidateMeasure();
        }
    }

    /// <summary>
    /// Values are plain public fields, so assigning them raises no change notification even though
    /// the class derives from NotifyChangedProperty. The nullable fields can hold null, meaning no
    /// value was given.
    /// </summary>
    public class AppraisalAssignView : NotifyChangedProperty
    {
        public int AppraisalId;
        public int AppraisalAssignId;
        public int EmployeeMultiUserId;
        public int ManagerMultiUserId;
        public int MultiId;
        public int EmployeeMultiId;
        public int ManagerAnswerMuid;
        public int? EmployeePositionId;
        public int? EmployeeSiteId;
        public int? EmployeeDivisionId;
        public int? ManagerPositionId;
        public int? LineManagerMultiUserId;
        public int? LineManComments;
        public int? AppraisalEnded;
        public int? ArchivedById;
        public string Title;
        public string Introduction;
        public string Employee;
        public string Manager;
        public string AppraisalStatus;
        public string LineManager;
        public string IntroVideoUrl;
        public string MeetingLocation;
        public DateTime? AssignDate;
        public DateTime? CompleteDate;
        public DateTime? MeetingDate;
        public DateTime? ArchivedDate;
        public string AppraisalTerm;
    }
}
