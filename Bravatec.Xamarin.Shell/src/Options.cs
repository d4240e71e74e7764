/*
 * Holds the shell's app-wide configuration on top of the base Options type it derives from:
 * colours, image and SVG icon sources, display strings, sizes and feature switches. Almost every
 * member is a property over a private field, and the field initializer supplies the default, so a
 * new instance is fully populated before any code reads it. Later assignments replace those values
 * in place. A smaller set of getters work out their result instead: nullable overrides that fall
 * back to an inherited or sibling value on each read, a platform check, an inverted flag, and a
 * lazily built text dictionary. The write-only l_FooterIcons setter rebuilds both footer icon
 * lists from one input, keyed by footer term. Lists and dictionaries are handed out by reference,
 * so a caller that modifies one changes the shared configuration.
 */
using Bravatec.Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using FFSvgImageSource = FFImageLoading.Svg.Forms.SvgImageSource;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Inherits colours and fonts such as Primary, Secondary, DarkText, TextFamily,
    /// ButtonBackground and the search colours from the base Options. The fallback getters below
    /// read those inherited values at the moment of each get. Changing one on the base side
    /// therefore changes every dependent override here that has not been given its own value. The
    /// setters in this class only store values and raise no change notification, so anything that
    /// has already read a value keeps the old one until it reads again.
    /// </summary>
    public class Options : Bravatec.Xamarin.Forms.Options
    {
        //Quiz
        private Color _QuizPrimaryColor = Color.FromHex("152835");
        /// <summary>
        /// Nullable so that QuizSecondaryColor can substitute _QuizPrimaryColor when it holds no
        /// value. It starts with a value, so the substitution is not in effect for a new instance.
        /// </summary>
        private Color? _QuizSecondaryColor = Color.FromHex("EBEBEB");
        /// <summary>
        /// The quiz font fields start as non-null strings. QuizFontFamily and QuizFontFamilyBold
        /// therefore return them as they are, and fall back to the inherited TextFamily only once
        /// null has been stored.
        /// </summary>
        private string _QuizFontFamily = "";
        private string _QuizFontFamilyBold = "";
        private Color _QuizPrimaryBGColor = Color.FromHex("F2F2F2");
        /// <summary>
        /// Pairs with _QuizPrimaryBGColor in the same way as the foreground pair.
        /// QuizSecondaryBGColor reads this nullable field first and uses the primary background
        /// only when this field is null.
        /// </summary>
        private Color? _QuizSecondaryBGColor = Color.FromHex("152835");
        /// <summary>
        /// Quiz images are loaded with ImageSource.FromResource, which resolves an embedded
        /// resource by its manifest name. If an image file is renamed or moved in the project, the
        /// string here has to change to match.
        /// </summary>
        private ImageSource _QuizLogo = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.QuizLogo.png");
        private ImageSource _QuizBG = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BGQuiz.jpg");
        private ImageSource _QuizQuestionBG = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BGQuestionQuiz.jpg");
        private ImageSource _QuizEdit = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.QuizEdit.png");
        private ImageSource _QuizHelpIcon = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.QuizHelpIcon.png");
        private ImageSource _QuizExitIcon = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.QuizExitIcon.png");
        /// <summary>
        /// Backs QuizManageTeam. As with the other quiz images, each field holds its own source, so
        /// replacing one image leaves the rest at their defaults.
        /// </summary>
        private ImageSource _QuizManageTeam = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.QuizManageTeam.png");
        private ImageSource _QuizTeamPlaceholder = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.QuizTeamPlaceholder.png");
        /// <summary>
        /// The quiz button background and text colours are independent fields. Neither one is
        /// derived from the other, nor from the quiz primary colours.
        /// </summary>
        private Color _QuizButtonBG = Color.FromHex("FF4B74");
        private Color _QuizButtonText = Color.FromHex("152835");
        /// <summary>
        /// Exposed through QuizOpacity as a plain double. Nothing here keeps it inside the 0 to 1
        /// range; values are stored as given.
        /// </summary>
        private double _QuizOpacity = .9;
        private Color _QuizPrimaryText = Color.White;
        /// <summary>
        /// The four title and term dictionaries start empty. PageTitles, StaffTitles, UserTitles
        /// and TranslateTerms return these same instances, so an entry added by one caller is
        /// visible to every other reader of this Options.
        /// </summary>
        private Dictionary<string, string> _pageTitles = new Dictionary<string, string>() { };
        private Dictionary<string, string> _staffTitles = new Dictionary<string, string>() { };
        private Dictionary<string, string> _userTitles = new Dictionary<string, string>() { };
        private Dictionary<string, string> _translateTerms = new Dictionary<string, string>() { };
        /// <summary>
        /// Read through EventsMapType and starts as MapType.Satellite from Xamarin.Forms.Maps.
        /// </summary>
        private MapType _eventsMapType = MapType.Satellite;
        /// <summary>
        /// Backs ShowLoginNameInFooter and starts true.
        /// </summary>
        private bool b_ShowLoginNameInFooter = true;
        /// <summary>
        /// An auto-property with an initializer, so it needs no separate backing field. It reads
        /// true until something assigns it.
        /// </summary>
        public bool ShowSocialLearningDeleteButtonForReviewers { get; set; } = true;
        /// <summary>
        /// Backs HasEventImage and starts true.
        /// </summary>
        private bool _hasEventImage = true;
        /// <summary>
        /// Backs LoginLogoImageSource, loaded from an embedded image by default.
        /// </summary>
        private ImageSource _loginLogoImageSource = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.LoginLogo.png");
        /// <summary>
        /// Backs SurveyBanner. Its two text colours are kept in the nullable fields that follow.
        /// </summary>
        private ImageSource _surveyBanner = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BRAVATECSurveyBanner.png");
        /// <summary>
        /// Both survey banner text colours start null. SurveyBannerPrimaryText then reads as white,
        /// and SurveyBannerSecondaryText reads as the inherited Primary colour, taken at the moment
        /// of each read.
        /// </summary>
        private Color? _surveyBannerPrimaryText;
        private Color? _surveyBannerSecondaryText;
        /// <summary>
        /// Has no initializer, so LandingBackgroundImageSource returns null until a source is
        /// assigned. Any reader has to handle the null case.
        /// </summary>
        private ImageSource _landingBackgroundImageSource;
        /// <summary>
        /// Backs HideFooterOnLoginPage. It starts false, so the footer stays on the login page
        /// unless this is changed.
        /// </summary>
        private bool _hideFooterOnLoginPage = false;
        /// <summary>
        /// Built with Color.FromRgb from integer components in the 0 to 255 range. That gives a
        /// fully opaque colour, exposed through ProgressBarCompleteColor.
        /// </summary>
        private Color _progressBarCompleteColor = Color.FromRgb(255, 160, 0);
        /// <summary>
        /// The colour for an incomplete progress bar is kept separately from the complete colour.
        /// Changing one does not affect the other.
        /// </summary>
        private Color _progressBarNotCompleteColor = Color.White;
        private Color _loginPageIndicatorColor = Color.Black;
        /// <summary>
        /// A GridLength with GridUnitType.Auto, the same sizing as GridLength.Auto. A row given
        /// this length sizes to its content rather than to a fixed height.
        /// </summary>
        private GridLength _menuHeaderRow = new GridLength(1, GridUnitType.Auto);
        /// <summary>
        /// A fixed row height, read through LogoutButtonRowHeight. Unlike _menuHeaderRow it is a
        /// plain int, not a GridLength.
        /// </summary>
        private int _logoutButtonRowHeight = 40;
        /// <summary>
        /// Has no initializer, so MenuBackgroundImage is null until an image is assigned.
        /// </summary>
        private ImageSource _menuBackgroundImage;
        /// <summary>
        /// Integer sizes for the menu grid and its text, read through MenuGridHeight and
        /// MenuTextSize. Neither is range-checked.
        /// </summary>
        private int _menuGridHeight = 110;
        private int _menuTextSize = 10;
        /// <summary>
        /// Starts null, so StatsHierachyTabBackground returns the inherited SubMenuBackBar colour
        /// until a colour is assigned.
        /// </summary>
        private Color? _statsHierarchyTabBackground = null;
        /// <summary>
        /// Holds an ImageSource loaded from an embedded image, not a Color. It is returned as is by
        /// NewsNotificationBubbleColor.
        /// </summary>
        private ImageSource _newsNotificationBubbleColor = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.OrangeCircle.png");
        /// <summary>
        /// Backs RequestEmails and starts false.
        /// </summary>
        private bool _requestEmails = false;
        /// <summary>
        /// Starts null. The TextConfig getter fills it from TextConfig.Defaults() on the first read
        /// and keeps that dictionary for later reads.
        /// </summary>
        private Dictionary<string, string> _textConfig;
        /// <summary>
        /// The text for the dislike action and for its active state are stored separately. A caller
        /// that renames one usually needs to set the other as well.
        /// </summary>
        private string _socialLearningDislikeButtonText = "Dislike";
        private string _socialLearningDislikeActiveText = "Disliked";
        /// <summary>
        /// An auto-property that starts true; there is no backing field to search for.
        /// </summary>
        public bool ShowMessagesArchiveButton { get; set; } = true;
        /// <summary>
        /// Backs UserProfileBackgroundImage, loaded from an embedded image.
        /// </summary>
        private ImageSource _userProfileBackgroundImage = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.background.jpg");
        /// <summary>
        /// Backs ShowStatsDocumentButton and starts true.
        /// </summary>
        private bool _showStatsDocumentButton = true;
        private bool _showStarRatingOnSocialLearning = true;
        private bool _showNewsCommentMore = true;
        /// <summary>
        /// A nullable bool. While it is null, which is its starting value,
        /// ShowNavigationForCoursePlayer defers to ShowNavBarMenu.
        /// </summary>
        private bool? _showNavigationForCoursePlayer;
        /// <summary>
        /// Both of these social and notification switches start true and are exposed unchanged by
        /// their properties.
        /// </summary>
        private bool _clearNotificationBubblesOnLaunch = true;
        private bool _openUserProfileOnSocialLearningReactions = true;
        /// <summary>
        /// Defaults to 25. It is a plain int, so zero or negative values are stored as given.
        /// </summary>
        public int MessagesPageLimit { get; set; } = 25;

        //Landing
        private List<KeyValuePair<ImageSource, KeyValuePair<string, string>>> _kvp_LandingPageItems = new List<KeyValuePair<ImageSource, KeyValuePair<string, string>>>() { };
        /// <summary>
        /// Read through LandingLogoHeight, an int height that defaults to 220.
        /// </summary>
        private int _LandingLogoHeight = 220;
        /// <summary>
        /// A uniform Thickness of zero, meaning no margin on any side, until
        /// LandingLoginButtonMargin is set.
        /// </summary>
        private Thickness _LandingLoginButtonMargin = new Thickness(0);


        //Pathway
        private ImageSource _PathwayBackgroundImage;
        /// <summary>
        /// The pathway images have no initializer. PathwayBackgroundImage, PathwayIcon and
        /// PathwayMenuIcon return null until they are assigned.
        /// </summary>
        private ImageSource _PathwayIcon;
        private ImageSource _PathwayMenuIcon;
        private string _PathwayMenuDisplay = "IconText"; //others are "Icon" and "Text"
        /// <summary>
        /// The pathway background colour used by PathwayBackgroundColor. It is separate from
        /// _mainPathwayBGColor further down.
        /// </summary>
        private Color _PathwayBackgroundColor = Color.White;
        /// <summary>
        /// Both pathway folder and group icons start null. Their properties carry the doc comments
        /// that describe where each is used.
        /// </summary>
        private ImageSource _PathwayFolderIconBackground;
        private ImageSource _PathwayGroupTileIcon;
        /// <summary>
        /// Backs PathwayBackNavColour. Its c_ prefix differs from the neighbouring fields, but it
        /// behaves the same way.
        /// </summary>
        private Color c_PathwayBackNavColour = Color.FromRgb(0, 0, 0);
        /// <summary>
        /// The main button border colour, width size and border width are independent values. Only
        /// the colour is a Color; the other two are ints.
        /// </summary>
        private Color _mainButtonBorderColor = Color.FromRgb(255, 255, 255);
        private int _mainButtonWidthSize = 1;
        private int _mainButtonBorderWidth = 1;
        /// <summary>
        /// Integer heights for pathway group templates and folder header rows, read through
        /// PathwayGroupTemplateHeight and PathwayFolderHeaderRow.
        /// </summary>
        private int _PathwayGroupTemplateHeight = 150;
        private int _PathwayFolderHeaderRow = 100;
        /// <summary>
        /// These three pathway and logout colours are set from hex strings through Color.FromHex
        /// and exposed by compact get and set properties.
        /// </summary>
        private Color _mainPathwayBGColor = Color.FromHex("F8F8F8");
        private Color _logOutBackgroundColor = Color.FromHex("333333");
        private Color _unassignedPathwayTextColor = Color.FromHex("333333");
        /// <summary>
        /// Holds a Type rather than an instance. It starts as typeof(Options) and changes only when
        /// LoginPageType is assigned.
        /// </summary>
        private Type _LoginPageType = typeof(Options);

        //SiteFinder
        private Color _SiteFinderSearch = Color.FromHex("D9152835");


        //General
        private Color _PathwayCarouselBG = Color.FromHex("152935");
        /// <summary>
        /// Backs LandingWebView and is returned exactly as stored.
        /// </summary>
        private string s_LandingWebView = "";
        /// <summary>
        /// Backs UnassignedPathwayBG and is loaded from an embedded image.
        /// </summary>
        private ImageSource _unassignedPathwayBG = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.empty.png");
        /// <summary>
        /// Maps string keys to Types and starts empty. dic_SettingsFile returns this same
        /// dictionary, so additions made through it persist on this instance.
        /// </summary>
        private Dictionary<string, Type> _dic_SettingsFile = new Dictionary<string, Type>();
        /// <summary>
        /// The two career pathway header strings are plain defaults. CareerPathwayWelcome and
        /// CareerPathwaySubHeader return whatever was last assigned.
        /// </summary>
        private string s_CareerPathwayWelcome = "Welcome to Career Pathway";
        private string s_CareerPathwaySubHeader = "Choose your pathway to start a journey";
        /// <summary>
        /// Backs PathwayBackArrow. The field is named with the imgs_ prefix while the property has
        /// none.
        /// </summary>
        private ImageSource imgs_PathwayBackArrow = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.navigation_arrow.png");


        //Bespoke
        private bool _regularGenericConfig = true;

        //Landing Page V2
        private Color? _menuGridBG = Color.FromHex("E4E4E4");
        /// <summary>
        /// Nullable so that MenuTilesTitleColour can fall back to LandingPageLoginTextColor when it
        /// holds no value. Like _menuGridBG above it, it starts with a value.
        /// </summary>
        private Color? _menuTilesTitleColour = Color.FromHex("292929");
        /// <summary>
        /// The tile description, menu footer and unselected footer colours are non-nullable. Their
        /// properties return them directly with no fallback.
        /// </summary>
        private Color _menuTilesDescColour = Color.Gray;
        private Color _menuFooterColour = Color.White;
        private Color _footerUnselectedColour = Color.Black;
        /// <summary>
        /// A double font size for footer text, returned by FooterTextFontSize without range checks.
        /// </summary>
        private double _footerTextFontSize = 9;
        private ImageSource img_LandingV2HeaderSource = ImageSource.FromResource(""); //Use Bravatec.Xamarin.Shell.Images.LoginHeaderV2.png for IOS or the Old Screenshot.png for Android
        /// <summary>
        /// Starts transparent. It is read through LandingV2HeaderColor together with the
        /// LandingV2Header switch.
        /// </summary>
        private Color _landingV2HeaderColor = Color.Transparent;
        /// <summary>
        /// Backs PathwayCompleteImage.
        /// </summary>
        private ImageSource _pathwayCompleteImage = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PathwayCompleteTick.png");

        //Untabbed Carousel
        private Color _unTabbedCarouselBGColor = Color.FromRgb(210, 210, 210);
        /// <summary>
        /// The untabbed carousel text colour is kept apart from _unTabbedCarouselSelectedTextColor.
        /// Only the selected variant has a fallback.
        /// </summary>
        private Color _unTabbedCarouselTextColor = Color.White;

        //Videos Page
        private Color? _videosSelectedTabBackground;
        /// <summary>
        /// Nine nullable video page colours start null. While a field stays null, the matching
        /// Videos property substitutes White, Primary, Secondary or an inherited page or search
        /// colour.
        /// </summary>
        private Color? _videosTabBackground;
        private Color? _videosPrimary;
        private Color? _videosTabText;
        private Color? _videosPageBackground;
        private Color? _videosSearchBackground;
        private Color? _videosSearchPlaceholderTextColour;
        private Color? _videosEntryBackground;
        private Color? _videosSearchTextColour;

        //Event Trainer
        private int eventTrainerPastDays = 7;
        /// <summary>
        /// Both event trainer day counts default to 7 and are plain ints. EventTrainerPastDays and
        /// EventTrainerFutureDays store any value given, including negatives.
        /// </summary>
        private int eventTrainerFutureDays = 7;

        //Points Page
        private string _pointsPageFontFamily = "";
        /// <summary>
        /// Returned by AlternativeColorTextDarkBG. It is separate from the nullable
        /// _textOnDarkBackground behind AlternativeTextOnDarkBackground.
        /// </summary>
        private Color _alternativeColorTextDarkBG = Color.FromRgb(0, 0, 0);

        //Recipient Window
        private string _recipientMyStaffLabel = "My Team";
        /// <summary>
        /// The label and description strings for the recipient "my staff" entry are set
        /// independently through their properties.
        /// </summary>
        private string _recipientMyStaffDescription = "ALL OF MY TEAM";

        //Login header
        private bool _landingV2Header = false;

        //Video Admin
        private bool _videoAdminUploader = false;

        //Stats Individual Buttons
        private Color? _statsIndividualViewProfileBtn;

        //Bookshelf Page
        private Color? _bookshelfSearchBackground;
        /// <summary>
        /// The bookshelf search colours mirror the video ones. Each is null until set, and its
        /// property then falls back to a base-class colour.
        /// </summary>
        private Color? _bookshelfSearchPlaceholderTextColour;
        private Color? _bookshelfEntryBackground;
        private Color? _bookshelfSearchTextColour;

        //Coffee Chats
        private Color _coffeeChatLightText = Color.FromHex("AAAAAA");
        /// <summary>
        /// The three coffee chat colours are plain Colors with no fallback, built from hex strings.
        /// </summary>
        private Color _coffeeChatDarkText = Color.FromHex("4D4D4D");
        private Color _coffeeChatButtonColour = Color.FromHex("0EC4C7");

        //UnTabbedCarousel
        private bool _showUnTabbedCarousel = false;
        /// <summary>
        /// Starts null, so UnTabbedCarouselSelectedTextColor returns the inherited NavBarBackground
        /// until a colour is assigned.
        /// </summary>
        private Color? _unTabbedCarouselSelectedTextColor;

        //Landing Page Updates
        private bool _landingPageRegister = false;
        /// <summary>
        /// An EventHandler delegate stored through RegisterClick. It starts null, so any code that
        /// raises it has to check for null first.
        /// </summary>
        private EventHandler _registerClick;

        //Bookshelf grid design
        private bool _bookshelfGridDesign = false;

        //Menu
        private FFSvgImageSource imgs_MenuTilesSvgCourses = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.courses_white.svg");
        /// <summary>
        /// Each menu tile SVG field makes its own FromResource call. Replacing one tile's source
        /// through its property leaves every other tile at its own default.
        /// </summary>
        private FFSvgImageSource imgs_MenuTilesSvgMessages = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.messages_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgStats = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.stats_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgSites = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.stats_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgBookshelf = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.bookshelf_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgNews = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.news_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgTraining = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.appraisals_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgVideos = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.appraisals_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgSocial = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.appraisals_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgCerts = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.certificates_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgIncidents = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.appraisals_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgEvents = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.events_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgCoffeeChats = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.coffeechats_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgAppraisals = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.appraisals_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgAuthorisations = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.authorisations_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgSurvey = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.surveys_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgQuiz = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.appraisals_white.svg");
        private FFSvgImageSource imgs_MenuTilesSvgVacancy = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");
        private FFSvgImageSource imgs_MenuTilesSvgApprenticeships = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");
        /// <summary>
        /// These last five tile fields use an underscore prefix instead of imgs_. The matching
        /// properties are MenuTilesSvgUserProfile, MenuTilesSvgAccounts, MenuTilesSvgCareerPathway,
        /// MenuTilesSvgEventTrainer and MenuTilesSvgRota.
        /// </summary>
        private FFSvgImageSource _MenuTilesSvgUserProfile = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.profile_white.svg");
        private FFSvgImageSource _MenuTilesSvgAccounts = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.account_white.svg");
        private FFSvgImageSource _MenuTilesSvgPathway = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");
        private FFSvgImageSource _MenuTilesSvgEventTrainer = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TileSvgs.events_white.svg");
        private FFSvgImageSource _MenuTilesSvgRota = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesNews.png");

        /// <summary>
        /// These three bools have no initializer, so they start false, as does _isUpper.
        /// </summary>
        private bool _menuSocialIconsDark;
        private bool _bigTitleNoDesc;
        /// <summary>
        /// Starts transparent and is returned by BehindTileBackground.
        /// </summary>
        private Color _behindTileBackground = Color.Transparent;

        //Courses 1X2X1
        private Dictionary<string, string> _statsTitles = new Dictionary<string, string>();

        /// <summary>
        /// Backs IsUpper and starts false.
        /// </summary>
        private bool _isUpper;

        //Metric Site Progress Bar
        private bool _indFillIOS = true;//on iOS the progress bar does not stretch to the limits of its container to you need to manually specify it, false will stretch the bar to its limits

        /// <summary>
        /// When this body runs, the field initializers above and the base constructor have already
        /// run. Whatever SetDefaults assigns therefore takes precedence over the initializer
        /// values.
        /// </summary>
        public Options()
        {
            SetDefaults();
        }

        private void SetDefaults()
        {

        }

        // needed - for bundle icon
        private Color _primaryAppColour = Color.FromHex("0EC4C7");
        /// <summary>
        /// A plain read and write over _primaryAppColour. This colour is not tied to the inherited
        /// Primary.
        /// </summary>
        public Color PrimaryAppColour
        {
            get
            {
                return this._primaryAppColour;
            }
            set
            {
                this._primaryAppColour = value;
            }
        }

        // needed - for newsitem and social.  messageitem and learning.
        private Color _newsBGColour = Color.White;
        /// <summary>
        /// Backed by _newsBGColour. The property and field names differ, so search for both names
        /// when changing it.
        /// </summary>
        public Color BodyBGColor
        {
            get
            {
                return _newsBGColour;
            }
            set
            {
                _newsBGColour = value;
            }
        }

        private string _footerFocus = "Home";
        /// <summary>
        /// Holds a footer term as a string. Its default, Home, is also the first key in
        /// kvp_FooterItems and in both footer icon lists.
        /// </summary>
        public string FooterFocus
        {
            get
            {
                return this._footerFocus;
            }
            set
            {
                this._footerFocus = value;
            }
        }

        private Color _activityIndicatorColor = Color.Black;
        /// <summary>
        /// The activity indicator colour starts as black and has no fallback.
        /// </summary>
        public Color ActivityIndicatorColor
        {
            get
            {
                return this._activityIndicatorColor;
            }
            set
            {
                this._activityIndicatorColor = value;
            }
        }

        //Other

        private Color? _textOnDarkBackground = null;
        /// <summary>
        /// Returns the stored override, or the inherited DarkText colour while none has been
        /// stored, read fresh on each get.
        /// </summary>
        public Color AlternativeTextOnDarkBackground
        {
            get
            {
                return _textOnDarkBackground ?? this.DarkText;
            }
            // The setter takes a non-nullable Color. Once any value has been assigned, the
            // DarkText fallback cannot come back through this property.
            set
            {
                _textOnDarkBackground = value;
            }
        }

        private string _defaultAvailableEventHex = "#0EC4C7";
        /// <summary>
        /// Kept as a hex string with a leading # rather than as a Color. Turning it into a Color,
        /// for example with Color.FromHex, is left to whoever reads it.
        /// </summary>
        public string DefaultAvailableEventHex
        {
            get
            {
                return _defaultAvailableEventHex;
            }
            set
            {
                _defaultAvailableEventHex = value;
            }
        }

        /// <summary>
        /// Five default footer entries, each with the same key and value. The same five terms, in
        /// the same order, key both footer icon lists further down.
        /// </summary>
        private List<KeyValuePair<string, string>> _kvp_FooterItems = new List<KeyValuePair<string, string>>() {
            new KeyValuePair<string, string>("Home", "Home"),
            new KeyValuePair<string, string>("Courses", "Courses"),
            new KeyValuePair<string, string>("Bookshelf", "Bookshelf"),
            new KeyValuePair<string, string>("Stats", "Stats"),
            new KeyValuePair<string, string>("Profile", "Profile"),
        };
        /// <summary>
        /// Returns the live list, so an Add or Remove by a caller changes the footer for every
        /// holder of this Options. Assigning replaces the list reference itself.
        /// </summary>
        public List<KeyValuePair<string, string>> kvp_FooterItems
        {
            get
            {
                return _kvp_FooterItems;
            }
            set
            {
                _kvp_FooterItems = value;
            }
        }


        /// <summary>
        /// Pairs an image with a string for each extra social media item. It starts as an empty
        /// list, so with no configuration nothing extra is listed.
        /// </summary>
        private List<KeyValuePair<ImageSource, string>> _kvp_ExtraSocialMediaItems = new List<KeyValuePair<ImageSource, string>>();
        public List<KeyValuePair<ImageSource, string>> kvp_ExtraSocialMediaItems
        {
            get
            {
                return _kvp_ExtraSocialMediaItems;
            }
            set
            {
                _kvp_ExtraSocialMediaItems = value;
            }
        }
        /// <summary>
        /// Virtual with an empty body, so calling it on this class does nothing. A derived Options
        /// can override it to respond to a footer tap identified by the type string.
        /// </summary>
        public virtual void FooterClick(string type)
        {
        }

        //Svgs


        private FFSvgImageSource imgs_SvgFooterHomeUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.home.svg");
        /// <summary>
        /// Each SvgFooter property holds one FFImageLoading SVG source for a footer icon, with
        /// unselected and selected states kept separately. These fields are independent of
        /// kvp_FooterIconsUnselected and kvp_FooterIconsSelected, so assigning one does not update
        /// the other.
        /// </summary>
        public FFSvgImageSource SvgFooterHomeUrl
        {
            get
            {
                return this.imgs_SvgFooterHomeUrl;
            }
            set
            {
                this.imgs_SvgFooterHomeUrl = value;
            }
        }


        /// <summary>
        /// The features footer icon in its unselected state. Its selected pair is read through
        /// SvgFooterFeatureSelectedsUrl.
        /// </summary>
        private FFSvgImageSource imgs_SvgFooterFeaturesUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.features.svg");
        public FFSvgImageSource SvgFooterFeaturesUrl
        {
            get
            {
                return this.imgs_SvgFooterFeaturesUrl;
            }
            set
            {
                this.imgs_SvgFooterFeaturesUrl = value;
            }
        }


        /// <summary>
        /// The sign-in footer icon, with SvgFooterSignInSelectedUrl as its selected pair.
        /// </summary>
        private FFSvgImageSource imgs_SvgFooterSignInUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.sign_in.svg");
        public FFSvgImageSource SvgFooterSignInUrl
        {
            get
            {
                return this.imgs_SvgFooterSignInUrl;
            }
            set
            {
                this.imgs_SvgFooterSignInUrl = value;
            }
        }


        /// <summary>
        /// The unselected courses icon. The courses entry in _kvp_FooterIconsUnselected loads the
        /// same resource through a separate call.
        /// </summary>
        private FFSvgImageSource imgs_SvgFooterCoursesUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.courses.svg");
        public FFSvgImageSource SvgFooterCoursesUrl
        {
            get
            {
                return this.imgs_SvgFooterCoursesUrl;
            }
            set
            {
                this.imgs_SvgFooterCoursesUrl = value;
            }
        }


        /// <summary>
        /// The unselected bookshelf icon, kept apart from the bookshelf entry in the unselected
        /// footer list.
        /// </summary>
        private FFSvgImageSource imgs_SvgFooterBookshelfUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.bookshelf.svg");
        public FFSvgImageSource SvgFooterBookshelfUrl
        {
            get
            {
                return this.imgs_SvgFooterBookshelfUrl;
            }
            set
            {
                this.imgs_SvgFooterBookshelfUrl = value;
            }
        }


        /// <summary>
        /// The unselected profile icon, with SvgFooterProfileSelectedUrl as its selected
        /// counterpart.
        /// </summary>
        private FFSvgImageSource imgs_SvgFooterProfileUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.profile.svg");
        public FFSvgImageSource SvgFooterProfileUrl
        {
            get
            {
                return this.imgs_SvgFooterProfileUrl;
            }
            set
            {
                this.imgs_SvgFooterProfileUrl = value;
            }
        }

        /// <summary>
        /// The unselected stats icon. The stats entries in both footer lists are loaded separately
        /// from this field.
        /// </summary>
        private FFSvgImageSource imgs_SvgFooterStatsUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.stats.svg");
        public FFSvgImageSource SvgFooterStatsUrl
        {
            get
            {
                return this.imgs_SvgFooterStatsUrl;
            }
            set
            {
                this.imgs_SvgFooterStatsUrl = value;
            }
        }

        /// <summary>
        /// The activity icon has a selected variant below, but it has no entry in either footer
        /// icon list.
        /// </summary>
        private FFSvgImageSource imgs_SvgFooterActivityUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.activity.svg");
        public FFSvgImageSource SvgFooterActivityUrl
        {
            get
            {
                return this.imgs_SvgFooterActivityUrl;
            }
            set
            {
                this.imgs_SvgFooterActivityUrl = value;
            }
        }

        private FFSvgImageSource imgs_SvgFooterActivitySelectedUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.activity_selected.svg");
        public FFSvgImageSource SvgFooterActivitySelectedUrl
        {
            get
            {
                return this.imgs_SvgFooterActivitySelectedUrl;
            }
            set
            {
                this.imgs_SvgFooterActivitySelectedUrl = value;
            }
        }

        /// <summary>
        /// The messages and news footer icons, and their selected variants, have no initializer.
        /// These four properties return null until a source is assigned.
        /// </summary>
        private FFSvgImageSource imgs_SvgFooterMessagesUrl;
        public FFSvgImageSource SvgFooterMessagesUrl
        {
            get
            {
                return this.imgs_SvgFooterMessagesUrl;
            }
            set
            {
                this.imgs_SvgFooterMessagesUrl = value;
            }
        }

        private FFSvgImageSource imgs_SvgFooterNewsUrl;
        public FFSvgImageSource SvgFooterNewsUrl
        {
            get
            {
                return this.imgs_SvgFooterNewsUrl;
            }
            set
            {
                this.imgs_SvgFooterNewsUrl = value;
            }
        }


        /// <summary>
        /// The selected home icon, paired with SvgFooterHomeUrl.
        /// </summary>
        private FFSvgImageSource imgs_SvgFooterHomeSelectedUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.home_selected.svg");
        public FFSvgImageSource SvgFooterHomeSelectedUrl
        {
            get
            {
                return this.imgs_SvgFooterHomeSelectedUrl;
            }
            set
            {
                this.imgs_SvgFooterHomeSelectedUrl = value;
            }
        }

        private FFSvgImageSource imgs_SvgFooterMessagesSelectedUrl;
        public FFSvgImageSource SvgFooterMessagesSelectedUrl
        {
            get
            {
                return this.imgs_SvgFooterMessagesSelectedUrl;
            }
            set
            {
                this.imgs_SvgFooterMessagesSelectedUrl = value;
            }
        }

        private FFSvgImageSource imgs_SvgFooterNewsSelectedUrl;
        public FFSvgImageSource SvgFooterNewsSelectedUrl
        {
            get
            {
                return this.imgs_SvgFooterNewsSelectedUrl;
            }
            set
            {
                this.imgs_SvgFooterNewsSelectedUrl = value;
            }
        }



        private FFSvgImageSource imgs_SvgFooterFeaturesSelectedUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.features_selected.svg");
        /// <summary>
        /// The property is named SvgFooterFeatureSelectedsUrl exactly as declared. It reads and
        /// writes imgs_SvgFooterFeaturesSelectedUrl.
        /// </summary>
        public FFSvgImageSource SvgFooterFeatureSelectedsUrl
        {
            get
            {
                return this.imgs_SvgFooterFeaturesSelectedUrl;
            }
            set
            {
                this.imgs_SvgFooterFeaturesSelectedUrl = value;
            }
        }


        private FFSvgImageSource imgs_SvgFooterSignInSelectedUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.sign_in_selected.svg");
        /// <summary>
        /// The selected sign-in icon. Sign-in has no entry in the footer icon lists, so these two
        /// properties are its only configuration.
        /// </summary>
        public FFSvgImageSource SvgFooterSignInSelectedUrl
        {
            get
            {
                return this.imgs_SvgFooterSignInSelectedUrl;
            }
            set
            {
                this.imgs_SvgFooterSignInSelectedUrl = value;
            }
        }


        private FFSvgImageSource imgs_SvgFooterCoursesSelectedUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.courses_selected.svg");
        public FFSvgImageSource SvgFooterCoursesSelectedUrl
        {
            get
            {
                return this.imgs_SvgFooterCoursesSelectedUrl;
            }
            set
            {
                this.imgs_SvgFooterCoursesSelectedUrl = value;
            }
        }


        private FFSvgImageSource imgs_SvgFooterBookshelfSelectedUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.bookshelf_selected.svg");
        public FFSvgImageSource SvgFooterBookshelfSelectedUrl
        {
            get
            {
                return this.imgs_SvgFooterBookshelfSelectedUrl;
            }
            set
            {
                this.imgs_SvgFooterBookshelfSelectedUrl = value;
            }
        }


        private FFSvgImageSource imgs_SvgFooterProfileSelectedUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.profile_selected.svg");
        public FFSvgImageSource SvgFooterProfileSelectedUrl
        {
            get
            {
                return this.imgs_SvgFooterProfileSelectedUrl;
            }
            set
            {
                this.imgs_SvgFooterProfileSelectedUrl = value;
            }
        }


        private FFSvgImageSource imgs_SvgFooterStatsSelectedUrl = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.stats_selected.svg");
        public FFSvgImageSource SvgFooterStatsSelectedUrl
        {
            get
            {
                return this.imgs_SvgFooterStatsSelectedUrl;
            }
            set
            {
                this.imgs_SvgFooterStatsSelectedUrl = value;
            }
        }


        /// <summary>
        /// Unselected icons keyed by footer term, built with their own FromResource calls. The keys
        /// match the terms in _kvp_FooterItems, so a lookup by term finds the icon for that footer
        /// entry.
        /// </summary>
        private List<KeyValuePair<string, FFSvgImageSource>> _kvp_FooterIconsUnselected = new List<KeyValuePair<string, FFSvgImageSource>>() {
            new KeyValuePair<string, FFSvgImageSource>("Home", FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.home.svg")),
            new KeyValuePair<string, FFSvgImageSource>("Courses", FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.courses.svg")),
            new KeyValuePair<string, FFSvgImageSource>("Bookshelf", FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.bookshelf.svg")),
            new KeyValuePair<string, FFSvgImageSource>("Stats", FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.stats.svg")),
            new KeyValuePair<string, FFSvgImageSource>("Profile", FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.profile.svg")),
        };
        /// <summary>
        /// Also written by the l_FooterIcons setter, which replaces this list with a new one built
        /// from its input.
        /// </summary>
        public List<KeyValuePair<string, FFSvgImageSource>> kvp_FooterIconsUnselected
        {
            get
            {
                return _kvp_FooterIconsUnselected;
            }
            set
            {
                _kvp_FooterIconsUnselected = value;
            }
        }

        /// <summary>
        /// Six default feature entries, each with a name, a description and an embedded image.
        /// kvp_Features hands out this same list.
        /// </summary>
        private List<Features> _kvp_Features = new List<Features>() 
        {
            new Features{ Name="Events", Description="Boost team engagement, share knowledge and increase connection and interest", img_Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesEvents.png") },
            new Features{ Name="Messages", Description="Interact with your staff / colleagues and be notified of newly assigned courses", img_Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesMessages.png") },
            new Features{ Name="Certificates", Description= "View and download your certificates", img_Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesCertificates.png") },
            new Features{ Name="Appraisals", Description="Empower your team with clear direction, feedback exchange and recognition", img_Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png") },
            new Features{ Name="Surveys", Description="Improve communication and engagement by encouraging team feedback", img_Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesSurveys.png") },
            new Features{ Name="Authorisations", Description="Manages and monitors team tasks to meet deadlines and track performance", img_Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAuthorisations.png") },
        };
        /// <summary>
        /// Returns the live feature list. Changing an entry's Name or Description through it
        /// changes the shared defaults for this instance.
        /// </summary>
        public List<Features> kvp_Features
        {
            get
            {
                return _kvp_Features;
            }
            set
            {
                _kvp_Features = value;
            }
        }

        /// <summary>
        /// The selected-state icons, keyed by the same five terms in the same order as the
        /// unselected list, so an entry in one can be matched to the other by key.
        /// </summary>
        private List<KeyValuePair<string, FFSvgImageSource>> _kvp_FooterIconsSelected = new List<KeyValuePair<string, FFSvgImageSource>>() {
            new KeyValuePair<string, FFSvgImageSource>("Home", FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.home_selected.svg")),
            new KeyValuePair<string, FFSvgImageSource>("Courses", FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.courses_selected.svg")),
            new KeyValuePair<string, FFSvgImageSource>("Bookshelf", FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.bookshelf_selected.svg")),
            new KeyValuePair<string, FFSvgImageSource>("Stats", FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.stats_selected.svg")),
            new KeyValuePair<string, FFSvgImageSource>("Profile", FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Footers.profile_selected.svg")),
        };
        /// <summary>
        /// Replaced together with kvp_FooterIconsUnselected when l_FooterIcons is assigned. A
        /// direct assignment here changes only the selected list.
        /// </summary>
        public List<KeyValuePair<string, FFSvgImageSource>> kvp_FooterIconsSelected
        {
            get
            {
                return _kvp_FooterIconsSelected;
            }
            set
            {
                _kvp_FooterIconsSelected = value;
            }
        }


        private bool _SvgMenu = false;
        /// <summary>
        /// The SvgMenu switch starts false and is returned exactly as stored.
        /// </summary>
        public bool SvgMenu
        {
            get
            {
                return this._SvgMenu;
            }
            set
            {
                this._SvgMenu = value;
            }
        }


        /// <summary>
        /// The SvgMenu properties hold the side menu SVG icons, one field per feature, each loaded
        /// from an embedded resource under the MenuSlider folder.
        /// </summary>
        private FFSvgImageSource imgs_SvgMenuCourses = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuCourses.svg");
        public FFSvgImageSource SvgMenuCourses
        {
            get
            {
                return this.imgs_SvgMenuCourses;
            }
            set
            {
                this.imgs_SvgMenuCourses = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuMessages = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuMessages.svg");

        public FFSvgImageSource SvgMenuMessages
        {
            get
            {
                return this.imgs_SvgMenuMessages;
            }
            set
            {
                this.imgs_SvgMenuMessages = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuStats = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.menu_stats.svg");

        public FFSvgImageSource SvgMenuStats
        {
            get
            {
                return this.imgs_SvgMenuStats;
            }
            set
            {
                this.imgs_SvgMenuStats = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuBookshelf = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuBookshelf.svg");

        public FFSvgImageSource SvgMenuBookshelf
        {
            get
            {
                return this.imgs_SvgMenuBookshelf;
            }
            set
            {
                this.imgs_SvgMenuBookshelf = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuNews = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuNews.svg");

        public FFSvgImageSource SvgMenuNews
        {
            get
            {
                return this.imgs_SvgMenuNews;
            }
            set
            {
                this.imgs_SvgMenuNews = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuTraining = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuNews.svg");

        public FFSvgImageSource SvgMenuTraining
        {
            get
            {
                return this.imgs_SvgMenuTraining;
            }
            set
            {
                this.imgs_SvgMenuTraining = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuVideos = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuVideo.svg");

        public FFSvgImageSource SvgMenuVideos
        {
            get
            {
                return this.imgs_SvgMenuVideos;
            }
            set
            {
                this.imgs_SvgMenuVideos = value;
            }
        }


        private FFSvgImageSource _svgMenuPathway = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuPathway.svg");
        /// <summary>
        /// SvgMenuCareerPathway is backed by _svgMenuPathway; the property and field names differ.
        /// </summary>
        public FFSvgImageSource SvgMenuCareerPathway
        {
            get
            {
                return this._svgMenuPathway;
            }
            set
            {
                this._svgMenuPathway = value;
            }
        }

        private FFSvgImageSource imgs_SvgMenuSocial = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuSocial.svg");
        public FFSvgImageSource SvgMenuSocial
        {
            get
            {
                return this.imgs_SvgMenuSocial;
            }
            set
            {
                this.imgs_SvgMenuSocial = value;
            }
        }

        private FFSvgImageSource _svgMenuEventTrainer = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuEvents.svg");
        /// <summary>
        /// Loads the same MenuEvents resource as SvgMenuEvents, but through its own field. The two
        /// can be changed independently.
        /// </summary>
        public FFSvgImageSource SvgMenuEventTrainer
        {
            get
            {
                return this._svgMenuEventTrainer;
            }
            set
            {
                this._svgMenuEventTrainer = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuCerts = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuCertificates.svg");

        public FFSvgImageSource SvgMenuCerts
        {
            get
            {
                return this.imgs_SvgMenuCerts;
            }
            set
            {
                this.imgs_SvgMenuCerts = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuEvents = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuEvents.svg");

        public FFSvgImageSource SvgMenuEvents
        {
            get
            {
                return this.imgs_SvgMenuEvents;
            }
            set
            {
                this.imgs_SvgMenuEvents = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuCoffeeChats = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuCoffeeChats.svg");

        /// <summary>
        /// The property is named SvgMenuCofeeChats exactly as declared. It is backed by
        /// imgs_SvgMenuCoffeeChats.
        /// </summary>
        public FFSvgImageSource SvgMenuCofeeChats
        {
            get
            {
                return this.imgs_SvgMenuCoffeeChats;
            }
            set
            {
                this.imgs_SvgMenuCoffeeChats = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuAppraisals = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuAppraisals.svg");

        public FFSvgImageSource SvgMenuAppraisals
        {
            get
            {
                return this.imgs_SvgMenuAppraisals;
            }
            set
            {
                this.imgs_SvgMenuAppraisals = value;
            }
        }



        private FFSvgImageSource imgs_SvgMenuAuthorisations = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuAuthorisations.svg");

        public FFSvgImageSource SvgMenuAuthorisations
        {
            get
            {
                return this.imgs_SvgMenuAuthorisations;
            }
            set
            {
                this.imgs_SvgMenuAuthorisations = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuSurvey = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuSurveys.svg");

        public FFSvgImageSource SvgMenuSurvey
        {
            get
            {
                return this.imgs_SvgMenuSurvey;
            }
            set
            {
                this.imgs_SvgMenuSurvey = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuRota = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuSurveys.svg");
        public FFSvgImageSource SvgMenuRota
        {
            get
            {
                return this.imgs_SvgMenuRota;
            }
            set
            {
                this.imgs_SvgMenuRota = value;
            }
        }


        private FFSvgImageSource _svgMenuUserProfile = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuProfile.svg");

        public FFSvgImageSource SvgMenuUserProfile
        {
            get
            {
                return this._svgMenuUserProfile;
            }
            set
            {
                this._svgMenuUserProfile = value;
            }
        }


        private FFSvgImageSource _svgMenuAccounts = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuAccount.svg");

        public FFSvgImageSource SvgMenuAccounts
        {
            get
            {
                return this._svgMenuAccounts;
            }
            set
            {
                this._svgMenuAccounts = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuRotas = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuSurveys.svg");
        /// <summary>
        /// SvgMenuRotas has its own field, separate from SvgMenuRota. Setting one leaves the other
        /// at its default.
        /// </summary>
        public FFSvgImageSource SvgMenuRotas
        {
            get
            {
                return this.imgs_SvgMenuRotas;
            }
            set
            {
                this.imgs_SvgMenuRotas = value;
            }
        }
        private FFSvgImageSource imgs_SvgMenuQuiz = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuQuiz.svg");
        public FFSvgImageSource SvgMenuQuiz
        {
            get
            {
                return this.imgs_SvgMenuQuiz;
            }
            set
            {
                this.imgs_SvgMenuQuiz = value;
            }
        }
        private FFSvgImageSource imgs_SvgMenuVacancy = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuVancancy.svg");
        public FFSvgImageSource SvgMenuVacancy
        {
            get
            {
                return this.imgs_SvgMenuVacancy;
            }
            set
            {
                this.imgs_SvgMenuVacancy = value;
            }
        }


        /// <summary>
        /// The logout and help icons sit with the feature icons but are exposed as SvgMenuLogOut
        /// and SvgMenuHelp.
        /// </summary>
        private FFSvgImageSource imgs_SvgMenuLogout = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuLogout.svg");

        public FFSvgImageSource SvgMenuLogOut
        {
            get
            {
                return this.imgs_SvgMenuLogout;
            }
            set
            {
                this.imgs_SvgMenuLogout = value;
            }
        }


        private FFSvgImageSource imgs_SvgMenuHelp = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MenuSlider.MenuHelp.svg");

        public FFSvgImageSource SvgMenuHelp
        {
            get
            {
                return this.imgs_SvgMenuHelp;
            }
            set
            {
                this.imgs_SvgMenuHelp = value;
            }
        }

        /// <summary>
        /// The Description strings are plain text defaults. Each property returns whatever was last
        /// assigned, including null, with no fallback to the default shown here.
        /// </summary>
        private string _coursesDescription = "Take your courses to further your development in order for you to be compliant in your industry";

        public string CoursesDescription
        {
            get
            {
                return this._coursesDescription;
            }
            set
            {
                this._coursesDescription = value;
            }
        }

        private string _messagesDescription = "Interact with the team and be notified for newly assigned courses";

        public string MessagesDescription
        {
            get
            {
                return this._messagesDescription;
            }
            set
            {
                this._messagesDescription = value;
            }
        }

        /// <summary>
        /// The events description, stored and returned as is.
        /// </summary>
        private string _eventsDescription = "Browse your company events and see if there are any that could potentially take your fancy in your area";

        public string EventsDescription
        {
            get
            {
                return this._eventsDescription;
            }
            set
            {
                this._eventsDescription = value;
            }
        }

        /// <summary>
        /// The stats description. Like the others it can be replaced per deployment through
        /// StatsDescription.
        /// </summary>
        private string _statsDescription = "Monitor your individual progress, while Managers can monitor their team's progress.";

        public string StatsDescription
        {
            get
            {
                return this._statsDescription;
            }
            set
            {
                this._statsDescription = value;
            }
        }

        private string _bookshelfDescription = "Browse material to enhance your learning and keep up-to-date with your company operations";

        public string BookshelfDescription
        {
            get
            {
                return this._bookshelfDescription;
            }
            set
            {
                this._bookshelfDescription = value;
            }
        }

        private string _appraisalsDescription = "Here is your opportunity to gain feedback from your manager and raise any concerns you may have";

        public string AppraisalsDescription
        {
            get
            {
                return this._appraisalsDescription;
            }
            set
            {
                this._appraisalsDescription = value;
            }
        }

        private string _authorisationsDescription = "Track your performance and meet your goals and targets";

        public string AuthorisationsDescription
        {
            get
            {
                return this._authorisationsDescription;
            }
            set
            {
                this._authorisationsDescription = value;
            }
        }

        private string _profileDescription = "Upload a picture of yourself and keep your profile up-to-date. Check what Badges you have unlocked";

        public string ProfileDescription
        {
            get
            {
                return this._profileDescription;
            }
            set
            {
                this._profileDescription = value;
            }
        }

        private string _surveysDescription = "Helps your company gauge employee consensus with feedback forms";

        public string SurveysDescription
        {
            get
            {
                return this._surveysDescription;
            }
            set
            {
                this._surveysDescription = value;
            }
        }

        private string _rotaDescription = "Take a look at your upcoming shifts in the near future";

        public string RotaDescription
        {
            get
            {
                return this._rotaDescription;
            }
            set
            {
                this._rotaDescription = value;
            }
        }

        private string _vacanciesDescription = "";

        public string VacanciesDescription
        {
            get
            {
                return this._vacanciesDescription;
            }
            set
            {
                this._vacanciesDescription = value;
            }
        }


        private string _newsDescription = "Keep up-to-date and engage with the latest news articles from your company";

        public string NewsDescription
        {
            get
            {
                return this._newsDescription;
            }
            set
            {
                this._newsDescription = value;
            }
        }


        private string _trainingRecordDescription = "";

        public string TrainingRecordDescription
        {
            get
            {
                return this._trainingRecordDescription;
            }
            set
            {
                this._trainingRecordDescription = value;
            }
        }

        /// <summary>
        /// The quiz description, returned without any formatting or length check.
        /// </summary>
        private string _quizDescription = "Team and Individual Quizzes for a bit of fun and engagement within your site. See how far up the leaderboard you can go";

        public string QuizDescription
        {
            get
            {
                return this._quizDescription;
            }
            set
            {
                this._quizDescription = value;
            }
        }

        private string _milesDescription = "";

        public string MilesDescription
        {
            get
            {
                return this._milesDescription;
            }
            set
            {
                this._milesDescription = value;
            }
        }

        private string _pathwayDescription = "A useful tool for you to see your career pathway in your company";

        public string PathwayDescription
        {
            get
            {
                return this._pathwayDescription;
            }
            set
            {
                this._pathwayDescription = value;
            }
        }

        /// <summary>
        /// The event trainer description. It is separate from EventsDescription, so the two
        /// features can be worded differently.
        /// </summary>
        private string _eventTrainerDescription = "Functionality for Event Trainers to fill out a Register and mark the Outcome of users on the Event";

        public string EventTrainerDescription
        {
            get
            {
                return this._eventTrainerDescription;
            }
            set
            {
                this._eventTrainerDescription = value;
            }
        }

        private string _certificatesDescription = "Gives access in order for you to share your Certificates when you have completed your compliance courses";

        public string CertificatesDescription
        {
            get
            {
                return this._certificatesDescription;
            }
            set
            {
                this._certificatesDescription = value;
            }
        }

        private string _socialLearningDescription = "Interact with your colleagues by uploading images and videos with work based content";

        public string SocialLearningDescription
        {
            get
            {
                return this._socialLearningDescription;
            }
            set
            {
                this._socialLearningDescription = value;
            }
        }

        private string _coffeeChatsDescription = "Have a quick catch up with your line manager. Highlight any concerns you may have";

        public string CoffeeChatsDescription
        {
            get
            {
                return this._coffeeChatsDescription;
            }
            set
            {
                this._coffeeChatsDescription = value;
            }
        }

        /// <summary>
        /// Backs VideosDescription. The field is named _videoDescription, in the singular.
        /// </summary>
        private string _videoDescription = "Quick access to the latest company videos that are currently being circulated";

        public string VideosDescription
        {
            get
            {
                return this._videoDescription;
            }
            set
            {
                this._videoDescription = value;
            }
        }
        //Shell


        private string s_Bundle = "";
        /// <summary>
        /// Returns s_Bundle unchanged. It is a plain string with no format check.
        /// </summary>
        public string Bundle
        {
            get
            {
                return this.s_Bundle;
            }
            set
            {
                this.s_Bundle = value;
            }
        }


        private string s_BrandingName = "";
        /// <summary>
        /// Returns s_BrandingName as stored.
        /// </summary>
        public string BrandingName
        {
            get
            {
                return this.s_BrandingName;
            }
            set
            {
                this.s_BrandingName = value;
            }
        }

        private int i_BrandingId;
        /// <summary>
        /// Has no initializer, so BrandingId reads 0 until an id is assigned.
        /// </summary>
        public int BrandingId
        {
            get
            {
                return this.i_BrandingId;
            }
            set
            {
                this.i_BrandingId = value;
            }
        }

        private Color _campusAltPrimary;
        /// <summary>
        /// CampusAltPrimary and CampusAltSecondary have no initializer. They hold default(Color),
        /// the zero value of the struct, until assigned, and have no fallback to the inherited
        /// colours.
        /// </summary>
        public Color CampusAltPrimary
        {
            get
            {
                return this._campusAltPrimary;
            }
            set
            {
                this._campusAltPrimary = value;
            }
        }

        private Color _campusAltSecondary;
        public Color CampusAltSecondary
        {
            get
            {
                return this._campusAltSecondary;
            }
            set
            {
                this._campusAltSecondary = value;
            }
        }

        private bool b_ShowCampusTileGradient;
        /// <summary>
        /// Backed by b_ShowCampusTileGradient, which starts false.
        /// </summary>
        public bool ShowCampusTileGradient
        {
            get
            {
                return this.b_ShowCampusTileGradient;
            }
            set
            {
                this.b_ShowCampusTileGradient = value;
            }
        }

        /// <summary>
        /// Footer icons by footer term: fills the selected and unselected footer icon lists
        /// </summary>
        public List<FooterIcons> l_FooterIcons
        {
            // A write-only property. It builds two new lists from the same input: each FooterIcons
            // item maps its FooterTerm to LocalSource for the selected list and to
            // UnselectedLocalSource for the unselected list. Input order and any duplicate terms
            // carry through unchanged. A null value makes Select throw ArgumentNullException
            // before either list is replaced.
            set
            {
                // Example: an input holding one item with FooterTerm Home gives ("Home",
                // LocalSource) in the selected list here and ("Home", UnselectedLocalSource) in
                // the unselected list below. Any earlier five-entry defaults are dropped.
                this.kvp_FooterIconsSelected = value.Select(s => new KeyValuePair<string, FFSvgImageSource>(s.FooterTerm, s.LocalSource)).ToList();
                this.kvp_FooterIconsUnselected = value.Select(s => new KeyValuePair<string, FFSvgImageSource>(s.FooterTerm, s.UnselectedLocalSource)).ToList();
            }
        }

        /// <summary>
        /// Picks the main menu the app shows after login
        /// </summary>
        /// <returns>The BaseMenuData type to build with (Options, bool sidebar)</returns>
        public Type SelectMainMenu(Page currentPage, Options options, bool sidebar)
        {
            // Returns the MainMenuV3 type whatever page, options or sidebar value is passed. None
            // of the three parameters affect the result.
            return typeof(Menu.MainMenuV3);
        }


        private Thickness _LandingLogoMargin = new Thickness(50d);
        /// <summary>
        /// Starts as Thickness(50d), a uniform 50 on all four sides.
        /// </summary>
        public Thickness LandingLogoMargin
        {
            get
            {
                return this._LandingLogoMargin;
            }
            set
            {
                this._LandingLogoMargin = value;
            }
        }


        private int i_PathwayId = 0;

        /// <summary>
        /// Backs PathwayId, which reads 0 until assigned.
        /// </summary>
        public int PathwayId
        {
            get
            {
                return this.i_PathwayId;
            }
            set
            {
                this.i_PathwayId = value;
            }
        }


        private bool b_ExcludePathwayCourses = false;
        /// <summary>
        /// Backs ExcludePathwayCourses, which starts false.
        /// </summary>
        public bool ExcludePathwayCourses
        {
            get
            {
                return this.b_ExcludePathwayCourses;
            }
            set
            {
                this.b_ExcludePathwayCourses = value;
            }
        }

        private bool _showNavBarMenu = true;

        public bool ShowNavBarMenu
        {
            get
            {
                return true;
            }
            set
            {
                this._showNavBarMenu = value;
            }
        }

        private bool _eventsShowDate24hr = false;

        /// <summary>
        /// Backs EventsShowDate24hr, which starts false.
        /// </summary>
        public bool EventsShowDate24hr
        {
            get
            {
                return this._eventsShowDate24hr;
            }
            set
            {
                this._eventsShowDate24hr = value;
            }
        }

        private bool _simpleLoginPage = false;

        /// <summary>
        /// Backs SimpleLoginPage, which starts false.
        /// </summary>
        public bool SimpleLoginPage
        {
            get
            {
                return this._simpleLoginPage;
            }
            set
            {
                this._simpleLoginPage = value;
            }
        }

        private bool _hideNavBarButtons = true;

        /// <summary>
        /// On iOS this returns true whatever was assigned. On other platforms it returns the
        /// inverse of _hideNavBarButtons, which starts true, so the default there is false.
        /// </summary>
        public bool ShowNavbarButtons
        {
            get
            {
                // The check is an exact string match against the platform name reported by
                // Xamarin.Forms Device.RuntimePlatform.
                return global::Xamarin.Forms.Device.RuntimePlatform == "iOS" || !this._hideNavBarButtons;
            }
            set
            {
                // The setter stores the inverse. Example: assigning true sets _hideNavBarButtons
                // to false, so the getter then returns true on every platform.
                this._hideNavBarButtons = !value;
            }
        }


        private bool b_HideLoginHeader = false;

        /// <summary>
        /// Backs HideLoginHeader, which starts false.
        /// </summary>
        public bool HideLoginHeader
        {
            get
            {
                return this.b_HideLoginHeader;
            }
            set
            {
                this.b_HideLoginHeader = value;
            }
        }


        private string s_LandingPageLoginText = "Realise your potential with us";

        /// <summary>
        /// The landing page login text, returned as stored.
        /// </summary>
        public string LandingPageLoginText
        {
            get
            {
                return this.s_LandingPageLoginText;
            }
            set
            {
                this.s_LandingPageLoginText = value;
            }
        }


        private Color c_LandingPageLoginBackgroundColor = Color.White;

        /// <summary>
        /// The login area background and text colours are separate, non-nullable fields with no
        /// fallback to the inherited text colours.
        /// </summary>
        public Color LandingPageLoginBackgroundColor
        {
            get
            {
                return this.c_LandingPageLoginBackgroundColor;
            }
            set
            {
                this.c_LandingPageLoginBackgroundColor = value;
            }
        }


        private Color c_LandingPageLoginTextColor = Color.FromHex("292929");

        public Color LandingPageLoginTextColor
        {
            get
            {
                return this.c_LandingPageLoginTextColor;
            }
            set
            {
                this.c_LandingPageLoginTextColor = value;
            }
        }



        private Color c_LandingPageBusinessSolutions = Color.White;

        /// <summary>
        /// Backs LandingPageBusinessSolutions, a plain Color.
        /// </summary>
        public Color LandingPageBusinessSolutions
        {
            get
            {
                return this.c_LandingPageBusinessSolutions;
            }
            set
            {
                this.c_LandingPageBusinessSolutions = value;
            }
        }


        /// <summary>
        /// A public field as well as the backing for HideFooters, so writing through either one
        /// changes what the other reads.
        /// </summary>
        public bool b_HideFooters = false;

        public bool HideFooters
        {
            get
            {
                return this.b_HideFooters;
            }
            set
            {
                this.b_HideFooters = value;
            }
        }


        private Dictionary<string, Action> _tileClicks;

        /// <summary>
        /// Has no initializer, so TileClicks returns null until a dictionary of actions is
        /// assigned. A lookup through it needs a null check first.
        /// </summary>
        public Dictionary<string, Action> TileClicks
        {
            get
            {
                return this._tileClicks;
            }
            set
            {
                this._tileClicks = value;
            }
        }


        private string s_LandingPageSupportNumber = "0100 555 0100";

        /// <summary>
        /// The support contact strings are stored and returned as given, with no format check.
        /// </summary>
        public string LandingPageSupportNumber
        {
            get
            {
                return this.s_LandingPageSupportNumber;
            }
            set
            {
                this.s_LandingPageSupportNumber = value;
            }
        }


        private Color _landingPageHeaderBackgroundColor = Color.White;

        /// <summary>
        /// Backs LandingPageHeaderBackgroundColor.
        /// </summary>
        public Color LandingPageHeaderBackgroundColor
        {
            get
            {
                return this._landingPageHeaderBackgroundColor;
            }
            set
            {
                this._landingPageHeaderBackgroundColor = value;
            }
        }


        private Color s_LandingPageSupportNumberTextColor = Color.FromRgb(255, 160, 0);

        /// <summary>
        /// The support number and support email text colours are separate fields that start with
        /// the same RGB value. Changing one leaves the other as it is.
        /// </summary>
        public Color LandingPageSupportNumberTextColor
        {
            get
            {
                return this.s_LandingPageSupportNumberTextColor;
            }
            set
            {
                this.s_LandingPageSupportNumberTextColor = value;
            }
        }


        private string s_LandingPageSupportEmail = "support@helpdesk.example";

        public string LandingPageSupportEmail
        {
            get
            {
                return this.s_LandingPageSupportEmail;
            }
            set
            {
                this.s_LandingPageSupportEmail = value;
            }
        }


        private Color s_LandingPageSupportEmailTextColor = Color.FromRgb(255, 160, 0);

        public Color LandingPageSupportEmailTextColor
        {
            get
            {
                return this.s_LandingPageSupportEmailTextColor;
            }
            set
            {
                this.s_LandingPageSupportEmailTextColor = value;
            }
        }


        private string s_LandingPageSupportTeamMessage = "Available between 8am-6pm, Mon-Fri";

        /// <summary>
        /// Backs LandingPageSupportTeamMessage, a plain string.
        /// </summary>
        public string LandingPageSupportTeamMessage
        {
            get
            {
                return this.s_LandingPageSupportTeamMessage;
            }
            set
            {
                this.s_LandingPageSupportTeamMessage = value;
            }
        }


        private Color c_LandingPageSupportTeamMessageTextColor = Color.FromRgb(0, 0, 0);

        /// <summary>
        /// Backs LandingPageSupportTeamMessageTextColor.
        /// </summary>
        public Color LandingPageSupportTeamMessageTextColor
        {
            get
            {
                return this.c_LandingPageSupportTeamMessageTextColor;
            }
            set
            {
                this.c_LandingPageSupportTeamMessageTextColor = value;
            }
        }


        private Color c_AppPageBackgroundColor = Color.FromHex("F0F0F0");

        /// <summary>
        /// AppPageBackgroundColor and AppLandingPageBackgroundColor start from the same hex value,
        /// but they are separate fields and can diverge.
        /// </summary>
        public Color AppPageBackgroundColor
        {
            get
            {
                return this.c_AppPageBackgroundColor;
            }
            set
            {
                this.c_AppPageBackgroundColor = value;
            }
        }


        private Color c_AppLandingPageBackgroundColor = Color.FromHex("F0F0F0");

        public Color AppLandingPageBackgroundColor
        {
            get
            {
                return this.c_AppLandingPageBackgroundColor;
            }
            set
            {
                this.c_AppLandingPageBackgroundColor = value;
            }
        }


        private ImageSource _landingPageHeaderImage = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.LoginLogoOrangeBG.png");

        /// <summary>
        /// Backs LandingPageHeaderImage. It loads the same embedded image as MenuHeaderLogo,
        /// through its own field.
        /// </summary>
        public ImageSource LandingPageHeaderImage
        {
            get
            {
                return this._landingPageHeaderImage;
            }
            set
            {
                this._landingPageHeaderImage = value;
            }
        }


        private string s_ConsoleRootUrl = "http://portal.example/5console";

        /// <summary>
        /// A plain string rather than a Uri. It is returned exactly as stored, so any path joining
        /// is left to the reader.
        /// </summary>
        public string ConsoleRootUrl
        {
            get
            {
                return this.s_ConsoleRootUrl;
            }
            set
            {
                this.s_ConsoleRootUrl = value;
            }
        }


        private ImageSource imgs_MenuHeaderLogo = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.LoginLogoOrangeBG.png");

        /// <summary>
        /// Backs MenuHeaderLogo, independent of LandingPageHeaderImage.
        /// </summary>
        public ImageSource MenuHeaderLogo
        {
            get
            {
                return this.imgs_MenuHeaderLogo;
            }
            set
            {
                this.imgs_MenuHeaderLogo = value;
            }
        }


        /// <summary>
        /// Returns _QuizFontFamily, or the inherited TextFamily only when that field is null. An
        /// empty string is returned as it is.
        /// </summary>
        public string QuizFontFamily
        {
            get
            {
                return this._QuizFontFamily ?? this.TextFamily;
            }
            set
            {
                this._QuizFontFamily = value;
            }
        }
        /// <summary>
        /// The same rule as QuizFontFamily, applied to the bold font field. Each falls back to
        /// TextFamily on its own.
        /// </summary>
        public string QuizFontFamilyBold
        {
            get
            {
                return this._QuizFontFamilyBold ?? this.TextFamily;
            }
            set
            {
                this._QuizFontFamilyBold = value;
            }
        }


        /// <summary>
        /// Backed by _QuizLogo, declared at the top with the other quiz members.
        /// </summary>
        public ImageSource QuizLogo
        {
            get
            {
                return this._QuizLogo;
            }
            set
            {
                this._QuizLogo = value;
            }
        }

        private ImageSource imgs_LandingHeaderBanner = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MainMenuV2.png");

        /// <summary>
        /// Backs LandingHeaderBanner, a PNG ImageSource.
        /// </summary>
        public ImageSource LandingHeaderBanner
        {
            get
            {
                return this.imgs_LandingHeaderBanner;
            }
            set
            {
                this.imgs_LandingHeaderBanner = value;
            }
        }


        private FFSvgImageSource imgs_LandingHeaderLogo = FFSvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.bravatec_logo_white.svg");
        /// <summary>
        /// Unlike the banner, the landing header logo is an FFImageLoading SVG source.
        /// </summary>
        public FFSvgImageSource LandingHeaderLogo
        {
            get
            {
                return this.imgs_LandingHeaderLogo;
            }
            set
            {
                this.imgs_LandingHeaderLogo = value;
            }
        }

        private ImageSource imgs_FooterLogos = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FooterLogos.png");

        /// <summary>
        /// Backs FooterLogos.
        /// </summary>
        public ImageSource FooterLogos
        {
            get
            {
                return this.imgs_FooterLogos;
            }
            set
            {
                this.imgs_FooterLogos = value;
            }
        }

        private ImageSource imgs_MenuCourses = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesCourses.png");

        /// <summary>
        /// The Menu image properties are PNG ImageSources, separate from the MenuTilesSvg and
        /// SvgMenu sets with the same feature names. Assigning a PNG here does not change any SVG.
        /// </summary>
        public ImageSource MenuCourses
        {
            get
            {
                return this.imgs_MenuCourses;
            }
            set
            {
                this.imgs_MenuCourses = value;
            }
        }

        private ImageSource imgs_MenuMessages = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesMessages.png");

        public ImageSource MenuMessages
        {
            get
            {
                return this.imgs_MenuMessages;
            }
            set
            {
                this.imgs_MenuMessages = value;
            }
        }


        private ImageSource imgs_MenuStats = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesStats.png");

        public ImageSource MenuStats
        {
            get
            {
                return this.imgs_MenuStats;
            }
            set
            {
                this.imgs_MenuStats = value;
            }
        }

        private ImageSource imgs_MenuSites = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesStats.png");
        /// <summary>
        /// MenuSites has its own field. It loads the same image as MenuStats, but the two can be
        /// set independently.
        /// </summary>
        public ImageSource MenuSites
        {
            get
            {
                return this.imgs_MenuSites;
            }
            set
            {
                this.imgs_MenuSites = value;
            }
        }

        private ImageSource imgs_MenuBookshelf = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesBookshelf.png");

        public ImageSource MenuBookshelf
        {
            get
            {
                return this.imgs_MenuBookshelf;
            }
            set
            {
                this.imgs_MenuBookshelf = value;
            }
        }


        private ImageSource imgs_MenuNews = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesNews.png");

        public ImageSource MenuNews
        {
            get
            {
                return this.imgs_MenuNews;
            }
            set
            {
                this.imgs_MenuNews = value;
            }
        }


        private ImageSource imgs_MenuTraining = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");

        /// <summary>
        /// MenuTraining and the other menu images that share one default file each keep their own
        /// field.
        /// </summary>
        public ImageSource MenuTraining
        {
            get
            {
                return this.imgs_MenuTraining;
            }
            set
            {
                this.imgs_MenuTraining = value;
            }
        }


        private ImageSource imgs_MenuVideos = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");

        public ImageSource MenuVideos
        {
            get
            {
                return this.imgs_MenuVideos;
            }
            set
            {
                this.imgs_MenuVideos = value;
            }
        }


        private ImageSource imgs_MenuSocial = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesProfile.png");

        public ImageSource MenuSocial
        {
            get
            {
                return this.imgs_MenuSocial;
            }
            set
            {
                this.imgs_MenuSocial = value;
            }
        }


        private ImageSource imgs_MenuCerts = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesCertificates.png");

        public ImageSource MenuCerts
        {
            get
            {
                return this.imgs_MenuCerts;
            }
            set
            {
                this.imgs_MenuCerts = value;
            }
        }


        private ImageSource imgs_MenuIncidents = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");

        public ImageSource MenuIncidents
        {
            get
            {
                return this.imgs_MenuIncidents;
            }
            set
            {
                this.imgs_MenuIncidents = value;
            }
        }


        private ImageSource imgs_MenuEvents = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesEvents.png");

        public ImageSource MenuEvents
        {
            get
            {
                return this.imgs_MenuEvents;
            }
            set
            {
                this.imgs_MenuEvents = value;
            }
        }


        private ImageSource imgs_MenuCoffeeChats = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");

        public ImageSource MenuCoffeeChats
        {
            get
            {
                return this.imgs_MenuCoffeeChats;
            }
            set
            {
                this.imgs_MenuCoffeeChats = value;
            }
        }


        private ImageSource imgs_MenuAppraisals = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");

        public ImageSource MenuAppraisals
        {
            get
            {
                return this.imgs_MenuAppraisals;
            }
            set
            {
                this.imgs_MenuAppraisals = value;
            }
        }


        private ImageSource imgs_MenuAuthorisations = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAuthorisations.png");

        public ImageSource MenuAuthorisations
        {
            get
            {
                return this.imgs_MenuAuthorisations;
            }
            set
            {
                this.imgs_MenuAuthorisations = value;
            }
        }


        private ImageSource imgs_MenuSurvey = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesSurveys.png");

        public ImageSource MenuSurvey
        {
            get
            {
                return this.imgs_MenuSurvey;
            }
            set
            {
                this.imgs_MenuSurvey = value;
            }
        }


        private ImageSource imgs_MenuQuiz = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesSurveys.png");
        public ImageSource MenuQuiz
        {
            get
            {
                return this.imgs_MenuQuiz;
            }
            set
            {
                this.imgs_MenuQuiz = value;
            }
        }
        private ImageSource imgs_MenuVacancy = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");
        public ImageSource MenuVacancy
        {
            get
            {
                return this.imgs_MenuVacancy;
            }
            set
            {
                this.imgs_MenuVacancy = value;
            }
        }


        private ImageSource imgs_MenuApprenticeships = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");
        public ImageSource MenuApprenticeships
        {
            get
            {
                return this.imgs_MenuApprenticeships;
            }
            set
            {
                this.imgs_MenuApprenticeships = value;
            }
        }


        private ImageSource imgs_GenericUris = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");

        /// <summary>
        /// Backs GenericUris, an ImageSource, despite the name.
        /// </summary>
        public ImageSource GenericUris
        {
            get
            {
                return this.imgs_GenericUris;
            }
            set
            {
                this.imgs_GenericUris = value;
            }
        }


        private ImageSource _menuUserProfile = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesProfile.png");

        /// <summary>
        /// The profile and account menu images are backed by _menuUserProfile and _menuAccounts.
        /// </summary>
        public ImageSource MenuUserProfile
        {
            get
            {
                return this._menuUserProfile;
            }
            set
            {
                this._menuUserProfile = value;
            }
        }


        private ImageSource _menuAccounts = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");

        public ImageSource MenuAccounts
        {
            get
            {
                return this._menuAccounts;
            }
            set
            {
                this._menuAccounts = value;
            }
        }


        private ImageSource _menuPathway = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesAppraisals.png");

        /// <summary>
        /// MenuCareerPathway is backed by _menuPathway; the property and field names differ.
        /// </summary>
        public ImageSource MenuCareerPathway
        {
            get
            {
                return this._menuPathway;
            }
            set
            {
                this._menuPathway = value;
            }
        }


        private ImageSource _menuEventTrainer = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesEvents.png");

        /// <summary>
        /// Backs MenuEventTrainer. It starts with the same image as MenuEvents, but in its own
        /// field.
        /// </summary>
        public ImageSource MenuEventTrainer
        {
            get
            {
                return this._menuEventTrainer;
            }
            set
            {
                this._menuEventTrainer = value;
            }
        }


        private ImageSource _menuRota = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FeaturesNews.png");
        public ImageSource MenuRota
        {
            get
            {
                return this._menuRota;
            }
            set
            {
                this._menuRota = value;
            }
        }


        private ImageSource _downloadIcon = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.DownloadIcon.png");

        /// <summary>
        /// The download icon and the finished download icon are separate, so the two states can
        /// show different images.
        /// </summary>
        public ImageSource DownloadIcon
        {
            get
            {
                return this._downloadIcon;
            }
            set
            {
                this._downloadIcon = value;
            }
        }


        private ImageSource imgs_QuizLBIndividual = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.QuizLeaderboard1.png");

        /// <summary>
        /// The three quiz leaderboard images are exposed as QuizLBIndividual, QuizLBTeam and
        /// QuizLBSite, each with its own default.
        /// </summary>
        public ImageSource QuizLBIndividual
        {
            get
            {
                return this.imgs_QuizLBIndividual;
            }
            set
            {
                this.imgs_QuizLBIndividual = value;
            }
        }


        private ImageSource imgs_QuizLBTeam = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.QuizLeaderboard2.png");

        public ImageSource QuizLBTeam
        {
            get
            {
                return this.imgs_QuizLBTeam;
            }
            set
            {
                this.imgs_QuizLBTeam = value;
            }
        }


        private ImageSource imgs_QuizLBSite = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.QuizLeaderboard3.png");

        public ImageSource QuizLBSite
        {
            get
            {
                return this.imgs_QuizLBSite;
            }
            set
            {
                this.imgs_QuizLBSite = value;
            }
        }


        private ImageSource imgs_QuizBannerCross = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.QuizCross.png");

        /// <summary>
        /// Backs QuizBannerCross.
        /// </summary>
        public ImageSource QuizBannerCross
        {
            get
            {
                return this.imgs_QuizBannerCross;
            }
            set
            {
                this.imgs_QuizBannerCross = value;
            }
        }


        private ImageSource imgs_ComingSoonHeader = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.ComingSoonGeneric.jpg");

        /// <summary>
        /// Backs ComingSoonHeader, loaded from an embedded JPEG.
        /// </summary>
        public ImageSource ComingSoonHeader
        {
            get
            {
                return this.imgs_ComingSoonHeader;
            }
            set
            {
                this.imgs_ComingSoonHeader = value;
            }
        }


        private ImageSource imgs_EventStatus_green = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EventStatus_green.png");

        /// <summary>
        /// The four event status images, green, orange, red and none, are independent fields, each
        /// replaceable through its own property.
        /// </summary>
        public ImageSource EventStatus_green
        {
            get
            {
                return this.imgs_EventStatus_green;
            }
            set
            {
                this.imgs_EventStatus_green = value;
            }
        }


        private ImageSource imgs_EventStatus_orange = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EventStatus_orange.png");

        public ImageSource EventStatus_orange
        {
            get
            {
                return this.imgs_EventStatus_orange;
            }
            set
            {
                this.imgs_EventStatus_orange = value;
            }
        }


        private ImageSource imgs_EventStatus_red = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EventStatus_red.png");

        public ImageSource EventStatus_red
        {
            get
            {
                return this.imgs_EventStatus_red;
            }
            set
            {
                this.imgs_EventStatus_red = value;
            }
        }


        private ImageSource imgs_EventStatus_none = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EventStatus_none.png");

        public ImageSource EventStatus_none
        {
            get
            {
                return this.imgs_EventStatus_none;
            }
            set
            {
                this.imgs_EventStatus_none = value;
            }
        }


        private ImageSource imgLogin = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.loungers_login_logo_test.png");

        /// <summary>
        /// The property is named imgs_Login and is backed by the field imgLogin; the prefixes are
        /// swapped relative to the rest of the class.
        /// </summary>
        public ImageSource imgs_Login
        {
            get
            {
                return this.imgLogin;
            }
            set
            {
                this.imgLogin = value;
            }
        }


        private ImageSource _finishedDownloadIcon = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FinishedDownloadIcon.png");

        /// <summary>
        /// Backs FinishedDownloadIcon.
        /// </summary>
        public ImageSource FinishedDownloadIcon
        {
            get
            {
                return this._finishedDownloadIcon;
            }
            set
            {
                this._finishedDownloadIcon = value;
            }
        }


        /// <summary>
        /// The quiz image properties from here on use the underscore-prefixed fields declared at
        /// the top of the class.
        /// </summary>
        public ImageSource QuizBG
        {
            get
            {
                return this._QuizBG;
            }
            set
            {
                this._QuizBG = value;
            }
        }


        public ImageSource QuizQuestionBG
        {
            get
            {
                return this._QuizQuestionBG;
            }
            set
            {
                this._QuizQuestionBG = value;
            }
        }


        public ImageSource QuizEdit
        {
            get
            {
                return this._QuizEdit;
            }
            set
            {
                this._QuizEdit = value;
            }
        }


        public ImageSource QuizHelpIcon
        {
            get
            {
                return this._QuizHelpIcon;
            }
            set
            {
                this._QuizHelpIcon = value;
            }
        }


        public ImageSource QuizExitIcon
        {
            get
            {
                return this._QuizExitIcon;
            }
            set
            {
                this._QuizExitIcon = value;
            }
        }


        public ImageSource QuizManageTeam
        {
            get
            {
                return this._QuizManageTeam;
            }
            set
            {
                this._QuizManageTeam = value;
            }
        }

        public ImageSource QuizTeamPlaceholder
        {
            get
            {
                return this._QuizTeamPlaceholder;
            }
            set
            {
                this._QuizTeamPlaceholder = value;
            }
        }


        /// <summary>
        /// Returns _QuizPrimaryColor directly. QuizSecondaryColor reads this same field when its
        /// own value is null.
        /// </summary>
        public Color QuizPrimaryColor
        {
            get
            {
                return this._QuizPrimaryColor;
            }
            set
            {
                this._QuizPrimaryColor = value;
            }
        }

        /// <summary>
        /// Reads the nullable secondary colour and uses _QuizPrimaryColor when it is null. The
        /// setter wraps the assigned Color, so after any assignment the stored value is the one
        /// returned.
        /// </summary>
        public Color QuizSecondaryColor
        {
            get
            {
                return this._QuizSecondaryColor ?? this._QuizPrimaryColor;
            }
            set
            {
                this._QuizSecondaryColor = value;
            }
        }


        /// <summary>
        /// The primary quiz background colour, also used as the fallback for QuizSecondaryBGColor.
        /// </summary>
        public Color QuizPrimaryBGColor
        {
            get
            {
                return this._QuizPrimaryBGColor;
            }
            set
            {
                this._QuizPrimaryBGColor = value;
            }
        }

        /// <summary>
        /// Example: if _QuizSecondaryBGColor is null and the primary background is F2F2F2, this
        /// returns the F2F2F2 colour.
        /// </summary>
        public Color QuizSecondaryBGColor
        {
            get
            {
                return this._QuizSecondaryBGColor ?? this._QuizPrimaryBGColor;
            }
            set
            {
                this._QuizSecondaryBGColor = value;
            }
        }


        public Color QuizButtonBG
        {
            get
            {
                return this._QuizButtonBG;
            }
            set
            {
                this._QuizButtonBG = value;
            }
        }


        /// <summary>
        /// The quiz button text colour, kept independent of QuizPrimaryText.
        /// </summary>
        public Color QuizButtonText
        {
            get
            {
                return this._QuizButtonText;
            }
            set
            {
                this._QuizButtonText = value;
            }
        }


        /// <summary>
        /// Returned unchanged, so a value above 1 or below 0 reaches the reader as is.
        /// </summary>
        public double QuizOpacity
        {
            get
            {
                return this._QuizOpacity;
            }
            set
            {
                this._QuizOpacity = value;
            }
        }


        /// <summary>
        /// The quiz primary text colour starts as white.
        /// </summary>
        public Color QuizPrimaryText
        {
            get
            {
                return this._QuizPrimaryText;
            }
            set
            {
                this._QuizPrimaryText = value;
            }
        }


        private bool _enableMessageHistory = false;

        /// <summary>
        /// Backs EnableMessageHistory, which starts false.
        /// </summary>
        public bool EnableMessageHistory
        {
            get
            {
                return this._enableMessageHistory;
            }
            set
            {
                this._enableMessageHistory = value;
            }
        }


        /// <summary>
        /// Returns the same dictionary instance each time. Assigning replaces it, and null is
        /// stored as given.
        /// </summary>
        public Dictionary<string, string> PageTitles
        {
            get
            {
                return _pageTitles;
            }
            set
            {
                _pageTitles = value;
            }
        }


        /// <summary>
        /// StaffTitles follows the same rule: the same instance is returned, and assignment
        /// replaces it.
        /// </summary>
        public Dictionary<string, string> StaffTitles
        {
            get
            {
                return _staffTitles;
            }
            set
            {
                _staffTitles = value;
            }
        }


        public Dictionary<string, string> UserTitles
        {
            get
            {
                return _userTitles;
            }
            set
            {
                _userTitles = value;
            }
        }


        /// <summary>
        /// TranslateTerms starts empty, so any lookup against it misses until entries are added or
        /// a dictionary is assigned.
        /// </summary>
        public Dictionary<string, string> TranslateTerms
        {
            get
            {
                return _translateTerms;
            }
            set
            {
                _translateTerms = value;
            }
        }


        /// <summary>
        /// Backed by _eventsMapType, which starts as MapType.Satellite.
        /// </summary>
        public MapType EventsMapType
        {
            get
            {
                return _eventsMapType;
            }
            set
            {
                _eventsMapType = value;
            }
        }


        private bool _moveEventsPageSwitchBottom = false;
        /// <summary>
        /// Backs MoveEventsPageSwitchBottom, which starts false.
        /// </summary>
        public bool MoveEventsPageSwitchBottom
        {
            get
            {
                return this._moveEventsPageSwitchBottom;
            }
            set
            {
                this._moveEventsPageSwitchBottom = value;
            }
        }

        private bool _hideSocialDislike = false;
        /// <summary>
        /// Backs HideSocialDislike, which starts false. The dislike texts are configured
        /// separately.
        /// </summary>
        public bool HideSocialDislike
        {
            get
            {
                return this._hideSocialDislike;
            }
            set
            {
                this._hideSocialDislike = value;
            }
        }

        private bool _enableRecipientPositionTabUserProfile = false;
        /// <summary>
        /// Backs EnableRecipientPositionTabUserProfile, which starts false.
        /// </summary>
        public bool EnableRecipientPositionTabUserProfile
        {
            get
            {
                return this._enableRecipientPositionTabUserProfile;
            }
            set
            {
                this._enableRecipientPositionTabUserProfile = value;
            }
        }

        private EventMapPosition _eventMapPosition;

        /// <summary>
        /// Has no initializer, so EventsMapPosition reads default(EventMapPosition) until assigned.
        /// </summary>
        public EventMapPosition EventsMapPosition
        {
            get
            {
                return this._eventMapPosition;
            }
            set
            {
                this._eventMapPosition = value;
            }
        }

        public bool ShowLoginNameInFooter
        {
            get
            {
                return this.b_ShowLoginNameInFooter;
            }
            set
            {
                this.b_ShowLoginNameInFooter = value;
            }
        }


        private bool _ShowDownloadButton = false;
        /// <summary>
        /// Backs ShowDownloadButton, which starts false.
        /// </summary>
        public bool ShowDownloadButton
        {
            get
            {
                return this._ShowDownloadButton;
            }
            set
            {
                this._ShowDownloadButton = value;
            }
        }


        public bool HasEventImage
        {
            get
            {
                return _hasEventImage;
            }
            set
            {
                _hasEventImage = value;
            }
        }


        public ImageSource LoginLogoImageSource
        {
            get
            {
                return this._loginLogoImageSource;
            }
            set
            {
                this._loginLogoImageSource = value;
            }
        }


        public ImageSource SurveyBanner
        {
            get
            {
                return this._surveyBanner;
            }
            set
            {
                this._surveyBanner = value;
            }
        }

        /// <summary>
        /// Reads as white while the field is null, which is its starting state. After an assignment
        /// the stored colour is returned.
        /// </summary>
        public Color SurveyBannerPrimaryText
        {
            get
            {
                return this._surveyBannerPrimaryText ?? Color.White;
            }
            set
            {
                this._surveyBannerPrimaryText = value;
            }
        }

        /// <summary>
        /// Falls back to the inherited Primary colour, read on each get, so changing Primary
        /// changes this value until an override is stored.
        /// </summary>
        public Color SurveyBannerSecondaryText
        {
            get
            {
                return this._surveyBannerSecondaryText ?? this.Primary;
            }
            set
            {
                this._surveyBannerSecondaryText = value;
            }
        }


        public ImageSource LandingBackgroundImageSource
        {
            get
            {
                return this._landingBackgroundImageSource;
            }
            set
            {
                this._landingBackgroundImageSource = value;
            }
        }


        /// <summary>
        /// Backs HideFooterOnLoginPage.
        /// </summary>
        public bool HideFooterOnLoginPage
        {
            get
            {
                return this._hideFooterOnLoginPage;
            }
            set
            {
                this._hideFooterOnLoginPage = value;
            }
        }


        public Color ProgressBarCompleteColor
        {
            get
            {
                return this._progressBarCompleteColor;
            }
            set
            {
                this._progressBarCompleteColor = value;
            }
        }


        public Color ProgressBarNotCompleteColor
        {
            get
            {
                return this._progressBarNotCompleteColor;
            }
            set
            {
                this._progressBarNotCompleteColor = value;
            }
        }


        public Color LoginPageIndicatorColor
        {
            get
            {
                return this._loginPageIndicatorColor;
            }
            set
            {
                this._loginPageIndicatorColor = value;
            }
        }

        /// <summary>
        /// Returns the GridLength as stored. Assigning a Star or Absolute length changes how the
        /// menu header row sizes.
        /// </summary>
        public GridLength MenuHeaderRow
        {
            get
            {
                return this._menuHeaderRow;
            }
            set
            {
                this._menuHeaderRow = value;
            }
        }

        public int LogoutButtonRowHeight
        {
            get
            {
                return this._logoutButtonRowHeight;
            }
            set
            {
                this._logoutButtonRowHeight = value;
            }
        }

        public ImageSource MenuBackgroundImage
        {
            get
            {
                return this._menuBackgroundImage;
            }
            set
            {
                this._menuBackgroundImage = value;
            }
        }


        public int MenuGridHeight
        {
            get
            {
                return _menuGridHeight;
            }
            set
            {
                _menuGridHeight = value;
            }
        }


        public int MenuTextSize
        {
            get
            {
                return _menuTextSize;
            }
            set
            {
                _menuTextSize = value;
            }
        }

        /// <summary>
        /// An explicit null check and cast: while no colour is stored, it returns the inherited
        /// SubMenuBackBar; otherwise it returns the stored colour. The property name is spelled
        /// StatsHierachyTabBackground.
        /// </summary>
        public Color StatsHierachyTabBackground
        {
            get
            {
                if (_statsHierarchyTabBackground == null)
                    return this.SubMenuBackBar;
                else
                    return (Color)_statsHierarchyTabBackground;
            }
            set
            {
                _statsHierarchyTabBackground = value;
            }
        }


        /// <summary>
        /// Returns an ImageSource, not a Color, despite the property name.
        /// </summary>
        public ImageSource NewsNotificationBubbleColor
        {
            get
            {
                return this._newsNotificationBubbleColor;
            }
            set
            {
                this._newsNotificationBubbleColor = value;
            }
        }

        /// <summary>
        /// Auto-properties. ShowNewsPostersPositionAndSite starts false, and RollingNewsCutOffDays
        /// starts null, leaving no day count set until one is assigned.
        /// </summary>
        public bool ShowNewsPostersPositionAndSite { get; set; } = false;
        public int? RollingNewsCutOffDays { get; set; } = null;

        public string SocialLearningDislikeButtonText
        {
            get
            {
                return this._socialLearningDislikeButtonText;
            }
            set
            {
                this._socialLearningDislikeButtonText = value;
            }
        }


        public string SocialLearningDislikeActiveText
        {
            get
            {
                return this._socialLearningDislikeActiveText;
            }
            set
            {
                this._socialLearningDislikeActiveText = value;
            }
        }


        /// <summary>
        /// Backs UserProfileBackgroundImage.
        /// </summary>
        public ImageSource UserProfileBackgroundImage
        {
            get
            {
                return this._userProfileBackgroundImage;
            }
            set
            {
                this._userProfileBackgroundImage = value;
            }
        }


        public bool ShowStatsDocumentButton
        {
            get
            {
                return this._showStatsDocumentButton;
            }
            set
            {
                this._showStatsDocumentButton = value;
            }
        }


        public bool RequestEmails
        {
            get
            {
                return _requestEmails;
            }
            set
            {
                _requestEmails = value;
            }
        }


        /// <summary>
        /// Lazily filled from TextConfig.Defaults() on the first read and cached. Assigning null
        /// makes the next read rebuild the defaults. Assigning a dictionary replaces the cached one
        /// without adding any keys it lacks from the defaults.
        /// </summary>
        public Dictionary<string, string> TextConfig
        {
            get
            {
                if (this._textConfig == null)
                {
                    // Fully qualified so that it reaches the TextConfig type rather than this
                    // property, which has the same name.
                    this._textConfig = Bravatec.Xamarin.Shell.TextConfig.Defaults();
                }
                return this._textConfig;
            }
            set
            {
                this._textConfig = value;
            }
        }


        public bool ShowStarRatingOnSocialLearning
        {
            get
            {
                return this._showStarRatingOnSocialLearning;
            }
            set
            {
                this._showStarRatingOnSocialLearning = value;
            }
        }


        public bool ShowNewsCommentMore
        {
            get
            {
                return this._showNewsCommentMore;
            }
            set
            {
                this._showNewsCommentMore = value;
            }
        }


        /// <summary>
        /// Returns the stored choice, or ShowNavBarMenu while the nullable field is still null.
        /// </summary>
        public bool ShowNavigationForCoursePlayer
        {
            get
            {
                return this._showNavigationForCoursePlayer ?? this.ShowNavBarMenu;
            }
            set
            {
                this._showNavigationForCoursePlayer = value;
            }
        }


        public bool ClearNotificationBubblesOnLaunch
        {
            get
            {
                return _clearNotificationBubblesOnLaunch;
            }
            set
            {
                _clearNotificationBubblesOnLaunch = value;
            }
        }


        public bool OpenUserProfileOnSocialLearningReactions
        {
            get
            {
                return _openUserProfileOnSocialLearningReactions;
            }
            set
            {
                _openUserProfileOnSocialLearningReactions = value;
            }
        }

        /// <summary>
        /// Each landing page item pairs an image with a nested key and value of strings. The list
        /// starts empty.
        /// </summary>
        public List<KeyValuePair<ImageSource, KeyValuePair<string, string>>> kvp_LandingPageItems
        {
            get
            {
                return _kvp_LandingPageItems;
            }
            set
            {
                _kvp_LandingPageItems = value;
            }
        }


        /// <summary>
        /// Backed by _LandingLogoHeight.
        /// </summary>
        public int LandingLogoHeight
        {
            get
            {
                return _LandingLogoHeight;
            }
            set
            {
                _LandingLogoHeight = value;
            }
        }


        public Thickness LandingLoginButtonMargin
        {
            get
            {
                return this._LandingLoginButtonMargin;
            }
            set
            {
                this._LandingLoginButtonMargin = value;
            }
        }


        public ImageSource PathwayBackgroundImage
        {
            get
            {
                return this._PathwayBackgroundImage;
            }
            set
            {
                this._PathwayBackgroundImage = value;
            }
        }


        public ImageSource PathwayIcon
        {
            get
            {
                return this._PathwayIcon;
            }
            set
            {
                this._PathwayIcon = value;
            }
        }


        public ImageSource PathwayMenuIcon
        {
            get
            {
                return this._PathwayMenuIcon;
            }
            set
            {
                this._PathwayMenuIcon = value;
            }
        }


        /// <summary>
        /// Returned exactly as stored. No check limits it to the values listed beside its field.
        /// </summary>
        public string PathwayMenuDisplay
        {
            get
            {
                return _PathwayMenuDisplay;
            }
            set
            {
                _PathwayMenuDisplay = value;
            }
        }


        public Color PathwayBackgroundColor
        {
            get
            {
                return this._PathwayBackgroundColor;
            }
            set
            {
                this._PathwayBackgroundColor = value;
            }
        }

        /// <summary>
        /// When Unassigned Icon Type is Action Bar, this will set the icon that is
        /// used on the left end. 
        /// </summary>
        public ImageSource PathwayFolderIconBackground
        {
            // Has no initializer, so this returns null until an icon is assigned.
            get
            {
                return this._PathwayFolderIconBackground;
            }
            set
            {
                this._PathwayFolderIconBackground = value;
            }
        }

        /// <summary>
        /// When the Main Pathway has groups within them to show related 
        /// pathways together, this sets the Icon to the side of the name
        /// </summary>
        public ImageSource PathwayGroupTileIcon
        {
            // Also null by default, like the folder icon background.
            get
            {
                return this._PathwayGroupTileIcon;
            }
            set
            {
                this._PathwayGroupTileIcon = value;
            }
        }


        public Color PathwayBackNavColour
        {
            get
            {
                return this.c_PathwayBackNavColour;
            }
            set
            {
                this.c_PathwayBackNavColour = value;
            }
        }


        /// <summary>
        /// The main button border colour is independent of the border width and the width size
        /// below.
        /// </summary>
        public Color MainButtonBorderColor
        {
            get
            {
                return this._mainButtonBorderColor;
            }
            set
            {
                this._mainButtonBorderColor = value;
            }
        }


        public int MainButtonWidthSize
        {
            get
            {
                return this._mainButtonWidthSize;
            }
            set
            {
                this._mainButtonWidthSize = value;
            }
        }


        public int MainButtonBorderWidth
        {
            get
            {
                return this._mainButtonBorderWidth;
            }
            set
            {
                this._mainButtonBorderWidth = value;
            }
        }


        public int PathwayGroupTemplateHeight
        {
            get
            {
                return _PathwayGroupTemplateHeight;
            }
            set
            {
                _PathwayGroupTemplateHeight = value;
            }
        }


        public int PathwayFolderHeaderRow
        {
            get
            {
                return _PathwayFolderHeaderRow;
            }
            set
            {
                _PathwayFolderHeaderRow = value;
            }
        }


        public Color MainPathwayBGColor
        {
            // Written in compact single-line get and set form, with the same behaviour as the
            // expanded properties.
            get { return _mainPathwayBGColor; }
            set { _mainPathwayBGColor = value; }
        }


        public Color LogOutBackgroundColor
        {
            get { return _logOutBackgroundColor; }
            set { _logOutBackgroundColor = value; }
        }


        public Color UnassignedPathwayTextColor
        {
            get { return _unassignedPathwayTextColor; }
            set { _unassignedPathwayTextColor = value; }
        }


        /// <summary>
        /// Holds a Type. Reading it does not create anything; it starts as typeof(Options).
        /// </summary>
        public Type LoginPageType
        {
            get
            {
                return _LoginPageType;
            }
            set
            {
                _LoginPageType = value;
            }
        }

        private bool _BespokeCourseStatusIcons = false;
        /// <summary>
        /// Starts false. The four course status icon strings that follow are auto-properties with
        /// no initializer, so they are null until assigned.
        /// </summary>
        public bool BespokeCourseStatusIcons
        {
            get
            {
                return _BespokeCourseStatusIcons;
            }
            set
            {
                _BespokeCourseStatusIcons = value;
            }
        }

        /// <summary>
        /// Only used when BespokeCourseStatusIcons is true
        /// </summary>
        public string CourseStartIcon { get; set; }

        /// Only used when BespokeCourseStatusIcons is true
        public string CourseFailedIcon { get; set; }

        /// Only used when BespokeCourseStatusIcons is true
        public string CourseResumeIcon { get; set; }

        /// Only used when BespokeCourseStatusIcons is true
        public string CourseCompleteIcon { get; set; }

        /// <summary>
        /// Used for SiteFinder
        /// </summary>
        public Color SiteFinderSearch
        {
            // Backed by _SiteFinderSearch, set from an eight-digit hex string near the top of the
            // class.
            get
            {
                return this._SiteFinderSearch;
            }
            set
            {
                this._SiteFinderSearch = value;
            }
        }


        /// <summary>
        /// Declared with no access modifier, which makes it private in C#. MultiId starts at 0.
        /// </summary>
        int _MultiId = 0;
        public int MultiId
        {
            get { return this._MultiId; }
            set { this._MultiId = value; }
        }


        /// <summary>
        /// The section that has the Unqualified text, the rgb code
        /// is 21,41,53
        /// </summary>
        public Color PathwayCarouselBG
        {
            // Backed by _PathwayCarouselBG, set through Color.FromHex.
            get
            {
                return this._PathwayCarouselBG;
            }
            set
            {
                this._PathwayCarouselBG = value;
            }
        }


        /// <summary>
        /// An auto-property with no initializer, so it starts false.
        /// </summary>
        public bool ShowCongratsPathway { get; set; }


        public string LandingWebView
        {
            get
            {
                return this.s_LandingWebView;
            }
            set
            {
                this.s_LandingWebView = value;
            }
        }


        public ImageSource UnassignedPathwayBG
        {
            get
            {
                return this._unassignedPathwayBG;
            }
            set
            {
                this._unassignedPathwayBG = value;
            }
        }


        /// <summary>
        /// Returns the same dictionary of string keys to Types that the field holds. Additions
        /// through it persist on this instance.
        /// </summary>
        public Dictionary<string, Type> dic_SettingsFile
        {
            get
            {
                return this._dic_SettingsFile;
            }
            set
            {
                this._dic_SettingsFile = value;
            }
        }


        /// <summary>
        /// Returns s_CareerPathwayWelcome.
        /// </summary>
        public string CareerPathwayWelcome
        {
            get
            {
                return this.s_CareerPathwayWelcome;
            }
            set
            {
                this.s_CareerPathwayWelcome = value;
            }
        }


        public string CareerPathwaySubHeader
        {
            get
            {
                return this.s_CareerPathwaySubHeader;
            }
            set
            {
                this.s_CareerPathwaySubHeader = value;
            }
        }


        public ImageSource PathwayBackArrow
        {
            get
            {
                return this.imgs_PathwayBackArrow;
            }
            set
            {
                this.imgs_PathwayBackArrow = value;
            }
        }


        private bool b_PathwayGroupMenuTileShadow = false;
        /// <summary>
        /// Backs PathwayGroupMenuTileShadow, which starts false.
        /// </summary>
        public bool PathwayGroupMenuTileShadow
        {
            get
            {
                return this.b_PathwayGroupMenuTileShadow;
            }
            set
            {
                this.b_PathwayGroupMenuTileShadow = value;
            }
        }


        /// <summary>
        /// Backs RegularGenericConfig, which starts true.
        /// </summary>
        public bool RegularGenericConfig
        {
            get
            {
                return this._regularGenericConfig;
            }
            set
            {
                this._regularGenericConfig = value;
            }
        }


        /// <summary>
        /// Used on the Landing Page (The Menu to the App) Used in Landing Page V2
        /// </summary>
        public Color MenuGridBG
        {
            // Returns the stored grid colour, or the inherited MenuButtonBackground when the
            // nullable field is null.
            get
            {
                return _menuGridBG ?? this.MenuButtonBackground;
            }
            set
            {
                this._menuGridBG = value;
            }
        }


        /// <summary>
        /// Used on the Landing Page (The Menu to the App) Used in Landing Page V2
        /// </summary>
        public Color MenuTilesTitleColour
        {
            // Falls back to LandingPageLoginTextColor in this class, read at the time of the get,
            // when no tile title colour is stored.
            get
            {
                return _menuTilesTitleColour ?? LandingPageLoginTextColor;
            }
            set
            {
                this._menuTilesTitleColour = value;
            }
        }


        /// <summary>
        /// Used on the Landing Page (The Menu to the App) Used in Landing Page V2
        /// </summary>
        public Color MenuTilesDescColour
        {
            // The tile description colour has no fallback and starts as gray.
            get
            {
                return this._menuTilesDescColour;
            }
            set
            {
                this._menuTilesDescColour = value;
            }
        }


        /// <summary>
        /// Used on the Landing Page (The Menu to the App) Used in Landing Page V2
        /// </summary>
        public Color MenuFooterColour
        {
            get
            {
                return this._menuFooterColour;
            }
            set
            {
                this._menuFooterColour = value;
            }
        }


        /// <summary>
        /// Used on the Landing Page (The Menu to the App) Used in Landing Page V2
        /// </summary>
        public Color FooterUnselectedColour
        {
            get
            {
                return this._footerUnselectedColour;
            }
            set
            {
                this._footerUnselectedColour = value;
            }
        }


        /// <summary>
        /// Used on the Landing Page (The Menu to the App) Used in Landing Page V2
        /// </summary>
        public double FooterTextFontSize
        {
            // Returns the double font size as stored.
            get
            {
                return this._footerTextFontSize;
            }
            set
            {
                this._footerTextFontSize = value;
            }
        }


        /// <summary>
        /// If this is not set, it will default to White
        /// </summary>
        public Color VideosSelectedTabBackground
        {
            // A null-coalescing read: once a colour is assigned, the stored value replaces the
            // default.
            get
            {
                return this._videosSelectedTabBackground ?? Color.White;
            }
            set
            {
                this._videosSelectedTabBackground = value;
            }
        }


        /// <summary>
        /// If this is not set, it will default to White
        /// </summary>
        public Color VideosTabBackground
        {
            get
            {
                return this._videosTabBackground ?? Color.White;
            }
            set
            {
                this._videosTabBackground = value;
            }
        }


        /// <summary>
        /// If this is not set, it will default to Primary
        /// </summary>
        public Color VideosPrimary
        {
            // Uses this.Primary, so a subclass override of Primary, if that member is virtual, is
            // respected here.
            get
            {
                return this._videosPrimary ?? this.Primary;
            }
            set
            {
                this._videosPrimary = value;
            }
        }


        /// <summary>
        /// If this is not set, it will default to Secondary
        /// </summary>
        public Color VideosTabText
        {
            get
            {
                // Falls back to the inherited Secondary, read on each get.
                return this._videosTabText ?? this.Secondary;
            }
            set
            {
                this._videosTabText = value;
            }
        }


        public Color VideosPageBackground
        {
            get
            {
                // base.PageBackground calls the base class member directly. If PageBackground is
                // virtual and a subclass overrides it, that override is not consulted here.
                return _videosPageBackground ?? base.PageBackground;
            }
            set
            {
                _videosPageBackground = value;
            }
        }


        public Color VideosSearchBackground
        {
            get
            {
                // Falls back to base.SearchBackground, read directly from the base class as in
                // VideosPageBackground.
                return _videosSearchBackground ?? base.SearchBackground;
            }
            set
            {
                _videosSearchBackground = value;
            }
        }


        public Color VideosSearchPlaceholderTextColour
        {
            get
            {
                // Falls back to base.PlaceholderTextColour when no placeholder colour is stored.
                return _videosSearchPlaceholderTextColour ?? base.PlaceholderTextColour;
            }
            set
            {
                _videosSearchPlaceholderTextColour = value;
            }
        }


        public Color VideosEntryBackground
        {
            get
            {
                // The entry background falls back to base.SearchBar, not to SearchBackground.
                return _videosEntryBackground ?? base.SearchBar;
            }
            set
            {
                _videosEntryBackground = value;
            }
        }


        public Color VideosSearchTextColour
        {
            get
            {
                // The search text colour falls back to base.DarkText.
                return _videosSearchTextColour ?? base.DarkText;
            }
            set
            {
                _videosSearchTextColour = value;
            }
        }



        /// <summary>
        /// Used on the Landing Page if you would like use the V2
        /// </summary>
        public bool LandingV2Header
        {
            // Backs LandingV2Header, which starts false.
            get
            {
                return this._landingV2Header;
            }
            set
            {
                this._landingV2Header = value;
            }
        }


        /// <summary>
        /// Used on the Landing Page if you would like use the V2
        /// </summary>
        public ImageSource LandingV2HeaderSource
        {
            // Backs LandingV2HeaderSource, stored in img_LandingV2HeaderSource.
            get
            {
                return this.img_LandingV2HeaderSource;
            }
            set
            {
                this.img_LandingV2HeaderSource = value;
            }
        }


        /// <summary>
        /// Used on the Landing Page if you would like use the V2
        /// </summary>
        public Color LandingV2HeaderColor
        {
            get
            {
                return this._landingV2HeaderColor;
            }
            set
            {
                this._landingV2HeaderColor = value;
            }
        }


        /// <summary>
        /// Backs VideoAdminUploader, which starts false.
        /// </summary>
        public bool VideoAdminUploader
        {
            get
            {
                return _videoAdminUploader;
            }
            set
            {
                _videoAdminUploader = value;
            }
        }

        /// <summary>
        /// Used in Stats Card, if this is not set, it will default to ButtonBackground
        /// </summary>
        public Color StatsIndividualViewProfileBtn
        {
            // Reads base.ButtonBackground directly, so a subclass override of ButtonBackground is
            // not consulted.
            get
            {
                return _statsIndividualViewProfileBtn ?? base.ButtonBackground;
            }
            set
            {
                _statsIndividualViewProfileBtn = value;
            }
        }


        public Color BookshelfSearchBackground
        {
            get
            {
                // The bookshelf search colours use the same base-class fallbacks as the video
                // search colours, but in separate fields, so each page can be themed
                // independently.
                return _bookshelfSearchBackground ?? base.SearchBackground;
            }
            set
            {
                _bookshelfSearchBackground = value;
            }
        }


        public Color BookshelfSearchPlaceholderTextColour
        {
            get
            {
                return _bookshelfSearchPlaceholderTextColour ?? base.PlaceholderTextColour;
            }
            set
            {
                _bookshelfSearchPlaceholderTextColour = value;
            }
        }


        public Color BookshelfEntryBackground
        {
            get
            {
                // Falls back to base.SearchBar, matching VideosEntryBackground.
                return _bookshelfEntryBackground ?? base.SearchBar;
            }
            set
            {
                _bookshelfEntryBackground = value;
            }
        }


        public Color BookshelfSearchTextColour
        {
            get
            {
                // Falls back to base.DarkText.
                return _bookshelfSearchTextColour ?? base.DarkText;
            }
            set
            {
                _bookshelfSearchTextColour = value;
            }
        }


        public ImageSource PathwayCompleteImage
        {
            get
            {
                return this._pathwayCompleteImage;
            }
            set
            {
                this._pathwayCompleteImage = value;
            }
        }


        /// <summary>
        /// Backs ShowUnTabbedCarousel, which starts false.
        /// </summary>
        public bool ShowUnTabbedCarousel
        {
            get
            {
                return this._showUnTabbedCarousel;
            }
            set
            {
                this._showUnTabbedCarousel = value;
            }
        }


        public Color UnTabbedCarouselBGColor
        {
            get
            {
                return this._unTabbedCarouselBGColor;
            }
            set
            {
                this._unTabbedCarouselBGColor = value;
            }
        }


        public Color UnTabbedCarouselTextColor
        {
            get
            {
                return this._unTabbedCarouselTextColor;
            }
            set
            {
                this._unTabbedCarouselTextColor = value;
            }
        }


        public Color UnTabbedCarouselSelectedTextColor
        {
            get
            {
                // Returns the stored selected text colour, or base.NavBarBackground while the
                // field is null.
                return this._unTabbedCarouselSelectedTextColor ?? base.NavBarBackground;
            }
            set
            {
                this._unTabbedCarouselSelectedTextColor = value;
            }
        }


        public int EventTrainerPastDays
        {
            // Returns eventTrainerPastDays, which starts at 7.
            get { return eventTrainerPastDays; }
            set { eventTrainerPastDays = value; }
        }


        public int EventTrainerFutureDays
        {
            // Returns eventTrainerFutureDays, which also starts at 7. It is independent of the
            // past-days value.
            get { return eventTrainerFutureDays; }
            set { eventTrainerFutureDays = value; }
        }


        /// <summary>
        /// On IOS there is no style sheets, this is a way of overidding the Navigation Style
        /// </summary>
        public string PointsPageFontFamily
        {
            // Returned unchanged.
            get
            {
                return _pointsPageFontFamily;
            }
            set
            {
                _pointsPageFontFamily = value;
            }
        }

        /// <summary>
        /// For certain UI Elements in the Points Page, We need to specify a color
        /// </summary>
        public Color AlternativeColorTextDarkBG
        {
            // Backed by _alternativeColorTextDarkBG. It is not linked to
            // AlternativeTextOnDarkBackground.
            get
            {
                return _alternativeColorTextDarkBG;
            }
            set
            {
                _alternativeColorTextDarkBG = value;
            }
        }


        /// <summary>
        /// Backs RecipientMyStaffLabel, which defaults to a short label.
        /// </summary>
        public string RecipientMyStaffLabel
        {
            get
            {
                return _recipientMyStaffLabel;
            }
            set
            {
                _recipientMyStaffLabel = value;
            }
        }


        /// <summary>
        /// Backs RecipientMyStaffDescription.
        /// </summary>
        public string RecipientMyStaffDescription
        {
            get
            {
                return _recipientMyStaffDescription;
            }
            set
            {
                _recipientMyStaffDescription = value;
            }
        }


        public Color CoffeeChatLightText
        {
            get
            {
                return _coffeeChatLightText;
            }
            set
            {
                _coffeeChatLightText = value;
            }
        }


        public Color CoffeeChatDarkText
        {
            get
            {
                return _coffeeChatDarkText;
            }
            set
            {
                _coffeeChatDarkText = value;
            }
        }


        /// <summary>
        /// The coffee chat button colour is set from hex, independent of PrimaryAppColour.
        /// </summary>
        public Color CoffeeChatButtonColour
        {
            get
            {
                return _coffeeChatButtonColour;
            }
            set
            {
                _coffeeChatButtonColour = value;
            }
        }


        /// <summary>
        /// Backs LandingPageRegister, which starts false.
        /// </summary>
        public bool LandingPageRegister
        {
            get { return this._landingPageRegister; }
            set { this._landingPageRegister = value; }
        }

        /// <summary>
        /// Returns the stored handler, which is null until one is assigned.
        /// </summary>
        public EventHandler RegisterClick
        {
            get { return this._registerClick; }
            set { this._registerClick = value; }
        }


        /// <summary>
        /// Backs BookshelfGridDesign, which starts false.
        /// </summary>
        public bool BookshelfGridDesign
        {
            get { return this._bookshelfGridDesign; }
            set { this._bookshelfGridDesign = value; }
        }


        /// <summary>
        /// Declared above its backing field. This is valid C#, since member order within a class
        /// has no effect.
        /// </summary>
        public bool ShowSplashSurveyImages
        {
            get { return this._showSplashSurveyImages; }
            set { this._showSplashSurveyImages = value; }
        }

        private bool _showSplashSurveyImages = false;

        //Menu

        public FFSvgImageSource MenuTilesSvgCourses
        {
            // The MenuTilesSvg properties read the imgs_MenuTilesSvg fields declared near the top.
            // Assigning one replaces only that tile's source.
            get
            {
                return this.imgs_MenuTilesSvgCourses;
            }
            set
            {
                this.imgs_MenuTilesSvgCourses = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgMessages
        {
            get
            {
                return this.imgs_MenuTilesSvgMessages;
            }
            set
            {
                this.imgs_MenuTilesSvgMessages = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgStats
        {
            get
            {
                return this.imgs_MenuTilesSvgStats;
            }
            set
            {
                this.imgs_MenuTilesSvgStats = value;
            }
        }


        /// <summary>
        /// MenuTilesSvgSites has its own field, separate from MenuTilesSvgStats, even though both
        /// start from the same resource.
        /// </summary>
        public FFSvgImageSource MenuTilesSvgSites
        {
            get
            {
                return this.imgs_MenuTilesSvgSites;
            }
            set
            {
                this.imgs_MenuTilesSvgSites = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgBookshelf
        {
            get
            {
                return this.imgs_MenuTilesSvgBookshelf;
            }
            set
            {
                this.imgs_MenuTilesSvgBookshelf = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgNews
        {
            get
            {
                return this.imgs_MenuTilesSvgNews;
            }
            set
            {
                this.imgs_MenuTilesSvgNews = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgTraining
        {
            get
            {
                return this.imgs_MenuTilesSvgTraining;
            }
            set
            {
                this.imgs_MenuTilesSvgTraining = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgVideos
        {
            get
            {
                return this.imgs_MenuTilesSvgVideos;
            }
            set
            {
                this.imgs_MenuTilesSvgVideos = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgSocial
        {
            get
            {
                return this.imgs_MenuTilesSvgSocial;
            }
            set
            {
                this.imgs_MenuTilesSvgSocial = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgCerts
        {
            get
            {
                return this.imgs_MenuTilesSvgCerts;
            }
            set
            {
                this.imgs_MenuTilesSvgCerts = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgIncidents
        {
            get
            {
                return this.imgs_MenuTilesSvgIncidents;
            }
            set
            {
                this.imgs_MenuTilesSvgIncidents = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgEvents
        {
            get
            {
                return this.imgs_MenuTilesSvgEvents;
            }
            set
            {
                this.imgs_MenuTilesSvgEvents = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgCoffeeChats
        {
            get
            {
                return this.imgs_MenuTilesSvgCoffeeChats;
            }
            set
            {
                this.imgs_MenuTilesSvgCoffeeChats = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgAppraisals
        {
            get
            {
                return this.imgs_MenuTilesSvgAppraisals;
            }
            set
            {
                this.imgs_MenuTilesSvgAppraisals = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgAuthorisations
        {
            get
            {
                return this.imgs_MenuTilesSvgAuthorisations;
            }
            set
            {
                this.imgs_MenuTilesSvgAuthorisations = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgSurvey
        {
            get
            {
                return this.imgs_MenuTilesSvgSurvey;
            }
            set
            {
                this.imgs_MenuTilesSvgSurvey = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgQuiz
        {
            get
            {
                return this.imgs_MenuTilesSvgQuiz;
            }
            set
            {
                this.imgs_MenuTilesSvgQuiz = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgVacancy
        {
            get
            {
                return this.imgs_MenuTilesSvgVacancy;
            }
            set
            {
                this.imgs_MenuTilesSvgVacancy = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgApprenticeships
        {
            get
            {
                return this.imgs_MenuTilesSvgApprenticeships;
            }
            set
            {
                this.imgs_MenuTilesSvgApprenticeships = value;
            }
        }


        /// <summary>
        /// Backed by _MenuTilesSvgUserProfile, one of the underscore-prefixed tile fields.
        /// </summary>
        public FFSvgImageSource MenuTilesSvgUserProfile
        {
            get
            {
                return this._MenuTilesSvgUserProfile;
            }
            set
            {
                this._MenuTilesSvgUserProfile = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgAccounts
        {
            get
            {
                return this._MenuTilesSvgAccounts;
            }
            set
            {
                this._MenuTilesSvgAccounts = value;
            }
        }


        /// <summary>
        /// Backed by _MenuTilesSvgPathway; the property and field names differ.
        /// </summary>
        public FFSvgImageSource MenuTilesSvgCareerPathway
        {
            get
            {
                return this._MenuTilesSvgPathway;
            }
            set
            {
                this._MenuTilesSvgPathway = value;
            }
        }


        /// <summary>
        /// Backed by _MenuTilesSvgEventTrainer, separate from MenuTilesSvgEvents.
        /// </summary>
        public FFSvgImageSource MenuTilesSvgEventTrainer
        {
            get
            {
                return this._MenuTilesSvgEventTrainer;
            }
            set
            {
                this._MenuTilesSvgEventTrainer = value;
            }
        }


        public FFSvgImageSource MenuTilesSvgRota
        {
            get
            {
                return this._MenuTilesSvgRota;
            }
            set
            {
                this._MenuTilesSvgRota = value;
            }
        }

        /// <summary>
        /// Backs MenuSocialIconsDark, which starts false.
        /// </summary>
        public bool MenuSocialIconsDark
        {
            get
            {
                return this._menuSocialIconsDark;
            }
            set
            {
                this._menuSocialIconsDark = value;
            }
        }


        /// <summary>
        /// Returns _behindTileBackground, which starts transparent.
        /// </summary>
        public Color BehindTileBackground
        {
            get
            {
                return this._behindTileBackground;
            }
            set
            {
                this._behindTileBackground = value;
            }
        }

        /// <summary>
        /// Backs BigTitleNoDesc, which starts false.
        /// </summary>
        public bool BigTitleNoDesc
        {
            get
            {
                return this._bigTitleNoDesc;
            }
            set
            {
                this._bigTitleNoDesc = value;
            }
        }

        /// <summary>
        /// Backs IsUpper, which starts false.
        /// </summary>
        public bool IsUpper
        {
            get
            {
                return this._isUpper;
            }
            set
            {
                this._isUpper = value;
            }
        }
        /// <summary>
        /// Starts empty and is returned by reference, like PageTitles.
        /// </summary>
        public Dictionary<string, string> StatsTitles
        {
            get
            {
                return this._statsTitles;
            }
            set
            {
                this._statsTitles = value;
            }
        }

        /// <summary>
        /// Backs IndFillIOS, which starts true.
        /// </summary>
        public bool IndFillIOS
        {
            get
            {
                return this._indFillIOS;
            }
            set
            {
                this._indFillIOS = value;
            }
        }
    }
}
