/*
 * Holds app configuration. Static members choose the web service endpoint and hold API credentials
 * shared across the process. Instance members carry theme colours, fonts, text sizes, labels and
 * menu settings, mostly as get/set wrappers around fields with defaults. Several defaults are
 * picked from Device.RuntimePlatform when an instance is built. A few getters derive values:
 * WebserviceUrl picks between the live and custom endpoints, VersionLabelText prefers the version
 * the device reports, and some colour and size properties fall back to other properties until they
 * are set explicitly.
 */
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using PCLStorage;

namespace Bravatec.Xamarin.Forms
{
    public class Options
    {
        /// <summary>
        /// The endpoint WebserviceUrl returns unless a custom one is both present and forced.
        /// </summary>
        const string _liveWebserivceUrl = "https://services.example/MobileDataAccess/Service1.svc/";
        /// <summary>
        /// Reached only through UseTestWebservice, which copies it into _customWebserivceUrl; even
        /// then WebserviceUrl returns it only when ForceCustomWebserviceInProduction is true.
        /// </summary>
        const string _testWebserivceUrl = "https://servicesdev.example/MobileDataAccess/Service1.svc/";

        /// <summary>
        /// The getter returns the custom value only when ForceCustomWebserviceInProduction is true
        /// and a custom value exists, and otherwise returns the live constant. The setter only
        /// stores the custom value, so assigning a URL alone does not change what the getter
        /// returns. Example: set it to X with the flag false and reads still give the live
        /// endpoint; set the flag true and reads give X; assign null and reads fall back to live
        /// even with the flag on.
        /// </summary>
        public static string WebserviceUrl
        {
            get
            {
                if (ForceCustomWebserviceInProduction && _customWebserivceUrl != null)
                    return _customWebserivceUrl;
                else
                    return _liveWebserivceUrl;
            }
            set
            {
                _customWebserivceUrl = value;
            }
        }
        /// <summary>
        /// Shared by the WebserviceUrl setter and by UseTestWebservice, so each overwrites the
        /// other's choice.
        /// </summary>
        static string _customWebserivceUrl = null;

        /// <summary>
        /// Apart from direct assignment, only the ForceCustomWebserviceInProduction setter changes
        /// this.
        /// </summary>
        public static bool DebugWebserviceCalls { get; set; } = false;

        static bool _forceCustomWebserviceInProduction = false;
        /// <summary>
        /// Only a change from false to true also sets DebugWebserviceCalls to true. Setting true
        /// again, or setting false, leaves DebugWebserviceCalls as it is, so debugging stays on
        /// after the force flag is cleared.
        /// </summary>
        public static bool ForceCustomWebserviceInProduction { get { return _forceCustomWebserviceInProduction; } set { if (value && !_forceCustomWebserviceInProduction) DebugWebserviceCalls = value; _forceCustomWebserviceInProduction = value; } }

        /// <summary>
        /// Reads true only while the custom endpoint equals the test constant, compared by string
        /// value. Setting true replaces any custom URL with the test one. Setting false clears the
        /// custom URL to null, even one set through WebserviceUrl. In both cases WebserviceUrl uses
        /// the result only when ForceCustomWebserviceInProduction is true.
        /// </summary>
        public static bool UseTestWebservice { get { return _customWebserivceUrl == _testWebserivceUrl; } set { _customWebserivceUrl = value ? _testWebserivceUrl : null; } }

        /// <summary>
        /// A static base address, settable at runtime, kept apart from WebserviceUrl and untouched
        /// by the force and test flags.
        /// </summary>
        public static System.Uri BravatecApiBaseUrl { get; set; } = new Uri("https://api.example");

        /// <summary>
        /// Static and null until assigned, so every Options instance sees the same key and secret.
        /// </summary>
        public static string ApplicationKey { get; set; }
        public static string ApplicationSecret { get; set; }

        /// <summary>
        /// Members from here on belong to each Options object, unlike the static endpoint and
        /// credential settings above.
        /// </summary>
        int i_ApplicationId = 10;

        public int ApplicationId
        {
            get { return i_ApplicationId; }
            set { i_ApplicationId = value; }
        }

        int i_LandingResourceCategoryId = 0;

