using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Net.Http;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using FFImageLoading;

namespace Bravatec.Xamarin.Shell.Controls
{
	/// <summary>
	/// Newslist view item. News item on the news page
	/// </summary>
	public class NewsListViewItem : NewsWithReadFlag
	{
		Options o_Options;
		public NewsPage newsPage;
		public DrawNews newsClass;
		private const int NEWS_ITEM_HEIGHT = 300;
        public bool ProfileIconShow {
            get;
            set;
        } = true;
		/// <summary>
		/// Initializes a new instance of the <see cref="Bravatec.Xamarin.Shell.Controls.NewsListViewItem"/> class.
		/// </summary>
		/// <param name="Options">Options.</param>
		public NewsListViewItem(Options Options)
		{
			o_Options = Options;
		}

		/// <summary>
		/// Gets or sets the data manager.
		/// </summary>
		/// <value>The data manager.</value>
		public DataManager DataManager { get; set; }

		/// <summary>
		/// the post item on the screeen?
		/// </summary>
		public bool OnScreen { get; set; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:Bravatec.Xamarin.Shell.Controls.NewsListViewItem"/> show comments for this item.
		/// </summary>
		/// <value><c>true</c> if show comments; otherwise, <c>false</c>.</value>
		public bool ShowComments { 
			get {
				// A null AllowComments shows comments. Otherwise only the value 1 allows them.
				return AllowComments.HasValue ? AllowComments != null && AllowComments.Value == 1 : true;
			} 
		}

		/// <summary>
		/// Gets the news item identifier.
		/// </summary>
		/// <value>The news item identifier.</value>
		public int NewsItemId {
			get { return this.NewsId; }
		}
        /// <summary>
		/// Gets the poster's position and site.
		/// </summary>
		/// <value>The position and site.</value>
		public string PositionAtSite
        {
            get {
                // Joins both with ", " when both are set, such as "Position, Site". Otherwise it
                // gives whichever one is set, or an empty string.
                return !string.IsNullOrEmpty(Position) && !string.IsNullOrEmpty(Site) ? Position + ", " + Site : !string.IsNullOrEmpty(Position) ? (Position ?? "") : !string.IsNullOrEmpty(Site) ? (Site ?? "") : ""; }
        }

        /// <summary>
        /// Gets or sets the user's name, the positon , site
        /// </summary>
        /// <value>The name of the owner.</value>
        public string PosterPositionAndSite { get; set; }

	    /// <summary>
		/// Gets the news title for display on the list page.
		/// </summary>
		/// <value>The title text.</value>
		public string TitleText { 
			get { return this.NewsTitle; } 
		}

        /// <summary>
        /// Gets the relative posting time for display on the list page.
        /// </summary>
        /// <value>The description text.</value>
        public string DescriptionText {
            get {
                string value = "";
                string newValue = "";

                // Live_Start_Date must have a value, because Value throws otherwise. Posts from
                // any other calendar year get an absolute date with a two-digit year, such as "5
                // Mar 23". This check runs first so the day-of-year subtraction further down only
                // ever compares days within one year.
                if(Live_Start_Date.Value.Date.Year != DateTime.Now.Date.Year)
                {
                    return Live_Start_Date.Value.ToString("d MMM yy");
                }

                // show today dateitme
                if (Live_Start_Date.Value.Date == DateTime.Now.Date)
                {
                    if (DateTime.Now.Hour == Live_Start_Date.Value.Hour)
                    {
                        // Within the same clock hour only the minute components are compared.
                        // Posted 14:05 and viewed 14:07 gives a difference of 2, which reads "Just
                        // now". Viewed at 14:20 it reads "15 minutes ago".
                        if (DateTime.Now.Minute - Live_Start_Date.Value.Minute <= 2)  
                        {
                            return HelperMethods.GetTranslationText("Just now", DataManager);
                        }

                        value = (DateTime.Now.Minute - Live_Start_Date.Value.Minute).ToString();
                        newValue = HelperMethods.GetTranslationText("minutes ago", DataManager);
                        // A translation may hold "~" as a placeholder for the number. Without one,
                        // the English fallback is used and the translated text is dropped.
                        return newValue.Contains("~") ? newValue.Replace("~", value) : value + " minutes ago";

                    }

                    // Any time in the next clock hour reads "1 hour ago" whatever the minutes.
                    // Posted 14:50 and viewed 15:10 gives "1 hour ago".
                    if (DateTime.Now.Hour == Live_Start_Date.Value.AddHours(1).Hour)
                    {
                        return HelperMethods.GetTranslationText("1 hour ago", DataManager);
                    }

                    // Otherwise only the hour components are subtracted, so 09:59 to 14:01 gives
                    // "5 hours ago".
                    value = (DateTime.Now.Hour - Live_Start_Date.Value.Hour).ToString();
                    newValue = HelperMethods.GetTranslationText("hours ago", DataManager);
                    return newValue.Contains("~") ? newValue.Replace("~", value) : value + " hours ago";
                }

                // Covers up to seven days after the post date. Today was already handled above,
                // and the day after gets its own wording.
                if(DateTime.Now.Date <= Live_Start_Date.Value.Date.AddDays(7))
                {
                    if(DateTime.Now.Date == Live_Start_Date.Value.Date.AddDays(1))
                    {
                        return HelperMethods.GetTranslationText("1 day ago", DataManager);
                    }

                    // Day-of-year difference, which holds because the year check above guarantees
                    // both dates fall in the same year. For example, posted on day 100 and viewed
                    // on day 104 gives "4 days ago".
                    value = (DateTime.Now.DayOfYear - Live_Start_Date.Value.DayOfYear).ToString();
                    newValue = HelperMethods.GetTranslationText("days ago", DataManager);
                    return newValue.Contains("~") ? newValue.Replace("~", value) : value + " days ago";
                }

                // Older posts from this year show day and abbreviated month, such as "5 Mar". The
                // culture is built from the two-letter language of the current UI culture.
                var cultureInfo = new CultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
                return Live_Start_Date.Value.ToString("d MMM", cultureInfo);
            }
        }
		/// <summary>
		/// Gets or sets the news content.
		/// </summary>
		/// <value>The news content.</value>
		public string NewsContent {
			get {
				return _newsContent;
			}
			set {
				_newsContent = value;
                
				// Every property derived from the content is notified so bindings re-read it.
				this.OnPropertyChanged ("NewsContent");
			    OnPropertyChanged("NewsDescription");
				OnPropertyChanged("NewsDescriptionStripped");
				OnPropertyChanged("NewsContentForWebView");OnPropertyChanged("NewsContentWithHTML");
			}
		} 
        
        /// <summary>
        /// Gets the news content wrapped in an HTML document.
        /// </summary>
        /// <value>The news content as HTML.</value>
        public string NewsContentWithHTML {
            get { return "<!DOCTYPE html><html><head><style>span { margin: 10px 0; }</style></head><body>" + _newsContent.ConvertUnicode() + "</body></html>"; 
			}
		} 

		/// <summary>
		/// Gets or sets the caption.
		/// </summary>
		/// <value>The caption.</value>
		public string Caption { 
			get { 
				return _caption; 
			} 
			set { 
				_caption = value; 
				this.OnPropertyChanged ("Caption");
				OnPropertyChanged ("NewsDescription");
			    OnPropertyChanged("NewsDescriptionStripped");
				OnPropertyChanged ("NewsContentForWebView");
				// CellHeight is notified too, so a bound row can be measured again after a caption
				// change.
				this.OnPropertyChanged ("CellHeight");
			}
		}


		/// <summary>
		/// Gets the news description, used to populate the media type posts description
		/// </summary>
		/// <value>The news description.</value>
		public string NewsDescription{
			get {
				// Video and image posts hold a media URL in NewsContent, so their caption serves
				// as the description. A null NewsType falls back to the content.
				if (NewsType != null && (NewsType.ToLower() == "video" || NewsType.ToLower() == "image")) {
					return Caption;
				} else {
					return NewsContent.ConvertUnicode ();
				}
			}
		}

		/// <summary>
		/// Gets the news description stripped. CONTENT
		/// For use with Text, Image and Video post types
		/// </summary>
		/// <value>The news description stripped.</value>
		public FormattedString NewsDescriptionStripped{
			get { 
				// This will show for HTML links being entered, as the caption is no longer needed to show
				if (NewsContent.ToLower ().StartsWith ("http", StringComparison.OrdinalIgnoreCase)) 
				{ 
					return Caption; 
				}

				try
				{
					return HelperMethods.HtmltoFormattedString(NewsContent);
				}
				catch(Exception)
				{
					// If the HTML conversion throws, tags are stripped one by one by the lazy
					// pattern, so "<b>Hi</b> there" gives "Hi there".
					return Regex.Replace(NewsContent, "<.*?>", string.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the news content for the web view. CONTENT
		/// For Image and Video post types only, converts the html to prevent textview suffering an error
		/// </summary>
		/// <value>The news content for web view.</value>
		public WebViewSource NewsContentForWebView{
			get {
				// Follows the same bare-link rule: the web view shows the caption rather than the
				// URL.
				if (NewsContent.ToLower ().StartsWith ("http", StringComparison.OrdinalIgnoreCase)) 
				{
					return new HtmlWebViewSource  { 
						Html = "<html><head><style type=\"text/css\">html, body { background:white; }</style></head><body>" + Caption.DecodeEncodedNonAsciiCharacters() + "</body></html>",
						BindingContext = this
					};
				} else {
					return new HtmlWebViewSource  { 
						Html = "<html><head><style type=\"text/css\">html, body { background:white; }</style></head><body>" + NewsContent.DecodeEncodedNonAsciiCharacters() + "</body></html>",
						BindingContext = this
					};
				}
			}
		}

		/// <summary>
		/// Gets the links on the news.
		/// </summary>
		/// <value>The links.</value>
		public Dictionary<string, string> Links{
			get {
				var links = new Dictionary<string, string> ();

				try
				{
					var document = new HtmlDocument();
					document.LoadHtml(NewsDescription);
					// Only anchors carrying an href are kept. They are read from NewsDescription,
					// so image and video posts take their links from the caption.
					var liList = document.DocumentNode.Descendants("a").Where(a => a.Attributes["href"] != null).ToList();

					foreach (var a in liList)
					{
						var documentText = a.InnerText;
						// Link text of 25 characters or more is cut to its first 25 plus "...", so
						// a 30-character label becomes 28 characters.
						if (documentText.Length >= 25)
						{
							documentText = documentText.Substring(0, 25) + "...";
						}

						// Repeated labels get a number so the dictionary keys stay unique. A
						// second "Read more" becomes "Read more (2)" and a third "Read more (3)".
						// The match is by prefix, so "Read" after "Read more" also becomes "Read
						// (2)".
						var count = links.Keys.Count(k => k.StartsWith(documentText));
						if (count > 0)
						{
							documentText += $" ({++count})";
						}

						// "%20\" in the href is turned into a space before GetUrl. Any exception
						// from parsing or adding ends the loop, and the links gathered so far are
						// returned.
						links.Add(documentText, Bravatec.Xamarin.Forms.HelperMethods.GetUrl(a.Attributes["href"].Value.Replace("%20\\", " ")));
					}
				}
				catch { }

				return links;	
			}
		}

		/// <summary>
		/// Gets the caption description padding.
		/// </summary>
		/// <value>The caption description padding.</value>
		public int CaptionDescriptionPadding{
			get {
				// Padding is 0 only for a bare-link post without a caption, and 10 otherwise.
				return (NewsContent.ToLower().StartsWith ("http", StringComparison.OrdinalIgnoreCase) && String.IsNullOrWhiteSpace(Caption)) ? 0 : 10;
			}
		}
		#region Likes & Comments

		/// <summary>
		/// Gets or sets a value indicating whether the button to view the post comments is displayed.
		/// </summary>
		/// <value><c>true</c> Pperson uses the module; otherwise, <c>false</c>.</value>
		public bool CommentsVisible { get; set; } 

		/// <summary>
		/// Gets the comments number. LIST
		/// </summary>
		/// <value>The comments number.</value>
		public string CommentsNum { 
			get { return (NoOfComments != null ? NoOfComments.ToString() : "0") + " " + HelperMethods.GetTranslationText("comments", DataManager); } 
		}

		/// <summary>
		/// Gets the likes number. LIST
		/// </summary>
		/// <value>The likes number.</value>
		public string LikesNum { 
			get { 
				return NoOfLikes != null ? NoOfLikes.ToString() : "0";
			} 
		}

        public bool ShowPost {
            get {
				return Active != null && Active == 1;
            }
        }

		/// <summary>
		/// Gets the comments number large. VIEW
		/// </summary>
		/// <value>The comments number large.</value>
		public string CommentsNumLarge { 
			get {
				return NoOfComments != null ? NoOfComments.ToString() : "0";
			}
		}

		/// <summary>
		/// Gets or sets the likes. LIST
		/// </summary>
		/// <value>The likes.</value>
		public int? Likes { get { return NoOfLikes; } set { NoOfLikes = value; OnPropertyChanged("LikesNum"); OnPropertyChanged("LikedIconURL"); OnPropertyChanged("LikeOrLiked"); }
		}

		/// <summary>
		/// Gets or sets the comments no. LIST
		/// </summary>
		/// <value>The comments no.</value>
		public int? CommentsNo { get { return NoOfComments; } set { NoOfComments = value; OnPropertyChanged("CommentsNum"); } }

		/// <summary>
		/// Gets the liked status of the item, used to change the text in the view
		/// </summary>
		/// <value>The liked.</value>
		public string LikeOrLiked {
			get {
				return HelperMethods.GetTranslationText(HasLiked != null && HasLiked == 1 ? "Liked" : "Like", DataManager);
			}
		}

		/// <summary>
		/// Gets the likes number large. VIEW
		/// </summary>
		/// <value>The likes number large.</value>
		public string LikesNumLarge { 
			get { return NoOfLikes != null ? NoOfLikes.ToString() : "0"; } 
		}

		#endregion

		#region Booleans

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:Bravatec.Xamarin.Shell.Controls.NewsListViewItem"/> can be deleted.
		/// </summary>
		/// <value><c>true</c> if can be deleted; otherwise, <c>false</c>.</value>
		public bool CanBeDeleted { get; set; }

		/// <summary>
		/// Gets a value indicating whether the likes number overflows to three digits
		/// </summary>
		/// <value><c>true</c> if large number grid; otherwise, <c>false</c>.</value>
		public bool LargeNumberGrid { 
			// A null count compares as false, so exactly one of LargeNumberGrid and
			// SmallNumberGrid is true for every value.
			get { return NoOfLikes > 99; }
		}

		/// <summary>
		/// Gets a value indicating whether the likes number fits in two digits
		/// </summary>
		/// <value><c>true</c> if small number grid; otherwise, <c>false</c>.</value>
		public bool SmallNumberGrid { 
			get { return NoOfLikes < 100 || NoOfLikes == null; } 
		}
		#endregion

		#region Colours & Fonts

		/// <summary>
		/// Gets the color of the text.
		/// </summary>
		/// <value>The color of the text.</value>
		public Color TextColour {
			get {
				return Color.FromHex("585858");
			}
		}
		
		/// <summary>
		/// Gets or sets the color of the background.
		/// </summary>
		/// <value>The color of the background.</value>
		public Color BackgroundColour { get; set; }
		
		/// <summary>
		/// Gets or sets the color of the divider.
		/// </summary>
		/// <value>The color of the divider.</value>
		public Color DividerColour { get; set; }
		
		/// <summary>
		/// Gets the bold font.
		/// </summary>
		/// <value>The bold font.</value>
		public string BoldFont {
			get { return o_Options.TextFamilyBold;}
		}

		/// <summary>
		/// Gets the light font.
		/// </summary>
		/// <value>The light font.</value>
		public string LightFont {
			get{ return o_Options.TextFamilyLight;}
		}

		#endregion

		#region NewsImage

		/// <summary>
		/// Gets or sets the news type text.
		/// </summary>
		/// <value>The news type text.</value>
		public string NewsTypeText { get; set;}

		/// <summary>
		/// Gets or sets the color of the news type background.
		/// </summary>
		/// <value>The color of the news type background.</value>
		public Color NewsTypeBackgroundColor { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:Bravatec.Xamarin.Shell.Controls.NewsListViewItem"/> thumbnail content show.
		/// </summary>
		/// <value><c>true</c> if thumbnail content show; otherwise, <c>false</c>.</value>
		public bool ThumbnailContentShow { get; set; }

		/// <summary>
		/// Gets or sets the user initials.
		/// </summary>
		/// <value>The user initials.</value>
		public string UserInitials { get; set; }

		/// <summary>
		/// Gets or sets the color of the body background.
		/// </summary>
		/// <value>The color of the body background.</value>
		public Color BodyBGColor { get; set; }

		/// <summary>
		/// Gets the spacing.
		/// </summary>
		/// <value>The spacing.</value>
		public GridLength Spacing {
			get { 
				return new GridLength (3, GridUnitType.Absolute); 
			}
		}
		#endregion

		/// <summary>
		/// Gets the news owner (name). LIST
		/// </summary>
		/// <value>The news owner.</value>
		public string NewsOwner { 
			get { return this.Author; } 
		}

		/// <summary>
		/// Gets the liked icon URL.
		/// </summary>
		/// <value>The liked icon URL.</value>
		public ImageSource LikedIconURL {
			get { return ImageSource.FromResource("Bravatec.Xamarin.Shell.Images." + (HasLiked != null && HasLiked == 1 ? "like_true.png" : "like_false.png"));
			}
		}

		/// <summary>
		/// Gets the order overide priority. F30
		/// basecontent
		/// </summary>
		/// <value>The order overide priority.</value>
		public int OverrideOrder_Priority {
            // Priority must have a value, because Value throws otherwise.
            get { return Priority.Value; }
        }

		/// <summary>
		/// Gets or sets the height of the cell.
		/// </summary>
		/// <value>The height of the cell.</value>
		public double CellHeight { get; set; }

		/// <summary>
		/// Gets the icon URL.
		/// </summary>
		/// <value>The icon URL.</value>
		public string IconUrl {
			get {
				// NewsType must not be null. Types that are not listed give an empty string.
				switch (NewsType.ToLower()) {
					case "image":
						// on the list page
						return "http://www.learning-portal.example/MobileApp/images/ImageIconNew.png";
					case "text":
						return "http://www.learning-portal.example/MobileApp/images/TextIconNew.png";
					case "video":
						return "http://www.learning-portal.example/MobileApp/images/VideoIconNew.png";
					case "audio":
						return "http://www.learning-portal.example/MobileApp/images/audioIconNew.png";
					default:
						return "";
				}
			}
		}

		/// <summary>
		/// Gets the type of the news for binding in the view page to assist with the casing
		/// </summary>
		/// <value>The type of the news.</value>
		public string TypeOfNews{
			get {
				return NewsType.ToLower();
			}
		}

		private bool _navigating = false;
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:Bravatec.Xamarin.Shell.Controls.NewsListViewItem"/> is navigating.
		/// </summary>
		/// <value><c>true</c> if navigating; otherwise, <c>false</c>.</value>
		public bool Navigating {
			get {
				return _navigating;
			}
			set {
				_navigating = value;
			}
		}

		private bool _placeholderMuId = false;
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:Bravatec.Xamarin.Shell.Controls.NewsListViewItem"/>placeholder mu identifier.
		/// </summary>
		/// <value><c>true</c> if placeholder mu identifier; otherwise, <c>false</c>.</value>
		public bool PlaceholderMuId {
			get {
				return _placeholderMuId;
			}
			set {
				_placeholderMuId = value;
			}
		}

		Command _LikeItem;
		/// <summary>
		/// Gets the like item.
		/// </summary>
		/// <value>The like item.</value>
		public Command LikeItem {
			get {
				// Created once and cached. The handler checks Navigating again itself, so a tap
				// made while a call is running is ignored even if the button still looks enabled.
				return _LikeItem ?? (_LikeItem = new Command (ExecuteLikeItem, () => {
					return !Navigating;
				}));
			}
		}

		/// <summary>
		/// Execute the Like click
		/// </summary>
		void ExecuteLikeItem ()
		{
			// Navigating works as a busy flag. It is set before the server call and cleared in the
			// callback, so a second tap cannot send a duplicate like or unlike. Placeholder items
			// ignore the action altogether.
			if (Navigating) return;
			if (PlaceholderMuId) return;

			// Any value other than 1, including null, counts as not yet liked.
			if(HasLiked != 1) {
				Navigating = true;
				HasLiked = 1;
				// The count is changed before the server replies. A null count becomes 1.
				Likes = Likes = Likes == null ? 1 : Likes + 1;
				OnPropertyChanged("LikesNum");
				OnPropertyChanged("LikedIconURL");

				// Call the database
				DataManager.DataAccess.CallProcedure(
					DataManager.SessionId,
					"AddNewsLike",
					new List<Param> 
					{
						new Param("NewsId", NewsItemId),
						new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
					},
					(result) => {
						DataManager.DataAccess.GetList<NewsLikes_View>(
							result
						);
						Navigating = false;
					});
			} else {
				Navigating = true;
				HasLiked = 0;
				// When unliking, a null count becomes 0; otherwise it drops by one.
				Likes = Likes = Likes == null ? 0 : Likes - 1;
				OnPropertyChanged("LikesNum");
				OnPropertyChanged("LikedIconURL");

				// Call the database
				DataManager.DataAccess.CallProcedure(
					DataManager.SessionId,
					"Delete_NewsLikes",
					new List<Param>
					{
						new Param("NewsId", NewsItemId),
						new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId)
					},
					(result) => {
						DataManager.DataAccess.GetObject<StringResult>(result);
						Navigating = false;
					});
			}
		}

		Command _viewLikesPage;
		/// <summary>
		/// Gets the view likes page.
		/// </summary>
		/// <value>The view likes page.</value>
		public Command ViewLikesPage {
			get {
				return _viewLikesPage ?? (_viewLikesPage = new Command (ExecuteViewLikesPage, () => {
					return !Navigating;
				}));
			}
		}

		/// <summary>
		/// Execute Like click
		/// </summary>
		void ExecuteViewLikesPage ()
		{
			if (Navigating) return;
			if (PlaceholderMuId) return;

			Device.BeginInvokeOnMainThread(async () => {
				Navigating = true;
				await Application.Current.MainPage.Navigation.PushAsync(new NewsLikesPage(DataManager, null, this));
				Navigating = false;
			});
		}

		Command _viewCommentsPage;
		/// <summary>
		/// Gets the view comments page.
		/// </summary>
		/// <value>The view comments page.</value>
		public Command ViewCommentsPage {
			get {
				return _viewCommentsPage ?? (_viewCommentsPage = new Command (ExecuteViewCommenetsPage, () => {
					return !Navigating;
				}));
			}
		}

		/// <summary>
		/// Execute Comments click
		/// </summary>
		void ExecuteViewCommenetsPage ()
		{
			if (Navigating) return;
			if (PlaceholderMuId) return;
		}

        private readonly Command _captionClick;
        public Command CaptionClick
        {
            get
            {
                // _captionClick is never assigned, so every read of this property builds a new
                // Command.
                return _captionClick ?? new Command(ExecuteCaptionClick, () => !Navigating);
            }
        }
            

        /// <summary>
        /// Execute Caption click
        /// </summary>
        private async void ExecuteCaptionClick()
        {
            if (Navigating) return;

            // Check for a link in the caption
            if (!string.IsNullOrWhiteSpace(Caption))
            {
				var links = new List<string> ();
                foreach (string word in Caption.Replace("\n", " ").Split(' ')) {
					if (word.ToLower().Contains("http://") || word.ToLower().Contains("https://"))
					{
						var link = word.Substring(word.ToLower().IndexOf("http", StringComparison.OrdinalIgnoreCase));
						links.Add(link);
					}
				}

				// One link opens at once, several offer a choice, and none does nothing.
				if (links.Count == 1) {
					Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(links.FirstOrDefault ());
				}
				else if (links.Count > 1) {
					var action = await Application.Current.MainPage.DisplayActionSheet (
						HelperMethods.GetTranslationText ("Links", DataManager), 
						HelperMethods.GetTranslationText ("Cancel", DataManager), 
						null, 
						links.ToArray()
					);
					// The action sheet returns the tapped button text, so Cancel is recognised by
					// its translated label. A dismissed sheet returns null.
					if (action != null && action != HelperMethods.GetTranslationText ("Cancel", DataManager))
					{			
						Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(action);
					}
				}
            }
            else if (!string.IsNullOrWhiteSpace(NewsContent))
            {
				// Check for links in the content
				var document = new HtmlDocument();
				document.LoadHtml(NewsContent);
				var anchors = document.DocumentNode.Descendants("a").Where(a => a.Attributes["href"] != null).ToList();

				var links = new List<string>();
				foreach (var anchor in anchors)
				{
					var href = anchor.Attributes?.FirstOrDefault(f => f.Name == "href");
					if (href != null)
					{
						// "%20" in the href is decoded to a space.
						links.Add(href.Value.Replace("%20", " "));
					}
				}

				if (links.Count == 1)
				{
					OpenContentLink(links.FirstOrDefault());
				}
				else if (anchors.Count > 1)
				{
					var action = await Application.Current.MainPage.DisplayActionSheet(
						HelperMethods.GetTranslationText("Links", DataManager),
						HelperMethods.GetTranslationText("Cancel", DataManager),
						null,
						links.ToArray()
					);
					if (action != null && action != HelperMethods.GetTranslationText("Cancel", DataManager))
					{
						OpenContentLink(action);
					}
				}
				else
				{
					// With no links, the raw content is pushed as a styled HTML page.
					var html = "<html><head><style type=\"text/css\"> html,body { background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; }</style></head><body>" + NewsContent + "</body></html>";
					WebView webView = new WebView {
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand
					};
					webView.Source = new HtmlWebViewSource { Html = html };
					webView.HeightRequest = 5000;
					webView.WidthRequest = 5000;

					await Application.Current.MainPage.Navigation.PushAsync(new ContentPage { Content = webView, Title = TitleText });
				}
            }
        }

		/// <summary>
		/// Opens a link from the post, looking documents and resources up in storage first
		/// </summary>
		/// <param name="linkUrl">Link URL.</param>
		private void OpenContentLink(string linkUrl)
		{
			// Links into the documents or resources paths (compared case-insensitively) are
			// resolved through GetAzureStorageUrl. All other links open as they are.
			if (linkUrl.ToLower().Contains("/xconsole/documents/") || linkUrl.ToLower().Contains("/xconsole/resources/"))
			{
				var dataManager = HelperMethods.GetDataManager();
				// Without a data manager, nothing is opened.
				if (dataManager == null)
				{
					return;
				}

				// The link is unescaped before the file name is taken from after its last "/",
				// with "&amp;" restored. ".../documents/R%26D%20plan.pdf" gives "R&D plan.pdf".
				linkUrl = Uri.UnescapeDataString(linkUrl);
				var fileName = linkUrl.Substring(linkUrl.LastIndexOf("/", StringComparison.OrdinalIgnoreCase) + 1).Replace("&amp;", "&");
				// If both paths appear in the link, "documents" wins.
				var containerName = linkUrl.ToLower().Contains("/xconsole/documents/") ? "documents" : "resources";

				dataManager.DataAccess.GetData(
				   "GetAzureStorageUrl",
				   new List<Param>
				   {
						new Param("Session", dataManager.SessionId),
						new Param("ContainerName", containerName),
						new Param("FileName", fileName)
				   },
				   (result) =>
				   {
					   try
					   {
						   string url = dataManager.DataAccess.GetObject<StringResult>(result).Value;
						   // On iOS, spaces in the returned URL are encoded again as %20.
						   if (Device.RuntimePlatform == Device.iOS)
						   {
							   url = url.Replace(" ", "%20");
						   }
						   // A blank storage URL, or any failure reading the result, falls back to
						   // the unescaped original link.
						   Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(string.IsNullOrWhiteSpace(url) ? linkUrl : url);
					   }
					   catch
					   {
						   Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(linkUrl);
					   }
				   });
				// Returns so the link is not also opened directly below.
				return;
			}

			Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(linkUrl);
		}

		readonly Command _viewFullScreenNewsItem;
		/// <summary>
		/// Gets the view full screen news item.
		/// </summary>
		/// <value>The view full screen news item.</value>
        public Command ViewFullScreenNewsItem
        {
            get
            {
                // _viewFullScreenNewsItem is never assigned, so every read of this property builds
                // a new Command.
                return _viewFullScreenNewsItem ?? new Command (ExecuteFullScreenNewsItem, () => !Navigating);
            }
        }

        #region Remove post method

        private Command _RemovePostItem;
        public Command RemovePostItem { get { return _RemovePostItem ?? (_RemovePostItem = new Command(ExecuteRemovePostItem, () => !Navigating)); } }
        #endregion

        void ExecuteRemovePostItem() {
            if (Navigating)
                return;

            Device.BeginInvokeOnMainThread(async () => {
                // The post is removed only on "Yes". "No" leaves it untouched and the busy flag
                // unset.
                var answer = await Application.Current.MainPage.DisplayAlert(HelperMethods.GetTranslationText("Confirm", DataManager), HelperMethods.GetTranslationText("Are you sure that you want to delete", DataManager) + "?", HelperMethods.GetTranslationText("Yes", DataManager), HelperMethods.GetTranslationText("No", DataManager));
                if (!answer)
                    return;

                Navigating = true;

				// Removal is a soft delete. UpdateNews resends every current field with Active set
				// to 0, so the fields held here must be current or they overwrite the stored
				// values.
				DataManager.DataAccess.CallProcedure (DataManager.SessionId,
					"UpdateNews",
					new List<Param> 
					{ 
						new Param ("Id", NewsItemId),
						new Param ("NewsTitle", NewsTitle),
						new Param ("NewsType", NewsType),
						new Param ("NewsContent", NewsContent), 
						new Param ("Caption", Caption),
						new Param ("Active", 0),
						new Param ("AllowComments", AllowComments)
					},
					(result) => {
						DataManager.DataAccess.GetObject<StringResult>(result);
                        // With Active at 0, ShowPost becomes false and the bound row hides.
                        Active = 0;
                        this.OnPropertyChanged("ShowPost");
                        // The refresh and the alert are marshalled to the main thread. newsClass
                        // must be set before a post is removed.
                        Device.BeginInvokeOnMainThread(() => {
                            
							newsClass.RefreshNews();
                            Application.Current.MainPage.DisplayAlert(HelperMethods.GetTranslationText("Removed", DataManager), HelperMethods.GetTranslationText("Post has been removed", DataManager), "OK");
                        });

						Navigating = false;
					});
            });
        }

		async void ExecuteFullScreenNewsItem()
		{
			if (Navigating) return;

            // NewsType is compared case-sensitively here ("Image", "Video", "Text", "Audio"),
            // unlike the lower-cased checks elsewhere. Any other value matches no case and pushes
            // an empty page.
            if (NewsType == "Image")
            {
                Navigating = true;
                await Application.Current.MainPage.Navigation.PushAsync(new GenericImageLongPress(DataManager, NewsTitle, NewsContent));
                Navigating = false;
            }
            else 
            {
                // Open the the item down to page
                string s_Html = "";
				// Turned this into a content page so it can show on the side menu
				ContentPage cp = new ContentPage();

				switch (NewsType){
				case "Video":
					WebView wv = new WebView {
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Source = NewsContent
					};

					cp.Title = NewsTitle;
					cp.Content = wv;

					break;

				case "Text":				
					if (Links == null)
					{
						return;
					}

					var links = Links;
					// With no links, FirstOrDefault gives a default pair whose Value is null, so
					// the content is shown as a page instead.
					var link = links.FirstOrDefault();
					var linkUrl = link.Value;

					if (links.Count > 1)
					{
						var action = await Application.Current.MainPage.DisplayActionSheet(
							HelperMethods.GetTranslationText("Links", DataManager),
							HelperMethods.GetTranslationText("Cancel", DataManager),
							null,
							links.Select(c => c.Key).ToArray());
						// A cancelled sheet, or a label not found among the keys, leaves linkUrl
						// null and shows the content page.
						linkUrl = action != null && links.ContainsKey(action) ? links[action] : null;
					}

					if (linkUrl != null)
					{
						if (linkUrl.ToLower().Contains("/xconsole/documents/") || linkUrl.ToLower().Contains("/xconsole/resources/"))
						{
							var dataManager = HelperMethods.GetDataManager();
							if (dataManager == null)
							{
								return;
							}

							linkUrl = Uri.UnescapeDataString(linkUrl);
							var fileName = linkUrl.Substring(linkUrl.LastIndexOf("/", StringComparison.OrdinalIgnoreCase) + 1).Replace("&amp;", "&");
							var containerName = linkUrl.ToLower().Contains("/xconsole/documents/") ? "documents" : "resources";

							dataManager.DataAccess.GetData(
							   "GetAzureStorageUrl",
							   new List<Param>
							   {
									new Param("Session", dataManager.SessionId),
									new Param("ContainerName", containerName),
									new Param("FileName", fileName)
							   },
							   (result) =>
							   {
								   try
								   {
									   string url = dataManager.DataAccess.GetObject<StringResult>(result).Value;
									   if (Device.RuntimePlatform == Device.iOS)
									   {
										   url = url.Replace(" ", "%20");
									   }
									   Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(string.IsNullOrWhiteSpace(url) ? linkUrl: url);
								   }
								   catch
								   {
									   Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(linkUrl);
								   }
							   });
						}
						else
						{
							try
							{
								// Plain links get "&amp;" turned back into "&" before opening. Any
								// failure to open is swallowed.
								linkUrl = linkUrl.Replace("&amp;", "&");
								Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(linkUrl);
							}
							catch
							{
								
							}
						}
					}
					else
					{
						s_Html = "<html><head><style type=\"text/css\"> html,body { background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; }</style></head><body>" + NewsContent + "</body></html>";
						WebView wv2 = new WebView { 
							VerticalOptions=LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand
						};
						wv2.Source = new HtmlWebViewSource  { Html = s_Html};
						wv2.HeightRequest = 5000;
						wv2.WidthRequest =5000;

						await Application.Current.MainPage.Navigation.PushAsync(new ContentPage { Content = wv2, Title = TitleText });
					}
					// Returns so the shared push below is skipped; this case already opened a link
					// or pushed its own page.
					return;

				case "Audio":
					// IOS platform does not deal with Audio files (.mp3) so use browser
					if (Device.RuntimePlatform == Device.iOS)
					{
						// On iOS a short-lived SSO record is created with a key of the form
						// "single;multi;newsmedia;newsId", for example "12;34;newsmedia;56". A
						// missing user gives "0" in its place, and the record expires after 30
						// seconds.
						DataManager.DataAccess.CallProcedure(DataManager.SessionId,
						"Insert_SSO",
						new List<Param> 
					{ 
							new Param ("Client_Guid", "App to AzureMedia Handler"), 
							new Param ("Key", string.Format("{0};{1};newsmedia;{2}", DataManager.SingleUser == null ? "0" : DataManager.SingleUser.SingleId.ToString(), DataManager.MultiUser == null ? "0" : ((MultiUser)DataManager.MultiUser).MultiUserId.ToString(), NewsId)), 
							new Param("Expiry_Seconds",30)
				}, (ar) => {
					List<SSO> ssolst = DataManager.DataAccess.GetList<SSO>(ar);
					// With no SSO row returned, the page is left without content.
					if (ssolst == null || ssolst.Count == 0)
					{ return; }
					SSO sso = ssolst.FirstOrDefault();
					string LinkUrl = "https://services.media-portal.example/handlers/AzureMedia.ashx?SSO=" + sso.Session_Guid + "";
					// The page content is set on the main thread from inside the callback.
					Device.BeginInvokeOnMainThread(() =>
					{
						WebView wv = new WebView
						{
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Source = LinkUrl
						};
						cp.Title = NewsTitle;
						cp.Content = wv;
					});
				});
					}
					else if (Device.RuntimePlatform == Device.Android)
					{
						// On Android the page is built as HTML: title, author, create date in "dd
						// MMMM yyyy HH:mm" form, a divider, then an audio element playing
						// NewsContent.
						s_Html = "<html><head><style type=\"text/css\"> html,body { background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } .dividerLine { width:97%; height:1px; background:#CCCCCC; margin: 10px 5px; } </style></head><body><div style=\"font-size:18px;\"><strong>" + NewsTitle.DecodeEncodedNonAsciiCharacters() + "</strong></div><div><span>Author: </span><span><strong>" + Author.DecodeEncodedNonAsciiCharacters() + "</strong></span></div><div style=\"font-size:12px;margin:4px 0;\">" + CreateDate.ToString("dd MMMM yyyy HH:mm") + "</div><div class=\"dividerLine\"></div>";
						s_Html += "<audio style=\"width: 100 %; max - height:80px; margin: 5px; \" controls=\"\"><source src=\"" + NewsContent + "\"/></audio>";
						// The caption and its divider are added only when the caption has text.
						if (!string.IsNullOrWhiteSpace(Caption))
						{
							s_Html += "<div class=\"dividerLine\"></div>";
							s_Html += "<div>" + Caption + "</div>";
						}
						s_Html += "</body></html>";
						Device.BeginInvokeOnMainThread(() =>
						{
							try
							{
								Grid g1 = new Grid
								{
									HorizontalOptions = LayoutOptions.FillAndExpand,
									VerticalOptions = LayoutOptions.FillAndExpand
								};
								g1.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
								g1.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
								WebView wv = new WebView
								{
									VerticalOptions = LayoutOptions.FillAndExpand,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									Source = new HtmlWebViewSource { Html = s_Html },
									HeightRequest = 5000,
									WidthRequest = 5000
								};
								cp.Title = NewsTitle;
								g1.Children.Add(wv);
								cp.Content = g1;
							}
							catch (Exception)
							{
							}
						});
					}
				break;
				}
	
				// Video and audio pages are pushed here on the main thread, with the busy flag
				// held until the push completes.
				Device.BeginInvokeOnMainThread(async () => {
					Navigating = true;
					await Application.Current.MainPage.Navigation.PushAsync(cp);
					Navigating = false;
				});
            }
		}

        /// <summary>
        /// An SVG background fills a clipped grid with the image fitted over it at a height of 300.
        /// Any failure gives an empty view of the same height so rows stay even.
        /// </summary>
        private ContentView CreateNewsImageView(ImageSource source)
        {
            try
            {
                Grid grd = new Grid
                {
                    IsClippedToBounds = true,
                    Children =
                    {
                        new SvgCachedImage()
						{
							DownsampleToViewSize = true,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							Aspect = Aspect.AspectFill,
							Margin = 0,
							Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.photo_background.svg") 
						},
                        new CachedImage()
						{
							HeightRequest = 300,
							Source = source,
							Aspect = Aspect.AspectFit,
							DownsampleToViewSize = true
						}
                    }
                };

                ContentView cV = new ContentView
                {
                    Content = grd,
                    HeightRequest = 300
                };

                return cV;
            }
            catch
            {
                return new ContentView
                {
                    Content = new Grid { },
                    HeightRequest = 300
                };
            }
        }

        /// <summary>
        /// A new view is built on every read. Text and unknown types take no height, and all others
        /// take 300.
        /// </summary>
        public View MediaView
        {
			get
			{
				switch (NewsType.ToLower())
				{
					case "video":
						Grid g = new Grid { IsClippedToBounds = true };
                        g.Children.Add(new SvgCachedImage
                        {
                            DownsampleToViewSize = true,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Aspect = Aspect.AspectFill,
                            Margin = 0,
                            Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.photo_background.svg")

                        }, 0, 0);
						Image i = new Image
						{
							Aspect = Aspect.AspectFit
						};
						Image playBtnImg = new Image
                        {
							Aspect = Aspect.AspectFit,
							Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.play.png")
                        };

						Grid g2 = new Grid { Padding = 20 };
						g2.Children.Add(playBtnImg, 0, 0);

						g.Children.Add(i, 0, 0);
						g.Children.Add(g2, 0, 0);

						// Check for special image showing on the news story
						if (!String.IsNullOrWhiteSpace(ThumbnailUrl)){
							// The string converts implicitly; an absolute web address is loaded
							// from the network.
							i.Source = ThumbnailUrl;
						} else {
							i.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.video.png");
						}

						ContentView cVvideo = new ContentView
                        {
							Content = g,
							HeightRequest = 300
						};

						return cVvideo;
					case "image":
						// Create image to display
						if (!NewsContent.ToLower().Contains("gif"))
						{
							// On the list page
							return CreateNewsImageView(ImageSource.FromUri(new Uri(NewsContent)));
						}
						else
						{
							// GIFs that are off screen, or on iOS, use the plain image view. On
							// screen elsewhere they get the thumbnail with a play overlay.
							if (!OnScreen || Device.RuntimePlatform == Device.iOS)
							{
								return CreateNewsImageView(ImageSource.FromUri(new Uri(NewsContent)));
							}
							else
							{
                                var grd = new Grid
                                {
                                    IsClippedToBounds = true,
                                    Children =
                                    {
                                        new SvgCachedImage()
                                        {
                                            DownsampleToViewSize = true,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            Aspect = Aspect.AspectFill,
                                            Margin = 0,
                                            Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.photo_background.svg")
                                        },
                                    }
                                };

                                Image i1 = new Image { Aspect = Aspect.AspectFit };
                                Image i2 = new Image
								{
									Aspect = Aspect.AspectFit,
									Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.play.png")
								};
								Grid g1 = new Grid { Padding = 20 };

                                g1.Children.Add(i2, 0, 0);
								grd.Children.Add(i1,0,0);
								grd.Children.Add(g1, 0, 0);
                                
								// Check for special image showing on the news story
								if (!String.IsNullOrWhiteSpace(ThumbnailUrl))
								{
									i1.Source = ThumbnailUrl;
								}
								else
								{
									i1.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.video.png");
								}

                                ContentView cV = new ContentView
                                {
                                    Content = grd,
                                    HeightRequest = 300
                                };

                                return cV;
							}
						}
					case "text":
						// No image to display on the page, this will create an empty grid and "height" for the listpage
						return new ContentView { HeightRequest = 0 };

					case "audio":
						Grid g3 = new Grid { IsClippedToBounds = true };
						g3.Children.Add(new SvgCachedImage
						{
							DownsampleToViewSize = true,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							Aspect = Aspect.AspectFill,
							Margin = 0,
							Source = SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.photo_background.svg")

						}, 0, 0);

						Image i3 = new Image { Aspect = Aspect.AspectFit };
						Image playBtnImg3 = new Image
						{
							Aspect = Aspect.AspectFit,
							Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.play.png")
						};

						Grid g4 = new Grid { Padding = 20 };
						g4.Children.Add(playBtnImg3, 0, 0);

						g3.Children.Add(g4, 0, 0);

						i3.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.video.png");

						ContentView cVaudio = new ContentView
						{
							Content = g3,
							HeightRequest = 300
						};

						return cVaudio;

					default:
						// No image to display on the page, this will create an empty grid and "height" for the listpage
						return new ContentView { HeightRequest = 0 };
				}
			}
        }

		#region Video, Banner, Image & Audio getter

		async System.Threading.Tasks.Task<byte[]> GetUrlBytes()
		{
			var httpClient = new HttpClient();

            return await httpClient.GetByteArrayAsync(NewsContent);
		}
		#endregion
		public string MediaSource { get; set;}
		public string MediaVisable { get; set;}
    }
}
