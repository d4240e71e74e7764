/*
 * Builds the main menu: a grid of feature tiles mirrored into a sidebar, a company news strip as
 * the tile header, a social media strip as the tile footer, a logo and version footer, and a
 * tabbed page footer. The constructor only sets up layout and wires handlers. Because
 * RenderOnCreation is off, the render-complete handler later loads news through GetNewsCompleted
 * and DrawCompanyNewsList and, for multi-users, checks surveys and terms. Each appearance resets
 * the nav bar, filters the social buttons against the user's configuration and pages in the
 * activity feed through GetActivity. News frames and social buttons each share one tap recognizer,
 * so the handlers tell targets apart by the sender frame's ClassId.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Plugin.Calendars;
using HtmlAgilityPack;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell.Menu
{
    public class MainMenuV2 : BaseMenuData
    {
        /// <summary>
        /// Backing field for the lazily resolved settings service. The footer tap handler reads
        /// this field directly, so its offline check runs only after SettingsManager has been read
        /// at least once.
        /// </summary>
        private ISettingsManager _settingsManager;
        /// <summary>
        /// Resolves the service through DependencyService on first read and caches it. If
        /// resolution returns null, each later read retries.
        /// </summary>
        public ISettingsManager SettingsManager
        {
            get
            {
                return _settingsManager ?? (_settingsManager = DependencyService.Get<ISettingsManager>());
            }
        }

        /// <summary>
        /// Backing field for the lazily resolved loading overlay service.
        /// </summary>
        private ILoadingOverlayControl _overlayController;
        /// <summary>
        /// Same lazy DependencyService lookup and caching as SettingsManager.
        /// </summary>
        public ILoadingOverlayControl OverlayController
        {
            get
            {
                return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
            }
        }


        #region "Class Declaration"
        /// <summary>
        /// Tile header grid. Row 0 holds the "News" title and the "View All" link; row 1 first
        /// holds a spinner, which is replaced by the news strip or by an error label.
        /// </summary>
        readonly Grid companyNews;
        /// <summary>
        /// Options passed to the constructor. The static helpers take options as a parameter
        /// instead, because they cannot reach this field.
        /// </summary>
        readonly Options o_options;
        /// <summary>
        /// One recognizer is shared by every social media frame; Tap_SocialMedia_Tapped reads the
        /// tapped frame's ClassId and AutomationId.
        /// </summary>
        TapGestureRecognizer tap_SocialMedia = new TapGestureRecognizer();
        /// <summary>
        /// One recognizer is shared by every news frame and by the "View All" link;
        /// Tap_NewsItem_Tapped parses the sender's ClassId as a news id.
        /// </summary>
        TapGestureRecognizer tap_NewsItem = new TapGestureRecognizer();
        #endregion

        /// <summary>
        /// Records whether the red activity dot was drawn while the footer focus was "Home". The
        /// Home tab compares it with DataManager.b_ShowActivityBubble to decide whether to rebuild.
        /// </summary>
        bool ActivityBubbleShowing;
        /// <summary>
        /// Makes sure the extra social configuration entries for ApplicationId 11 are added only
        /// once per menu instance, however many times the page appears.
        /// </summary>
        bool FenberenSocialsAdded;
        /// <summary>
        /// Next feed page for GetActivity. It is advanced while full pages keep arriving and reset
        /// to 1 once the last page is read.
        /// </summary>
        int i_Page = 1;
        /// <summary>
        /// Number of rows per feed page. A page with exactly this many real rows means more may
        /// follow.
        /// </summary>
        int i_Page_Size = 200;
        Bravatec.Xamarin.Forms.Menu.Menu _currentMenu;
        /// <summary>
        /// While false, LinkedIn links show a login warning before they open.
        /// </summary>
        bool LinkedInAuthorisation;
        /// <summary>
        /// Static, so every instance shares it. The constructor assigns the contact footer, and
        /// each GenerateFooter call replaces it with the tab bar; ToggleHighlightedFooters works on
        /// whichever was assigned last.
        /// </summary>
        public static Grid footerGrid;

        /// <summary>
        /// sidebar controls only whether SidebarData is assigned at the end of construction; the
        /// sidebar item list is filled either way by AddToSideBarPanel.
        /// </summary>
        public MainMenuV2(Options options, bool sidebar = true) : base(options)
        {
            o_options = options;

            Margin = 10;
            Padding = 5;
            ColumnSpacing = RowSpacing = 5;
            CanScroll = true;
            BackgroundColor = options.AppPageBackgroundColor;

            if (options.MenuBackgroundImage != null)
            {
                BackgroundImage = options.MenuBackgroundImage;
            }

            // One star column, so each tile spans the full width.
            Columns = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            };

            // Rows size to their tiles.
            RowTemplate = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };



            #region "Actions"
            // Maps the "login" action token to Logout.
            Actions = new Dictionary<string, Action>
            {
                {"login", Logout }
            };
            #endregion




            #region "Tiles"
            // Each entry adds a tile and, by default, a matching sidebar item, in this order.
            // Visibility delegates are evaluated later. IsMultiUser hides a tile for single users,
            // and the lambdas also need a feature flag on the multi-user. Certificates: for a
            // multi-user with ManagerOnlyCerts set, the tile shows only if HasDescendants is true
            // (null counts as false); in every other case it shows. The final four are added after
            // the empty-titled item, and AddNavigationBarButton relies on that order.
            Tiles = new List<MenuTile>
            {
				AddToSideBarPanel(this,"Courses",Options.MenuCourses,427,null,true,Options.SvgMenuCourses, Options.CoursesDescription,true),
                AddToSideBarPanel(this,"Messages", Options.MenuMessages,428,IsMultiUser,true,Options.SvgMenuMessages,Options.MessagesDescription,true),
				AddToSideBarPanel(this,"Stats", Options.MenuStats,429,null,true, Options.SvgMenuStats,Options.StatsDescription,true),
				AddToSideBarPanel(this,"Events",Options.MenuEvents,215,IsMultiUser,true,Options.SvgMenuEvents,Options.EventsDescription,true),
				AddToSideBarPanel(this,"Bookshelf",Options.MenuBookshelf,431,IsMultiUser,true,Options.SvgMenuBookshelf,Options.BookshelfDescription,true),
				AddToSideBarPanel(this,"News",Options.MenuNews,432,IsMultiUser,true,Options.SvgMenuNews,Options.NewsDescription,true),
				AddToSideBarPanel(this,"Social Learning",Options.MenuSocial,179,IsMultiUser,true,Options.SvgMenuSocial,Options.SocialLearningDescription,true),
                AddToSideBarPanel(this,"Quiz",options.MenuQuiz,1025,IsMultiUser,true, options.SvgMenuQuiz, Options.QuizDescription,true),
                AddToSideBarPanel(this,"Authorisations",Options.MenuAuthorisations,436,() => IsMultiUser() ? DataManager.MultiUser.ShowAuthorisationsButton : false,true,Options.SvgMenuAuthorisations,options.AuthorisationsDescription,true),
				AddToSideBarPanel(this,"Certificates",Options.MenuCerts,437,
                    () => IsMultiUser() ? DataManager.MultiUser.ManagerOnlyCerts ? DataManager.MultiUser.HasDescendants.HasValue ? (bool)DataManager.MultiUser.HasDescendants : false : true : true,true,Options.SvgMenuCerts,options.CertificatesDescription,true),
                AddToSideBarPanel(this,"Appraisals",Options.MenuAppraisals,415,() => IsMultiUser() ? DataManager.MultiUser.ShowAppraisalsButton : false,true,Options.SvgMenuAppraisals,options.AppraisalsDescription,true),
				AddToSideBarPanel(this,"Surveys",Options.MenuSurvey,278,() => IsMultiUser() ? DataManager.MultiUser.ShowSurveysButton : false,true,Options.SvgMenuSurvey,options.SurveysDescription,true),
				AddToSideBarPanel(this,"Rotas",Options.MenuRota,230,IsMultiUser,true,Options.SvgMenuRotas,Options.RotaDescription,true),
				AddToSideBarPanel(this,"User Profile",Options.MenuUserProfile,438,IsMultiUser,true,Options.SvgMenuUserProfile,Options.ProfileDescription,true),
				AddToSideBarPanel(this, "Videos", Options.MenuVideos,434,IsMultiUser,true,Options.SvgMenuVideos,Options.VideosDescription,true),
				AddToSideBarPanel(this, "Career Pathway", Options.MenuCareerPathway,445,IsMultiUser,true,Options.SvgMenuCareerPathway,Options.PathwayDescription,true),
				AddToSideBarPanel(this, "Coffee Chats",options.MenuCoffeeChats,1195,IsMultiUser, true, Options.SvgMenuCofeeChats, Options.CoffeeChatsDescription,true),
				AddToSideBarPanel(this, "Miles",options.MenuAuthorisations,809,IsMultiUser, true, Options.SvgMenuAuthorisations, Options.MilesDescription,true),
				AddToSideBarPanel(this, "Trainer",Options.MenuEventTrainer,769,() => IsMultiUser() ? DataManager.MultiUser.ShowEventTrainerButton : false,true,Options.SvgMenuEventTrainer,options.EventTrainerDescription,true),







				//Last 4
				AddToSideBarPanel(this,"","",null,null,false, null, "",true),
                AddToSideBarPanel(this, "Account", options.MenuAccounts, null, null,false, options.SvgMenuAccounts, "",true),
                AddToSideBarPanel(this, "Help", options.MenuVacancy, null, null, false, options.SvgMenuHelp, "",true),
                AddToSideBarPanel(this, "Log Out", options.MenuVacancy, null, null, false, options.SvgMenuLogOut, "",true),
         };

            #endregion

            #region "HEADER"
            

            //Header - Company News
            HasTileHeader = true;
            // The header row height comes from options. HasHeader and FixedHeader are off, so the
            // news grid appears only as the tile header.
            TileHeaderRow = new RowDefinition { Height = Options.MenuHeaderRow };
            HasHeader = false;
            FixedHeader = false;
            // A fixed height of 240 keeps room for the 200-high news strip and the title row,
            // whether the strip is loaded or not.
            companyNews = new Grid
            {
                Padding = new Thickness(0, 0, 0, 10),
                HeightRequest = 240
            };
            companyNews.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            companyNews.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Added first, so it is child 0 and sits in row 0.
            companyNews.Children.Add(new FontLabel
            {
                Text = HelperMethods.GetTranslationText("News", DataManager),
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = options.LandingPageLoginTextColor,
                FontFamily = options.TextFamilyBold,
                FontSize = 18,
                Margin = new Thickness(10)
            });

            // Child 1 and a placeholder in row 1. GetNewsCompleted and DrawCompanyNewsList remove
            // it with RemoveAt(1), so it must stay the second child added.
            companyNews.Children.Add(new ActivityIndicator
            {
                Color = options.ActivityIndicatorColor,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0,50,0,0)

            }, 0, 1);

            // Sits in row 0, right-aligned over the title. It has no ClassId, so when the shared
            // news tap handler parses it, the result is 0 and the full NewsPage opens.
            var viewAll = new Frame
            {
                Padding = 0,
                Margin = 10,
                HorizontalOptions = LayoutOptions.End,
                HasShadow = false,
                BackgroundColor = Color.Transparent,

                Content = new FontLabel
                {
                    Text = HelperMethods.GetTranslationText("View All", DataManager),
                    TextColor = options.LandingPageLoginTextColor,
                    FontFamily = options.TextFamily,
                    FontSize = 12
                }
            };

            companyNews.Children.Add(viewAll);
            viewAll.GestureRecognizers.Add(tap_NewsItem);

            TileHeader = companyNews;
            #endregion

            #region "FOOTER (Below list of items)"
            // This footer setup is overwritten by the Social region below. The later TileFooter
            // and TileFooterRow assignments are the ones that take effect.
            HasTileFooter = true;
            TileFooterRow = new RowDefinition { Height = new GridLength(Options.LogoutButtonRowHeight, GridUnitType.Absolute) };
            TileFooter = new BackgroundButton
            {
                CornerRadius = Options.MainButtonBorders,
                BorderWidth = Options.MainButtonBorderWidth,
                BorderColor = Options.MainButtonBorderColor,
                FontFamily = Options.TextFamily,
                FontSize = Options.LargeTextSize,
                BackgroundColor = Color.Pink,
                TextColor = Options.MainButtonText,
                FontAttributes = FontAttributes.Bold,
                Text = "Sign out"
            };
            #endregion

            #region "Contact Footer"
            // The contact footer stays fixed below the scrolling content.
            FixedFooter = true;

            FooterRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };

            // Three rows: a 1-unit divider line, a 50-unit logo row, and a 20-unit strip shared by
            // the version label and the name label.
            footerGrid = new Grid
            {
                RowSpacing = 0,
                Padding = 0,
                BackgroundColor = Color.White
            };
			footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });
            footerGrid.Children.Add(new BoxView { BackgroundColor = Options.FooterBackground, HeightRequest = 1 }, 0, 0);
            footerGrid.Children.Add(new Image
            {
                Source = Options.FooterLogos,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
            }, 0, 1);
            footerGrid.Children.Add(new BoxView
            {
                BackgroundColor = Options.FooterBackground,
            }, 0, 2);
           
            footerGrid.Children.Add(new Label
            {
                Margin = new Thickness(20, 0, 0, 0),
                Text = Options.VersionLabelText,
                TextColor = Options.LightText,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,

            }, 0, 2);

            // Not added to the grid here. DisplayNameInFooter receives it together with footerGrid
            // when rendering completes.
            var nameLabel = new Label
            {

                TextColor = Options.LightText,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0),
            };

            Footer = footerGrid;

            #endregion
            #region Social
            // These replace the Sign out button and its row height set above, so the tile footer
            // is the 150-unit social media strip.
            HasTileFooter = true;
            TileFooterRow = new RowDefinition { Height = new GridLength(150, GridUnitType.Absolute) };

            // Row 0 receives the header label on each appearance; row 1 holds the horizontal
            // scroller.
            Grid g_SocialMedia = new Grid();
            g_SocialMedia = new Grid
            {
                Padding = 5
            };
            g_SocialMedia.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_SocialMedia.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var scSocialMedia = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };
            var sl_SocialMedia = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            scSocialMedia.Content = sl_SocialMedia;

            // The four built-in networks. Each name is the frame's ClassId for the tap switch and
            // also the embedded image resource name.
            var socialmediaList = new List<string>();
            socialmediaList.Add("Facebook");
            socialmediaList.Add("Twitter");
            socialmediaList.Add("Instagram");
            socialmediaList.Add("LinkedIn");

            foreach (string item in socialmediaList)
            {
                // ClassId and AutomationId both carry the network name. The appear handler finds
                // these buttons by ClassId to hide them, and finds extra buttons by AutomationId
                // to avoid adding them twice.
                var viewButton = new Frame
                {
                    AutomationId = item,
                    ClassId = item,
                    BackgroundColor = Color.White,
                    Margin = new Thickness(10, 0),
                    Padding = 0,
                    HasShadow = false,
                    HeightRequest = 110,
                    WidthRequest = 100,
                    Content = new CachedImage
                    {
                        Source = ImageSource.FromResource($"Bravatec.Xamarin.Shell.Images.{item}.png"),
                        DownsampleToViewSize = true,
                        WidthRequest = 90,
                        HeightRequest = 90,
                        Aspect = Aspect.AspectFill,
                        Margin = 0
                    }
                };

                sl_SocialMedia.Children.Add(viewButton);
                viewButton.GestureRecognizers.Add(tap_SocialMedia);
            }

            g_SocialMedia.Children.Add(scSocialMedia, 0, 1);

            TileFooter = g_SocialMedia;

            // Handlers are attached after every recognizer user has been created; the recognizers
            // are instance fields, so later frames added to them also raise these handlers.
            tap_SocialMedia.Tapped += Tap_SocialMedia_Tapped;


            tap_NewsItem.Tapped += Tap_NewsItem_Tapped;

            #endregion

            #region Page Footer
            // Turns on the tabbed page footer for the menu, built lazily by the generator below so
            // that it reads DataManager at render time.
            ShowPageFooterOnMenu = true;
            HasPageFooter = true;
            PageFooterRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };
            HasFooter = false;

            PageFooterContentGenerator = () =>
            {
                return GenerateFooter(DataManager);
            };
            #endregion

            // The menu is not rendered when constructed. The content loads once rendering
            // completes, through the handlers below.
            RenderOnCreation = false;





            #region render the company news here to prevent it getting queued for the data manager after the title
            // Runs once rendering completes, when DataManager is available. It fills the footer
            // name, publishes the sidebar items, and starts the news request; for multi-users it
            // also starts the survey and terms checks.
            RenderCompleteEventHandlers = new List<EventHandler<MenuEventArgs>>
            {
                (sender, e) =>
                {
                        DisplayNameInFooter(footerGrid,nameLabel);
                        SidebarData = new MenuSidebarData
                        {
                            Items = _menuNavigationItems,
                        };

                        // The news query covers the last 365 days up to now. GetNewsCompleted
                        // handles the result.
                        System.DateTime Now = System.DateTime.Now;
                        DateTime Start = Now - TimeSpan.FromDays(365);
                        DataManager.DataAccess.GetData("GetAzureNewsDateRange", new List<Param>
                        {
                            new Param("Session", DataManager.SessionId),
                            new Param("To", Now),
                            new Param("From", Start),
                        }, GetNewsCompleted);

                        // Surveys and terms apply only to multi-users. Single users skip both.
                        if (DataManager.MultiUser != null)
                        {
                            //Surveys
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyStatus", new List<Param>
                            {
                                new Param("SurveyId",null),
                                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                                new Param("DisplayType",27),
                                new Param("LatestAssign",1)
                            }, res =>
                            {
                                // The survey picked is the last in the returned order that is
                                // neither "Submitted" nor "Complete" and whose live window
                                // contains the current time. It is shown as a splash page, pushed
                                // on the main thread because the callback may run elsewhere.
                                var x = DataManager.DataAccess.GetList<SurveyList>(res, true);
                                if (x != null)
                                {
                                    var latestSurvey = x.LastOrDefault(l => !new[] { "Submitted", "Complete" }.Contains(l.Status) && l.LiveStartDate < System.DateTime.Now && l.LiveEndDate > System.DateTime.Now);
                                    if (latestSurvey != null)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Application.Current.MainPage.Navigation.PushAsync(new SplashSurvey(DataManager, latestSurvey));
                                        });
                                    }
                                }
                            });

                            // Both event handlers are attached before GetTerms starts, so neither
                            // result can be missed.
                            TermsManager terms = new TermsManager(DataManager);

                            // On first check: an error alerts and logs out; a terms set that is
                            // not yet agreed opens the blocking Welcome modal. When the terms are
                            // already agreed, nothing happens.
                            terms.TermsCompleted += (s, ea) =>
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if (ea.Error)
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Login Failed", "Please accept our terms and conditions to continue!", "OK");
                                        DataManager.Logout(this);
                                    }
                                    else if (!ea.Agreed)
                                    {
                                        //NavigationPage must already be in the stack
                                        //This modal has to block the user from making other operations.
                                        await Application.Current.MainPage.Navigation.PushModalAsync(new Welcome(ea.DataManager, ea, this));
                                    }
                                });
                                
                            };

                            // Raised after the user answers inside Welcome. Acceptance closes the
                            // modal; an error or a refusal alerts and logs out.
                            terms.TermsAgreedCompleted += (s, ea) =>
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if (ea.Error || !ea.Agreed)
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Login Failed", "Please accept our terms and conditions to continue!", "OK");
                                        DataManager.Logout(this);
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.Navigation.PopModalAsync();
                                    }
                                });
                                
                            };
                            // Waits 500 ms before fetching terms, so the modal is pushed after the
                            // menu is on the stack. Returning false makes the timer fire only
                            // once.
                            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                            {
                                terms.GetTerms();
                                return false;
                            });
                        }

                }
            };

            // Runs on every appearance. Besides restoring the nav bar colour, it settles which
            // social buttons show, adds configured extra buttons, appends the strip header, and
            // reloads the activity feed.
            AppearEventHandlers.Add((sender, e) =>
            {
                if (DataManager != null && ((NavigationPage)Application.Current.MainPage).BarBackgroundColor != DataManager.Options.NavBarBackground)
                {
                    ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = DataManager.Options.NavBarBackground;
                }

                // For ApplicationId 11 only, adds Facebook, Twitter and LinkedIn links under keys
                // 406, 407 and 408, plus key 1532, to the multi-user's configuration. The flag
                // below prevents duplicates on later appearances.
                if (options.ApplicationId == 11 && !FenberenSocialsAdded && DataManager.MultiUser != null)
                {
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration()
                    {
                        Generic_Configuration_Key_Id = 406,
                        Parent_Id = DataManager.MultiUser.MultiId,
                        Generic_Configuration_Table_Id = 1,
                        Value = "https://facebook.example/sampleorg"
                    });
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration()
                    {
                        Generic_Configuration_Key_Id = 407,
                        Parent_Id = DataManager.MultiUser.MultiId,
                        Generic_Configuration_Table_Id = 1,
                        Value = "https://twitter.example/sampleorg"
                    });
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration()
                    {
                        Generic_Configuration_Key_Id = 408,
                        Parent_Id = DataManager.MultiUser.MultiId,
                        Generic_Configuration_Table_Id = 1,
                        Value = "https://linkedin.example/company/sampleorg"
                    });
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration()
                    {
                        Generic_Configuration_Key_Id = 1532, //Group Social Links
                        Parent_Id = DataManager.MultiUser.MultiId,
                        Generic_Configuration_Table_Id = 1,
                        Value = "1"
                    });
                    FenberenSocialsAdded = true;
                }

                // Each built-in button stays visible only if the multi-user's configuration has
                // its key: 406 Facebook, 407 Twitter, 408 LinkedIn, 1432 Instagram. Without a
                // multi-user, all four are hidden. Tap_SocialMedia_Tapped uses the same keys.
                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 406))
                {
                    var btn_Fb = (Frame)sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "Facebook");
                    if (btn_Fb != null)
                    {
                        btn_Fb.IsVisible = false;
                    }
                }

                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 407))
                {
                    var btn_Twtr = (Frame)sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "Twitter");
                    if (btn_Twtr != null)
                    {
                        btn_Twtr.IsVisible = false;
                    }
                }

                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 408))
                {
                    var btn_Lin = (Frame)sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "LinkedIn");
                    if (btn_Lin != null)
                    {
                        btn_Lin.IsVisible = false;
                    }
                }

                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 1432))
                {
                    var btn_Insta = (Frame)sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "Instagram");
                    if (btn_Insta != null)
                    {
                        btn_Insta.IsVisible = false;
                    }
                }

                // && binds tighter than ||. The whole strip hides when there is no multi-user, or
                // when none of the four keys is configured and there are no extra items.
                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => new int[] { 406, 407, 408, 1432 }.Contains(a.Generic_Configuration_Key_Id)) && DataManager.Options.kvp_ExtraSocialMediaItems.Count == 0)
                {
                    g_SocialMedia.IsVisible = false;
                }

                // Each extra item pairs an image source (Key) with a name prefix (Value). A button
                // is added when the last key-1546 configuration value starts with that prefix and
                // splits on '|' into exactly two parts, a display name and a link. For example
                // "Portal|Coming Soon" gives a button whose tap shows a "Coming Soon" alert. A
                // frame whose AutomationId already equals the prefix is not added again.
                foreach (var kvp in options.kvp_ExtraSocialMediaItems)
                {
                    if (!sl_SocialMedia.Children.Any(a => (a is Frame) && a.AutomationId == kvp.Value))
                    {
                        if (DataManager.MultiUser != null)
                        {
                            var btn_Lin = DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(a => a.Generic_Configuration_Key_Id == 1546 && a.Value.StartsWith(kvp.Value));
                            if (btn_Lin != null)
                            {
                                var values = ((object)btn_Lin.Value).ToString().Split('|');
                                if (values.Length == 2)
                                {
                                    var viewButton = new Frame
                                    {
                                        AutomationId = values[0],
                                        ClassId = values[1],
                                        BackgroundColor = Color.White,
                                        Margin = new Thickness(10, 0),
                                        Padding = 0,
                                        HasShadow = false,
                                        HeightRequest = 110,
                                        WidthRequest = 100,
                                        Content = new CachedImage
                                        {
                                            Source = kvp.Key,
                                            DownsampleToViewSize = true,
                                            WidthRequest = 90,
                                            HeightRequest = 90,
                                            Aspect = Aspect.AspectFill,
                                            Margin = 0
                                        }
                                    };

                                    // Inserted at index 0, so extra buttons come before the
                                    // built-in ones.
                                    sl_SocialMedia.Children.Insert(0, viewButton);
                                    viewButton.GestureRecognizers.Add(tap_SocialMedia);
                                }
                            }
                        }
                    }
                }

                //Insert the social learning media header here to make sure the items have been inserted before

                g_SocialMedia.Children.Add(new Label
                {
                    Text = Options.SocialMediaHeaderText,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = options.LandingPageLoginTextColor,
                    FontFamily = options.TextFamilyBold,
                    FontSize = 18,
                    Margin = new Thickness(10)
                });
                // Re-reads the activity feed on every appearance, starting from the current page
                // counter.
                GetActivity(i_Page, e.Menu);
            });

            #endregion
            if (sidebar)
            {
                SidebarData = new MenuSidebarData
                {
                    Items = _menuNavigationItems,
                };
            }
        }

        /// <summary>
        /// Pages through the activity feed by calling itself from each callback. Page 1 replaces
        /// DataManager.l_ActivityEvents and later pages append to it. Rows with Id 0 are left out
        /// of the list; the last such row carries the unseen summary.
        /// </summary>
        void GetActivity(int PageCount, Bravatec.Xamarin.Forms.Menu.Menu _menu)
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "[ActivityCentre].Get_Feed",
               new List<Param>()
               {
                   new Param("User_Id", DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : DataManager.SingleUser.SingleId),
                   new Param("User_Type_Id", DataManager.MultiUser != null ? 2 : 29),
                   new Param("Page", PageCount),
                   new Param("Page_Size", i_Page_Size)

               }, res =>
               {

                   var tempCheck = DataManager.DataAccess.GetDataSet<ActivityView>(res, true);
                   if (PageCount == 1)
                   {
                       // Page 1 starts the list over, so a reload after a new appearance doesn't
                       // duplicate events.
                       DataManager.l_ActivityEvents = tempCheck.Where(w => w.Id != 0).ToList();
                   }
                   else
                   {
                       DataManager.l_ActivityEvents.AddRange(tempCheck.Where(w => w.Id != 0).ToList());
                   }

                   // A page with exactly i_Page_Size real rows may not be the last, so the next
                   // page is requested. With 450 events: page 1 has 200, page 2 has 200, page 3
                   // has 50, and paging stops. With exactly 400, a third request returns no real
                   // rows and paging stops there.
                   if (tempCheck.Count(c => c.Id != 0) == i_Page_Size)
                   {
                       i_Page++;
                       GetActivity(i_Page, _menu);
                   }
                   else
                   {
					   // Resetting here lets the next appearance start again from page 1.
					   i_Page = 1;
					   //Bubble
					   //Get LastItem
					   var NotSeen = tempCheck.LastOrDefault(l => l.Id == 0);
                       // The bubble turns on only when the unseen count differs from the stored
                       // summary; an equal count leaves the flag as it was. With no summary row,
                       // the bubble is cleared.
                       if (NotSeen != null)
                       {
                           if (DataManager.av_SummaryCount.Unseen_Count != NotSeen.Unseen_Count)
                           {
                               DataManager.b_ShowActivityBubble = true;
                           }
                           DataManager.av_SummaryCount = NotSeen;
                       }
                       else
                       {
                           DataManager.b_ShowActivityBubble = false;
                       }
                   }


               });
        }
        /// <summary>
        /// Shared by news frames and the "View All" link. It sets the nav bar colours and the
        /// footer focus to "News", then opens one item when the sender's ClassId parses to a
        /// positive news id, and the full news page otherwise.
        /// </summary>
        private void Tap_NewsItem_Tapped(object sender, EventArgs e)
        {
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = o_options.NavBarBackground;
            ((NavigationPage)Application.Current.MainPage).BarTextColor = o_options.NavBarText;
            // Setting the focus makes a footer built afterwards highlight the News tab.
            o_options.FooterFocus = "News";
            var fr = (Frame)sender;
            int i_NewsIdToLoad = 0;
            int.TryParse(fr.ClassId, out i_NewsIdToLoad);
            if (i_NewsIdToLoad > 0)
            {
                // l_CompanyNews is filled by GetNewsCompleted, which has run by the time news
                // frames exist to be tapped.
                var n = l_CompanyNews.FirstOrDefault(f => f.NewsId == i_NewsIdToLoad);

                HelperMethods.OpenNewsItem(DataManager, n);
            }
            else
            {
                Application.Current.MainPage.Navigation.PushAsync(new NewsPage(DataManager, 0, 0));
            }
        }

        /// <summary>
        /// Latest news result, kept so that a tapped frame's id can be resolved back to its item.
        /// </summary>
        List<NewsWithReadFlag> l_CompanyNews;
        //Get Company News
        public void GetNews()
        {
            // Same 365-day query as the render-complete handler, and it feeds the same
            // GetNewsCompleted path.
            System.DateTime Now = System.DateTime.Now;
            DateTime Start = Now - TimeSpan.FromDays(365);
            DataManager.DataAccess.GetData("GetAzureNewsDateRange", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("To", Now),
                new Param("From", Start),
            }, GetNewsCompleted);
        }

        /// <summary>
        /// Opens the link for a tapped social button. Built-in networks map to a configuration key
        /// and a public home page used as fallback; any other button carries its link in ClassId
        /// and leaves the key at 0.
        /// </summary>
        private void Tap_SocialMedia_Tapped(object sender, System.EventArgs e)
        {
            var fr_Sender = (Frame)sender;
            var l_Links = new List<Generic_Configuration>();
            int keyId = 0;
            var DefaultLink = "";

            string OpenLink = null;

            switch (fr_Sender.ClassId)
            {
                case "Facebook":
                    keyId = 406;
                    DefaultLink = "https://www.facebook.com";
                    break;
                case "Twitter":
                    keyId = 407;
                    DefaultLink = "https://www.twitter.com";
                    break;
                case "Instagram":
                    keyId = 1432;
                    DefaultLink = "https://www.instagram.com";
                    break;
                case "LinkedIn":
                    keyId = 408;
                    DefaultLink = "https://www.linkedin.com";
                    break;
                default:

                    DefaultLink = fr_Sender.ClassId;
                    break;

            }
            // The "Coming Soon" placeholder link of an extra button shows an alert titled with the
            // button's display name and opens nothing.
            if (DefaultLink == "Coming Soon")
            {
                Application.Current.MainPage.DisplayAlert(fr_Sender.AutomationId, "Coming Soon", "OK");
            }
            else
            {
                // Runs on the main thread because the action sheet and alert are awaited UI calls.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Every configured link for the key is gathered. With none, the fallback
                    // opens. With one, it is used directly. With several, the user picks from an
                    // action sheet.
                    l_Links = DataManager.MultiUser.GenericConfigMultiLevel.Where(f => f.Generic_Configuration_Key_Id == keyId).ToList();

                    if (l_Links.Count == 0)
                    {
                        Device.OpenUri(new Uri(DefaultLink));
                    }
                    else
                    {

                        if (l_Links.Count == 1)
                        {
                            OpenLink = l_Links.First().Value;
                        }
                        else if (l_Links.Count > 1)
                        {
                            OpenLink = await Application.Current.MainPage.DisplayActionSheet("Open Link", "Cancel", null, l_Links.Select(t => t.Value).ToArray());
                            // Choosing Cancel stops. Dismissing the sheet returns null, which
                            // falls through to the default link below.
                            if (OpenLink == "Cancel")
                            {
                                return;
                            }
                        }


                        if (OpenLink != null)
                        {
                            //LinkedIn shows a cached page if user has not visited it yet
                            if (fr_Sender.ClassId == "LinkedIn" && !LinkedInAuthorisation)
                            {
                                if (await Application.Current.MainPage.DisplayAlert("Warning", "LinkedIn encourages all users to be logged in to their account before accessing public pages. You will not be authorised to see this page otherwise.", "Continue", "Cancel"))
                                {
                                    Device.OpenUri(new Uri(OpenLink));
                                }
                            }
                            else
                            {
                                Device.OpenUri(new Uri(OpenLink));
                            }
                        }
                        else
                        {
                            Device.OpenUri(new Uri(DefaultLink));
                        }
                    }
                });
            }
        }
        #region "AddToSideBarMenu"
        /// <summary>
        /// Builds one menu tile and, when showOnSideBar is true, a matching sidebar item. The title
        /// is taken from Options.PageTitles when the name is a key there, and is the token
        /// otherwise. The visibility delegate is stored under the "visibility" action, so it is
        /// evaluated later rather than here. A null delegate or config key leaves that check unset
        /// on the tile.
        /// </summary>
        public static Bravatec.Xamarin.Forms.Menu.MenuTile AddToSideBarPanel(MainMenuV2 layout, string tileName, ImageSource icon, int? genericConfigKey = null, BooleanDelegate visibilityAction = null, bool showTile = true, SvgImageSource svgIcon = null, string description = "", bool showOnSideBar = true)
        {
            var tile = new MenuTile
            {
                IsButton = true,
                GenericConfigKey = genericConfigKey,
                Actions = new Dictionary<string, BooleanDelegate>
                {
                    {"visibility", visibilityAction }
                },
                IsVisible = showTile,
                Token = tileName,
                ButtonClickEvents = GenerateButtonClicks(tileName, layout, genericConfigKey),
                CanScroll = false,
                Width = 1,
                Height = 1,
                WiderMargin = Device.RuntimePlatform == "Android"
            };
            // The tile name stays as Token and as the id for button clicks; only the displayed
            // title uses the PageTitles override.
            tile.Content = CreateTileContent(tile, layout.Options.PageTitles != null && layout.Options.PageTitles.Keys.Contains(tileName) ? layout.Options.PageTitles[tileName] : tileName, tileName, icon, layout.Options,description);
            if (showOnSideBar)
                AddNavigationBarButton(layout, layout.Options.PageTitles != null && layout.Options.PageTitles.Keys.Contains(tileName) ? layout.Options.PageTitles[tileName] : tileName, tile, svgIcon);
            return tile;
        }
        /// <summary>
        /// Copies the tile's click events and token into a sidebar item, so that both entries act
        /// the same. It also sets the item's notification badge from the bubble count, shown only
        /// when above zero.
        /// </summary>
        static void AddNavigationBarButton(MainMenuV2 layout, string tileName, MenuTile tile, SvgImageSource svgIcon)
        {
            var item = new MenuSidebarItem
            {
                Title = tileName.Format(layout.Options.MenuTileTextType),
                ButtonClickEvents = tile.ButtonClickEvents,
                Token = tile.Token,
                DividerRow = new GridLength(0),
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                FontSize = 15,
                Margin = 5,
                ImgIcon = svgIcon,
                TextFontFamily = layout.o_options.TextFamilyBold
            };
            var notificationCount = GetNotificationBubbleCount(item);
            item.NotificationCount = notificationCount.ToString();
            item.ShowNotification = notificationCount > 0;
            // Once an item with an empty title exists, any later item other than Account, Help and
            // Log Out is inserted at Count - 4. That keeps it ahead of the separator and those
            // three, which stay at the end. In the constructor's order, the separator and the
            // three are appended last, so every earlier tile is appended normally.
            if (
                layout._menuNavigationItems.Count(c => c.Title == "") > 0 && //The menu has the separator in the list
                !new[] { "Account", "Help", "Log Out" }.Contains(tile.Token) //and the menu isnt any of these items
                )
            {
                //Insert the menu before the last separator
                layout._menuNavigationItems.Insert(layout._menuNavigationItems.Count - 4, item);
            }
            else
            {
                layout._menuNavigationItems.Add(item);
            }
        }
        /// <summary>
        /// Builds a rounded tile frame. Column 0 (2*) holds the title row and the description row;
        /// column 1 (auto) holds a 100x100 backing box and the icon, both spanning the two rows.
        /// The notification bubble is added to the title's horizontal stack, so it sits beside the
        /// title.
        /// </summary>
        public static Frame CreateTileContent(MenuTile tile, string tileName, string id, ImageSource icon, Options options, string Description)
        {
            var f = new Frame
            {
                CornerRadius = 10,
                Padding = 0,
                Margin = 0,
                BackgroundColor = options.MenuGridBG,
                HasShadow = false
            };
            var g_Content = new Grid
            {
                HeightRequest = options.MenuGridHeight,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                ColumnSpacing = 5,
                RowSpacing = 0,
                Opacity = 1
            };

            g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            g_Content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            g_Content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            // Standard layout: title plus description. Without a description, the title is 20 and
            // may wrap to two lines. With one, the size depends on length: over 20 characters
            // gives 15, 17 to 20 gives 17, and otherwise 18, on one unwrapped line. For example
            // "Social Learning" (15 characters) with a description gets 18.
            if (!options.BigTitleNoDesc)
            {
                stackLayout.Children.Add(
                new FontLabel
                {
                    Text = tileName,
                    FontSize = string.IsNullOrWhiteSpace(Description) ? 20 : tileName.Length > 16 ? tileName.Length > 20 ? 15 : 17 : 18,
                    FontFamily = options.TextFamilyBold,
                    TextColor = options.MenuTilesTitleColour,
                    Margin = new Thickness(10, 10, 0, 10),
                    MaxLines = string.IsNullOrWhiteSpace(Description) ? 2 : 1,
                    LineBreakMode = string.IsNullOrWhiteSpace(Description) ? LineBreakMode.WordWrap : LineBreakMode.NoWrap
                });
                g_Content.Children.Add(
                new FontLabel
                {
                    Text = Description,
                    TextColor = options.MenuTilesDescColour,
                    FontSize = 12,
                    FontFamily = options.TextFamily,
                    Margin = new Thickness(10, 5),
                    HorizontalTextAlignment = TextAlignment.Start
                }, 0, 1);
            }
            else
            {
                // Big-title layout shows no description. The title is pushed down by a 45-unit top
                // margin, upper-cased when IsUpper is set, and sized 16, 18 or 19 by the same
                // length thresholds (20 when there is no description).
                stackLayout.Children.Add(
                new FontLabel
                {
                    Text = options.IsUpper ? tileName.ToUpper() : tileName,
                    FontSize = string.IsNullOrWhiteSpace(Description) ? 20 : tileName.Length > 16 ? tileName.Length > 20 ? 16 : 18 : 19,
                    FontFamily = options.TextFamilyBold,
                    TextColor = options.MenuTilesTitleColour,
                    Margin = new Thickness(20, 45, 0, 10),
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.WordWrap
                });
            }
            // Children.Add with left 1, right 2, top 0, bottom 2 places the box and the icon in
            // column 1 across both rows, so the icon overlays the box.
            g_Content.Children.Add(new BoxView { BackgroundColor = options.BehindTileBackground, WidthRequest = 100, HeightRequest = 100, CornerRadius = new CornerRadius(0, 10, 0, 10) }, 1, 2, 0, 2);
            g_Content.Children.Add(new Image { Source = icon, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, Margin = new Thickness(0, 0, 5, 0), Aspect = Aspect.AspectFit, HeightRequest = 100, WidthRequest = 100, }, 1, 2, 0, 2);


            f.Content = g_Content;

            var view = AddGenericNotificationBubble(options, tile);
            // The bubble's vertical margin follows the same layout choice as the title margin (35
            // in big-title mode, 10 otherwise), keeping it level with the title.
            view.Margin = options.BigTitleNoDesc ? new Thickness(0, 35) : new Thickness(0, 10);
            view.HorizontalOptions = LayoutOptions.End;
            view.VerticalOptions = LayoutOptions.Start;

            stackLayout.Children.Add(view);
            g_Content.Children.Add(stackLayout);

            return f;
        }

        #endregion

        /// <summary>
        /// Builds the tabbed page footer from the configured footer items and assigns it to the
        /// static footerGrid. The item matching Options.FooterFocus gets the selected icon and the
        /// primary colour. One shared tap recognizer clears the pages stacked above the menu, then
        /// opens the tapped tab's page.
        /// </summary>
        Frame GenerateFooter(DataManager da_datamanager)
        {
            // On Android the grey container's 1-unit top padding shows a divider line above the
            // footer frame.
            Frame container = new Frame
            {
                BackgroundColor = Color.FromHex("9A9A9A"),
                Padding = new Thickness(0, 1, 0, 0),
            };

            var footer_uh = new Frame
            {
                Margin = new Thickness(0, 1, 0, 0),
                Padding = (Device.RuntimePlatform == "Android") ? new Thickness(0, 1, 0, 0) : 0,
                BackgroundColor = Options.MenuFooterColour
            };

            footerGrid = new Grid
            {
                RowSpacing = 0,
                Padding = 0,
                Margin = new Thickness(20, 0),
                ColumnSpacing = 0,
                BackgroundColor = Options.MenuFooterColour,
                HeightRequest = Device.RuntimePlatform == "Android" ? 70 : 80
            };
            // One star column per item: 3 for a single user, whose items are cut to Home, Courses
            // and Stats below, and otherwise one column for every configured footer item.
            int footerCount = 0;
            if (DataManager.SingleUser != null)
            {
                footerCount = 3;
            }
            else
            {
                footerCount = o_options.kvp_FooterItems.Count;
            }
            for (int i = 0; i < footerCount; i++)
            {
                footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            var kvp_listVariableName = new List<KeyValuePair<string, string>>();
            var tap_Footer = new TapGestureRecognizer();
            kvp_listVariableName = o_options.kvp_FooterItems;
            if (DataManager.SingleUser != null)
            {
                kvp_listVariableName.RemoveAll(r => r.Key != "Home" && r.Key != "Courses" && r.Key != "Stats");
            }

            for (int i = 0; i < kvp_listVariableName.Count; i++)
            {
                // ClassId holds the item key used by the tap switch and icon lookup; AutomationId
                // holds the label text, which is compared with FooterFocus.
                var footerClass = new Grid
                {
                    ClassId = kvp_listVariableName[i].Key,
                    AutomationId = kvp_listVariableName[i].Value,
                    BackgroundColor = Options.MenuFooterColour,
                    Margin = new Thickness(0, 5),
                    VerticalOptions = Device.RuntimePlatform == "iOS" ? LayoutOptions.Start : LayoutOptions.Center,

                };

                footerClass.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                footerClass.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                SvgCachedImage footerImage = new SvgCachedImage();
                var footerText = new FontLabel
                {
                    Text = kvp_listVariableName[i].Value,
                    TextColor = o_options.FooterUnselectedColour,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = o_options.TextFamilyLight,
                    FontSize = o_options.FooterTextFontSize,
                    HorizontalOptions = LayoutOptions.Center
                };


                footerImage.VerticalOptions = LayoutOptions.Fill;


                // Focus is matched on the label value, not the key, because the tap handler stores
                // AutomationId into FooterFocus.
                if (kvp_listVariableName[i].Value == o_options.FooterFocus)
                {
                    RenderFooterIcons(true, kvp_listVariableName[i].Key, footerImage, o_options);
                    footerText.TextColor = o_options.PrimaryAppColour;
                }
                else
                {
                    RenderFooterIcons(false, kvp_listVariableName[i].Key, footerImage, o_options);
                }



                footerClass.Children.Add(footerImage, 0, 0);

                footerClass.Children.Add(footerText, 0, 1);


                int i_Count = 0;
                // Counts real activity events (Id above 0) with Seen 0, as loaded by GetActivity.
                i_Count = DataManager.l_ActivityEvents.Count(c => c.Id > 0 && c.Seen == 0);
                // The red dot appears on the Activity tab only when it is not focused and unseen
                // events exist. While focus is Home, ActivityBubbleShowing records whether the dot
                // is drawn, for the Home tab's later comparison.
                if (o_options.FooterFocus != kvp_listVariableName[i].Value && (kvp_listVariableName[i].Key == "Activity") && i_Count > 0)
                {
                    if (o_options.FooterFocus == "Home")
                    {
                        ActivityBubbleShowing = true;
                    }
                    footerClass.Children.Add(new BoxView
                    {
                        BackgroundColor = Color.Red,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = new Thickness(0, 0, 10, 0),
                        CornerRadius = 6,
                        HeightRequest = 12,
                        WidthRequest = 12
                    });
                }
                else
                {
                    if (o_options.FooterFocus == "Home" && i_Count == 0)
                    {
                        ActivityBubbleShowing = false;
                    }
                }

                footerGrid.Children.Add(footerClass, i, 0);
                footerClass.GestureRecognizers.Add(tap_Footer);
            }

            // Debounce flag shared by every tap on this footer. It blocks a second navigation
            // until the 250 ms timer below clears it.
            bool b_StopSpam = false;

            tap_Footer.Tapped += async (sender, e) =>
            {
                //works out where the pages are and destroys them all.
                {
                    var q = (Grid)sender;
                    // A tab whose label already has the primary colour is the current one, so
                    // tapping it does nothing.
                    var lab = (Label)q.Children.FirstOrDefault(f => f is Label);
                    if (lab != null && lab.TextColor == o_options.PrimaryAppColour)
                    {
                        return;
                    }

                    if (!b_StopSpam)
                    {

                        b_StopSpam = true;
                        var p = Application.Current.MainPage;
                        // Walks the stack from the top and removes pages until it reaches a Menu
                        // page, so the new tab opens directly above the menu. On iOS, when only
                        // two pages remain, the page is removed without animation rather than
                        // popped.
                        foreach (Page pageToDelete in p.Navigation.NavigationStack.Reverse())
                        {
                            if (pageToDelete is Bravatec.Xamarin.Forms.Menu.Menu)
                            {
                                break;
                            }
                            else
                            {
                                if (Device.RuntimePlatform == "iOS" && p.Navigation.NavigationStack.Count == 2)
                                {
                                    p.Navigation.RemovePage(pageToDelete);
                                }
                                else
                                {
                                    await Application.Current.MainPage.Navigation.PopAsync();
                                }
                            }
                        }
                        GC.Collect();

                        var g = (Grid)sender;
                        // Goes through the field, not the property, so the offline check runs only
                        // if the settings service was resolved earlier. When offline, an alert is
                        // shown and no navigation happens.
                        if (_settingsManager != null)
                        {
                            if (this._settingsManager.InternetConnectionStatus() == "no connection")
                            {
                                await Application.Current.MainPage.DisplayAlert("No internet connection available", "Unavailable in offline mode", "OK");
                                return;
                            }
                        }

                        // Stores the tapped label value, so that footers built for the next page
                        // highlight this tab.
                        o_options.FooterFocus = g.AutomationId;

                        switch (g.ClassId)
                        {
                            case "Home":
                                // The Home tab constructs a new NavContainer only when the
                                // activity bubble state differs from what this footer drew. Any
                                // exception from that constructor is swallowed.
                                if (da_datamanager.b_ShowActivityBubble != ActivityBubbleShowing)
                                {
                                    try
                                    {
                                        new LanlaLia.Pages.NavContainer(da_datamanager);
                                    }
                                    catch (Exception exy)
                                    {
                                        exy.ToString();
                                        //Do Nothing Intentional
                                    }
                                }
                                break;
                            case "Courses":
                                await Application.Current.MainPage.Navigation.PushAsync(new Courses(da_datamanager));
                                break;
                            case "Bookshelf":
                                await Application.Current.MainPage.Navigation.PushAsync(new Bookshelf(da_datamanager, 0));
                                break;
                            case "Stats":
                                await Application.Current.MainPage.Navigation.PushAsync(new Stats(da_datamanager));
                                break;
                            case "Profile":
                                await Application.Current.MainPage.Navigation.PushAsync(new UserProfile(da_datamanager, DataManager.MultiUser.MultiUserId));
                                break;
                            case "News":
                                await Application.Current.MainPage.Navigation.PushAsync(new NewsPage(da_datamanager, 0, 0));
                                break;
                            case "Messages":
                                await Application.Current.MainPage.Navigation.PushAsync(new MessagesPage(da_datamanager));
                                break;
                            case "Activity":
                                await Application.Current.MainPage.Navigation.PushAsync(new ActivityCenter(da_datamanager));
                                break;
                            // Keys without a built-in page are handed to Options.FooterClick.
                            default:
                                o_options.FooterClick(g.ClassId);
                                break;
                        }

                        var SpamTimer = TimeSpan.FromMilliseconds(250);
                        // Re-enables taps after 250 ms. Returning false makes the timer fire only
                        // once.
                        Device.StartTimer(SpamTimer,
                        () =>
                        {
                            b_StopSpam = false;
                            return false;
                        });

                        GC.Collect();
                        p = null;
                    }
                }
            };


            // For every multi-user id except this one, footerGrid becomes the footer's content;
            // for that id, the footer frame is returned empty. On Android the frame is wrapped in
            // the grey divider container.
            if (da_datamanager.MultiUser?.MultiUserId != 2090299)
            {
                footer_uh.Content = footerGrid;
                if (Device.RuntimePlatform == "Android")
                {
                    container.Content = footer_uh;
                    return container;
                }
                else
                {
                    return footer_uh;
                }
            }
            return footer_uh;
        }

        //Renders the icons correctly into the footer
        static void RenderFooterIcons(bool Selected, string Type, SvgCachedImage img, Options o_options)
        {
            // Each lookup gives a default pair with a null Value when the key is missing from its
            // list, which leaves the image source null.
            var KeyValueSelected = o_options.kvp_FooterIconsSelected.FirstOrDefault(t => t.Key == Type);
            var KeyValueUnselected = o_options.kvp_FooterIconsUnselected.FirstOrDefault(t => t.Key == Type);

            img.Source = Selected ? KeyValueSelected.Value : KeyValueUnselected.Value;
        }
        //Toggles the color of the icons to show which page is selected
        public static void ToggleHighlightedFooters(string Type, Options opt)
        {
            // Recolours every tab in the static footerGrid. The tab whose key equals Type,
            // ignoring case, gets the selected icon and the primary colour; all others get the
            // unselected icon and colour. It works on whichever footer was built last.
            foreach (Grid uiElement in footerGrid.Children.Where(w => w is Grid))
            {
                var icon = (SvgCachedImage)uiElement.Children.FirstOrDefault(f => f is SvgCachedImage);
                var label = (Label)uiElement.Children.FirstOrDefault(f => f is Label);

                if (uiElement.ClassId.ToLower() == Type.ToLower())
                {
                    RenderFooterIcons(true, uiElement.ClassId, icon, opt);
                    label.TextColor = opt.PrimaryAppColour;
                }
                else
                {
                    RenderFooterIcons(false, uiElement.ClassId, icon, opt);
                    label.TextColor = opt.FooterUnselectedColour;
                }
            }
        }

        /// <summary>
        /// Callback for the news request. Items without a live start date take their create date,
        /// because TimeCreated reads Live_Start_Date.Value. The list then draws on the main thread,
        /// or the header hides when it is empty.
        /// </summary>
        void GetNewsCompleted(IAsyncResult result)
        {
            try
            {

                l_CompanyNews = DataManager.DataAccess.GetList<NewsWithReadFlag>(result);

                foreach (var news in l_CompanyNews)
                {
                    if (!news.Live_Start_Date.HasValue)
                    {
                        news.Live_Start_Date = news.CreateDate;
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (l_CompanyNews != null && l_CompanyNews.Count > 0)
                    {
                        DrawCompanyNewsList(l_CompanyNews);
                    }
                    else
                    {
                        companyNews.IsVisible = false;
                    }
                });
            }
            catch (Exception ex)
            {
                // Any failure replaces the spinner (child 1) with a message. This shows only while
                // the spinner is still child 1, which holds on the first load.
                ex.ToString();
                Device.BeginInvokeOnMainThread(() =>
                {
                    companyNews.Children.RemoveAt(1);
                    companyNews.Children.Add(new FontLabel
                    {
                        Text = "Could not retrieve News articles at this time",
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = o_options.DarkGrey,
                        FontFamily = o_options.TextFamily,
                        FontSize = 15,
                        Margin = new Thickness(10, 50, 10, 0)
                    });
                });
            }
		}

		/// <summary>
		/// Replaces the header's spinner with a horizontal strip of up to five news cards. Each
		/// card's ClassId is the news id, so the shared tap handler can open it.
		/// </summary>
		void DrawCompanyNewsList(List<NewsWithReadFlag> l_DrawNews)
		{
			var scl_comNews = new ScrollView
			{
				Orientation = ScrollOrientation.Horizontal,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				HeightRequest = 200
			};

			var s_newsItem = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};

			scl_comNews.Content = s_newsItem;
			companyNews.Children.RemoveAt(1);

			// Active items with no priority get 999, which puts them after prioritised ones in the
			// ascending sort below.
			foreach (var item in l_DrawNews.Where(w => w.Active == 1))
			{
                if (item.Priority == null)
                {
                    item.Priority = 999;
                }
			}

			// The top five active items by ascending priority, newest first within equal priority.
			// For example priorities 1, 999, 2 and 999 give the order 1, 2, then the two 999 items
			// newest first.
			foreach (var item in l_DrawNews.Where(w => w.Active == 1).OrderBy(o => o.Priority).ThenByDescending(t => t.CreateDate).Take(5).ToList())
			{
				Thickness itemThickness = new Thickness(10, 0);

				// Margins follow positions in the unsorted input list: its first item gets a
				// margin only on the right, its last only on the left, and every other item 10 on
				// each side.
				if (l_DrawNews.Count > 0 && item == l_DrawNews[0])
				{
					itemThickness = new Thickness(0, 0, 10, 0);
				}

				if (item == l_DrawNews[l_DrawNews.Count - 1])
				{
					itemThickness = new Thickness(10, 0, 0, 0);
				}

				var newItem = new Frame
				{
					ClassId = item.NewsId.ToString(),
					IsClippedToBounds = true,
					BackgroundColor = Color.White,
					Margin = itemThickness,
					Padding = 0,
					HasShadow = false,
					HeightRequest = Device.RuntimePlatform == "iOS" ? 205 : 220,
					WidthRequest = 220,



					Content = new Grid
					{
						IsClippedToBounds = true,
						Margin = 0,
						BackgroundColor = Color.Transparent,
						RowSpacing = Device.RuntimePlatform == "iOS" ? 5 : 0
					}
				};

				// Encoded characters are decoded, line-break tags become newlines in caption and
				// title, and the common HTML entities in the content become plain characters
				// before display.
				item.Caption = item.Caption.DecodeEncodedNonAsciiCharacters().Replace("<br>", "\n");
				item.NewsContent = item.NewsContent.DecodeEncodedNonAsciiCharacters().Replace("&nbsp;½", " ").Replace("&nbsp;", " ").Replace("&amp;", "&");
				item.NewsTitle = item.NewsTitle.DecodeEncodedNonAsciiCharacters().Replace("<br>", "\n");

                // The card layout depends on NewsType. Image uses NewsContent as the image URL;
                // Text renders NewsContent as formatted HTML with a "Show More..." line; Video and
                // Audio show a thumbnail with a play icon over it. Any other type still adds an
                // empty card.
                switch (item.NewsType)
                {
                    case "Image":
                        {
                            (newItem.Content as Grid).RowDefinitions.Add(new RowDefinition { Height = new GridLength(130, GridUnitType.Absolute) });
                            (newItem.Content as Grid).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            (newItem.Content as Grid).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                            var newsImage = new CachedImage
                            {
                                Source = ImageSource.FromUri(new Uri(item.NewsContent)),
                                DownsampleToViewSize = true,
                                WidthRequest = 200,
                                HeightRequest = 130,
                                DownsampleHeight = 130,
                                DownsampleWidth = 200,
                                HorizontalOptions= LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Aspect = Device.RuntimePlatform == "iOS" ? Aspect.AspectFill : Aspect.AspectFit,
                                Margin = 0
                            };
                            (newItem.Content as Grid).Children.Add(newsImage);

                            (newItem.Content as Grid).Children.Add(new FontLabel
                            {
                                Text = TimeCreated(item),
                                HorizontalTextAlignment = TextAlignment.Start,
                                TextColor = o_options.DarkGrey,
                                FontFamily = o_options.TextFamily,
                                FontSize = 12,
                                Margin = new Thickness(10, 0)
                            }, 0, 1);

                            (newItem.Content as Grid).Children.Add(new FontLabel
                            {
                                Text = item.NewsTitle,
                                HorizontalTextAlignment = TextAlignment.Start,
                                TextColor = o_options.DarkerGrey,
                                FontFamily = o_options.TextFamilyBold,
                                FontSize = Device.RuntimePlatform == "iOS" ? 14 : 11,
                                Margin = new Thickness(10, 0),
                                MaxLines = 2
                            }, 0, 2);
                        }
                        break;
                    case "Text":
                        {
                            (newItem.Content as Grid).RowDefinitions.Add(new RowDefinition { Height = new GridLength(Device.RuntimePlatform == "Android" ? 20 : 15, GridUnitType.Absolute) });
                            (newItem.Content as Grid).RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
                            (newItem.Content as Grid).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            (newItem.Content as Grid).RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });

                            (newItem.Content as Grid).Children.Add(new FontLabel
                            {
                                Text = TimeCreated(item),
                                HorizontalTextAlignment = TextAlignment.Start,
                                TextColor = o_options.DarkGrey,
                                FontFamily = o_options.TextFamily,
                                FontSize = 11,
                                Margin = new Thickness(10, 5, 10, 0)
                            });


                            (newItem.Content as Grid).Children.Add(new FontLabel
                            {
                                Text = item.NewsTitle.ConvertUnicode(),
                                HorizontalTextAlignment = TextAlignment.Start,
                                TextColor = o_options.DarkerGrey,
                                FontFamily = o_options.TextFamilyBold,
                                FontSize = Device.RuntimePlatform == "iOS" ? 14 : 12,
                                Margin = new Thickness(10, 0),
                                MaxLines = 2,
                                LineBreakMode = LineBreakMode.TailTruncation
                            }, 0, 1);



                            // HtmltoFormattedString turns the content's markup into spans. The 120
                            // height and, on iOS, the 6-line tail truncation keep it inside the
                            // card.
                            var l_Contents = new Label
                            {
                                FormattedText = HelperMethods.HtmltoFormattedString(item.NewsContent),
                                HorizontalTextAlignment = TextAlignment.Start,
                                TextColor = o_options.DarkerGrey,
                                FontFamily = o_options.TextFamily,
                                FontSize = Device.RuntimePlatform == "iOS" ? 14 : 12,
                                Margin = new Thickness(10, 5),
                                VerticalOptions = LayoutOptions.Fill,
                                HeightRequest = 120
                            };

                            if (Device.RuntimePlatform == "iOS")
                            {
                                l_Contents.MaxLines = 6;
                                l_Contents.LineBreakMode = LineBreakMode.TailTruncation;
                            }


                            (newItem.Content as Grid).Children.Add(l_Contents, 0, 2);


                            (newItem.Content as Grid).Children.Add(new FontLabel
                            {
                                Text = "Show More...",
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.End,
                                TextColor = Color.Black,
                                FontFamily = o_options.TextFamilyBold,
                                FontSize = 14,
                                Margin = new Thickness(10, 0, 10, 4)
                            }, 0, 3);
                        }
                        break;
                    case "Video":
                    case "Audio":
                        {
                            (newItem.Content as Grid).RowDefinitions.Add(new RowDefinition { Height = new GridLength(130, GridUnitType.Absolute) });
                            (newItem.Content as Grid).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            (newItem.Content as Grid).RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });



                            Grid img = new Grid
                            {
                                IsClippedToBounds = true,
                                Padding = 0,
                                Margin = 0,
                                RowSpacing = 0
                            };

                            CachedImage newsImage = new CachedImage
                            {
                                DownsampleToViewSize = true,
                                WidthRequest = 200,
                                HeightRequest = 130,
                                Aspect = Aspect.AspectFill,
                                VerticalOptions = LayoutOptions.Start
                            };

                            // Without a thumbnail URL, the embedded video image is shown instead.
                            if (!string.IsNullOrWhiteSpace(item.ThumbnailUrl))
                            {
                                newsImage.Source = item.ThumbnailUrl;
                            }
                            else
                            {
                                newsImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.video.png");
                            }

                            var playIcon = new CachedImage
                            {
                                DownsampleToViewSize = true,
                                WidthRequest = 200,
                                HeightRequest = 130,
                                Aspect = Aspect.AspectFit,
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.play.png"),
                                VerticalOptions = LayoutOptions.Start,
                            };

                            // The 20-unit padding shrinks the play icon inside the 130-high image
                            // row; both grids share row 0 of the card, so the icon overlays the
                            // thumbnail.
                            Grid playIconLayout  = new Grid
                            {
                                Padding = 20
                            };

                            playIconLayout.Children.Add(playIcon);

                            img.Children.Add(newsImage);

                            (newItem.Content as Grid).Children.Add(img);
                            (newItem.Content as Grid).Children.Add(playIconLayout);

                            (newItem.Content as Grid).Children.Add(new FontLabel
                            {
                                Text = TimeCreated(item),
                                HorizontalTextAlignment = TextAlignment.Start,
                                TextColor = o_options.DarkGrey,
                                FontFamily = o_options.TextFamily,
                                FontSize = 12,
                                Margin = new Thickness(10, 0),
                                MaxLines = 2
                            }, 0, 1);

                            (newItem.Content as Grid).Children.Add(new FontLabel
                            {
                                Text = item.NewsTitle,
                                HorizontalTextAlignment = TextAlignment.Start,
                                TextColor = o_options.DarkerGrey,
                                FontFamily = o_options.TextFamilyBold,
                                FontSize = 14,
                                Margin = new Thickness(10, 0),
                                MaxLines = 2
                            }, 0, 2);
                        }
                        break;

                }

                newItem.GestureRecognizers.Add(tap_NewsItem);
                s_newsItem.Children.Add(newItem);
			}

			companyNews.Children.Add(scl_comNews, 0, 1);
		}

		/// <summary>
		/// Wraps content in a minimal HTML document after ConvertUnicode. On iOS it also declares a
		/// character set and adds vertical margins to spans.
		/// </summary>
		string NewsContentWithHTML(string _newscontent)
		{
			if(Device.RuntimePlatform == "iOS")
			{
				return "<!DOCTYPE html><html><head><meta http-equiv=\"Content-Type\"content=\"text/html; charset=ISO-8859-1\"><style>span { margin: 10px 0; }</style></head><body>" + _newscontent.ConvertUnicode() + "</body></html>";
				
			}
			return "<!DOCTYPE html><html><head></head><body>" + _newscontent.ConvertUnicode() + "</body></html>";
		}

		/// <summary>
		/// Formats a news item's Live_Start_Date relative to now. A different year gives "d MMM
		/// yy". The same day gives minutes or hours. Up to seven days gives days. Anything older in
		/// the same year gives "d MMM" in the current UI language.
		/// </summary>
		string TimeCreated(NewsWithReadFlag nw)
		{
			string sHour = "";
			string sSame = "";

			if (nw.Live_Start_Date.Value.Date.Year != System.DateTime.Now.Date.Year)
			{
				return nw.Live_Start_Date.Value.ToString("d MMM yy");
			}

			if (nw.Live_Start_Date.Value.Date == System.DateTime.Now.Date)
			{
				// Same hour: if the current minute is at most the start minute plus 2, the text is
				// "Just now"; for example, started 14:05 and now 14:06 gives 6 <= 7. Now 14:20
				// gives 20 - 5 = "15 minutes ago".
				if (System.DateTime.Now.Hour == nw.Live_Start_Date.Value.Hour)
				{
					if (System.DateTime.Now.Minute <= nw.Live_Start_Date.Value.AddMinutes(2).Minute)
					{
						return HelperMethods.GetTranslationText("Just now",DataManager);
					}
					else
					{
						sHour = (System.DateTime.Now.Minute - nw.Live_Start_Date.Value.Minute).ToString();
						sSame = HelperMethods.GetTranslationText("minutes ago", DataManager);

                        // When the translated phrase contains "~", the number is put in its place.
                        // Otherwise the English phrase is used with the number in front.
                        if (!sSame.Contains("~"))
                        {
                            return sHour + " minutes ago";
                        }
                        else
                        {
                            return sSame.Replace("~", sHour);
                        }
                    }
				}
				else if (System.DateTime.Now.Hour == nw.Live_Start_Date.Value.AddHours(1).Hour)
				{
					return HelperMethods.GetTranslationText("1 hour ago", DataManager);
				}
				else
				{
					sHour = (System.DateTime.Now.Hour - nw.Live_Start_Date.Value.Hour).ToString();
					sSame = HelperMethods.GetTranslationText("hours ago", DataManager);

                    if (!sSame.Contains("~"))
                    {
                        return sHour + " hours ago";
                    }
                    else
                    {
                        return sSame.Replace("~", sHour);
                    }
                }
			}
			else if (System.DateTime.Now.Date <= nw.Live_Start_Date.Value.Date.AddDays(7))
			{
				// Yesterday gives "1 day ago". Otherwise day-of-year numbers are subtracted: day
				// 100 and day 96 gives "4 days ago". The year check above keeps both dates in the
				// same year.
				if (System.DateTime.Now.Date == nw.Live_Start_Date.Value.Date.AddDays(1))
				{
					return HelperMethods.GetTranslationText("1 day ago", DataManager);
				}
				else
				{
					sHour = (System.DateTime.Now.DayOfYear - nw.Live_Start_Date.Value.DayOfYear).ToString();
					sSame = HelperMethods.GetTranslationText("days ago", DataManager);

                    if (!sSame.Contains("~"))
                    {
                        return sHour + " days ago";
                    }
                    else
                    {
                        return sSame.Replace("~", sHour);
                    }
                }
			}
			else
			{
				// The culture is built from the UI culture's two-letter language code, so month
				// names follow the language rather than the full regional culture.
				var culture = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

				return nw.Live_Start_Date.Value.ToString("d MMM", culture);
			}
		}
	}
}