        public int LandingResourceCategoryId
        {
            get { return i_LandingResourceCategoryId; }
            set { i_LandingResourceCategoryId = value; }
        }




        /// <summary>
        /// Null unless assigned; nothing here supplies a default.
        /// </summary>
        public Uri iCloudUrl { get; set; }


        /// <summary>
        /// Prepended to whatever VersionLabelText resolves to; it is empty by default, so the label
        /// has no prefix.
        /// </summary>
        string _versionLabelTextPrefix = "";
        public string VersionLabelTextPrefix
        {
            get
            {
                return _versionLabelTextPrefix;
            }
            set
            {
                _versionLabelTextPrefix = value;
            }
        }

        /// <summary>
        /// When true, VersionLabelText prefers the version reported by the device plugin over the
        /// stored text.
        /// </summary>
        bool _useAppVersionForLabel = true;
        public bool UseAppVersionForLabel
        {
            get
            {
                return _useAppVersionForLabel;
            }
            set
            {
                _useAppVersionForLabel = value;
            }
        }

        /// <summary>
        /// Fallback text, used directly when UseAppVersionForLabel is false or when the plugin
        /// yields no version.
        /// </summary>
        string s_VersionLabelText = "Version 0.01-DEV";
        /// <summary>
        /// The getter starts from the stored text and, if UseAppVersionForLabel is set, asks the
        /// plugin for AppVersion. The setter writes only the fallback, so with the flag on, an
        /// assigned value appears only when the plugin gives nothing.
        /// </summary>
        public string VersionLabelText
        {
            get
            {
                var value = s_VersionLabelText;

                if (UseAppVersionForLabel)
                {
                    // Any exception from the plugin is swallowed. The assignment then never
                    // completes, so value keeps the stored text.
                    try
                    {
                        // The null-conditional gives null when no current device info exists, and
                        // the null check below turns that back into the stored text.
                        value = Plugin.DeviceInfo.CrossDeviceInfo.Current?.AppVersion;
                    }
                    catch
                    {

                    }

                }

                // Also covers a plugin that returns a null version.
                if (value == null)
                {
                    value = s_VersionLabelText;
                }


                // Example: with the flag off and the prefix set to "App ", the default text gives
                // "App Version 0.01-DEV".
                return VersionLabelTextPrefix + value;
            }
            set
            {
                s_VersionLabelText = value;
            }
        }

        /// <summary>
        /// Empty rather than null by default, so readers get a non-null value until null is
        /// assigned.
        /// </summary>
        string s_BackgroundImage = "";
        public string BackgroundImage
        {
            get
            {
                return s_BackgroundImage;
            }
            set
            {
                s_BackgroundImage = value;
            }
        }

        /// <summary>
        /// The default image address, replaceable per instance; the next two properties hold
        /// integer size defaults with no validation.
        /// </summary>
        string img_CDNMenuContainerHeaderImage = "https://cdn.example/genericforumicons/SlideMenu.png";
        public string CDNMenuContainerHeaderImage
        {
            get
            {
                return img_CDNMenuContainerHeaderImage;
            }
            set
            {
                img_CDNMenuContainerHeaderImage = value;
            }
        }

        int i_CDNMenuImageHeight = 30;
        public int CDNMenuImageHeight
        {
            get
            {
                return i_CDNMenuImageHeight;
            }
            set
            {
                i_CDNMenuImageHeight = value;
            }
        }


        int i_CDNMenuImageWidth = 119;
        public int CDNMenuImageWidth
        {
            get
            {
                return i_CDNMenuImageWidth;
            }
            set
            {
                i_CDNMenuImageWidth = value;
            }
        }


