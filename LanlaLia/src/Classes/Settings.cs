/*
 * Fills in this app's branding, colours, fonts, images, footer and menu configuration on top of
 * the shell Options, all in the constructor. The main menu data type comes from SelectMainMenu,
 * based on the page currently shown, and is created by reflection. If anything in that step
 * throws, it falls back to MainMenuV2. Some properties are assigned twice in the constructor, and
 * the later assignment is the one that stays.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Shell.Menu;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using System.Linq;

namespace LanlaLia.Classes
{
    public class Settings : Bravatec.Xamarin.Shell.Options
    {
        /// <summary>
        /// Returns our applications datamanger
        /// </summary>
        /// <value>returns our datamanager</value>
        private Bravatec.Xamarin.Shell.DataManager DataManagerShell => (Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
		/// <summary>
		/// Reports the page on top of the main page's navigation stack. It returns null when there
		/// is no main page or navigation, and the main page itself when the stack is empty.
		/// </summary>
		public Page CurrentPage
		{
			get
			{
                var mainPage = Xamarin.Forms.Application.Current.MainPage;

                if (mainPage == null || mainPage.Navigation == null)
                {
                    return null;
                }

                if (mainPage.Navigation.NavigationStack == null || mainPage.Navigation.NavigationStack.Count == 0)
                {
                    return mainPage;
                }

                // For a stack holding Login then Landing, this returns Landing.
                return mainPage.Navigation.NavigationStack.LastOrDefault();
			}
		}

        /// <summary>
        /// Constructor i.e plug and play options, such as organisation name, dashboard names etc
        /// </summary>
        public Settings()
        {
            // Application id and key
            ApplicationId = 0;
            ApplicationKey = "YOUR-APPLICATION-KEY";

			VersionLabelText = "Version 1.0.4";

            BrandingId = 484;
            BrandingName = "LanlaLia";

            MultiId = 109897;

            // Login Page
            LoginPageType = typeof(Settings);

            ShowLoginNameInFooter = true;

            LandingResourceCategoryId = 30229;

            MenuTilesDescColour = Color.White;
            MenuTilesTitleColour = Color.White;
            // The accent E28D81 is repeated for the grid, nav bar, buttons, primary colours and
            // quiz secondary, so changing it means editing each of these.
            MenuGridBG = Color.FromHex("E28D81");

            NavBarBackground = Color.FromHex("E28D81");
            NavBarText = Color.White;

            CampusAltPrimary = Color.FromHex("333155");
            CampusAltSecondary = Color.FromHex("ADACBB");

            ShowNavBarMenu = true;
            ShowNavbarButtons = true;

            ShowCampusTileGradient = false;

            // FromResource looks images up by embedded manifest resource name, so these strings
            // must match the resource path in the assembly.
            LoginLogoImageSource = ImageSource.FromResource("LanlaLia.Images.Revamp.main_logo.png");

            LandingHeaderBanner = ImageSource.FromResource("LanlaLia.Images.Revamp.signin.png");
            LandingHeaderLogo = SvgImageSource.FromResource(""); // This removes the logo
            
			ButtonBackground = Color.FromHex("E28D81");
			SurveyButtonBackground = Color.FromHex("E28D81");
			PrimaryAppColour = Color.FromHex("E28D81");
			Primary = Color.FromHex("E28D81");

            // The background colour e2cbb9 is shared by the login, main menu and app page
            // backgrounds.
            LoginPageBackground = Color.FromHex("e2cbb9");
			MainMenuBackground = Color.FromHex("e2cbb9");
			AppPageBackgroundColor = Color.FromHex("e2cbb9");

            CDNMenuContainerHeaderImage = "https://cdn.example/genericforumicons/LanlaLiaLogo.png";

            // Footer
            SvgFooterHomeSelectedUrl = SvgImageSource.FromFile("nav_home_selected.svg");
			SvgFooterProfileSelectedUrl = SvgImageSource.FromFile("nav_profile_selected.svg");
			SvgFooterCoursesSelectedUrl = SvgImageSource.FromFile("nav_courses_selected.svg");
			// The sign-in and features selected icons set here are replaced further down by
			// signin2.svg and features2.svg.
			SvgFooterSignInSelectedUrl = SvgImageSource.FromFile("nav_signin_selected.svg");
			SvgFooterFeatureSelectedsUrl = SvgImageSource.FromFile("nav_features_selected.svg");
			SvgFooterStatsSelectedUrl = SvgImageSource.FromFile("nav_stats_selected.svg");
			SvgFooterBookshelfSelectedUrl = SvgImageSource.FromFile("nav_bookshelf_selected.svg");
 
            // Font Families
            TextFamilyBold = Device.RuntimePlatform == "iOS" ? "Montserrat-Bold" : "Montserrat-Bold.otf#Montserrat Bold";
            // iOS takes the font's own name, while other platforms use the "file#family" form for
            // bundled font files.
            TextFamily = Device.RuntimePlatform == "iOS" ? "Roboto-Regular" : "Roboto-Regular.ttf#Roboto Regular";
            TextFamilyLight = Device.RuntimePlatform == "iOS" ? "Roboto-Light" : "Roboto-Light.ttf#Roboto Light";

            MenuAppraisals = ImageSource.FromResource("LanlaLia.Images.appraisals.png");
            MenuAuthorisations = ImageSource.FromResource("LanlaLia.Images.Revamp.icon_authorisations.png");
            MenuBookshelf = ImageSource.FromResource("LanlaLia.Images.Revamp.icon_bookshelf.png");
            MenuCerts = ImageSource.FromResource("LanlaLia.Images.Revamp.icon_certificates.png");
            MenuCourses = ImageSource.FromResource("LanlaLia.Images.Revamp.icon_courses.png");
            MenuEvents = ImageSource.FromResource("LanlaLia.Images.events.png");
            MenuMessages = ImageSource.FromResource("LanlaLia.Images.Revamp.icon_messages.png");
            MenuNews = ImageSource.FromResource("LanlaLia.Images.Revamp.icon_news.png");
            MenuStats = ImageSource.FromResource("LanlaLia.Images.Revamp.icon_stats.png");
            MenuSurvey = ImageSource.FromResource("LanlaLia.Images.Revamp.icon_surveys.png");
            MenuVideos = ImageSource.FromResource("LanlaLia.Images.Videos.png");
            MenuCareerPathway = ImageSource.FromResource("LanlaLia.Images.pathway.png");
            MenuVacancy = ImageSource.FromResource("LanlaLia.Images.vacancies.png");
            MenuQuiz = ImageSource.FromResource("LanlaLia.Images.Revamp.quizbox.png");

			// Quiz
			QuizPrimaryBGColor = Color.FromHex("F2F2F2");
			// Quiz text and buttons reuse the slate 5B6A6D and the accent E28D81.
			QuizPrimaryColor = Color.FromHex("5B6A6D");
			QuizSecondaryColor = Color.FromHex("E28D81");
			QuizPrimaryText = Color.FromHex("6b4540");
			QuizButtonBG = Color.FromHex("E28D81");
			QuizSecondaryBGColor = Color.FromHex("5B6A6D");
			QuizBG = ImageSource.FromResource("LanlaLia.Images.background.png");
			QuizQuestionBG = ImageSource.FromResource("LanlaLia.Images.background.png");
			
            ShowNavBarMenu = true;
            ShowNavbarButtons = true;

            // Menu data
            BaseMenuData menuData;

            // Any exception from choosing or constructing the menu data lands in the catch and
            // falls back to MainMenuV2.
            try
            {
                // On the first launch App creates Settings before setting MainPage, so CurrentPage
                // is null here; on a relaunch it is the previous top page.
                Type menuType = SelectMainMenu(CurrentPage, this, true);

                if (menuType == typeof(MainMenuV3))
                {
                    kvp_FooterItems = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("Home", "Home"),
                        new KeyValuePair<string, string>("Search", "Search"),
                        new KeyValuePair<string, string>("Activity", "Activity"),
                        new KeyValuePair<string, string>("Profile", "Profile")
                    };
                }

                // The chosen type needs a constructor taking this Settings and a bool. Otherwise
                // the MissingMethodException is caught and MainMenuV2 is used.
                menuData = (BaseMenuData)Activator.CreateInstance(menuType, this, true);
            }
            catch (Exception)
            {
                menuData = new MainMenuV2(this, true);
            }

			// This cast is outside the try, so a menu data type that is not a MenuData throws out
			// of the constructor.
			MenuData = (Bravatec.Xamarin.Forms.Menu.MenuData)menuData;

            // Page Titles
            PageTitles = new Dictionary<string, string>
            {
                { "Library", "Library" },
                { "Checklists", "Sign Off's" },
                { "Stats", "My Stats" },
                { "Inbox", "Messages" }
            };

            // In each pair the "1" file is the unselected icon and the "2" file the selected one.
            SvgFooterFeaturesUrl = SvgImageSource.FromFile("features1.svg");
            SvgFooterFeatureSelectedsUrl = SvgImageSource.FromFile("features2.svg");
            SvgFooterSignInUrl = SvgImageSource.FromFile("signin1.svg");
            SvgFooterSignInSelectedUrl = SvgImageSource.FromFile("signin2.svg");

            // Footer Items
            kvp_FooterItems = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Home", "Home"),
                new KeyValuePair<string, string>("Search", "Search"),
                new KeyValuePair<string, string>("Activity", "Activity"),
                new KeyValuePair<string, string>("Profile", "Profile")
            };

            // Each FooterTerm repeats a key from the footer items above, with LocalSource as the
            // selected icon and UnselectedLocalSource as the unselected one.
            l_FooterIcons = new List<FooterIcons>
            {
                new FooterIcons { FooterTerm = "Home", LocalSource = SvgImageSource.FromFile("home2.svg"), UnselectedLocalSource = SvgImageSource.FromFile("home1.svg") },
                new FooterIcons { FooterTerm = "Search", LocalSource = SvgImageSource.FromFile("search2.svg"), UnselectedLocalSource = SvgImageSource.FromFile("search1.svg") },
                new FooterIcons { FooterTerm = "Activity", LocalSource = SvgImageSource.FromFile("activity2.svg"), UnselectedLocalSource = SvgImageSource.FromFile("activity1.svg") },
                new FooterIcons { FooterTerm = "Profile", LocalSource = SvgImageSource.FromFile("profile2.svg"), UnselectedLocalSource = SvgImageSource.FromFile("profile1.svg") }
            };

            // The upper-case checklist headings are renamed to sign offs, separately for the user
            // view and the staff view.
            UserTitles = new Dictionary<string, string>
            {
                { "MY CHECKLISTS", "My Sign Off's" }
            };

            StaffTitles = new Dictionary<string, string>
            {
                { "STAFF CHECKLISTS", "Staff Sign Off's" }
            };

            DarkGrey = Color.Gray;
		}

        /// <summary>
        /// USE THE DIRECT TO PATHWAY FUNCTION TO LAUNCH THE PATHWAY USING THE EXTERNAL OPEN BROWSER, 
        /// NOT AN IN APP BROWSER
        /// </summary>
        void DirectToPathwayNoSSO()
        {
            // Dispatching to the UI thread lets this be called from any thread before the external
            // browser opens.
            Device.BeginInvokeOnMainThread(() =>
            {
                Device.OpenUri(new Uri("https://pathway.example"));
            });
        }
    }
}
