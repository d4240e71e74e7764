/*
 * Builds the public landing page shown before sign-in: a scrollable home view with header, sign-in
 * and register buttons, industry news, resources, a newsletter form and a course search, above a
 * three-tab footer that switches between home, a feature list and an embedded web sign-in. The
 * constructor starts an anonymous authentication whose callbacks fetch news, the session's guest
 * user, the register-button setting and resources, each step starting the next and moving drawing
 * onto the main thread. A split splash overlay covers the page until news is drawn, a step fails
 * or ten seconds pass. The news and resource lists, the session string and a lazily created
 * placeholder DataManager are shared by these callbacks and the tap handlers that open news,
 * resources, registration and search pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Image = Xamarin.Forms.Image;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Bravatec.Xamarin.Shell
{
   /// <summary>
   /// Takes its Options from the Login page it is given and keeps that page so a remembered-token
   /// sign-in can be handed back to it through AttemptTokenLogin.
   /// </summary>
   public class Landing : ContentPage
   {
      /// <summary>
      /// OpenBookshelfItem sets this to 0 with Interlocked.Exchange at each of its exits, so any
      /// reader on another thread sees the reset atomically.
      /// </summary>
      private int _isNavigating;
      public bool ShownNoInternetMessage;
      /// <summary>
      /// The same Options instance as login.o_Options; the constructor's local options and this
      /// field are used interchangeably throughout.
      /// </summary>
      private Options o_options;
      private ISettingsManager settingsManager;

      #region Fields
      /// <summary>
      /// Hard cast of the menu's static DataManager: null passes through as null, but an object of
      /// another type would throw InvalidCastException when the property is read.
      /// </summary>
      private DataManager DataManagerShell => (DataManager) Forms.Menu.Menu.DataManager;


      /// <summary>
      /// One DataAccess serves every anonymous call on this page, and it is also handed to each
      /// placeholder DataManager, so callbacks here and on pushed pages go through the same
      /// instance.
      /// </summary>
      private DataAccess _dataAccess = new DataAccess();

      /// <summary>
      /// Replaced with a new Button on every DrawHomeContainerPage call, which is why its Clicked
      /// handler is attached again at the end of that method rather than once in the constructor.
      /// </summary>
      private Button btn_Login;
      private Button btn_Register;
      private Login login;
      private ScrollView sv_Container;

      /// <summary>
      /// footerGrid is built once in the constructor; industryNews, industryResources, newsletter
      /// and findCourse are rebuilt by each DrawHomeContainerPage call, and the list-drawing
      /// methods write into whichever instances are current.
      /// </summary>
      private Grid footerGrid, industryNews, industryResources, newsletter, findCourse;

      /// <summary>
      /// Empty until AuthCompleted stores the value returned by Authenticate; later data calls and
      /// every placeholder DataManager take whatever value it holds at the moment they are made.
      /// </summary>
      private string _session;
      /// <summary>
      /// Starts empty, is replaced by GetRSSNewsCompleted, and is copied into the signed-in
      /// DataManager's cache by OnAppLinkRequestReceived so a later landing page can draw news
      /// without refetching.
      /// </summary>
      internal List<RSSNewsFeed> l_IndustryNews = new List<RSSNewsFeed>();
      /// <summary>
      /// Replaced with the guest user's resources in GetMultiUserCompleted, then extended with
      /// thumbnail entries, which DrawIndustryResourcesList needs to resolve each card's
      /// ThumbnailResourceId.
      /// </summary>
      internal List<Resources> l_IndustryResources = new List<Resources>();

      /// <summary>
      /// Incremented in AuthCompleted only when the exception message is exactly "Error writing
      /// headers", and capped at five.
      /// </summary>
      private int _loginAttempts;

      /// <summary>
      /// Each recognizer is shared by every card of its kind; the handlers tell cards apart by the
      /// sender Frame's ClassId. They are wired once in the constructor, so redraws do not stack
      /// handlers.
      /// </summary>
      private TapGestureRecognizer tap_NewsItem = new TapGestureRecognizer(), tap_ResourceItem = new TapGestureRecognizer();
      /// <summary>
      /// Set from the single MultiUser row returned by GetMultiUser and sent as MultiUserId when
      /// fetching the landing resources.
      /// </summary>
      private int GuestMultiUserId;
      #endregion

      #region Properties
      private double d_ScreenWidth;
      private bool SmallScreen;

      /// <summary>
      /// Holds only MultiUserId, copied from the session object; it becomes the user of every
      /// placeholder DataManager created after it is set.
      /// </summary>
      private MultiUserExtended mu_Placeholder;
      private DataManager dm_Shell;
      private Grid g_Container;
      private Frame fr_FooterGrid;
      /// <summary>
      /// g_ScreenImage and its top and bottom panels exist only when the constructor found no
      /// cached news; they stay null otherwise, which PlaceholderImageAnimatesAndShowHeaderFooter
      /// checks before animating.
      /// </summary>
      private Grid g_ScreenImageTop;
      private Grid g_ScreenImageBottom;
      private Grid g_ScreenImage;
      /// <summary>
      /// Created on first use by the register, newsletter, search and tap handlers and then reused,
      /// so it keeps the session string and placeholder user present when it was first built.
      /// </summary>
      private DataManager placeholderData;
      /// <summary>
      /// Set on a resource tap and cleared by a one-second timer, so taps within that second are
      /// ignored.
      /// </summary>
      private bool ResourceTapped;
      #endregion
      /// <summary>
      /// Sets up page chrome, starts the session chain, builds the content grid with a star row for
      /// the scroll view and a 70-unit footer row, adds the splash overlay when there is no cached
      /// news, draws the home view, and arms a ten-second splash fallback.
      /// </summary>
      public Landing(Login l_login)
      {
         dm_Shell = DataManagerShell;
         var options = l_login.o_Options;
         login = l_login;
         o_options = options;
         NavigationPage.SetHasNavigationBar(this, false);
         NavigationPage.SetHasBackButton(this, false);
         var tap = new TapGestureRecognizer();
         // May be null; every connectivity check below treats a null settings manager the same as
         // "no connection".
         settingsManager = DependencyService.Get<ISettingsManager>();
         BackgroundColor = options.AppLandingPageBackgroundColor;
         Title = "Home";

         // Starts the asynchronous Authenticate call; its result reaches AuthCompleted on a
         // callback, and every later network step is chained from there.
         SetUpSession();

         g_Container = new Grid
         {
            Padding = 0,
            RowSpacing = 0,
            Margin = 0
         };
         // Row 0 takes all remaining height for the scroll view; row 1, added further down with a
         // fixed 70-unit height, holds the footer.
         g_Container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

         sv_Container = new ScrollView {Padding = 0};
         g_Container.Children.Add(sv_Container);

         Content = g_Container;

         fr_FooterGrid = new Frame
         {
            Margin = new Thickness(0, 1, 0, 0),
            Padding = 0,
            BackgroundColor = options.MenuFooterColour
         };

         footerGrid = new Grid {RowSpacing = 0}; //Footer

         footerGrid.Padding = 0; //Footer

         // The 40-unit side margins keep the three equal star columns clear of the screen edges.
         footerGrid.Margin = new Thickness(40, 0);
         footerGrid.ColumnSpacing = 0;
         footerGrid.HeightRequest = 80;
         footerGrid.BackgroundColor = options.MenuFooterColour;

         footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
         footerGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) });
         footerGrid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) });

         // Index order here is column order, and each title also becomes the cell's ClassId, which
         // the tap handler and ToggleHighlightedFooters match against.
         var footer = new List<string> {"Features","Home", "Sign In"};

         var footerTap = new TapGestureRecognizer();
         for (var i = 0; i < 3; i++)
         {
            var menuFooter = new Grid
            {
               ClassId = footer[i],
               BackgroundColor = options.MenuFooterColour,
               Margin = new Thickness(0, 5),
               VerticalOptions = Device.RuntimePlatform == "iOS" ? LayoutOptions.Start : LayoutOptions.Center
            };

            menuFooter.RowDefinitions.Add(new RowDefinition {Height = new GridLength(30)});
            menuFooter.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});
            var menuImage = new FFImageLoading.Svg.Forms.SvgCachedImage
               {VerticalOptions = LayoutOptions.Fill};
            var menuLabel = new FontLabel
            {
               Text = footer[i],
               FontFamily = o_options.TextFamilyLight,
               TextColor = options.FooterUnselectedColour,
               FontSize = options.FooterTextFontSize,
               HorizontalOptions = LayoutOptions.Center
            };
            // Only "Home" starts in its selected colour and icon, matching the home view drawn at
            // the end of the constructor; the other two start unselected.
            switch (footer[i])
            {
               case "Home":
                  menuImage.Source = o_options.SvgFooterHomeSelectedUrl;
                  menuLabel.TextColor = options.PrimaryAppColour;
                  break;
               case "Features":
                  menuImage.Source = o_options.SvgFooterFeaturesUrl;
                  break;
               case "Sign In":
                  menuImage.Source = o_options.SvgFooterSignInUrl;
                  break;
            }

            menuFooter.Children.Add(menuImage, 0, 0);
            menuFooter.Children.Add(menuLabel, 0, 1);

            footerGrid.Children.Add(menuFooter, i, 0);
            // All three cells share one recognizer; which cell was hit is read from the sender's
            // ClassId in the handler.
            menuFooter.GestureRecognizers.Add(footerTap);
         }

         #region Footer

         // Captured by the closure below: a tap sets it, and a 250 ms one-shot timer clears it, so
         // rapid repeat taps in that window do nothing.
         var b_StopSpam = false;
         footerTap.Tapped += (sender, e) =>
         {
            if (!b_StopSpam)
            {
               b_StopSpam = true;
               var GridClicked = (Grid) sender;
               // Highlighting and the page title follow the tapped ClassId before the content
               // switches, so the footer reflects the new tab even if drawing fails.
               ToggleHighlightedFooters(GridClicked.ClassId);
               Title = GridClicked.ClassId;
               switch (GridClicked.ClassId)
               {
                  case "Home":
                     DrawHomeContainerPage(options);
                     break;
                  case "Features":
                     DrawFeatures(options);
                     break;
                  // Sign In does not redraw the scroll view itself; NavigateToAccounts either
                  // hands off to a token login or replaces the scroll view content with a sign-in
                  // WebView.
                  case "Sign In":
                     NavigateToAccounts();
                     break;
                  default:
                     break;
               }

               // Returning false makes the timer fire once; the flag is released 250 ms after the
               // tap.
               Device.StartTimer(TimeSpan.FromMilliseconds(250),
                  () =>
                  {
                     b_StopSpam = false;
                     return false;
                  });
            }
         };
         #endregion

         fr_FooterGrid.Content = footerGrid;
         // Added after row 0, so the footer frame lands in row 1, the row NavigateToAccounts
         // collapses and restores by index.
         g_Container.RowDefinitions.Add(new RowDefinition {Height = new GridLength(70)});
         g_Container.Children.Add(fr_FooterGrid, 0, 1);

         // When the shell DataManager is null or its cached news list is empty, the splash is
         // built. If dm_Shell exists but its cached list were null, the second operand would
         // throw.
         if (dm_Shell == null || dm_Shell?.l_CachedIndustryNews.Count == 0)
         {
            if (l_IndustryNews.Count == 0)
            {
               // The splash is two panels: the top shows the login logo, the bottom a spinner and
               // "Loading...". They are later slid apart in opposite directions to uncover the
               // page.
               g_ScreenImage = new Grid
               {
                  BackgroundColor = Color.Transparent,
                  RowSpacing = 0,
                  Margin = 0,
                  Padding = 0,
                  HorizontalOptions = LayoutOptions.FillAndExpand,
                  VerticalOptions = LayoutOptions.FillAndExpand
               };

               g_ScreenImageTop = new Grid
               {
                  BackgroundColor = options.LoginPageBackground,
                  RowSpacing = 0,
                  Margin = 0,
                  Padding = 0,
                  HorizontalOptions = LayoutOptions.FillAndExpand,
                  VerticalOptions = LayoutOptions.FillAndExpand
               };

               g_ScreenImageTop.Children.Add(new CachedImage
               {
                  Aspect = Aspect.AspectFit,
                  HorizontalOptions = LayoutOptions.CenterAndExpand,
                  VerticalOptions = LayoutOptions.EndAndExpand,
                  Source = options.LoginLogoImageSource,
                  Margin = new Thickness(0, -15, 0, 0)
               });

               g_ScreenImage.Children.Add(g_ScreenImageTop);

               g_ScreenImageBottom = new Grid
               {
                  BackgroundColor = options.LoginPageBackground,
                  RowSpacing = 0,
                  Margin = 0,
                  Padding = 0,
                  HorizontalOptions = LayoutOptions.FillAndExpand,
                  VerticalOptions = LayoutOptions.FillAndExpand
               };

               g_ScreenImageBottom.Children.Add(new ActivityIndicator
               {
                  HorizontalOptions = LayoutOptions.Center,
                  VerticalOptions = LayoutOptions.Start,
                  Margin = new Thickness(0, 0),
                  IsRunning = true,
                  IsVisible = true,
                  Color = o_options.ActivityIndicatorColor
               });

               g_ScreenImageBottom.Children.Add(new FontLabel
               {
                  Text = "Loading...",
                  HorizontalTextAlignment = TextAlignment.Center,
                  HorizontalOptions = LayoutOptions.CenterAndExpand,
                  TextColor = o_options.LoginPageBackgroundText,
                  FontFamily = o_options.TextFamily,
                  FontSize = 12,
                  Margin = new Thickness(0, 50)
               });

               g_ScreenImage.Children.Add(g_ScreenImageBottom, 0, 1);
               // Spans column 0 and rows 0 to 2 (the row count at this point), so the overlay
               // covers both the scroll area and the footer.
               g_Container.Children.Add(g_ScreenImage, 0, 1, 0, g_Container.RowDefinitions.Count);
            }
         }

         // Attached once here rather than in the draw methods, because the draw methods run again
         // on every redraw and would add duplicate handlers.
         tap_NewsItem.Tapped += Tap_NewsItem_Tapped;
         tap_ResourceItem.Tapped += Tap_ResourceItem_Tapped;

         // Draws immediately; if cached news or resources exist, DrawHomeContainerPage renders
         // them at once instead of waiting for the network chain.
         DrawHomeContainerPage(options);
         // Fallback: ten seconds after construction the splash is removed even if no callback has
         // done so; the call does nothing if the splash is already hidden or was never built.
         Device.StartTimer(TimeSpan.FromSeconds(10), () =>
         {
            PlaceholderImageAnimatesAndShowHeaderFooter();
            
            return false;
         });
      }

      /// <summary>
      /// Walks the footer's cell grids, finds each cell's SVG image and label by type, and compares
      /// the cell's ClassId to Type ignoring case. The match gets the primary colour and selected
      /// icon; every other cell gets the unselected colour and plain icon.
      /// </summary>
      private void ToggleHighlightedFooters(string Type)
      {
         foreach (var view in footerGrid.Children.Where(w => w is Grid))
         {
            var grid = (Grid) view;

            var image = (FFImageLoading.Svg.Forms.SvgCachedImage)grid.Children.FirstOrDefault(f => f is FFImageLoading.Svg.Forms.SvgCachedImage);
            // Both lookups assume each cell holds one SvgCachedImage and one Label-derived view,
            // as the constructor builds them; FontLabel must derive from Label for this cast to
            // find it.
            var label = (Label) grid.Children.FirstOrDefault(f => f is Label);

            if (grid.ClassId.ToLower() == Type.ToLower())
            {
               label.TextColor = o_options.PrimaryAppColour;
               // The switch also maps names such as stats, profile, bookshelf and courses that
               // this footer does not create; for this page only home, sign in and features match.
               switch (grid.ClassId.ToLower())
               {
                  case "stats":
                     image.Source = o_options.SvgFooterStatsSelectedUrl;
                     break;
                  case "profile":
                     image.Source = o_options.SvgFooterProfileSelectedUrl;
                     break;
                  case "bookshelf":
                     image.Source = o_options.SvgFooterBookshelfSelectedUrl;
                     break;
                  case "courses":
                     image.Source = o_options.SvgFooterCoursesSelectedUrl;
                     break;
                  case "home":
                     image.Source = o_options.SvgFooterHomeSelectedUrl;
                     break;
                  case "sign in":
                     image.Source = o_options.SvgFooterSignInSelectedUrl;
                     break;
                  case "features":
                     image.Source = o_options.SvgFooterFeatureSelectedsUrl;
                     break;
               }
            }
            else
            {
               label.TextColor = o_options.FooterUnselectedColour;
               switch (grid.ClassId.ToLower())
               {
                  case "stats":
                     image.Source = o_options.SvgFooterStatsUrl;
                     break;
                  case "profile":
                     image.Source = o_options.SvgFooterProfileUrl;
                     break;
                  case "bookshelf":
                     image.Source = o_options.SvgFooterBookshelfUrl;
                     break;
                  case "courses":
                     image.Source = o_options.SvgFooterCoursesUrl;
                     break;
                  case "home":
                     image.Source = o_options.SvgFooterHomeUrl;
                     break;
                  case "sign in":
                     image.Source = o_options.SvgFooterSignInUrl;
                     break;
                  case "features":
                     image.Source = o_options.SvgFooterFeaturesUrl;
                     break;
               }
            }
         }
      }

      /// <summary>
      /// Replaces the scroll view content with one fixed-height card per entry in
      /// options.kvp_Features, showing the name, a grey description and an image on the right.
      /// </summary>
      private void DrawFeatures(Options options)
      {
         // Reads the main page width at draw time; SmallScreen is true below 325 units, for
         // example true on a 320-wide page and false on 375.
         d_ScreenWidth = Application.Current.MainPage.Width;
         SmallScreen = d_ScreenWidth < 325;
         int fontSize = 18;

         var heroesGrid = new Grid
         {
            Padding = 0,
            RowSpacing = 15,
            Margin = 20
         };
         // One 110-unit row per feature; with RowSpacing 15, three features need 3 × 110 + 2 × 15
         // = 360 units plus the 20-unit margins.
         for (var i = 0; i < options.kvp_Features.Count; i++)
         {
            heroesGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(110)});
         }

         var i_HeroRowCount = 0;
         foreach (var feature in options.kvp_Features)
         {
            var heroLayout = new Grid
            {
               Padding = 0,
               RowSpacing = 0,
               Margin = 0,
               HeightRequest = 110,
               BackgroundColor = Color.FromHex("E4E4E4")
            };

            heroLayout.RowDefinitions.Add(new RowDefinition {Height = new GridLength(30)});
            heroLayout.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Star)});
            heroLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            heroLayout.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(80)});

            heroLayout.Children.Add(
               new FontLabel
               {
                  Text = feature.Name,
                  FontSize = fontSize,
                  FontFamily = options.TextFamilyBold,
                  TextColor = options.LandingPageLoginTextColor,
                  Margin = new Thickness(5)
               }, 0, 0);
            heroLayout.Children.Add(
               new FontLabel
               {
                  Text = feature.Description,
                  TextColor = Color.Gray,
                  FontSize = 12,
                  FontFamily = options.TextFamily,
                  Margin = new Thickness(5, 5),
                  HorizontalTextAlignment = TextAlignment.Start
               }, 0, 1);

            // The image spans column 1 (the 80-unit column) and both rows 0 and 1, so it sits
            // beside the title and description.
            heroLayout.Children.Add(
               new Image
               {
                  Source = feature.img_Source,
                  HorizontalOptions = LayoutOptions.EndAndExpand,
                  VerticalOptions = LayoutOptions.EndAndExpand,
                  Margin = new Thickness(0, 0, 5, 0),
                  Aspect = Aspect.AspectFit,
                  HeightRequest = 100,
                  WidthRequest = 100
               }, 1, 2, 0, 2);

            // i_HeroRowCount follows the foreach order, so cards appear in the collection's
            // enumeration order.
            heroesGrid.Children.Add(heroLayout, 0, i_HeroRowCount);
            i_HeroRowCount += 1;
         }

         // Replaces the home grid; returning home rebuilds it from scratch through
         // DrawHomeContainerPage.
         sv_Container.Content = heroesGrid;
      }

      /// <summary>
      /// Rebuilds the complete home view on every call: header, sign-in box, news, resources,
      /// newsletter and course search. Each section starts with a spinner, which the list-drawing
      /// methods later remove, unless cached data lets them draw immediately at the end of this
      /// method.
      /// </summary>
      private void DrawHomeContainerPage(Options options)
      {
         var containerGrid = new Grid
         {
            Padding = 0,
            RowSpacing = 0,
            Margin = 0
         };

         // Eight rows: 0 header, 1 sign-in box, 2 news, 3 resources, 4 newsletter title, 5
         // newsletter form, 6 course title, 7 course form. Only row 0 has a fixed height; the rest
         // size to their content.
         containerGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(options.LandingLogoHeight)});
         containerGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         containerGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         containerGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         containerGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         containerGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         containerGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         containerGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});

         // The background box, banner image and logo image are all added to row 0 and overlap,
         // drawn in that order, so the logo sits on top.
         containerGrid.Children.Add(new BoxView
         {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = options.AppLandingPageBackgroundColor
         });

         containerGrid.Children.Add(new CachedImage
         {
            Source = options.LandingHeaderBanner,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HeightRequest = options.LandingLogoHeight,
            Aspect = Aspect.Fill,
            Margin = new Thickness(0)
         });

         var logoImage = new FFImageLoading.Svg.Forms.SvgCachedImage
         {
            Source = options.LandingHeaderLogo,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            HeightRequest = options.LandingLogoHeight,
            Aspect = Aspect.AspectFit,
            Margin = options.LandingLogoMargin
         };

         containerGrid.Children.Add(logoImage);

         var loginStack = new StackLayout
         {
            BackgroundColor = Color.White,
            Padding = new Thickness(10, 15),
            Spacing = 8
         };

         var titleLabel = new FontLabel
         {
            Text = options.LandingPageLoginText,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            TextColor = options.LandingPageLoginTextColor,
            FontFamily = options.TextFamily,
            BackgroundColor = Color.Transparent,
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(10)
         };

         btn_Login = new Button
         {
            BackgroundColor = options.ButtonBackground,
            HeightRequest = 45,
            BorderColor = options.ButtonBackground,
            FontFamily = options.TextFamily,
            BorderWidth = 0,
            CornerRadius = 5,
            Text = options.LandingPageRegister ? "Register" : "Sign In",
            TextColor = options.ButtonText,
            Margin = new Thickness(10, 0 )
         };

         loginStack.Children.Add(titleLabel);
         loginStack.Children.Add(btn_Login);

         btn_Register = new Button
         {
            BackgroundColor = options.ButtonBackground,
            HeightRequest = 45,
            BorderColor = options.ButtonBackground,
            FontFamily = options.TextFamily,
            BorderWidth = 0,
            CornerRadius = 5,
            Text = "Register as a new user",
            TextColor = options.ButtonText,
            Margin = new Thickness(10, 0, 10, 0),
            IsVisible = btn_Register?.IsVisible == true
         };

         // Opens the registration page with the shared placeholder DataManager, creating it first
         // if no earlier handler has.
         btn_Register.Clicked += (sender, e) =>
         {
            if (placeholderData == null)
            {
               placeholderData = new DataManager(_session, o_options,
                  mu_Placeholder, null, _dataAccess);
            }

            Navigation.PushAsync(new RegistrationPage(placeholderData, options));
         };
         loginStack.Children.Add(btn_Register);

         containerGrid.Children.Add(loginStack, 0, 1);

         #region Industry News

         // The child order here matters: 0 is the heading, 1 the "View All" frame, 2 the spinner.
         // DrawIndustryNewsList removes index 2 and adds the list in its place.
         industryNews = new Grid {Padding = new Thickness(10, 15)};

         industryNews.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         industryNews.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});

         industryNews.Children.Add(new FontLabel
         {
            Text = "Industry News",
            HorizontalTextAlignment = TextAlignment.Start,
            TextColor = options.LandingPageLoginTextColor,
            FontFamily = options.TextFamilyBold,
            FontSize = 20,
            Margin = new Thickness(10)
         });

         // The frame and its label both start invisible, but the frame is still given the news tap
         // recognizer.
         var cta = new Frame
         {
            IsVisible = false,
            Padding = 0,
            Margin = new Thickness(10),
            HorizontalOptions = LayoutOptions.End,
            HasShadow = false,
            BackgroundColor = Color.Transparent
         };

         cta.Content = new FontLabel
         {
            Text = "View All",
            TextColor = options.LandingPageLoginTextColor,
            FontFamily = options.TextFamily,
            FontSize = 12,
            IsVisible = false
         };

         industryNews.Children.Add(cta);

         cta.GestureRecognizers.Add(tap_NewsItem);

         // Index 2 of industryNews; it spins until DrawIndustryNewsList replaces it.
         industryNews.Children.Add(new ActivityIndicator
         {
            Color = options.ActivityIndicatorColor,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 50),
            IsRunning = true
         }, 0, 1);

         containerGrid.Children.Add(industryNews, 0, 2);

         #endregion

         #region Resources

         industryResources = new Grid {Padding = new Thickness(10, 15)};

         industryResources.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         industryResources.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});

         industryResources.Children.Add(new FontLabel
         {
            Text = "Resources",
            HorizontalTextAlignment = TextAlignment.Start,
            TextColor = options.LandingPageLoginTextColor,
            FontFamily = options.TextFamilyBold,
            FontSize = 20,
            Margin = new Thickness(10)
         });

         // cta is reused for the resources section's frame; unlike the news one, this frame is not
         // given a recognizer and only its label is hidden.
         cta = new Frame
         {
            Padding = 0,
            Margin = new Thickness(10),
            HorizontalOptions = LayoutOptions.End,
            HasShadow = false,
            BackgroundColor = Color.Transparent
         };

         cta.Content = new FontLabel
         {
            Text = "View All",
            TextColor = Color.Black,
            FontFamily = options.TextFamily,
            FontSize = 12,
            IsVisible = false
         };

         industryResources.Children.Add(cta);

         // Index 2 of industryResources, removed by DrawIndustryResourcesList in the same way as
         // the news spinner.
         industryResources.Children.Add(new ActivityIndicator
         {
            Color = options.ActivityIndicatorColor,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 40),
            IsRunning = true
         }, 0, 1);

         containerGrid.Children.Add(industryResources, 0, 3);

         #endregion

         #region Newsletter

         newsletter = new Grid {Padding = new Thickness(10, 15, 10, 5)};
         newsletter.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         newsletter.Children.Add(new FontLabel
         {
            Text = "Newsletter",
            HorizontalTextAlignment = TextAlignment.Start,
            TextColor = options.LandingPageLoginTextColor,
            FontFamily = options.TextFamilyBold,
            FontSize = 20,
            Margin = new Thickness(10)
         }, 0, 0);

         var e_newsletterContainer = new Grid
         {
            BackgroundColor = Color.White,
            Padding = 10
         };

         e_newsletterContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         e_newsletterContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         e_newsletterContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});

         e_newsletterContainer.Children.Add(new FontLabel
         {
            Text = "Gain insight from our regular newsletters.",
            HorizontalTextAlignment = TextAlignment.Center,
            TextColor = options.LandingPageLoginTextColor,
            FontFamily = options.TextFamily,
            FontSize = 18,
            Margin = new Thickness(15, 10),
            BackgroundColor = Color.White
         }, 0, 0);

         var e_newsletterEmail = new Entry
         {
            BackgroundColor = options.LoginEntryBackground,
            FontSize = 15,
            Placeholder = "Your email address",
            TextColor = Color.Gray,
            PlaceholderColor = options.PlaceholderTextColour,
            HeightRequest = 40,
            Keyboard = Keyboard.Email
         };

         // Android gets a one-unit padding inside the bordered frame; other platforms get none.
         e_newsletterContainer.Children.Add(new Frame
         {
            BackgroundColor = options.LoginEntryBackground,
            HasShadow = false,
            Padding = (Device.RuntimePlatform == Device.Android) ? 1 : 0,
            BorderColor = options.LoginFrameBorderColor,
            Margin = 10,
            CornerRadius = (float) options.LoginFrameCornerRadius,
            Content = e_newsletterEmail
         }, 0, 1);

         Button btn_newsletterSignUp = new Button
         {
            Text = "Sign Up",
            BackgroundColor = options.ButtonBackground,
            TextColor = options.ButtonText,
            Margin = new Thickness(10)
         };

         e_newsletterContainer.Children.Add(btn_newsletterSignUp, 0, 2);

         // Checks that the address is present, then that it is well formed. It then disables the
         // button and asks the server whether the address is already subscribed, creating a
         // mailing entry only if not. Each outcome re-enables the button on the main thread.
         btn_newsletterSignUp.Clicked += (sender, e) =>
         {
            if (string.IsNullOrWhiteSpace(e_newsletterEmail.Text))
            {
               DisplayAlert("Search", "Enter your email address", "OK");
               return;
            }

            // IsValidEmail is a string extension; only addresses it accepts reach the network
            // calls.
            if (!e_newsletterEmail.Text.IsValidEmail())
            {
               DisplayAlert("Invalid email", "Invalid email address", "OK");
               return;
            }

            // The button stays disabled with the text "Signing Up" until one of the two callbacks
            // below restores it.
            btn_newsletterSignUp.IsEnabled = false;
            btn_newsletterSignUp.Text = "Signing Up";

            if (placeholderData == null)
            {
               placeholderData = new DataManager(_session,
                  o_options, mu_Placeholder, null, _dataAccess);
            }

            // The status query is sent with a MultiId of 1 and the typed address; its result is
            // read in the callback, off the main thread, which is why UI changes there go through
            // BeginInvokeOnMainThread.
            placeholderData.DataAccess.CallProcedure(_session, "Get_Mailing_Address_Status",
               new List<Param>
               {
                  new Param("MultiId", "int", 1, "Input"),
                  new Param("Address", e_newsletterEmail.Text)
               }, res =>
               {
                  var l_status = _dataAccess.GetList<MailingAddress>(res);
                  // An address counts as already signed up only when some returned row has Id 1084
                  // and Status 1. Any other result, including an empty list, falls through to
                  // creation.
                  if (l_status.Count(c => c.Id == 1084 && c.Status == 1) > 0)
                  {
                     Device.BeginInvokeOnMainThread(() =>
                     {
                        DisplayAlert("Signed up", "This email address is already signed up", "OK");
                        btn_newsletterSignUp.IsEnabled = true;
                        btn_newsletterSignUp.Text = "Sign Up";
                     });
                     return;
                  }

                  // Creates the entry with fixed amend, first-name and surname values and a null
                  // Id.
                  placeholderData.DataAccess.CallProcedure(_session, "Create_Mailing_Address",
                     new List<Param>
                     {
                        new Param("Address", e_newsletterEmail.Text),
                        new Param("Amend_Id", 189319),
                        new Param("Firstname", "App"),
                        new Param("Surname", "Newsletter"),
                        new Param("Id", null)
                     }, resCreate =>
                     {
                        // The creation result is parsed but not inspected; the success alert
                        // follows unconditionally once the callback runs.
                        _dataAccess.GetList<IdObj>(resCreate);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                           DisplayAlert("Joined!", "Keep a look out for our newsletter in your inbox", "OK");
                           btn_newsletterSignUp.IsEnabled = true;
                           btn_newsletterSignUp.Text = "Sign Up";
                        });
                     });
                  
               });
         };
         
         containerGrid.Children.Add(newsletter, 0, 4);
         containerGrid.Children.Add(e_newsletterContainer, 0, 5);
         #endregion

         #region Find a Course

         findCourse = new Grid {Padding = new Thickness(10, 15, 10, 5)};
         findCourse.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         findCourse.Children.Add(new FontLabel
         {
            Text = "Find a Course",
            HorizontalTextAlignment = TextAlignment.Start,
            TextColor = options.LandingPageLoginTextColor,
            FontFamily = options.TextFamilyBold,
            FontSize = 20,
            Margin = new Thickness(10)
         }, 0, 0);

         var e_findCourseContainer = new Grid
         {
            BackgroundColor = Color.White,
            Padding = 10
         };

         e_findCourseContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         e_findCourseContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
         e_findCourseContainer.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});

         e_findCourseContainer.Children.Add(new FontLabel
         {
            Text = "Use the search box below to find a specific course:",
            HorizontalTextAlignment = TextAlignment.Start,
            TextColor = options.LandingPageLoginTextColor,
            FontFamily = options.TextFamily,
            FontSize = 14,
            Margin = new Thickness(10),
            BackgroundColor = Color.White
         }, 0, 0);

         var e_findCourseSearch = new Entry
         {
            BackgroundColor = options.LoginEntryBackground,
            FontSize = (Device.RuntimePlatform == Device.Android) ? 14 : 15,
            Placeholder = "Search...",
            TextColor = Color.Gray,
            PlaceholderColor = options.PlaceholderTextColour,
            HeightRequest = 40,
            Keyboard = Keyboard.Create(KeyboardFlags.None)
         };

         e_findCourseContainer.Children.Add(new Frame
         {
            BackgroundColor = options.LoginEntryBackground,
            HasShadow = false,
            Padding = (Device.RuntimePlatform == Device.Android) ? 1 : 0,
            BorderColor = options.LoginFrameBorderColor,
            Margin = 10,
            CornerRadius = (float) options.LoginFrameCornerRadius,
            Content = e_findCourseSearch
         }, 0, 1);

         Button btn_findCourseSearch = new Button
         {
            Text = "Search",
            BackgroundColor = options.ButtonBackground,
            TextColor = options.ButtonText,
            Margin = new Thickness(10)
         };

         e_findCourseContainer.Children.Add(btn_findCourseSearch, 0, 2);

         // Rejects blank input, otherwise recolours the main navigation bar and pushes FindCourse
         // with the raw search text. The cast assumes the application's MainPage is a
         // NavigationPage.
         btn_findCourseSearch.Clicked += (sender, e) =>
         {
            if (string.IsNullOrWhiteSpace(e_findCourseSearch.Text))
            {
               DisplayAlert("Search", "Enter your search for a course", "OK");
               return;
            }

            if (placeholderData == null)
            {
               placeholderData = new DataManager(_session,
                  o_options, mu_Placeholder, null, _dataAccess);
            }

            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = o_options.NavBarBackground;
            ((NavigationPage)Application.Current.MainPage).BarTextColor = o_options.NavBarText;

            Navigation.PushAsync(new FindCourse(placeholderData, e_findCourseSearch.Text));
         };

         containerGrid.Children.Add(findCourse, 0, 6);
         containerGrid.Children.Add(e_findCourseContainer, 0, 7);
         #endregion

         sv_Container.Content = containerGrid;

         // Because btn_Login is a new Button each draw, attaching here gives each instance exactly
         // one handler. The sign-in branch disables the button first; NavigateToAccounts
         // re-enables it only on the no-connection path.
         if (options.LandingPageRegister)
            btn_Login.Clicked += options.RegisterClick;
         else
            btn_Login.Clicked += (sender, e) =>
            {
               btn_Login.IsEnabled = false;
               Title = "Sign In";
               NavigateToAccounts();
               ToggleHighlightedFooters("Sign In");
            };

         // With dm_Shell null, the lifted comparison null > 0 is false, so only a non-empty
         // l_IndustryNews would trigger drawing. When the local list is empty, the shell cache is
         // copied in first so taps can later look items up in l_IndustryNews.
         if (dm_Shell?.l_CachedIndustryNews.Count > 0 || l_IndustryNews.Count > 0)
         {
            if (l_IndustryNews.Count == 0)
            {
               l_IndustryNews = dm_Shell?.l_CachedIndustryNews.ToList();
            }

            DrawIndustryNewsList(l_IndustryNews);
         }

         // Same reuse rule as for news: cached resources are copied into l_IndustryResources and
         // drawn, replacing the section's spinner straight away.
         if (dm_Shell?.l_CachedIndustryResources.Count > 0 || l_IndustryResources.Count > 0)
         {
            if (l_IndustryResources.Count == 0)
            {
               l_IndustryResources = dm_Shell?.l_CachedIndustryResources.ToList();
            }

            DrawIndustryResourcesList(l_IndustryResources);
         }
      }

      /// <summary>
      /// Handles the redirect URL that ends the web sign-in. It requires connectivity, clears
      /// cookies, pulls the token after "Token=" and the persistent flag from the path and query,
      /// then makes a new Login page the application root. When that page reports success, it
      /// builds a signed-in DataManager seeded with this page's news and resources.
      /// </summary>
      public void OnAppLinkRequestReceived(Uri uri)
      {
         if (settingsManager == null || (settingsManager.InternetConnectionStatus() == "no connection"))
         {
            DisplayAlert("Notice", "You must have internet connection to login.", "Close");
            return;
         }

         DependencyService.Get<IClearCookies>().Clear();
         // Example: a path and query of "/Access?Token=abc&persistent=true" gives rememberme true.
         // The substring after "Token=" is "abc&persistent=true", and the Replace trims it to
         // "abc". Without the flag, "/Access?Token=abc" yields "abc" directly.
         var rememberme = uri.PathAndQuery.Contains("persistent=true");
         var token = "";
         if (!rememberme)
         {
            // The + 6 skips the six characters of "Token=", whose position is found
            // case-insensitively.
            token = uri.PathAndQuery.Substring(uri.PathAndQuery.IndexOf("Token=",
               StringComparison.OrdinalIgnoreCase) + 6);
         }
         else
         {
            token = uri.PathAndQuery
               .Substring(uri.PathAndQuery.IndexOf("Token=", StringComparison.OrdinalIgnoreCase) + 6)
               .Replace("&persistent=true", "");
         }

         Device.BeginInvokeOnMainThread(() =>
         {
            // rememberme is passed as the string "True" or "False"; replacing MainPage removes
            // this landing page from the navigation stack.
            var l = new Login(o_options, rememberme.ToString(), token);
            Application.Current.MainPage = new NavigationPage(l);
            l.LoginSuccessful += (sender2, e2) =>
            {
               Device.BeginInvokeOnMainThread(() =>
               {
                  // Runs when the new Login page raises LoginSuccessful. The DataManager is built
                  // from the event's session, options and user info with a fresh DataAccess, then
                  // given the login page's activity data and copies of the landing lists.
                  var dm = new DataManager(e2.SessionId, e2.options, e2.MultiUserInfo, e2.SingleUserInfo,
                     new DataAccess());

                  dm.l_ActivityEvents = l.l_ActivityLogin.ToList();
                  dm.av_SummaryCount = l.av_Summary;
                  dm.l_CachedIndustryNews = l_IndustryNews.ToList();
                  dm.l_CachedIndustryResources = l_IndustryResources.ToList();

                  new LanlaLia.Pages.NavContainer(dm);
               });
            };
         });
      }

      /// <summary>
      /// Entry point for the Sign In tab and button. Without connectivity it re-enables btn_Login
      /// and alerts. With RememberMe it refreshes the stored token and signs in directly. Otherwise
      /// it shows the web sign-in in the scroll view and watches its navigations.
      /// </summary>
      private void NavigateToAccounts()
      {
         if (settingsManager == null || (settingsManager.InternetConnectionStatus() == "no connection"))
         {
            if (btn_Login != null)
            {
               btn_Login.IsEnabled = true;
            }
            DisplayAlert("Notice", "You must have internet connection to login.", "Close");
            return;
         }

         try
         {
            // Load("RememberMe") is compared case-insensitively to "true"; any other stored value
            // takes the web sign-in branch.
            if (settingsManager != null && settingsManager.Load("RememberMe").ToLower() == "true")
            {
               string devID = CrossDeviceInfo.Current.Id;

               /********* Encoding the Token again so that whenever a user closes the app, 
           It will  not all the time show the login page *********/

               string decryptTokenString = settingsManager.DecryptToken(settingsManager.Load("ApiAuthToken"), devID);
               // The stored token is decrypted and encrypted again with the same device id and
               // saved back before AttemptTokenLogin, so the login page reads a freshly encrypted
               // token.
               var str_encryptToken = settingsManager.EncryptToken(decryptTokenString, devID);
               settingsManager.Save("ApiAuthToken", str_encryptToken);
               login.AttemptTokenLogin();
            }
            else
            {
               string devID = CrossDeviceInfo.Current.Id;
               string devType = Device.RuntimePlatform;

               DependencyService.Get<IClearCookies>().Clear();
               // The return URL embeds the app's bundle identifier plus the device id and
               // platform; the Navigating handler recognises the final redirect by that
               // bundle-identifier prefix. The test-webservice flag swaps in the development host
               // with the same query.
               var url = "https://account.learning-portal.example/Account/Login?ReturnUrl=http%3A%2F%2F" +
                         DependencyService.Get<IDeviceInfo>().GetBundleIdentifier() + "-Account/Access&DeviceId=" +
                         devID + "&DeviceType=" + devType;
               if (Forms.Options.UseTestWebservice == true)
               {
                  url = "https://accountdev.learning-portal.example/Account/Login?ReturnUrl=http%3A%2F%2F" +
                        DependencyService.Get<IDeviceInfo>().GetBundleIdentifier() + "-Account/Access&DeviceId=" +
                        devID + "&DeviceType=" + devType;
               }

               var loginView = new WebView
               {
                  Source = url
               };

               // Each navigation is compared against fixed portal addresses. The security-update
               // page, on Android only, collapses the footer row and makes the WebView the whole
               // page content. A bundle-identifier URL is treated as a sign-in result. The login
               // page with a root return restores the footer and home view, and the security page
               // is redirected to log-off.
               loginView.Navigating += (o, e) =>
               {
                  if (e.Url == "https://account.learning-portal.example/SecurityUpdate")
                  {
                     if (Device.RuntimePlatform == Device.Android)
                     {
                        // Row 1 of g_Container is the footer row; height 0 hides it until the
                        // root-return branch sets it back to 70.
                        g_Container.RowDefinitions[1].Height = new GridLength(0);
                        Content = loginView;
                     }
                  }

                  if (e.Url.StartsWith("http://" +
                                       DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower(),
                     StringComparison.OrdinalIgnoreCase))
                  {
                     // The redirect is parsed as a Uri and handed to the same handler used for
                     // incoming app links, which replaces the application's main page.
                     OnAppLinkRequestReceived(new Uri(e.Url));
                  }
                  if (e.Url == "https://account.learning-portal.example/Account/Login?ReturnUrl=%2F")
                  {
                     g_Container.RowDefinitions[1].Height = new GridLength(70);
                     // Restores g_Container as the page content, since the Android security-update
                     // branch may have replaced it with the WebView, then re-highlights Home and
                     // redraws the home view.
                     Content = g_Container;
                     ToggleHighlightedFooters("Home");
                     DrawHomeContainerPage(o_options);
                  }

                  if (e.Url == "https://account.learning-portal.example/Security")
                  {
                     var s_LogOffUrl = "https://account.learning-portal.example/Account/Logoff?ReturnUrl=http%3A%2F%2F" +
                                       DependencyService.Get<IDeviceInfo>().GetBundleIdentifier() +
                                       "-Account/Access&DeviceId=" +
                                       devID + "&DeviceType=" + devType;
                     loginView.Source = new Uri(s_LogOffUrl);
                  }
               };

               // The WebView replaces whatever the scroll view held; the footer stays visible
               // unless a later navigation collapses it.
               sv_Container.Content = loginView;
            }
         }
         catch (Exception ex)
         {
            // The alert uses the exception message as title and its Source as body.
            Device.BeginInvokeOnMainThread(() => { DisplayAlert(ex.Message, ex.Source, "OK"); });
         }
      }

      /// <summary>
      /// Checks location permission and, if not granted, shows a rationale when the platform asks
      /// for one, then requests it and takes the status from the result when present. onSuccess
      /// runs only for a granted status; otherwise an alert points the user to settings.
      /// </summary>
      private async Task GetLocationPermission(Action onSuccess)
      {
         var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);
         if (status != PermissionStatus.Granted)
         {
            if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Location))
            {
               await DisplayAlert("Location Required", "To access this feature you must first grant us access to use your location.", "OK");
            }
            var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Location);

            if (results.ContainsKey(Plugin.Permissions.Abstractions.Permission.Location))
            {
               status = results[Plugin.Permissions.Abstractions.Permission.Location];
            }
         }

         if (status == PermissionStatus.Granted)
         {
            onSuccess();
         }
         else
         {
            await DisplayAlert("Lacking required permissions.", "If you wish to access this feature, please first enable the location permission. This can be done in your settings.", "OK");
         }
      }

      /// <summary>
      /// Loads the stored UserToken as the device identifier, defaulting to an empty string if
      /// loading throws, and starts the anonymous Authenticate call whose result goes to
      /// AuthCompleted.
      /// </summary>
      private void SetUpSession()
      {
         string UserToken = "";
         try
         {
            UserToken =
               DependencyService.Get<ISettingsManager>().Load("UserToken");
         }
         catch
         {
            //ignored
         }

         // Any platform other than Android is reported as "Apple".
         string DeviceType = Device.RuntimePlatform == Device.Android ? "Android" : "Apple";
         // Sends the fixed public account name with the device, application and version details;
         // AuthCompleted receives the result when the call returns.
         _dataAccess.GetData("Authenticate",
            new List<Param>
            {
               new Param("Username", "appv2publicfacing"),
               new Param("Password", "<password>"),
               new Param("DeviceIdentifier", UserToken),
               new Param("DeviceType", DeviceType),
               new Param("ApplicationId", o_options.ApplicationId),
               new Param("Version", o_options.VersionLabelText),
            }, AuthCompleted);
      }

      /// <summary>
      /// A non-blank session string is stored and used to request the first page of five news
      /// items. A blank value, or any exception while reading the result, hides the splash so the
      /// page is usable without the remote data.
      /// </summary>
      private void AuthCompleted(IAsyncResult result)
      {
         try
         {
            var s = _dataAccess.GetObject<StringResult>(result);
            if (!string.IsNullOrWhiteSpace(s.Value))
            {
               _session = s.Value;
               _dataAccess.GetData("GetIndustryNews",
                  new List<Param>
                  {
                     new Param("ApplicationId", o_options.ApplicationId),
                     new Param("Page", 1),
                     new Param("PageSize", 5)
                  }, GetRSSNewsCompleted);
            }
            else
            {
               // Without a session none of the later steps run, so the news and resource spinners
               // keep spinning unless cached data was drawn.
               PlaceholderImageAnimatesAndShowHeaderFooter();
            }

         }
         catch (Exception e)
         {
            PlaceholderImageAnimatesAndShowHeaderFooter();
            if (e.Message == "Error writing headers" && _loginAttempts < 5)
            {
               _loginAttempts++;
            }
         }
      }

      /// <summary>
      /// Stores the news list, draws it on the main thread, and in parallel asks for the session's
      /// user. A positive MultiUserId becomes the placeholder user and triggers GetMultiUser. An
      /// exception while reading the news hides the splash instead.
      /// </summary>
      private void GetRSSNewsCompleted(IAsyncResult result)
      {
         try
         {
            l_IndustryNews = _dataAccess.GetList<RSSNewsFeed>(result, false);

            // Drawing must run on the main thread because this callback does not;
            // DrawIndustryNewsList also removes the splash.
            Device.BeginInvokeOnMainThread(() => DrawIndustryNewsList(l_IndustryNews));

            _dataAccess.GetData("GetUserSession",
               new List<Param>
               {
                  new Param("Session", _session)
               }, res =>
               {
                  var sessionObject = _dataAccess.GetObject<SessionObject>(res);
                  // A null session object ends the chain here, so the register button stays hidden
                  // and no resources are fetched.
                  if (sessionObject == null)
                     return;
                  if (sessionObject.MultiUserId > 0)
                  {
                     mu_Placeholder = new MultiUserExtended
                     {
                        MultiUserId = sessionObject.MultiUserId
                     };
                     _dataAccess.CallProcedure(_session, "GetMultiUser", new List<Param>
                     {
                        new Param("MultiUserId", "int", sessionObject.MultiUserId, "Input")
                     }, GetMultiUserCompleted);
                  }
               });
         }
         catch (Exception ex)
         {
            PlaceholderImageAnimatesAndShowHeaderFooter();
         }
      }

      /// <summary>
      /// Hides the splash by sliding its top panel up and its bottom panel down by half the page
      /// height over 500 ms, then making the overlay invisible. Several paths call it; once the
      /// overlay is invisible, or when it was never built, later calls do nothing.
      /// </summary>
      private void PlaceholderImageAnimatesAndShowHeaderFooter()
      {
         Device.BeginInvokeOnMainThread(() =>
         {
            if (g_ScreenImage != null && g_ScreenImage.IsVisible)
            {
               var animationTime = (uint)500; //This needs to be same as animation time on line below
               // Example: on an 800-unit page, each panel moves 400 units, far enough to leave the
               // screen from the middle.
               var height = Application.Current.MainPage.Height / 2;
               g_ScreenImageTop.TranslateTo(0, -height, animationTime, Easing.CubicIn);
               g_ScreenImageBottom.TranslateTo(0, height, animationTime, Easing.CubicIn);
               // The timer uses the same duration as the animations, so the overlay is hidden only
               // after both panels have finished moving.
               Device.StartTimer(TimeSpan.FromMilliseconds(animationTime), () =>
               {
                  // Shows the navigation bar on iOS and keeps it hidden on other platforms once
                  // the splash is gone.
                  NavigationPage.SetHasNavigationBar(this,
                     Device.RuntimePlatform == Device.iOS);
                  g_ScreenImage.IsVisible = false;
                  return false;
               });
            }
         });
      }

      /// <summary>
      /// Requires exactly one MultiUser row, then chains three calls. The first reads a
      /// configuration bit that decides whether the register button shows. The second loads the
      /// guest user's active resources in the landing category. The third loads all resources with
      /// category 0 and appends the thumbnail entries before drawing. Any exception ends the chain
      /// silently.
      /// </summary>
      private void GetMultiUserCompleted(IAsyncResult result)
      {
         try
         {
            var l = _dataAccess.GetList<MultiUser>(result);

            // Zero or several rows stop the chain, leaving the register button hidden and the
            // resource spinner in place.
            if (l.Count != 1)
            {
               return;
            }

            GuestMultiUserId = l[0].MultiUserId;

            // The bit is looked up for this application with fixed configuration table and key
            // ids; only its Value field is used below.
            _dataAccess.CallProcedure(_session, "Get_Generic_Bit",
               new List<Param>
               {
                  new Param("Id", null),
                  new Param("Parent_Id", o_options.ApplicationId),
                  new Param("Generic_Configuration_Table_Id", 79),
                  new Param("Generic_Configuration_Key_Id", 1555)
               }, resBit =>
               {
                  var l_RegisterOption = _dataAccess.GetList<Generic_Bit>(resBit);
                  Device.BeginInvokeOnMainThread(() =>
                  {
                     // Visible when at least one returned bit is true; a null or empty list hides
                     // the button.
                     btn_Register.IsVisible = l_RegisterOption != null && l_RegisterOption.Any(a => a.Value);
                  });

                  _dataAccess.CallProcedure(_session, "sp_MultiUsers_Resources",
                     new List<Param>
                     {
                        new Param("MultiUserId", GuestMultiUserId),
                        new Param("ResourceCategoryId", o_options.LandingResourceCategoryId),
                        new Param("Active", 1)
                     }, res =>
                     {
                        // Replaces any earlier or cached list with the server's result before the
                        // thumbnails are appended.
                        l_IndustryResources = _dataAccess.GetList<Resources>(res);

                        _dataAccess.GetData("GetResourcesByCategory",
                           new List<Param>
                           {
                              new Param("Session", _session),
                              new Param("CategoryId", 0)
                           }, res_Thumbnails =>
                           {
                              var l_Thumbnails = _dataAccess.GetList<Resources>(res_Thumbnails);
                              // Only rows of type "Thumbnail" are appended; the drawing method
                              // skips them as cards but uses them to resolve each card's image
                              // URL.
                              l_IndustryResources.AddRange(l_Thumbnails.Where(w => w.ResourceType == "Thumbnail").ToList());
                              Device.BeginInvokeOnMainThread(() => DrawIndustryResourcesList(l_IndustryResources));
                           });
                     });
               });
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Hides the splash, swaps the section's spinner for a horizontal strip of news cards, newest
      /// first, and gives each card the shared news tap recognizer. An image card shows the
      /// picture, date and title; a text card shows the date, title and HTML content. Exceptions
      /// are caught, so a failure leaves the section partly built.
      /// </summary>
      private void DrawIndustryNewsList(List<RSSNewsFeed> l_DrawNews)
      {
         try
         {
            PlaceholderImageAnimatesAndShowHeaderFooter();
            var scroll = new ScrollView
            {
               Orientation = ScrollOrientation.Horizontal,
               HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
               HeightRequest = 200
            };
            var layout = new StackLayout {Orientation = StackOrientation.Horizontal};
            scroll.Content = layout;

            // Index 2 is the spinner after a fresh DrawHomeContainerPage. If this method runs
            // again on the same grid, index 2 is the earlier strip added at the end, so that strip
            // is replaced instead.
            industryNews.Children.RemoveAt(2); //To show activity indicator just once

            // iOS shows up to five cards, other platforms up to three; Take returns fewer when the
            // list is shorter.
            var intRowCount = Device.RuntimePlatform == Device.iOS ? 5 : 3;
            foreach (var news in l_DrawNews.OrderByDescending(o => o.Create_Date).Take(intRowCount))
            {
               // ClassId carries the item's Url; Tap_NewsItem_Tapped finds the item in
               // l_IndustryNews by that Url, so it must match an entry there.
               var rss = new Frame
               {
                  IsClippedToBounds = true,
                  ClassId = news.Url,
                  BackgroundColor = Color.White,
                  Margin = new Thickness(10, 0),
                  Padding = 0,
                  HasShadow = false,
                  HeightRequest = Device.RuntimePlatform == Device.iOS ? 205 : 220,
                  WidthRequest = 220
              };

               var rss_grid = new Grid {IsClippedToBounds = true};

               rss.Content = rss_grid;
               // Only the first image URL is used, for a 130-unit image row above the date and a
               // star-height title row.
               if (news.ImageUrls?.Count > 0)
               {
                  rss_grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(130) });
                  rss_grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                  rss_grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                  var rss_image = new CachedImage
                  {
                     Source = ImageSource.FromUri(new Uri(news.ImageUrls[0])),
                     DownsampleToViewSize = true,
                     WidthRequest = 200,
                     HeightRequest = 130,
                     DownsampleHeight = 130,
                     DownsampleWidth = 200,
                     HorizontalOptions = LayoutOptions.Center,
                     VerticalOptions = LayoutOptions.Center,
                     Aspect = Device.RuntimePlatform == Device.iOS ? o_options.IndFillIOS ? Aspect.AspectFill : Aspect.AspectFit : Aspect.AspectFit,
                     Margin = 0,
                     
                  };

                  rss_grid.Children.Add(rss_image);

                  var rss_date = news.Create_Date;
                  
                  rss_grid.Children.Add(new FontLabel
                  {
                     Text = rss_date.ToString("dd MMM yy"),
                     HorizontalTextAlignment = TextAlignment.Start,
                     TextColor = o_options.DarkGrey,
                     FontFamily = o_options.TextFamily,
                     FontSize = 12,
                     Margin = new Thickness(10, 0)
                  }, 0, 1);

                  if (news.Title != null)
                  {
                     rss_grid.Children.Add(new FontLabel
                     {
                        Text = news.Title,
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = o_options.DarkerGrey,
                        FontFamily = o_options.TextFamilyBold,
                        FontSize = 14,
                        Margin = new Thickness(10, 0),
                        MaxLines = 2
                     }, 0, 2);
                  }
               }
               else
               {
                  // Text-only cards use three auto rows: date (row 0 by default), a title
                  // truncated to two lines, and up to six lines of HTML content.
                  rss_grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                  rss_grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                  rss_grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                  var rss_date = news.Create_Date;
                  rss_grid.Children.Add(new FontLabel
                  {
                     Text = rss_date.ToString("dd MMM yy"),
                     HorizontalTextAlignment = TextAlignment.Start,
                     TextColor = o_options.DarkGrey,
                     FontFamily = o_options.TextFamily,
                     FontSize = 11,
                     Margin = new Thickness(10, 5, 10, 0)
                  });

                  if (news.Title != null)
                  {
                     rss_grid.Children.Add(new FontLabel
                     {
                        Text = news.Title,
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = o_options.DarkerGrey,
                        FontFamily = o_options.TextFamilyBold,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 14 : 12,
                        Margin = new Thickness(10, 0),
                        MaxLines = 2,
                        LineBreakMode = LineBreakMode.TailTruncation
                     }, 0, 1);
                  }

                  if (news.Content != null)
                  {
                     rss_grid.Children.Add(
                        new HtmlView
                        {
                           Text = news.Content.Replace("�", "'"),
                           HorizontalTextAlignment = TextAlignment.Start,
                           TextColor = o_options.DarkerGrey,
                           FontFamily = o_options.TextFamily,
                           FontSize = Device.RuntimePlatform == Device.iOS ? 14 : 12,
                           Margin = new Thickness(10, 5),
                           MaxLines = 6,
                           LineBreakMode = LineBreakMode.TailTruncation,
                        }, 0, 2);
                  }
               }

               // The same recognizer instance is added to every card.
               rss.GestureRecognizers.Add(tap_NewsItem);

               layout.Children.Add(rss);
            }

            industryNews.Children.Add(scroll, 0, 1);
         }
         catch (Exception ex)
         {
            var message_ = ex.Message;
         }
      }

      /// <summary>
      /// Recolours the main navigation bar, requires connectivity, then looks up the tapped card's
      /// item by Url. It wraps the item as an active RSS NewsWithReadFlag with a fixed author and
      /// opens it with the placeholder DataManager. Senders other than a Frame are ignored.
      /// </summary>
      private void Tap_NewsItem_Tapped(object sender, EventArgs e)
      {
         ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = o_options.NavBarBackground;
         ((NavigationPage)Application.Current.MainPage).BarTextColor = o_options.NavBarText;

         if (settingsManager == null || (settingsManager.InternetConnectionStatus() == "no connection"))
         {
            DisplayAlert("Notice", "You must have internet connection to view news.", "Close");
            return;
         }

         if (sender is Frame fr_Sender)
         {
            if (placeholderData == null)
            {
               placeholderData = new DataManager(_session, o_options, mu_Placeholder, null, _dataAccess);
            }

            // FirstOrDefault returns the first item whose Url equals the ClassId; with duplicate
            // Urls, the earlier item in l_IndustryNews is the one opened.
            var ind = l_IndustryNews.FirstOrDefault(f => f.Url == fr_Sender.ClassId);
            var nw_News = new NewsWithReadFlag
            {
               Active = 1,
               NewsTitle = ind.Title,
               NewsContent = ind.Content,
               CreateDate = ind.Create_Date,
               NewsType = "RSS",
               ImageUrls = ind.ImageUrls,
               Url = ind.Url,
               Author = "Industry News"
            };

            HelperMethods.OpenNewsItem(placeholderData, nw_News);
         }
      }

      /// <summary>
      /// Wraps news content in a minimal HTML document after ConvertUnicode; on iOS the head also
      /// adds a 10-pixel vertical margin to span elements.
      /// </summary>
      private string NewsContentWithHTML(string _newscontent)
      {
         if (Device.RuntimePlatform == Device.iOS)
         {
            return
               "<!DOCTYPE html><html><head><style>span { margin: 10px 0; }</style></head><body>" +
               StringExtentions.ConvertUnicode(_newscontent) + "</body></html>";
         }
         else
         {
            return
               "<!DOCTYPE html><html><head><style></style></head><body>" +
               StringExtentions.ConvertUnicode(_newscontent) + "</body></html>";
         }
      }

      /// <summary>
      /// Formats Live_Start_Date as a short relative age, preferring translated phrases in which
      /// "~" marks where the number goes and falling back to English. It reads
      /// Live_Start_Date.Value, so the date must be set.
      /// </summary>
      private string TimeCreated(NewsWithReadFlag nw)
      {
         string s_translatedTimeAndValue = "";
         string s_translatedTimeValueOnly = "";

         // Any date in a different calendar year is shown absolutely, for example "4 Mar 22",
         // before any relative wording is tried.
         if (nw.Live_Start_Date.Value.Date.Year != DateTime.Now.Date.Year)
         {
            return nw.Live_Start_Date.Value.ToString("d MMM yy");
         }

         if (nw.Live_Start_Date.Value.Date == DateTime.Now.Date)
         {
            if (DateTime.Now.Hour == nw.Live_Start_Date.Value.Hour)
            {
               // Same day and hour: for a start at 14:05, "Just now" holds while the current
               // minute is at most 7; at 14:20 the count is 20 − 5 = 15 minutes.
               if (DateTime.Now.Minute <= (nw.Live_Start_Date.Value.AddMinutes(2)).Minute)
               {
                  return HelperMethods.GetTranslationText("Just now", DataManagerShell);
               }
               else
               {
                  s_translatedTimeValueOnly = (DateTime.Now.Minute - nw.Live_Start_Date.Value.Minute).ToString();
                  s_translatedTimeAndValue =
                     HelperMethods.GetTranslationText("minutes ago", DataManagerShell);
                  // A translation without "~" cannot take the number, so the English phrase is
                  // built instead; with "~", the count replaces it.
                  if (!s_translatedTimeAndValue.Contains("~"))
                  {
                     return s_translatedTimeValueOnly + " minutes ago";
                  }
                  else
                  {
                     return s_translatedTimeAndValue.Replace("~", s_translatedTimeValueOnly);
                  }
               }
            }
            else
            {
               // Same day, different hour: a start at 13:30 viewed at 14:10 gives "1 hour ago";
               // viewed at 16:10 it gives 16 − 13 = 3 hours.
               if (DateTime.Now.Hour == nw.Live_Start_Date.Value.AddHours(1).Hour)
               {
                  return HelperMethods.GetTranslationText("1 hour ago", DataManagerShell);
               }
               else
               {
                  s_translatedTimeValueOnly = (DateTime.Now.Hour - (nw.Live_Start_Date.Value.Hour)).ToString();
                  s_translatedTimeAndValue =
                     HelperMethods.GetTranslationText("hours ago", DataManagerShell);
                  if (!s_translatedTimeAndValue.Contains("~"))
                  {
                     return s_translatedTimeValueOnly + " hours ago";
                  }
                  else
                  {
                     return s_translatedTimeAndValue.Replace("~", s_translatedTimeValueOnly);
                  }
               }
            }
         }
         else
         {
            // A different day within seven days: exactly the next day gives "1 day ago", otherwise
            // the day-of-year difference, which is valid because the year check above guarantees
            // the same year.
            if (DateTime.Now.Date <= nw.Live_Start_Date.Value.Date.AddDays(7))
            {
               if (DateTime.Now.Date == nw.Live_Start_Date.Value.Date.AddDays(1))
               {
                  return HelperMethods.GetTranslationText("1 day ago", DataManagerShell);
               }
               else
               {
                  s_translatedTimeValueOnly =
                     (DateTime.Now.DayOfYear - nw.Live_Start_Date.Value.DayOfYear).ToString();
                  s_translatedTimeAndValue =
                     HelperMethods.GetTranslationText("days ago", DataManagerShell);
                  if (!s_translatedTimeAndValue.Contains("~"))
                  {
                     return s_translatedTimeValueOnly + " days ago";
                  }
                  else
                  {
                     return s_translatedTimeAndValue.Replace("~", s_translatedTimeValueOnly);
                  }
               }
            }
            else
            {
               // Older dates in the current year show day and month, formatted with a culture made
               // from the two-letter UI language code.
               var ci = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture
                  .TwoLetterISOLanguageName);
               return nw.Live_Start_Date.Value.ToString("d MMM", ci);
            }
         }
      }

      /// <summary>
      /// Replaces the resources spinner with a horizontal strip of resource cards from the landing
      /// category. Entries of type Thumbnail or Category are excluded. Each card shows a thumbnail
      /// URL or a type-based embedded icon, plus a two-line description, and carries the shared
      /// resource tap recognizer.
      /// </summary>
      private void DrawIndustryResourcesList(List<Resources> l_DrawResources)
      {
         var resource_scroll = new ScrollView
         {
            Orientation = ScrollOrientation.Horizontal,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            HeightRequest = 150
         };
         var resource_layout = new StackLayout { Orientation = StackOrientation.Horizontal };
         resource_scroll.Content = resource_layout;

         // Same index rule as the news list: position 2 is the spinner after a fresh draw, or the
         // previous strip on a repeat draw.
         industryResources.Children.RemoveAt(2); //To show activity indicator just once

         var l_OrderedResource = new List<Resources>();

         // Resources with a DisplayOrder come first, in ascending order; those without one follow,
         // sorted by Description. For example, orders 2 and 1 plus an unordered "Guide" give 1, 2,
         // Guide.
         foreach (var ov_Order in l_DrawResources.Where(c => c.ResourceType != "Thumbnail" && c.ResourceType != "Category" && c.DisplayOrder.HasValue && c.ResourceCategoryId == o_options.LandingResourceCategoryId).OrderBy(a => a.DisplayOrder.Value))
         {
            l_OrderedResource.Add(ov_Order);
         }
         
         foreach (var ov in l_DrawResources.Where(c => c.ResourceType != "Thumbnail" && c.ResourceType != "Category" && !c.DisplayOrder.HasValue && c.ResourceCategoryId == o_options.LandingResourceCategoryId).OrderBy(b => b.Description))
         {
            l_OrderedResource.Add(ov);
         }

         if (Device.RuntimePlatform == Device.Android)
         {
            // Android shows at most the first five of this ordering; other platforms show all.
            l_OrderedResource = l_OrderedResource.Take(5).ToList();
         }
         
         foreach (var ind in l_OrderedResource)
         {
            var frame = new Frame
            {
               ClassId = ind.ResourceId.ToString(),
               BackgroundColor = Color.White,
               Margin = new Thickness(10, 0),
               Padding = 0,
               HasShadow = false,
               HeightRequest = 150,
               WidthRequest = 130
            };

            var image = new CachedImage
            {
               DownsampleToViewSize = true,
               WidthRequest = 130,
               HeightRequest = 130,
               HorizontalOptions = LayoutOptions.CenterAndExpand,
               VerticalOptions = LayoutOptions.CenterAndExpand,
               Aspect = Aspect.AspectFit,
               Margin = 0,
            };

            var resource = new Grid { Margin = 0, Padding = 0 };
            resource.RowDefinitions.Add(new RowDefinition() {Height = new GridLength(110) });
            resource.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            resource.Children.Add(image);

            // The thumbnail is the entry whose ResourceId equals this card's ThumbnailResourceId
            // and which has a ThumbnailUrl; such entries come from the thumbnail rows appended in
            // GetMultiUserCompleted.
            var fr_Image = l_DrawResources.FirstOrDefault(f => f.ResourceId == ind.ThumbnailResourceId && f.ThumbnailUrl != null);

            if (fr_Image != null)
            {
               image.Source = ImageSource.FromUri(new Uri(fr_Image.ThumbnailUrl));
            }
            else
            {
               // Without a thumbnail, the lower-cased ResourceType picks an embedded icon;
               // unlisted types, for example "zip", get the folder icon.
               switch (ind.ResourceType.ToLower())
               {
                  case "url":
                     image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookUrl.png");
                     break;
                  case "pdf":
                  case "pdf prompt":
                  case "pdf readonly":
                     image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookPDF.png");
                     break;
                  case "image":
                  case "jpeg":
                  case "bmp":
                     image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookImage.png");
                     break;
                  case "xlsx":
                  case "csv":
                  case "xls":
                     image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookXLS.png");
                     break;
                  case "doc":
                  case "docx":
                     image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookDoc.png");
                     break;
                  case "ppt":
                  case "pptx":
                     image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookPPT.png");
                     break;
                  case "mp3":
                  case "wav":
                     image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookAudio.png");
                     break;
                  case "mp4":
                  case "mov":
                     image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookVideo.png");
                     break;
                  default:
                     image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookFolder.png");
                     break;
               }
            }

            resource.Children.Add(new FontLabel
            {
               Text = ind.Description,
               HorizontalTextAlignment = TextAlignment.Start,
               TextColor = o_options.DarkerGrey,
               FontFamily = o_options.TextFamilyBold,
               FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 11,
               Margin = new Thickness(10, 0),
               MaxLines = 2,
               LineBreakMode = LineBreakMode.TailTruncation
            }, 0, 1);

            frame.Content = resource;

            resource_layout.Children.Add(frame);


            frame.GestureRecognizers.Add(tap_ResourceItem);
         }

         industryResources.Children.Add(resource_scroll, 0, 1);
      }

      /// <summary>
      /// Recolours the main navigation bar, requires connectivity and ignores taps within a second
      /// of the previous one. A known resource opens directly when its FileName is an http or https
      /// address; otherwise a storage URL is requested first. An unknown id opens the bookshelf for
      /// the landing category.
      /// </summary>
      private void Tap_ResourceItem_Tapped(object sender, EventArgs e)
      {
         ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = o_options.NavBarBackground;
         ((NavigationPage)Application.Current.MainPage).BarTextColor = o_options.NavBarText;

         if (settingsManager == null || (settingsManager.InternetConnectionStatus() == "no connection"))
         {
            DisplayAlert("Notice", "You must have internet connection to view Resources.", "Close");
            return;
         }

         if (ResourceTapped)
            return;

         ResourceTapped = true;

         var fr_Sender = (Frame) sender;

         int i_ResourceIdToLoad = 0;
         // A ClassId that does not parse leaves the id at 0, which normally matches no resource
         // and so leads to the bookshelf branch.
         int.TryParse(fr_Sender.ClassId, out i_ResourceIdToLoad);

         var res = l_IndustryResources.FirstOrDefault(f => f.ResourceId == i_ResourceIdToLoad);
         if (res != null)
         {
            if (placeholderData == null)
            {
               placeholderData = new DataManager(_session, o_options, mu_Placeholder, null, _dataAccess);
            }
            if (res.FileName.ToLower().StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                res.FileName.ToLower().StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
               OpenBookshelfItem(placeholderData, Convert.ToInt32(res.ResourceId), res.FileName, res.Description,
                  res.ResourceType);
            }
            else
            {
               placeholderData.DataAccess.GetData("GetAzureStorageUrl",
               new List<Param>
               {
                  new Param("Session", placeholderData.SessionId),
                  new Param("ContainerName", "resources"),
                  new Param("FileName", Convert.ToInt32(res.ResourceId) + "_" + res.FileName)
               }, res_Azure =>
               {
                  var sr_Url = placeholderData.DataAccess.GetObject<StringResult>(res_Azure);
                  // Runs in the GetAzureStorageUrl callback; the returned string value is the
                  // address passed to OpenBookshelfItem.
                  OpenBookshelfItem(placeholderData, Convert.ToInt32(res.ResourceId), sr_Url.Value, res.Description,
                     res.ResourceType);
               });
            }
         }
         else
         {
            if (placeholderData == null)
            {
               placeholderData = new DataManager(_session, o_options, mu_Placeholder, null, _dataAccess);
            }
            Navigation.PushAsync(new Bookshelf(placeholderData, o_options.LandingResourceCategoryId, null, false));
         }

         // The debounce is released after one second whether or not the resource has opened by
         // then.
         Device.StartTimer(TimeSpan.FromSeconds(1), () =>
         {
            ResourceTapped = false;
            return false;
         });
      }

      /// <summary>
      /// Chooses how to show a resource from the file type of Url. Url types get an HTML page with
      /// the address as a full-width image in a CustomWKWebView. On Android, other non-video types
      /// open through the device layer or the system. The remaining cases push a WebView page on
      /// iOS, hand off to the system on Android, and on other platforms either start a download or
      /// push a WebView page with a loading spinner.
      /// </summary>
      private void OpenBookshelfItem(DataManager dm, int ResourceId, string Url, string Description,
         string resourceType = null)
      {
         var openPage = new Grid {BackgroundColor = Color.White};
         var pageLoader = new ActivityIndicator
         {
            Color = dm.Options.ActivityIndicatorColor,
            IsVisible = true,
            IsEnabled = true,
            IsRunning = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
         };
         // The spinner sits in cell 0,0 of openPage and is removed on the first Navigated event of
         // a WebView added there.
         openPage.Children.Add(pageLoader, 0, 0);

         if (Url.GetFileType() == FileType.Url)
         {
            Device.BeginInvokeOnMainThread(() =>
            {
               // The address goes through HelperMethods.GetUrl and is placed as the src of a
               // full-width image on a white page.
               var html =
                  "<html><head><style type=\"text/css\"> " + 
                  "html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } " +
                  "</style></head><body>"+
                   "<div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" +
                  Forms.HelperMethods.GetUrl(Url) + "\" /></div>" +
                  "</body></html>";

               var contentPage = new ContentPage {Title = Description, BackgroundColor = dm.Options.PageBackground};
               NavigationPage.SetHasNavigationBar(contentPage, dm.Options.ShowNavBarMenu);
               var wv = new CustomWKWebView
               {
                  BackgroundColor = dm.Options.PageBackground,
                  IsVisible = true
               };
               openPage.Children.Add(wv, 0, 0);
               wv.Navigated += (sender, e) =>
               {
                  Device.BeginInvokeOnMainThread(() =>
                  {
                     // Guards against a second Navigated event: once the spinner has been removed,
                     // later events do nothing.
                     if (pageLoader == null || !openPage.Children.Contains(pageLoader))
                        return;
                     wv.IsVisible = true;
                     openPage.Children.Remove(pageLoader);
                  });
               };

               wv.Source = new HtmlWebViewSource { Html = html };
               Navigation.PushAsync(contentPage);

               contentPage.Content = wv;
               Interlocked.Exchange(ref _isNavigating, 0);
            });
            return;
         }

         // Android, excluding video and Url types, which were handled above or fall through to the
         // main-thread branch below.
         if (Device.RuntimePlatform == Device.Android &&
             Url.GetFileType() != FileType.Video &&
             Url.GetFileType() != FileType.Url)
         {

            if (Url.GetFileType() == FileType.Pdf)
            {
               var dev = DependencyService.Get<IDevice>();
               if (dev != null)
               {
                  // On devices reporting an old API level, a PDF needs storage permission: without
                  // it an alert is shown; with it the device layer opens the document and reports
                  // progress to IntentHandler. Newer devices open the encoded address in a new
                  // page.
                  if (dev.OldAPILevel())
                  {
                     try
                     {
                        // The permission check runs asynchronously on the main thread, so the
                        // method returns and resets _isNavigating before the check finishes.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                           var status =
                              await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                           if (status != PermissionStatus.Granted)
                           {
                              await DisplayAlert(HelperMethods.GetTranslationText("Need Access", dm), HelperMethods.GetTranslationText("This app requires access to storage in order to download files", dm), "OK");
                              
                           }

                           else
                           {
                              DependencyService
                                 .Get<IDevice>()
                                 .IntentDocument(ResourceId, Url, IntentHandler, resourceType);
                           }

                        });
                     }
                     catch
                     {
                        //ignored
                     }
                  }
                  else
                  {
                     // Non-ASCII characters are encoded and spaces become %20 before the address
                     // is opened.
                     Forms.HelperMethods.OpenLinkInNewPage(Url.EncodeNonAsciiCharacters().Replace(" ", "%20"));
                  }
               }
               else
               {
                  // Without an IDevice implementation the PDF address is opened by the system
                  // instead.
                  Device.OpenUri(new Uri(Url));
               }
            }
            else
            {
               Device.OpenUri(new Uri(Url));
            }

            Interlocked.Exchange(ref _isNavigating, 0);
            return;
         }

         Device.BeginInvokeOnMainThread(() =>
         {
            var contentPage = new ContentPage {Title = Description, BackgroundColor = dm.Options.PageBackground};
            NavigationPage.SetHasNavigationBar(contentPage, dm.Options.ShowNavBarMenu);
            // iOS shows the resource in a WebView page; Android, reached here only for video,
            // hands the address to the system.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
               if (Device.RuntimePlatform == Device.Android)
               {
                  Device.OpenUri(new Uri(Forms.HelperMethods.GetUrl(Url)));
               }
               else
               {
                  var wv = new WebView
                  {
                     BackgroundColor = dm.Options.PageBackground,
                     Source = Forms.HelperMethods.GetUrl(Url)
                  };
                  contentPage.Content = wv;
                  Navigation.PushAsync(contentPage);
               }
            }
            else
            {
               var urlToLoad = Forms.HelperMethods.GetUrl(Url);
               // Addresses served by the fixed secure storage handler are downloaded through
               // DownloadPDFFile, and a page with only a spinner and no navigation bar is pushed.
               if (urlToLoad.Contains(
                  "http://www.learning-files.example/SecureHandlers/AzureStorage.ashx"))
               {
                  DependencyService.Get<DownloadPDFFile>().RunThis(urlToLoad, resourceType);
                  contentPage.Content = new ActivityIndicator
                     {Color = dm.Options.ActivityIndicatorColor, IsEnabled = true, IsRunning = true};
                  NavigationPage.SetHasNavigationBar(contentPage, false);
                  Navigation.PushAsync(contentPage);
               }
               else
               {
                  var wv = new WebView
                  {
                     BackgroundColor = dm.Options.PageBackground,
                     IsVisible = true,
                     Source = urlToLoad
                  };
                  openPage.Children.Add(wv, 0, 0);

                  wv.Navigated += (sender, e) =>
                  {
                     Device.BeginInvokeOnMainThread(() =>
                     {
                        if (pageLoader == null || !openPage.Children.Contains(pageLoader))
                           return;
                        wv.IsVisible = true;
                        openPage.Children.Remove(pageLoader);
                     });
                  };

                  contentPage.Content = openPage;
                  Navigation.PushAsync(contentPage);
               }
            }

            // Runs inside the main-thread action, after the page has been pushed or the address
            // handed off.
            Interlocked.Exchange(ref _isNavigating, 0);
         });
      }

      /// <summary>
      /// Progress callback for documents opened through the device layer. Null events and events
      /// that are neither complete nor failed are ignored. A failed download's file is deleted, and
      /// every completed or failed file is queued for later removal.
      /// </summary>
      private void IntentHandler(
         DownloadEventArgs downloadArgs)
      {
         if (downloadArgs == null || (!downloadArgs.Complete && downloadArgs.Exception == null))
            return;

         if (downloadArgs.Exception != null)
         {
            // DeleteAsync is started but not awaited; the file is queued below whether or not the
            // deletion has finished.
            downloadArgs.File.DeleteAsync();
         }

         _filesToRemoveOnAppearing.Add(downloadArgs.File);
      }

      /// <summary>
      /// Filled by IntentHandler with downloaded files that are to be removed later.
      /// </summary>
      private List<PCLStorage.IFile> _filesToRemoveOnAppearing = new List<PCLStorage.IFile>();

      /// <summary>
      /// Returning true consumes the hardware back button, so pressing it leaves the landing page
      /// in place.
      /// </summary>
      protected override bool OnBackButtonPressed()
      {
         return true;
      }

      /// <summary>
      /// Declared for subscribers; nothing in this page's code raises it.
      /// </summary>
      public event EventHandler<LoginSuccessfulEventArgs> LoginSuccessful;
   }
}