        /// <summary>
        /// Chosen once per instance from Device.RuntimePlatform. iOS gets the font's plain name;
        /// every other platform gets the asset file name followed by '#' and the family name.
        /// </summary>
        string s_TextFamily = Device.RuntimePlatform == "iOS" ? "ProximaNova-Regular" : "ProximaNova-Regular.otf#Proxima Nova Rg";
        public string TextFamily
        {
            get
            {
                return s_TextFamily;
            }
            set
            {
                s_TextFamily = value;
            }
        }
        /// <summary>
        /// The same per-platform split as TextFamily, for the bold face.
        /// </summary>
        string s_TextFamilyBold = Device.RuntimePlatform == "iOS" ? "ProximaNova-Bold" : "ProximaNova-Bold.otf#Proxima Nova Rg";
        public string TextFamilyBold
        {
            get
            {
                return s_TextFamilyBold;
            }
            set
            {
                s_TextFamilyBold = value;
            }
        }
        /// <summary>
        /// The same per-platform split for the light face; its family name after '#' differs from
        /// the regular and bold ones.
        /// </summary>
        string s_TextFamilyLight = Device.RuntimePlatform == "iOS" ? "ProximaNova-Light" : "ProximaNova-Light.otf#Proxima Nova Lt";
        public string TextFamilyLight
        {
            get
            {
                return s_TextFamilyLight;
            }
            set
            {
                s_TextFamilyLight = value;
            }
        }

        /// <summary>
        /// The text sizes are fixed when the instance is built: Android gets one or two units less
        /// than other platforms, for example 10 against 12 here.
        /// </summary>
        double d_SmallTextSize = Device.RuntimePlatform == "Android" ? 10 : 12;
        public double SmallTextSize
        {
            get { return d_SmallTextSize; }
            set { d_SmallTextSize = value; }
        }
        double d_PrimaryTextSize = Device.RuntimePlatform == "Android" ? 11 : 13;
        public double PrimaryTextSize
        {
            get { return d_PrimaryTextSize; }
            set { d_PrimaryTextSize = value; }
        }
        double d_SecondaryTextSize = Device.RuntimePlatform == "Android" ? 13 : 14;
        public double SecondaryTextSize
        {
            get { return d_SecondaryTextSize; }
            set { d_SecondaryTextSize = value; }
        }

        double d_LargeTextSize = Device.RuntimePlatform == "Android" ? 14 : 16;
        public double LargeTextSize
        {
            get { return d_LargeTextSize; }
            set { d_LargeTextSize = value; }
        }

        /// <summary>
        /// Navigation bar colours are stored values with no derived fallback.
        /// </summary>
        Color c_NavBarBackground = Color.White;
        public Color NavBarBackground
        {
            get { return c_NavBarBackground; }
            set { c_NavBarBackground = value; }
        }
        Color c_NavBarText = Color.FromHex("2B2B2B");
        public Color NavBarText
        {
            get { return c_NavBarText; }
            set { c_NavBarText = value; }
        }




        /// <summary>
        /// Primary and ButtonBackground start from the same hex value but are separate fields, so
        /// changing one leaves the other alone.
        /// </summary>
        Color c_Primary = Color.FromHex("#0EC4C7");
        public Color Primary
        {
            get { return c_Primary; }
            set { c_Primary = value; }
        }
        Color c_Secondary = Color.FromHex("#4D4D4D");
        public Color Secondary
        {
            get { return c_Secondary; }
            set { c_Secondary = value; }
        }
        Color c_TextOnPrimary = Color.White;
        public Color TextOnPrimary
        {
            get { return c_TextOnPrimary; }
            set { c_TextOnPrimary = value; }
        }


        Color c_PageBackground = Color.FromHex("F0F0F0");
        public Color PageBackground
        {
            get { return c_PageBackground; }
            set { c_PageBackground = value; }
        }


        Color c_StatsSummaryBackground = Color.FromHex("#152835");
        public Color StatsSummaryBackground
        {
            get { return c_StatsSummaryBackground; }
            set { c_StatsSummaryBackground = value; }
        }

        Color c_StatsSummaryText = Color.FromHex("#FFFFFF");
        public Color StatsSummaryText
        {
            get { return c_StatsSummaryText; }
            set { c_StatsSummaryText = value; }
        }


        string _socialmediaHeaderText = "Social";
        public string SocialMediaHeaderText
        {
            get
            {
                return _socialmediaHeaderText;
            }
            set
            {
                _socialmediaHeaderText = value;
            }
        }

        Color c_FooterBackground = Color.FromRgb(255, 255, 255);
        public Color FooterBackground
        {
            get { return c_FooterBackground; }
            set { c_FooterBackground = value; }
        }

