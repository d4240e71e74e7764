/*
 * Builds a tile-based main menu on top of BaseMenuData. The constructor picks one to three grid
 * columns from the main page width, registers the menu tiles with their visibility predicates, and
 * assembles a tile header grid, a strip of social-media icons as the tile footer, and a page
 * footer with logos and version text. Header labels made by AddLabels send taps to
 * Tap_Header_Tapped, which hands the label's ClassId to SwitchTab. SwitchTab uses the Primary text
 * colour as the marker of the selected tab and calls the draw method for Progress, Activity or
 * News. Services are looked up lazily through DependencyService.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using SlideOverKit;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;
using Grid = Xamarin.Forms.Grid;
using Image = Xamarin.Forms.Image;
using Label = Xamarin.Forms.Label;
using ScrollView = Xamarin.Forms.ScrollView;
using StackLayout = Xamarin.Forms.StackLayout;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace Bravatec.Xamarin.Shell.Menu
{
	/// <summary>
	///     Main Menu
	/// </summary>
	/// <seealso cref="Bravatec.Xamarin.Forms.Menu.Menu" />
	public partial class MainMenuV3 : BaseMenuData
    {
        #region Fields

        /// <summary>
        /// Backing field for SettingsManager; it stays null until the property is first read.
        /// </summary>
        private ISettingsManager _settingsManager;
        #endregion

        #region Properties
        /// <summary>
        /// Used as the TileHeader; SwitchTab searches its children for the first StackLayout and
        /// treats that layout's labels as the tab strip.
        /// </summary>
        private Grid MainUpdatesGrid;
        private CarouselLayout cv_MainScroller;

        /// <summary>
        /// Resolved on first access and cached from then on.
        /// </summary>
        public ISettingsManager SettingsManager
        {
            get
            {
                // If DependencyService.Get returns null, the field stays null, so the lookup is
                // tried again on the next read instead of caching a null.
                return _settingsManager ?? (_settingsManager = DependencyService.Get<ISettingsManager>());
            }
        }
        /// <summary>
        /// Kept from the constructor argument so AddLabels, SwitchTab and the social icon frames
        /// can read colours and fonts after construction.
        /// </summary>
        Options o_options;
        /// <summary>
        /// A single recognizer instance is attached to all four social frames. Each frame carries
        /// its network name in ClassId and AutomationId, which is what tells the taps apart.
        /// </summary>
        TapGestureRecognizer tap_SocialMedia = new TapGestureRecognizer();
        TapGestureRecognizer tap_NewsItem = new TapGestureRecognizer();
        ScrollView sv_MainScroller;
        StackLayout sl_MainScroller;
        StackLayout sl_SocialMedia;
        Grid g_SocialMedia;
        Label nameLabel;
        SiteInformation si_Site;
        Position po_Position;
        string ProfilePhotoUri = "";
        /// <summary>
        /// Created empty rather than null.
        /// </summary>
        List<Status> l_currentSummaryStatus = new List<Status>();
        List<ActivityView> l_MenuActivities = new List<ActivityView>();

        ILoadingOverlayControl _overlayController;
        public ILoadingOverlayControl OverlayController
        {
            // Same lazy pattern as SettingsManager: a null result from DependencyService is not
            // cached, so the lookup repeats.
            get { return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>()); }
        }

        bool ActivityBubbleShowing = false;
        bool ElfySocialsAdded = false;
        public bool b_RefreshData = false;
        /// <summary>
        /// Set once in the constructor. It is true only when the main page is wider than 500 units.
        /// </summary>
        bool b_TabletView = false; // determines whether to show tablet or standard view
        MIRIVONextGenStatsSummary mirivo_StatsSummary;
        /// <summary>
        /// Replaced with a new StackLayout each time the menu appears, so a reference kept from an
        /// earlier appearance points at a layout that is no longer current.
        /// </summary>
        StackLayout sl_Dots;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="MainMenuV3"/> class.
        /// </summary>
        public MainMenuV3(Options options, bool sidebar = true) : base(options)
        {
            // Stored for later use, in addition to whatever the base constructor does with
            // options.
            o_options = options;
            this.Margin = 0;
            this.Padding = 5;
            ColumnSpacing = 5;
            RowSpacing = 1;
            this.CanScroll = true;

            BackgroundColor = options.AppPageBackgroundColor;
            if (options.MenuBackgroundImage != null)
            {
                this.BackgroundImage = options.MenuBackgroundImage;
            }
           
            // MainPage?.Width is a nullable double. With no main page the lifted comparison yields
            // false, so the tablet view is off.
            b_TabletView = (Application.Current.MainPage?.Width > 500);

            // Items per row

            int i_numberOfColumns = 2;
            // Width thresholds pick the column count. For example, 320 gives 1 column, 600 gives 2
            // and 1024 gives 3. With no main page, both comparisons are false and the default of 2
            // stays.
            if (Application.Current.MainPage?.Width < 350)
            {
                i_numberOfColumns = 1;
            }

            if (Application.Current.MainPage?.Width > 900)
            {
                i_numberOfColumns = 3;
            }

            Columns = new ColumnDefinitionCollection();
            // Each column gets one star unit, so the available width is split evenly, for example
            // 3 equal thirds above 900 units.
            for (int i = 0; i < i_numberOfColumns; i++)
            {
                Columns.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }

            // Tile rows size to their content instead of using a fixed height.
            RowTemplate = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };

            // Maps the action key "login" to Logout.
            Actions = new Dictionary<string, Action>
            {
                { "login", Logout }
            };




            // Tile programming

            Tiles = new List<MenuTile>
            {
                AddToSideBarPanel(this, "Courses", Options.MenuTilesSvgCourses, (int)Enums.MenuItems.Courses,
                   null, true, Options.SvgMenuCourses, Options.CoursesDescription),
                AddToSideBarPanel(this, "Messages", Options.MenuTilesSvgMessages, (int)Enums.MenuItems.Messages,
                    IsMultiUser, true, Options.SvgMenuMessages, Options.MessagesDescription),
                AddToSideBarPanel(this, "Stats", Options.MenuTilesSvgStats,
                    (int)Enums.MenuItems.Stats, null, true, Options.SvgMenuStats, Options.StatsDescription),
                AddToSideBarPanel(this, "Events", Options.MenuTilesSvgEvents,
                   (int)Enums.MenuItems.Events, IsMultiUser, true, Options.SvgMenuEvents, Options.EventsDescription),
                 AddToSideBarPanel(this, "Bookshelf", Options.MenuTilesSvgBookshelf,
                    (int)Enums.MenuItems.Bookshelf, IsMultiUser, true, Options.SvgMenuBookshelf, Options.BookshelfDescription),

                AddToSideBarPanel(this, "News", Options.MenuTilesSvgNews,
                   (int)Enums.MenuItems.News, IsMultiUser, true, Options.SvgMenuNews, Options.NewsDescription),


                AddToSideBarPanel(this, "Social Learning",
                    Options.MenuTilesSvgSocial,
                    (int)Enums.MenuItems.Social,
                    IsMultiUser, true, Options.SvgMenuSocial, Options.SocialLearningDescription),

                 AddToSideBarPanel(this, "Quiz",
                    Options.MenuTilesSvgQuiz,
                    (int)Enums.MenuItems.Quiz,
                 IsMultiUser, true, options.SvgMenuQuiz, Options.QuizDescription),

                AddToSideBarPanel(this, "Authorisations", Options.MenuTilesSvgAuthorisations,
                    (int)Enums.MenuItems.Authorisations, () =>
                    {
                            // show only if user is a manager
                            return IsManager();
                    }, true, Options.SvgMenuAuthorisations, options.AuthorisationsDescription),

                //  certificates
                AddToSideBarPanel(this, "Certificates", Options.MenuTilesSvgCerts,
                    (int)Enums.MenuItems.Certs, () =>
                    {
                            // show only if user is a manager
                            return IsManager();
                    }, true, Options.SvgMenuCerts, options.CertificatesDescription),

                // elfyappraisals
                AddToSideBarPanel(this, "Appraisals", Options.MenuTilesSvgAppraisals,
                    (int)Enums.MenuItems.Appraisals, () =>
                    {
                            // show only if user is a manager
                            return IsManager();
                    }, true, Options.SvgMenuAppraisals, options.AppraisalsDescription),


                // surveys
                AddToSideBarPanel(this, "Surveys", Options.MenuTilesSvgSurvey,
                    (int)Enums.MenuItems.Survey, () =>
                    {
                            // show only if user is a manager
                            return IsManager();
                    }, true, Options.SvgMenuSurvey, options.SurveysDescription),



                AddToSideBarPanel(this, "Rotas", Options.MenuTilesSvgRota,
                    (int)Enums.MenuItems.Rota,
               IsMultiUser, true, Options.SvgMenuRotas, Options.RotaDescription),

                // user details
                AddToSideBarPanel(this, "User Profile", Options.MenuTilesSvgUserProfile,
                    (int)Enums.MenuItems.Profile,
               IsMultiUser, true, Options.SvgMenuUserProfile, Options.ProfileDescription),

                // videos
                AddToSideBarPanel(this, "Videos", Options.MenuTilesSvgVideos,
                    (int)Enums.MenuItems.Videos,
               IsMultiUser, true, Options.SvgMenuVideos, Options.VideosDescription),

                AddToSideBarPanel(this, "Career Pathway", Options.MenuTilesSvgCareerPathway,
                    (int)Enums.MenuItems.CareerPathway,
                IsMultiUser, true, Options.SvgMenuCareerPathway, Options.PathwayDescription),

                AddToSideBarPanel(this, "Coffee Chats", Options.MenuTilesSvgCoffeeChats,
                    (int)Enums.MenuItems.CoffeeChat,
                IsMultiUser, true, Options.SvgMenuCofeeChats, Options.CoffeeChatsDescription),

                AddToSideBarPanel(this, "Miles", Options.MenuTilesSvgAuthorisations,
                    (int)Enums.MenuItems.CpdDetails,
                IsMultiUser, true, Options.SvgMenuAuthorisations, Options.MilesDescription),


                AddToSideBarPanel(this, "Trainer", Options.MenuTilesSvgEventTrainer,
                    (int)Enums.MenuItems.Trainer, () =>
                    {
                            // show only if user is a trainer
                        return IsTrainer();
                    }, true, Options.SvgMenuEventTrainer, options.EventTrainerDescription),

                // THIN GAP

                AddToSideBarPanel(this, "", null,
                    null, null, false, null, ""),



                AddToSideBarPanel(this, "Account", Options.MenuTilesSvgAccounts, null,
                    null, false, options.SvgMenuAccounts),

                AddToSideBarPanel(this, "Help", Options.MenuTilesSvgVacancy, null,
                    null, false, options.SvgMenuHelp),

                AddToSideBarPanel(this, "Log Out", Options.MenuTilesSvgVacancy, null,
                    null, false, options.SvgMenuLogOut)

            };
            
            

           
            

            // The header is sized by an absolute row rather than by its content.
            HasTileHeader = true;

            // 560 units tall. It holds MainUpdatesGrid, whose rows add up to 40 + 450 + 50 = 540,
            // plus 10 units of bottom padding.
            TileHeaderRow = 
                new RowDefinition { Height = new global::Xamarin.Forms.
                    GridLength(560, GridUnitType.Absolute) };
            this.HasHeader = false;
            this.FixedHeader = false;
            
            MainUpdatesGrid = new Grid
            {
                Padding = new Thickness(0,0,0,10),
                Margin = new Thickness(0)
            };
            MainUpdatesGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new global::Xamarin.Forms.GridLength(40,
                            GridUnitType.Absolute)
            });
            MainUpdatesGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new global::Xamarin.Forms.GridLength(450,
                    GridUnitType.Absolute)
            });
            MainUpdatesGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new global::Xamarin.Forms.GridLength(50,
                    GridUnitType.Absolute)
            });
            // Tab strip of three labels, 70 units high. Progress starts selected because it is the
            // only one built with selected set to true, which gives it the Primary colour.
            StackLayout SummaryGrid = new StackLayout() { Orientation = StackOrientation.Horizontal };
            SummaryGrid.HeightRequest = 70;
            SummaryGrid.Children.Add(AddLabels("Progress", true));
            SummaryGrid.Children.Add(AddLabels("Activity", false));
            SummaryGrid.Children.Add(AddLabels("News", false));

            TileHeader = MainUpdatesGrid;
            HasTileFooter = true;
            // TileFooterRow and TileFooter are assigned again further down. The later values, a
            // 150-unit row holding the social media grid, are the ones in effect when the
            // constructor finishes.
            TileFooterRow = new RowDefinition { Height = new global::Xamarin.Forms.GridLength(Options.LogoutButtonRowHeight, GridUnitType.Absolute) };

            TileFooter =
                            new BackgroundButton
                            {
                                CornerRadius = Options.MainButtonBorders,
                                BorderWidth = Options.MainButtonBorderWidth,
                                BorderColor = Options.MainButtonBorderColor,
                                BackgroundColor = Color.Pink,
                                TextColor = Options.MainButtonText,
                                FontAttributes =  FontAttributes.Bold,
                                FontFamily = Options.TextFamily,
                                FontSize = Options.LargeTextSize,
                                Text = "Sign out"
                            };

            FixedFooter = true;
            FooterRow = new RowDefinition { Height = new global::Xamarin.Forms.GridLength(1, GridUnitType.Star) };

            // footerGrid is static, so each new MainMenuV3 replaces the single grid shared by
            // every instance.
            footerGrid = new Grid
            {
                RowSpacing = 0,
                Padding = 0,
                BackgroundColor = Color.White

            };
            // Three fixed rows: a 1-unit divider, 50 units for the logo image and a 20-unit strip
            // for the version text, 71 units in total.
            footerGrid.RowDefinitions.Add(
                new RowDefinition { Height = new global::Xamarin.Forms.GridLength(1, GridUnitType.Absolute) });
            footerGrid.RowDefinitions.Add(
                new RowDefinition { Height = new global::Xamarin.Forms.GridLength(50, GridUnitType.Absolute) });
            footerGrid.RowDefinitions.Add(
                new RowDefinition { Height = new global::Xamarin.Forms.GridLength(20, GridUnitType.Absolute) });


            footerGrid.Children.Add(new BoxView
            {
                BackgroundColor = Options.FooterBackground,
                HeightRequest = 1
            }, 0, 0);
            // The logo image is fitted without distortion, centred horizontally and pinned to the
            // bottom of its 50-unit row.
            footerGrid.Children.Add(new Image
            {
                Source = Options.FooterLogos,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End
            },
                0, 1);
            footerGrid.Children.Add(new BoxView
            {
                BackgroundColor = Options.FooterBackground
            }, 0, 2);

            // Shares row 2 with the background BoxView. Because it is added later, it is drawn on
            // top of that box.
            footerGrid.Children.Add(new Label()
            {
                Margin = new Thickness(20, 0, 0, 0),
                Text = Options.VersionLabelText,
                TextColor = Options.LightText,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            }, 0, 2);


            nameLabel = new Label()
            {
                TextColor = Options.LightText,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Footer = footerGrid;


            HasTileFooter = true;
            TileFooterRow = new RowDefinition { Height = new global::Xamarin.Forms.GridLength(150, GridUnitType.Absolute) };

            g_SocialMedia = new Grid() { };
            g_SocialMedia = new Grid();
            g_SocialMedia.Padding = 5;
            // Two equal star rows. The scroller goes into row 1 only, so row 0 stays empty and the
            // icons sit in the lower half of the tile footer.
            g_SocialMedia.RowDefinitions.Add(new RowDefinition() { Height = new global::Xamarin.Forms.GridLength(1, GridUnitType.Star) });
            g_SocialMedia.RowDefinitions.Add(new RowDefinition() { Height = new global::Xamarin.Forms.GridLength(1, GridUnitType.Star) });

            // Four icons of 80 units, each with 10 units of margin on both sides, need 4 × 100 =
            // 400 units. Horizontal scrolling with the bar hidden lets them fit on narrower
            // screens.
            ScrollView s_Social = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };
            sl_SocialMedia = new StackLayout { Orientation = StackOrientation.Horizontal };
            s_Social.Content = sl_SocialMedia;
            List<string> l_items = new List<string>();
            l_items.Add("Facebook");
            l_items.Add("Twitter");
            l_items.Add("Instagram");
            l_items.Add("LinkedIn");

            // One frame per network name. The name becomes the frame's ClassId and AutomationId
            // and also forms the embedded resource path of its PNG.
            foreach (string tap in l_items)
            {


                Frame svgi_Image = new Frame
                {
                    AutomationId = tap,
                    ClassId = tap,
                    BackgroundColor = o_options.Primary,
                    Margin = new Thickness(10, 0, 10, 0),
                    Padding = 0,
                    HasShadow = false,
                    HeightRequest = 80,
                    WidthRequest = 80
                };
                // fr_overlay, temp_Frame and svgi_Image all refer to the same Frame object, so
                // settings made through any of them affect the one frame added below.
                Frame fr_overlay = svgi_Image;


                Frame temp_Frame = fr_overlay;

                // IMPORTED ICONS AS PNGs FOR SOME IOS VERSIONS

                FFImageLoading.Forms.CachedImage ci_image = new FFImageLoading.Forms.CachedImage()
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images."
                        + tap + ".png"),

                    WidthRequest = 80,
                    HeightRequest = 80,
                    DownsampleHeight = 80,
                    DownsampleWidth = 80,
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFit,
                    Margin = 0,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };


                // The image is loaded from the embedded resource named after the network. For
                // example, "Twitter" resolves to Bravatec.Xamarin.Shell.Images.Twitter.png. It is
                // downsampled to the 80 × 80 view size.
                temp_Frame.Content = ci_image;
              

                sl_SocialMedia.Children.Add(fr_overlay);
                // Each frame receives the same shared tap_SocialMedia recognizer rather than one
                // of its own.
                temp_Frame.GestureRecognizers.Add(tap_SocialMedia);


            }
            g_SocialMedia.Children.Add(s_Social, 0, 1);

            TileFooter = g_SocialMedia;


            // The tap handlers are subscribed once per instance. Repeating the subscription would
            // make a single tap run the handler more than once.
            tap_SocialMedia.Tapped += Tap_SocialMedia_Tapped;
            tap_NewsItem.Tapped += Tap_NewsItem_Tapped;


            ShowPageFooterOnMenu = true;
            HasPageFooter = true;
            PageFooterRow = new RowDefinition
            {
                Height = new global::Xamarin.Forms.GridLength(1,
                    GridUnitType.Star)
            };

            HasFooter = false;
            
            // The page footer content is not built here. BuildPageFooter runs only when the base
            // class invokes this delegate.
            PageFooterContentGenerator = new Bravatec.Xamarin.Forms.Delegate<View>(
                () => BuildPageFooter());
            // Rendering is not triggered by construction itself.
            RenderOnCreation = false;

            RenderCompleteEventHandlers =
                new List<EventHandler<MenuEventArgs>>
                {
                    (s, a) =>
                    {
                        if (String.IsNullOrWhiteSpace(ProfilePhotoUri))
                        { }
                    
                    }
                };

            // Runs on every appearance. Each run builds a new grid whose middle row scales with
            // the text size, for example LargeTextSize 20 gives 20 × 11 = 220 units, between fixed
            // rows of 50 and 150. Each run also replaces sl_Dots and places it in that middle row.
            AppearEventHandlers.Add((sender, args) =>
            {
                Grid g_hack = new Grid();
                g_hack.RowDefinitions.Add(new RowDefinition() { Height = 50 });
                g_hack.RowDefinitions.Add(new RowDefinition() { Height = options.LargeTextSize * 11 });
                g_hack.RowDefinitions.Add(new RowDefinition() { Height = 150 });
                sl_Dots = new StackLayout();
                ScrollView sv_Hack = new ScrollView();

                StackLayout sl_hack = new StackLayout();
                FontLabel fl_hack = new FontLabel { Text = "News", TextColor = options.Primary, VerticalOptions = LayoutOptions.FillAndExpand, FontFamily = o_options.TextFamilyBold, FontSize = options.LargeTextSize };
                fl_hack.VerticalTextAlignment = TextAlignment.Center;
                sl_hack.Children.Add(fl_hack);
                sv_Hack.Content = sl_hack;
                g_hack.Children.Add(sl_Dots, 0, 1);
            });

            // Sidebar data is only assigned when sidebar is true, but GenerateSidebar is called in
            // both cases, after Tiles has been assigned.
            if (sidebar)
                SidebarData = new MenuSidebarData { Items = _menuNavigationItems };

            GenerateSidebar();
        }


        /// <summary>
        /// Builds one tab label whose ClassId and Text are both the tab name. The colour doubles as
        /// selection state: Primary when selected, Secondary otherwise. Each label gets its own
        /// recognizer wired to Tap_Header_Tapped.
        /// </summary>
        private FontLabel AddLabels(string type, bool selected)
        {
            FontLabel lbl = new FontLabel { ClassId = type, Text = type };
            lbl.TextColor = selected ? o_options.Primary : o_options.Secondary;
            lbl.FontSize = 18;
            lbl.VerticalOptions = LayoutOptions.FillAndExpand;
            lbl.VerticalTextAlignment = TextAlignment.Center;
            lbl.FontFamily = o_options.TextFamilyBold;
            lbl.Margin = 5;
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += Tap_Header_Tapped;
            lbl.GestureRecognizers.Add(tap);
            return lbl;
        }

        /// <summary>
        /// A tap on the label that already has the Primary colour does nothing. Any other label
        /// switches to the tab named by its ClassId.
        /// </summary>
        private void Tap_Header_Tapped(Object sender, System.EventArgs e)
        {

            FontLabel tapped = sender as FontLabel;
            if (tapped.TextColor == o_options.Primary)
            {
                return;
            }
            SwitchTab(tapped.ClassId);
        }
        int i_SelectedTab = 0;


        /// <summary>
        /// With a tab name, every label in the strip is recoloured so that only the matching
        /// ClassId is Primary, and then that tab is drawn. With an empty name, the currently
        /// selected tab is redrawn instead. If MainUpdatesGrid has no StackLayout child, no
        /// recolouring happens, but the switch below still runs with the name as given.
        /// </summary>
        private void SwitchTab(String tab)
        {
            StackLayout sl = MainUpdatesGrid.Children.FirstOrDefault(t => t as StackLayout != null) as StackLayout;
            if (sl != null)
            {
                foreach (FontLabel lbl in sl.Children)
                {
                    // Trace with Activity selected: Progress is not Primary, so tab stays empty.
                    // Activity is Primary, so tab becomes "Activity". From then on tab is
                    // non-empty, so News takes the else branch and is set to Secondary. Activity
                    // is then drawn. If no label is Primary, tab stays empty and nothing is drawn.
                    if (tab == "")
                    {
                        tab = lbl.TextColor == o_options.Primary ? lbl.ClassId : "";
                    }
                    else
                    {
                        lbl.TextColor = tab == lbl.ClassId ? o_options.Primary : o_options.Secondary;
                    }
                }
            }
            // Comparison is exact and case-sensitive, and any name other than these three draws
            // nothing.
            switch (tab)
            {
                case "Progress":
                {
                    DrawStatsFrame();
                    break;
                }
                case "Activity":
                {
                    DrawActivityFrame();
                    break;
                }
                case "News":
                {
                    DrawCompanyNewsFrame();
                    break;
                }
            }
        }

        int i_Page = 1;
        int i_Page_Size = 200;
        private Bravatec.Xamarin.Forms.Menu.Menu _currentMenu;

        bool LinkedInAuthorisation = false;

        /// <summary>
        /// Static, shared by every instance and overwritten by each constructor call.
        /// </summary>
        public static Grid footerGrid;
        List<NewsWithReadFlag> l_DrawNews;
        #endregion
    }
}
