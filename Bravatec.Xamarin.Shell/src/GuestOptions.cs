/*
 * Defines the option set for the guest build: an application id, a fixed version label, sample
 * view mode, text sizes and the navigation, menu and button colours. The parameterless constructor
 * passes null, which leaves LoginPageType at whatever Options sets. On Android, four text sizes
 * are lowered after the defaults are applied, while the menu text size stays at 11.
 */
using System;

namespace Bravatec.Xamarin.Shell
{
    public class GuestOptions : Options
    {
        public GuestOptions() : this(null)
        {
        }

        public GuestOptions(Type type)
        {
            ApplicationId = 71;
            VersionLabelText = "Guest Version";
            UseAppVersionForLabel = false;
            SampleAppView = true;

            // A login page type is applied only when a non-null one is given, so null keeps the
            // base setting.
            if (type != null)
            {
                LoginPageType = type;
            }

            SmallTextSize = 12;
            PrimaryTextSize = 13;
            SecondaryTextSize = 14;
            LargeTextSize = 16;
            MenuTextSize = 11;

            // Overrides the text sizes just set, so every value except MenuTextSize is one to two
            // points smaller on Android.
            if (global::Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                SmallTextSize = 10;
                PrimaryTextSize = 11;
                SecondaryTextSize = 13;
                LargeTextSize = 14;
            }                                    
            
            ShowNavBarMenu = true;
            ShowNavbarButtons = true;
            NavBarBackground = global::Xamarin.Forms.Color.FromHex("152935");
            NavBarText = global::Xamarin.Forms.Color.White;
            MainMenuBackground = global::Xamarin.Forms.Color.FromHex("152935");
            MenuHeaderLogo = global::Xamarin.Forms.ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.LoginLogoTransBG.png");
            MenuButtonText = global::Xamarin.Forms.Color.FromHex("000000");
            Primary = global::Xamarin.Forms.Color.FromHex("4dd7cd");
            ButtonBackground = global::Xamarin.Forms.Color.FromHex("4dd6cd");
            SubMenuBackBar = global::Xamarin.Forms.Color.FromHex("4dd6cd");
            MainButtonBackground = global::Xamarin.Forms.Color.FromHex("4dd6cd");
            FooterBackground = global::Xamarin.Forms.Color.FromHex("333333");
            PageBackground = global::Xamarin.Forms.Color.FromRgb(255, 255, 255);           
            // Clears both menu background images so no image is drawn behind the menu.
            MenuData.BackgroundImage = null;
            MenuBackgroundImage = null;
            TextFamily = "Verdana";
            LogOutBackgroundColor = global::Xamarin.Forms.Color.FromHex("4dd6cd");
        }        
    }
}