        /// <summary>
        /// MainMenuBackground and LoginHeaderBackground share a starting RGB value but are stored
        /// separately.
        /// </summary>
        Color c_MainMenuBackground = Color.FromRgb(255, 160, 0);
        public Color MainMenuBackground
        {
            get { return c_MainMenuBackground; }
            set { c_MainMenuBackground = value; }
        }

        Color c_BehindMenuButtonBackground = Color.FromRgb(255, 255, 255);
        public Color BehindMenuButtonBackground
        {
            get { return c_BehindMenuButtonBackground; }
            set { c_BehindMenuButtonBackground = value; }
        }
        Color c_LoginPageBackground = Color.FromHex("1D2434");
        public Color LoginPageBackground
        {
            get { return c_LoginPageBackground; }
            set { c_LoginPageBackground = value; }
        }
        Color c_LoginPageBackgroundText = Color.White;
        public Color LoginPageBackgroundText
        {
            get { return c_LoginPageBackgroundText; }
            set { c_LoginPageBackgroundText = value; }
        }
        Color c_LoginEntryBackground = Color.FromRgb(255, 255, 255);
        public Color LoginEntryBackground
        {
            get { return c_LoginEntryBackground; }
            set { c_LoginEntryBackground = value; }
        }
        /// <summary>
        /// False by default; the frame border colour and corner radius below keep their own
        /// defaults whether or not it is set.
        /// </summary>
        public bool FrameLoginFields { get; set; }

        public Color LoginFrameBorderColor { get; set; } = Color.Gray;
        public int LoginFrameCornerRadius { get; set; } = 2;



        Color c_SearchBackground = Color.FromRgb(255, 255, 255);
        public Color SearchBackground
        {
            get { return c_SearchBackground; }
            set { c_SearchBackground = value; }
        }
        Color c_SearchBar = Color.White;
        public Color SearchBar
        {
            get { return c_SearchBar; }
            set { c_SearchBar = value; }
        }
        Color c_LightText = Color.FromRgb(255, 255, 255);
        public Color LightText
        {
            get { return c_LightText; }
            set { c_LightText = value; }
        }
        Color c_DarkText = Color.FromRgb(0, 0, 0);
        public Color DarkText
        {
            get { return c_DarkText; }
            set { c_DarkText = value; }
        }

        Color c_AboutUsText = Color.FromHex("4D4D4D");
        public Color AboutUsText
        {
            get { return c_AboutUsText; }
            set { c_AboutUsText = value; }
        }

        Color c_PlaceholderTextColour = Color.FromRgb(182, 182, 182);
        public Color PlaceholderTextColour
        {
            get { return c_PlaceholderTextColour; }
            set { c_PlaceholderTextColour = value; }
        }

        /// <summary>
        /// The contact details are plain strings returned as stored, with no format check.
        /// </summary>
        private string s_ContactNumber = "01000000000";
        public string ContactNumber
        {
            get { return s_ContactNumber; }
            set { s_ContactNumber = value; }
        }

        private string s_ContactEmail = "support@example.example";
        public string ContactEmail
        {
            get { return s_ContactEmail; }
            set { s_ContactEmail = value; }
        }

        Color c_HighlightBackground = Color.FromRgb(255, 218, 154);
        public Color HighlightBackground
        {
            get
            {
                return c_HighlightBackground;
            }
            set
            {
                c_HighlightBackground = value;
            }
        }

        /// <summary>
        /// MainButtonBackground falls back to this value while its own field is unset.
        /// </summary>
        Color c_ButtonBackground = Color.FromHex("#0EC4C7");
        public Color ButtonBackground
        {
            get
            {
                return c_ButtonBackground;
            }
            set
            {
                c_ButtonBackground = value;
            }
        }
        Color c_ButtonAlternativeBackground = Color.FromRgb(0, 173, 230);
        public Color ButtonAlternativeBackground
        {
            get
            {
                return c_ButtonAlternativeBackground;
            }
            set
            {
                c_ButtonAlternativeBackground = value;
            }
        }
        Color c_ButtonText = Color.FromRgb(255, 255, 255);
        public Color ButtonText
        {
            get
            {
                return c_ButtonText;
            }
            set
            {
                c_ButtonText = value;
            }
        }

        /// <summary>
        /// Null means unset; the getter then returns ButtonBackground.
        /// </summary>
        Color? c_MainButtonBackground;
        /// <summary>
        /// Until assigned, it reads ButtonBackground each time, so later changes to
        /// ButtonBackground show here too. The setter takes a non-nullable Color, so once set, this
        /// property cannot be returned to the fallback.
        /// </summary>
        public Color MainButtonBackground
        {
            get
            {
                return c_MainButtonBackground == null ? ButtonBackground : c_MainButtonBackground.Value;
            }
            set
            {
                c_MainButtonBackground = value;
            }
        }


        /// <summary>
        /// Separate from ButtonBackground, though it starts at the same value.
        /// </summary>
        Color c_SurveyButtonBackground = Color.FromHex("#0EC4C7");
        public Color SurveyButtonBackground
        {
            get
            {
                return c_SurveyButtonBackground;
            }
            set
            {
                c_SurveyButtonBackground = value;
            }
        }

        Color c_MainButtonText = Color.FromRgb(255, 255, 255);
        public Color MainButtonText
        {
            get
            {
                return c_MainButtonText;
            }
            set
            {
                c_MainButtonText = value;
            }
        }

        Color c_LightGrey = Color.FromRgb(210, 210, 210);
        public Color LightGrey
        {
            get
            {
                return c_LightGrey;
            }
            set
            {
                c_LightGrey = value;
            }
        }
        Color c_DarkGrey = Color.FromRgb(90, 90, 90);
        public Color DarkGrey
        {
            get
            {
                return c_DarkGrey;
            }
            set
            {
                c_DarkGrey = value;
            }
        }
        Color c_DarkerGrey = Color.FromRgb(102, 102, 102);
        public Color DarkerGrey
        {
            get
            {
                return c_DarkerGrey;
            }
            set
            {
                c_DarkerGrey = value;
            }
        }
        Color c_VideoTitleBackground = Color.FromRgb(115, 115, 115);
        public Color VideoTitleBackground
        {
            get
            {
                return c_VideoTitleBackground;
            }
            set
            {
                c_VideoTitleBackground = value;
            }
        }
        /// <summary>
        /// An integer stored as given, with no range check.
        /// </summary>
        int i_MainButtonBorders = 5;
        public int MainButtonBorders
        {
            get
            {
                return i_MainButtonBorders;
            }
            set
            {
                i_MainButtonBorders = value;
            }
        }


        Color c_MenuButtonBackground = Color.FromRgb(200, 200, 200);
        public Color MenuButtonBackground
        {
            get
            {
                return c_MenuButtonBackground;
            }
            set
            {
                c_MenuButtonBackground = value;
            }
        }
        Color c_MenuButtonText = Color.FromRgb(255, 255, 255);
        public Color MenuButtonText
        {
            get
            {
                return c_MenuButtonText;
            }
            set
            {
                c_MenuButtonText = value;
            }
        }

        Color c_iOSEditorBackground = Color.FromRgb(239, 239, 239);
        public Color iOSEditorBackground
        {
            get
            {
                return c_iOSEditorBackground;
            }
            set
            {
                c_iOSEditorBackground = value;
            }
        }

        Color c_SubMenuBackBar = Color.FromRgb(57, 145, 207);
        public Color SubMenuBackBar
        {
            get
            {
                return c_SubMenuBackBar;
            }
            set
            {
                c_SubMenuBackBar = value;
            }
        }
        Color c_LoginHeaderBackground = Color.FromRgb(255, 160, 0);
        public Color LoginHeaderBackground
        {
            get
            {
                return c_LoginHeaderBackground;
            }
            set
            {
                c_LoginHeaderBackground = value;
            }
        }

        /// <summary>
        /// Read-only; returns the framework's transparent colour on every read.
        /// </summary>
        public Color Transparent
        {
            get
            {
                return Color.Transparent;
            }

        }

        /// <summary>
        /// Read-only and rebuilt as opaque black on each read; unlike DarkText, it cannot be
        /// changed.
        /// </summary>
        public Color Black
        {
            get
            {
                return Color.FromRgb(0, 0, 0);
            }

        }


        /// <summary>
        /// Each Options instance gets its own MenuData; the setter can replace it with any value,
        /// including null.
        /// </summary>
        Bravatec.Xamarin.Forms.Menu.MenuData _menuData = new Bravatec.Xamarin.Forms.Menu.MenuData();
        public Bravatec.Xamarin.Forms.Menu.MenuData MenuData
        {
            get
            {
                return _menuData;
            }
            set
            {
                _menuData = value;
            }
        }

        bool _forcedPasswordReset = false;
        public bool ForcePasswordReset
        {
            get
            {
                return _forcedPasswordReset;
            }
            set
            {
                _forcedPasswordReset = value;
            }
        }

        /// <summary>
        /// Tile text defaults to italic.
        /// </summary>
        TextType _menuTileTextType = TextType.Italic;

        public TextType MenuTileTextType
        {
            get
            {
                return _menuTileTextType;
            }
            set
            {
                _menuTileTextType = value;
            }
        }

        /// <summary>
        /// Null until set; it stores a Type rather than a page instance.
        /// </summary>
        Type _initalPage = null;
        public Type InitalPage
        {
            get
            {
                return _initalPage;
            }
            set
            {
                _initalPage = value;
            }
        }

        /// <summary>
        /// Chosen per platform when the instance is built: white on iOS, and elsewhere the same hex
        /// value EditorBackgroundColor starts with.
        /// </summary>
        Color _inputBackgroundColor = Device.RuntimePlatform == "iOS" ? Color.White : Color.FromHex("F7F7F7");
        public Color InputBackgroundColor
        {
            get { return _inputBackgroundColor; }
            set { _inputBackgroundColor = value; }
        }

        Color _editorBackgroundColor = Color.FromHex("F7F7F7");
        public Color EditorBackgroundColor
        {
            get { return _editorBackgroundColor; }
            set { _editorBackgroundColor = value; }
        }

        /// <summary>
        /// Null means unset; the getter then falls back to DarkText.
        /// </summary>
        Color? _inputTextColor;
        /// <summary>
        /// Reads DarkText on every access until assigned, so changing DarkText also changes the
        /// input text colour.
        /// </summary>
        public Color InputTextColor
        {
            get { return _inputTextColor ?? DarkText; }
            set { _inputTextColor = value; }
        }

        /// <summary>
        /// Null means unset; the getter then derives the colour.
        /// </summary>
        Color? _inputPlaceholderColor;
        public Color InputPlaceholderColor
        {
            // The fallback chain is its own value, else InputTextColor with its alpha multiplied
            // by 0.5, where InputTextColor itself falls back to DarkText. Example: with nothing
            // set and DarkText opaque black, this returns black at alpha 0.5.
            get { return _inputPlaceholderColor ?? InputTextColor.MultiplyAlpha(0.5); }
            set { _inputPlaceholderColor = value; }
        }

        bool _forceInputOptions = false;
        public bool ForceInputOptions
        {
            get { return _forceInputOptions; }
            set { _forceInputOptions = value; }
        }

        Color _notificationTextColor = Color.FromHex("FFFFFF");

        public Color NotificationTextColor
        {
            get { return _notificationTextColor; }
            set { _notificationTextColor = value; }
        }

        /// <summary>
        /// The notification colours are stored values; the bubble's dimensions come from the size
        /// and radius properties below.
        /// </summary>
        Color _notificationBackgroundColor = Color.FromRgba(255, 0, 0, 0.7);
        public Color NotificationBackgroundColor
        {
            get { return _notificationBackgroundColor; }
            set { _notificationBackgroundColor = value; }
        }


        Color _notificationBorderColor = Color.Transparent;
        public Color NotificationBorderColor
        {
            get { return _notificationBorderColor; }
            set { _notificationBorderColor = value; }
        }


        /// <summary>
        /// Null means unset; the getter then derives the radius from NotificationSize.
        /// </summary>
        int? _notificationBorderRadius;
        public int NotificationBorderRadius
        {
            set { _notificationBorderRadius = value; }
            // Unless set, the radius is half of NotificationSize by integer division, read on each
            // call, so changing the size also changes the derived radius. Example: size 20 gives
            // 10, size 21 also gives 10, and size 0 gives 0.
            get { return _notificationBorderRadius ?? (NotificationSize == 0 ? 0 : NotificationSize / 2); }
        }

        /// <summary>
        /// Also drives NotificationBorderRadius while that is unset.
        /// </summary>
        int _notificationSize = 20;
        public int NotificationSize
        {
            get { return _notificationSize; }
            set { _notificationSize = value; }
        }

        int _notificationBorderWidth = 0;
        public int NotificationBorderWidth
        {
            get { return _notificationBorderWidth; }
            set { _notificationBorderWidth = value; }
        }
        int _notificationTextSize = 10;
        public int NotificationTextSize
        {
            get { return _notificationTextSize; }
            set { _notificationTextSize = value; }
        }

        double _notificationOpacity = 1;
        public double NotificationOpacity
        {
            get { return _notificationOpacity; }
            set { _notificationOpacity = value; }
        }

        int i_PathwayId = 0;

        public int PathwayId
        {
            get { return i_PathwayId; }
            set { i_PathwayId = value; }
        }






        /// <summary>
        /// An expression-bodied wrapper over the field below. It starts as an empty list rather
        /// than null, but the setter accepts any list, including null.
        /// </summary>
        public List<MenuTile> l_MenuTilesComingSoon { get => _l_MenuTilesComingSoon; set => _l_MenuTilesComingSoon = value; }

        List<MenuTile> _l_MenuTilesComingSoon = new List<MenuTile>();


         Color _LandingLoginDividerColour = Color.FromHex("E5E5E5");

        public Color LandingLoginDividerColour
        {
            get { return _LandingLoginDividerColour; }
            set { _LandingLoginDividerColour = value; }
        }

        bool _SampleAppView = false;

        public bool SampleAppView
        {
            get { return _SampleAppView; }
            set { _SampleAppView = value; }
        }

        Color _PathwayTextColour = Color.White;

        public Color PathwayTextColour
        {
            get { return _PathwayTextColour; }
            set { _PathwayTextColour = value; }
        }

        /// <summary>
        /// Unlike most colours here, it stays nullable and starts as null, so readers must handle
        /// the unset case.
        /// </summary>
        Color? _PathwayNavBarColor;
        public Color? PathwayNavBarColor
        {
            get { return _PathwayNavBarColor; }
            set { _PathwayNavBarColor = value; }
        }
        int _newsCommentsAndLikesRowSize = 12;

        public int NewsCommentsAndLikesRowSize
        {
            get { return _newsCommentsAndLikesRowSize; }
            set { _newsCommentsAndLikesRowSize = value; }
        }

        bool _checkForInternetOnCourses = false;

        public bool CheckForInternetOnCourses
        {
            get { return _checkForInternetOnCourses; }
            set { _checkForInternetOnCourses = value; }
        }

        /// <summary>
        /// The default event label text, replaceable per instance.
        /// </summary>
        string s_EventLabelText = "Event";

        public string EventLabelText
        {
            get { return s_EventLabelText; }
            set { s_EventLabelText = value; }
        }

        /// <summary>
        /// Null until assigned; no default is supplied.
        /// </summary>
        public string SsoClientGuid { get; set; }

        /// <summary>
        /// Two defaults for alternating rows, each exposed through its own property below.
        /// </summary>
        Color c_AlternatingRowBackground1 = Color.FromRgb(233, 233, 233);
        Color c_AlternatingRowBackground2 = Color.FromRgb(245, 245, 245);

        public Color AlternatingRowBackground1
        {
            get
            {
                return c_AlternatingRowBackground1;
            }
            set
            {
                c_AlternatingRowBackground1 = value;
            }
        }

        public Color AlternatingRowBackground2
        {
            get
            {
                return c_AlternatingRowBackground2;
            }
            set
            {
                c_AlternatingRowBackground2 = value;
            }
        }

        /// <summary>
        /// Starts transparent and is independent of NavBarBackground and the other header colours.
        /// </summary>
        Color sideMenuHeaderBackground = Color.Transparent;
        public Color SideMenuHeaderBackground
        {
            get
            {
                return sideMenuHeaderBackground;
            }
            set
            {
                sideMenuHeaderBackground = value;
            }
        }
    }
}
