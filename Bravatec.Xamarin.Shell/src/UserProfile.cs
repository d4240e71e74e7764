/*
 * Builds a profile page for one user as a scrolling grid: a circular picture over a bordered card
 * with name, position, start date and bio, plus a badge panel unless a multi-level setting turns
 * it off. User data loads through a chain of asynchronous procedure calls, each callback starting
 * the next: user record, picture id, sites (only when DataManager has none cached), audit trail,
 * site info and bio config, ending in DrawPage on the main thread. Badge data loads in a separate
 * chain that merges earned records with lookup entries, names, descriptions and icons before
 * DrawBadges fills the grid. When the profile is the signed-in user's own, the page also lets them
 * edit the bio, open the account page and upload a new picture in chunks. Fields set by one
 * callback are read by later ones, so each chain relies on its steps running in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controllers;
using Bravatec.Xamarin.Forms.Enums;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using Plugin.DeviceInfo;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    using ImageCircle = Bravatec.Xamarin.Forms.ImageCircle;
    /// <summary>
    /// The page keeps all of its state in fields; the constructor builds the layout with
    /// placeholder content, and the asynchronous callbacks below fill those fields in and update
    /// the controls.
    /// </summary>
    public class UserProfile : MenuContainerPage
    {
        private readonly ScrollView sv_info;
        private ILoadingOverlayControl _overlayController;

        /// <summary>
        /// Resolved lazily through DependencyService on first use and cached; if Get returns null,
        /// the ?? makes the next access try again.
        /// </summary>
        public ILoadingOverlayControl OverlayController => _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());

        private StackLayout sl_Public;
        private StackLayout sl_Private;
        private Label name, jobDescription, startDate;
        private Frame bioFrame;
        private Grid fr_DisplayBadges, fr_Badges;
        internal FontLabel lbl_Bio;
        List<Descendant> Descendants;
        private SiteInformation _siteInfo;
        DataManager DataManager;
        private StackLayout sl_FilterList;
        private FontLabel fl_MyBadges,fl_AllBadges;

        double ProfileTopHeight = 120;

        private List<ProductsUsed> ProductsUsed { get; set; } = new List<ProductsUsed>();

        private List<ValidProduct> ValidProducts { get; set; } = new List<ValidProduct>();

        readonly List<Editor> EditableInfo = new List<Editor>();

        /// <summary>
        /// The picture tap is attached only when the user may edit; BadgeTap is one recognizer
        /// shared by both filter labels, and its handler tells them apart by sender.
        /// </summary>
        TapGestureRecognizer changeProfilePictureTap = new TapGestureRecognizer();
        TapGestureRecognizer ImageTap = new TapGestureRecognizer();
        TapGestureRecognizer BadgeTap = new TapGestureRecognizer();

        Grid mainGrid,
             bioGrid;

        readonly ActivityIndicator imageLoader;
        ActivityIndicator pictureLoader;
        ActivityIndicator userInfoActivityIndicator;

        readonly bool hasSearchBar;
        /// <summary>
        /// Set when the first chunk is about to be sent and cleared when the upload ends or fails;
        /// a new picture tap returns early while it is true.
        /// </summary>
        bool isUploading;
        bool editMode;
        bool hasDrawnProducts;
        readonly bool hasMessageButton;
        readonly bool hasEditPermission;

        CachedImage changeProfilePictureWin, changeProfilePicture, imageOverlay;
        ImageCircle profilePicture;
        FFImageLoading.Svg.Forms.SvgCachedImage editButton;

        /// <summary>
        /// Holds the bytes still to send, the upload id and the chunk counter across the chunk
        /// callbacks; a new instance replaces it each time a picture is chosen.
        /// </summary>
        FileUpload fileUpload;
        /// <summary>
        /// Initialised here so TogglePictureUploadIndicator can always set IsVisible on it; the
        /// constructor replaces it with the real button only when the user may edit.
        /// </summary>
        Button btn_ManageAccount = new Button();

        /// <summary>
        /// Read only after a successful upload, when it is a QuizHome, to hand it the new picture
        /// address.
        /// </summary>
        object _parentPage;
        private int ProfileId { get; set; }
        internal string ProfileBio { get; set; }
        private int ProfilePictureId { get; set; }

        /// <summary>
        /// Bio configuration rows from GetBioCompleted; the Value of the last row becomes
        /// ProfileBio.
        /// </summary>
        internal List<Generic_Configuration> config;

        internal MultiUser MultiUser { get; set; }
        private List<GetAuditTrailProfileSummaryResult> AuditTrailProfileSummary { get; set; }

        private bool CompanyOnlyBadges = false;

        /// <summary>
        /// Earned badge records for this profile, as returned by the campusbadges call.
        /// </summary>
        private List<CampusBadges> l_MIRIVOBadgeData = new List<CampusBadges>();
        /// <summary>
        /// Badges that ended up with an icon, a name and a description; this is the list the
        /// filters and the Back tile redraw from.
        /// </summary>
        private List<MIRIVOBadgeData> l_BadgesToReturn = new List<MIRIVOBadgeData>();
        /// <summary>
        /// Title configuration rows, global ones first and then those parented to the account's
        /// MultiId; used to pick which name links apply.
        /// </summary>
        private List<Generic_Configuration> l_BadgeTitles = new List<Generic_Configuration>();

        /// <summary>
        /// Badge lookup entries: the account-specific ones first, then the global ones appended;
        /// earned flags, names, descriptions and icons are written into these objects.
        /// </summary>
        private List<MIRIVOBadgeData> l_AllBadges = new List<MIRIVOBadgeData>();

        #region Public

        /// <summary>
        /// Builds the whole layout synchronously with blank labels and a running spinner, then
        /// starts the user data chain and, when badges are enabled, the badge chain; nothing waits
        /// for either to finish.
        /// </summary>
        public UserProfile(DataManager dataManager, int? profileId = null, object parentPage = null) : base(false)
        {
            DataManager = dataManager;
            // Default bio shown until GetBioCompleted finds a configured value.
            ProfileBio = HelperMethods.GetTranslationText("Not set", DataManager);

            _parentPage = parentPage;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            BackgroundColor = dataManager.Options.PageBackground;

            // No profile id means the page shows the signed-in user's own profile.
            if (profileId == null)
            {
                profileId = DataManager.MultiUser.MultiUserId;
            }

            hasMessageButton = hasMessageButton && profileId != DataManager.MultiUser.MultiUserId;
            // Edit permission needs the profile to be the signed-in user's own and the account's
            // MultiId to differ from the one value excluded here; every edit control below depends
            // on this flag.
            hasEditPermission = profileId == DataManager.MultiUser.MultiUserId && DataManager.MultiUser.MultiId != 93691;
            ProfileId = (int)profileId;

            Title = HelperMethods.GetTranslationText("User Profile", DataManager);

            // With 150, rows 0 and 1 are 75 high each; the picture spans both rows while the bio
            // card starts at row 1, so the lower half of the picture overlaps the top of the card.
            var optionHeight = 150;

            // Rows 0 and 1 hold the picture and the card's top, row 2 the rest of the card, row 3
            // the badge filter panel and row 4 the badge tiles.
            mainGrid = new Grid
            {
                Margin = new Thickness(5, 15, 5, 5),
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((optionHeight) / 2, GridUnitType.Absolute) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((optionHeight) / 2, GridUnitType.Absolute) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var profilePictureGrid = new Grid
            {
                BackgroundColor = Color.Transparent
            };

            profilePictureGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((optionHeight) / 2, GridUnitType.Absolute) });
            profilePictureGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((optionHeight) / 2, GridUnitType.Absolute) });

            bioGrid = new Grid
            {
                RowSpacing = 0
            };

            bioFrame = new Frame
            {
                HasShadow = false,
                BorderColor = Color.LightGray,
                BackgroundColor = Color.White,
                Content = bioGrid,
                Margin = 5,
                Padding = new Thickness(0, 10, 0, 10)
            };

            // The first 75-high row inside the card leaves room for the half of the picture that
            // overlaps it; rows 1 to 4 hold names, the Bio heading, the bio text and the account
            // button.
            bioGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((optionHeight) / 2, GridUnitType.Absolute) });
            bioGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            bioGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            bioGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            bioGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            profilePicture = new ImageCircle
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                ClassId = "unchanged",
                BorderColor = Color.White,
                BorderWidth = 2,
                WidthRequest = optionHeight,
                HeightRequest = optionHeight,
                DownsampleToViewSize = true
            };
            // Column 0, rows 0 to 1 of the picture grid, so the picture fills both 75-high rows.
            profilePictureGrid.Children.Add(profilePicture, 0, 1, 0, 2);

            if (hasEditPermission)
            {
                profilePicture.GestureRecognizers.Add(changeProfilePictureTap);
                changeProfilePictureTap.Tapped += ChangeProfilePictureTap_Tapped;
            }

            // Hidden at first; TogglePictureUploadIndicator shows it over the picture while an
            // upload runs.
            pictureLoader = new ActivityIndicator { Color = Color.White, IsRunning = false, IsVisible = false, HeightRequest =30, WidthRequest =30 };

            profilePictureGrid.Children.Add(pictureLoader, 0, 1, 0, 2);

            // Running from the start and hidden only at the end of DrawPage, so it stays visible
            // if the user data chain stops early.
            userInfoActivityIndicator = new ActivityIndicator
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true
            };

            profilePictureGrid.Children.Add(userInfoActivityIndicator, 0, 1, 0, 2);

            var nameGrid = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 5
            };

            name = new FontLabel
            {
                Text = " ",
                FontFamily = dataManager.Options.TextFamilyBold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 24,
                Margin = new Thickness(0, 10, 0, 10)
            };

            nameGrid.Children.Add(name);

            jobDescription = new FontLabel
            {
                Text = " ",
                FontFamily = dataManager.Options.TextFamilyBold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 16
            };
            nameGrid.Children.Add(jobDescription);

            startDate = new FontLabel
            {
                Text = " ",
                FontFamily = dataManager.Options.TextFamilyLight,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 10)
            };

            nameGrid.Children.Add(startDate);
            // Row 1 of the card, directly below the space kept for the overlapping picture.
            bioGrid.Children.Add(nameGrid, 0, 1);

            // Added to the same cell as the names and aligned to its end, so it draws as a divider
            // along the bottom of row 1.
            bioGrid.Children.Add(new BoxView { BackgroundColor = Color.LightGray, HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End }, 0, 1);

            if (hasEditPermission)
            {
                // Divider at the bottom of the bio row, only present together with the account
                // button in row 4.
                bioGrid.Children.Add(new BoxView { BackgroundColor = Color.LightGray, HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End }, 0, 3);

                btn_ManageAccount = new Button
                {
                    Text = HelperMethods.GetTranslationText("Manage your account", DataManager),
                    BackgroundColor = dataManager.Options.ButtonBackground,
                    TextColor = dataManager.Options.ButtonText,
                    CornerRadius = 5,
                    Margin = new Thickness(10, 15, 10, 10)
                };
                // Shows a transfer overlay for three seconds unless one is already visible, then
                // pushes the account page whether or not the overlay was shown.
                btn_ManageAccount.Clicked += (object sender, EventArgs e) =>
                {
                    if (OverlayController != null && !OverlayController.IsOverlayVisible())
                    {
                        OverlayController.ShowOverlay();
                        OverlayController.ChangeOverlayText(HelperMethods.GetTranslationText("Transferring to your account page", DataManager));
                        // Returning false from the timer callback makes it run once.
                        Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                        {
                            OverlayController.HideOverlay();
                            return false;
                        });
                    }

                    // The stored token is decrypted with the device id passed alongside it, and
                    // the result, the device id and the platform name go into the account page
                    // address as query values.
                    string DeviceId = CrossDeviceInfo.Current.Id;
                    string device = Device.RuntimePlatform;
                    string token = DependencyService.Get<ISettingsManager>().DecryptToken(DependencyService.Get<ISettingsManager>().Load("ApiAuthToken"), DeviceId);

                    AccountsSecurity sk = new AccountsSecurity($"https://account.portal.example/Security?-Account%2FAccess&Token={token}&DeviceId={DeviceId}&DeviceType={device}");
                    Navigation.PushAsync(sk);
                };
                bioGrid.Children.Add(btn_ManageAccount, 0, 4);
            }

            // The Bio heading shares row 2 with the edit icon, which is aligned to the end of the
            // same cell.
            bioGrid.Children.Add(new FontLabel
            {
                Text = HelperMethods.GetTranslationText("Bio", DataManager),
                Margin = new Thickness(15, 25, 0, 0),
                FontFamily = dataManager.Options.TextFamilyBold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 14
            }, 0, 2);

            if (hasEditPermission)
            {
                editButton = new FFImageLoading.Svg.Forms.SvgCachedImage
                {
                    HeightRequest = 35,
                    WidthRequest = 35,
                    Source = FFImageLoading.Svg.Forms.SvgImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EditIconBlack.svg"),
                    Margin = new Thickness(0, 15, 15, 0),
                    IsVisible = true,
                    IsEnabled = true,
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.End
                };
                bioGrid.Children.Add(editButton, 0, 2);
                editButton.GestureRecognizers.Add(ImageTap);
                // Tapping the edit icon opens the bio editor through EditButtonClick.
                ImageTap.Tapped += EditButtonClick;
            }

            // A transparent 100-high box in the same cell as the bio label gives row 3 a minimum
            // height when the bio is short.
            bioGrid.Children.Add(new BoxView { HeightRequest = 100, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Fill }, 0, 3);

            lbl_Bio = new FontLabel
            {
                Text = "",
                FontFamily = dataManager.Options.TextFamily,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 14,
                BackgroundColor = Color.White,
                Margin = new Thickness(15, 5, 0, 5),
                LineHeight = 1.5
            };
            bioGrid.Children.Add(lbl_Bio, 0, 3);

            // The card is added before the picture grid, so the picture, added later, draws on top
            // of the card where they overlap.
            mainGrid.Children.Add(bioFrame, 0, 1, 1, 3);
            mainGrid.Children.Add(profilePictureGrid, 0, 1, 0, 2);

            imageLoader = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Badges are turned off when any multi-level configuration entry has the key 1532 with
            // the value "1"; without a MultiUser the panel is built.
            bool hasTopBadges = false;
            if (DataManager.MultiUser != null) {
                hasTopBadges = DataManager.MultiUser.GenericConfigMultiLevel.Any((a) => { return (a.Generic_Configuration_Key_Id == 1532 && a.Value == "1"); });
            }

            if(!hasTopBadges)
            {
                // Row 3 first shows a "Retrieving Badge data" label; once badges resolve it is
                // cleared and given the filter row instead.
                fr_Badges = new Grid
                {
                    IsVisible = true,
                    BackgroundColor = Color.White,
                    Margin = 5,
                    Padding = new Thickness(0, 10, 0, 10)
                };
                mainGrid.Children.Add(fr_Badges, 0, 3);

                sl_FilterList = new StackLayout
                {
                    Margin = new Thickness(10,5,5,5),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 15
                };

                // ClassId "My" and "All" tell the two filter labels apart in BadgeTap_Tapped; the
                // Primary colour marks the active filter, and "My" starts active, matching the
                // first DrawBadges call with ShowMyBadges true.
                fl_MyBadges = new FontLabel()
                {
                    ClassId = "My",
                    Text = HelperMethods.GetTranslationText("MY BADGES", DataManager).ToUpper(),
                    TextColor = DataManager.Options.Primary,
                    FontFamily = DataManager.Options.TextFamilyLight,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                sl_FilterList.Children.Add(fl_MyBadges);
                fl_MyBadges.GestureRecognizers.Add(BadgeTap);


                fl_AllBadges = new FontLabel()
                {
                    ClassId = "All",
                    Text = HelperMethods.GetTranslationText("ALL BADGES", DataManager).ToUpper(),
                    TextColor = DataManager.Options.Secondary,
                    FontFamily = DataManager.Options.TextFamilyLight,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                sl_FilterList.Children.Add(fl_AllBadges);
                fl_AllBadges.GestureRecognizers.Add(BadgeTap);

                // One handler for both labels, since both share the same recognizer.
                BadgeTap.Tapped += BadgeTap_Tapped;

                fr_Badges.Children.Clear();
                fr_Badges.Children.Add(new FontLabel { Text = HelperMethods.GetTranslationText("Retrieving Badge data", DataManager), TextColor = DataManager.Options.DarkText, FontFamily = DataManager.Options.TextFamilyBold, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });

                // Hidden until DrawBadges has at least one badge to show; DrawBadges hides it
                // again for an empty list.
                fr_DisplayBadges = new Grid
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Margin = 5,
                    Padding = new Thickness(0, 10, 0, 10)
                };

                mainGrid.Children.Add(fr_DisplayBadges, 0, 4);

            }

            // The local ScrollView becomes the page content; the sv_info field is not assigned
            // here.
            ScrollView sv_info = new ScrollView
            {
                Content = mainGrid,
                IsClippedToBounds = true
            };
            Content = sv_info;

            // Starts the user data chain; GetMultiUserCompleted runs when the procedure returns.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUser", new List<Param>
            {
                new Param("MultiUserId", ProfileId)
            }, GetMultiUserCompleted);

            // The badge chain runs alongside the user chain and depends only on ProfileId and the
            // account's MultiUser.
            if (!hasTopBadges)
            {
                CallBadgeData();
            }
        }

        /// <summary>
        /// Marks the tapped label Primary and its sibling Secondary, then redraws the resolved
        /// badges; a tap on "My" shows only earned badges, a tap on "All" shows every badge plus
        /// the progress bar.
        /// </summary>
        private void BadgeTap_Tapped(object sender, EventArgs e)
        {
            FontLabel fl_Sender = (FontLabel)sender;
            fl_Sender.TextColor = DataManager.Options.Primary;

            // The sibling is the other FontLabel in the same StackLayout, found by excluding the
            // sender itself.
            var v = ((StackLayout)fl_Sender.Parent).Children.FirstOrDefault(f => f is FontLabel && f != fl_Sender);
            if(v != null)
            {
                ((FontLabel)v).TextColor = DataManager.Options.Secondary;
            }

            // The redraw is queued on the main thread because DrawBadges rebuilds controls.
            Device.BeginInvokeOnMainThread(() => 
            {
                DrawBadges(l_BadgesToReturn, ShowMyBadges: fl_Sender.ClassId != "All");
            });
        }

        /// <summary>
        /// Gets User Data
        /// </summary>
        /// <param name="result"></param>
        private void GetMultiUserCompleted(IAsyncResult result)
        {
            try
            {
                List<MultiUser> values = DataManager.DataAccess.GetList<MultiUser>(result, true);

                // Only the first returned row is used; with no rows the chain stops here, so the
                // labels stay blank and the spinner keeps running.
                if (values.Count >= 1)
                {
                    MultiUser = values[0];
                    // The picture id lookup uses the id from the loaded record, not ProfileId.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserProfilePicId", new List<Param> { new Param("MultiUserId", MultiUser.MultiUserId) }, GetUserProfilePicIdCompleted);
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Gets Profile picture
        /// </summary>
        /// <param name="result"></param>
        private void GetUserProfilePicIdCompleted(IAsyncResult result)
        {
            try
            {
                var values = DataManager.DataAccess.GetList<IdObj>(result, true);
                // With no rows, ProfilePictureId stays 0 and DrawPage keeps the placeholder
                // picture.
                if (values.Count > 0)
                {
                    ProfilePictureId = values[0].Id;
                }

                // Sites are fetched only when DataManager's cache is null or empty; the result is
                // stored on DataManager, and both branches continue with GetAuditTrailSummary.
                if (DataManager.l_Sites == null || DataManager.l_Sites?.Count == 0)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Param>
                    {
                        new Param("MultiId", DataManager.MultiUser.MultiId)
                    }, ar =>
                    {
                        DataManager.l_Sites = DataManager.DataAccess.GetList<Site_View>(ar, true);
                        GetAuditTrailSummary();
                    });
                }
                else
                {
                    GetAuditTrailSummary();
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion

        #region Badges

        /// <summary>
        /// First step of the badge chain: fetches the badges earned by this profile and, only if
        /// there is at least one, loads the badge lookup entries parented to the account's MultiId
        /// into l_AllBadges.
        /// </summary>
        private void CallBadgeData()
        {
            DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "campusbadges", new List<Param>
            {
                new Param("MultiUserId", ProfileId),
                new Param("DataSetNames", "result")
            }, (res) => 
            {
                try
                {
                    l_MIRIVOBadgeData = DataManager.DataAccess.GetList<CampusBadges>(res, true);

                    // The null-conditional makes a null list compare as false, so no earned badges
                    // means the chain stops and the "Retrieving" label stays in place.
                    if(l_MIRIVOBadgeData?.Count > 0)
                    {
                        
                       DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Lookup", new List<Param>
                        {
                            new Param("Id", null),
                            new Param("Parent_Id", DataManager.MultiUser.MultiId),
                            new Param("Generic_Configuration_Table_Id", 1),
                            new Param("Generic_Configuration_Key_Id", 1420)
                        }, (resLookup) => 
                        {
                            l_AllBadges = DataManager.DataAccess.GetList<MIRIVOBadgeData>(resLookup, true);
                            GetNameAndDescriptionBadges();
                        });
                    }
                    
                }
                catch (Exception ex)
                {
                    var c = ex.ToString();
                }
            });
        }

        /// <summary>
        /// Loads the global badge lookup entries (Parent_Id 1), appends them unless the account's
        /// MultiId is itself 1, marks earned badges, then loads the title configurations before
        /// resolving names.
        /// </summary>
        private void GetNameAndDescriptionBadges()
        {
                       DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Lookup", new List<Param>
                        {
                            new Param("Id", null),
                            new Param("Parent_Id", 1),
                            new Param("Generic_Configuration_Table_Id", 1),
                            new Param("Generic_Configuration_Key_Id", 1420)
                        }, (resLookup) => 
                        {
                            try
                            {
                            var lst_AllBadges = DataManager.DataAccess.GetList<MIRIVOBadgeData>(resLookup, true);

                            // When the account's MultiId is 1, the earlier query used the same
                            // parameters, so appending again would add every entry twice.
                            if (DataManager.MultiUser.MultiId != 1) {
                                l_AllBadges.AddRange(lst_AllBadges);
                            }
                            //Go through all returned badges from DB and give Earnt to true on highest level badge
                            foreach (var addCriteria in l_MIRIVOBadgeData)
                            {
                                var badgeToUpdate = l_AllBadges.FirstOrDefault(f => f.Id == addCriteria.Id);
                                if(badgeToUpdate != null)
                                {
                                    badgeToUpdate.EarntBadge = true;

                                    // Two earned records with Id 7 give badge 7 two children, so
                                    // ChildBadges.Count is 2 and its tile later opens a child view
                                    // instead of an alert.
                                    badgeToUpdate.ChildBadges.Add(new MIRIVOBadgeData{ Id = addCriteria.Id,
                                        Description = addCriteria.Description,
                                        BadgeName = addCriteria.Description,
                                        BadgeDesc = addCriteria.Description,
                                        EarntBadge = true});
                                }
                            }

                            // Titles load in two steps, global first and then the account's own,
                            // and only after both does GetLookupTitleReferences run.
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Lookup", new List<Param>
                            {
                                new Param("Id", null),
                                new Param("Parent_Id", 1),
                                new Param("Generic_Configuration_Table_Id", 1),
                                new Param("Generic_Configuration_Key_Id", 1423)
                            }, (resTitles) =>
                            {
                                l_BadgeTitles = DataManager.DataAccess.GetList<Generic_Configuration>(resTitles, true);

                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Lookup", new List<Param>
                                {
                                    new Param("Id", null),
                                    new Param("Parent_Id", DataManager.MultiUser.MultiId),
                                    new Param("Generic_Configuration_Table_Id", 1),
                                    new Param("Generic_Configuration_Key_Id", 1423)
                                }, (resTitlesMultiSpecific) =>
                                {
                                    l_BadgeTitles.AddRange(DataManager.DataAccess.GetList<Generic_Configuration>(resTitlesMultiSpecific, true));
                                    GetLookupTitleReferences();
                                });

                            });

                            }
                            catch(Exception e)
                            {

                            }
                        });
        }

        /// <summary>
        /// Fetches name links (key 1423) and description links (key 1424) for every badge id, then
        /// fills each lookup entry with a name, a description and an icon address and collects the
        /// complete ones in l_BadgesToReturn.
        /// </summary>
        private void GetLookupTitleReferences()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>
                        {
                            new Param("Object_Id_List", "idlist", l_AllBadges.Select(s => (object)s.Id).ToArray(), "Input"),
                            new Param("Generic_Configuration_Key_Id", 1423)
                        }, (ar_names) =>
                        {
                            List<GenericLink> l_BadgeNames = DataManager.DataAccess.GetList<GenericLink>(ar_names, true);

                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Link", new List<Param>
                            {
                                new Param("Object_Id_List", "idlist", l_AllBadges.Select(s => (object)s.Id).ToArray(), "Input"),
                                new Param("Generic_Configuration_Key_Id", 1424)
                            }, (ar_desc) =>
                            {
                                List<GenericLink> l_BadgeDesc = DataManager.DataAccess.GetList<GenericLink>(ar_desc, true);

                                string[] l_Badges = l_AllBadges.Select(s => s.Description.ToLower()).Distinct().ToArray();
                                int[] l_BadgeIds = l_AllBadges.Select(s => s.Id).Distinct().ToArray();

                                foreach (var bd in l_AllBadges)
                                {
                                    Generic_Configuration gl_Badge = null;
                                    // addBadge is the same object as bd, so every assignment below
                                    // changes the entry held in l_AllBadges.
                                    MIRIVOBadgeData addBadge = bd;

                                    // When an entry with this Id belongs to the account's MultiId,
                                    // it is used, and a name is taken only from links whose
                                    // Link_Id is one of the account's title configurations.
                                    if(l_AllBadges.Where(w => w.Id == bd.Id && w.Parent_Id == DataManager.MultiUser.MultiId).ToList().Count > 0)
                                    {
                                        // MIRIVOBadgeData converts to Generic_Configuration, so
                                        // the lookup entry can be held in gl_Badge and passed to
                                        // GetBadgeIcon.
                                        gl_Badge = l_AllBadges.Where(w => w.Id == bd.Id && w.Parent_Id == DataManager.MultiUser.MultiId).FirstOrDefault();

                                        List<int> l_MultiTitle = l_BadgeTitles.Where(w => w.Parent_Id == DataManager.MultiUser.MultiId).Select(s => s.Id).ToList();



                                        if (l_BadgeNames.Where(w => w.Object_Id == gl_Badge.Id && w.Link_Description != null && l_MultiTitle.Contains(w.Link_Id)).ToList().Count > 0)
                                        {
                                            addBadge.BadgeName = l_BadgeNames.Where(w => w.Object_Id == gl_Badge.Id && l_MultiTitle.Contains(w.Link_Id) && w.Link_Description != null).FirstOrDefault().Link_Description;
                                        }

                                        // The description is the first link for this badge with a
                                        // non-null Link_Description; titles play no part in
                                        // choosing it.
                                        if(l_BadgeDesc.Where(w => w.Object_Id == gl_Badge.Id && w.Link_Description != null).ToList().Count > 0)
                                        {
                                            addBadge.BadgeDesc = l_BadgeDesc.Where(w => w.Object_Id == gl_Badge.Id && w.Link_Description != null).FirstOrDefault().Link_Description;
                                        }

                                        addBadge.IconURL = GetBadgeIcon(gl_Badge);
                                    }
                                    else
                                    {
                                        // Otherwise the global entry with this Id is used.
                                        gl_Badge = l_AllBadges.Where(w => w.Id == bd.Id && w.Parent_Id == 1).FirstOrDefault();

                                        // For a global entry the name is first sought among links
                                        // to the account's own titles, and only if none match
                                        // among links to global titles (Parent_Id 1).
                                        List<int> l_NonMultiTitle = l_BadgeTitles.Where(w => w.Parent_Id == DataManager.MultiUser.MultiId).Select(s => s.Id).ToList();



                                        if (l_BadgeNames.Where(w => w.Object_Id == gl_Badge.Id && w.Link_Description != null  && l_NonMultiTitle.Contains(w.Link_Id)).ToList().Count > 0)
                                        {
                                            addBadge.BadgeName = l_BadgeNames.Where(w => w.Object_Id == gl_Badge.Id && l_NonMultiTitle.Contains(w.Link_Id) && w.Link_Description != null).FirstOrDefault().Link_Description;
                                        }
                                        else
                                        {
                                            l_NonMultiTitle = l_BadgeTitles.Where(w => w.Parent_Id == 1).Select(s => s.Id).ToList();

                                            if(l_BadgeNames.Where(w => w.Object_Id == gl_Badge.Id && w.Link_Description != null && l_NonMultiTitle.Contains(w.Link_Id)).ToList().Count > 0)
                                            {
                                                addBadge.BadgeName = l_BadgeNames.Where(w => w.Object_Id == gl_Badge.Id && l_NonMultiTitle.Contains(w.Link_Id) && w.Link_Description != null).FirstOrDefault().Link_Description;
                                            }
                                        }

                                        if(l_BadgeDesc.Where(w => w.Object_Id == gl_Badge.Id && w.Link_Description != null).ToList().Count > 0)
                                        {
                                            addBadge.BadgeDesc = l_BadgeDesc.Where(w => w.Object_Id == gl_Badge.Id && w.Link_Description != null).FirstOrDefault().Link_Description;
                                        }


                                        addBadge.IconURL = GetBadgeIcon(gl_Badge);
                                    }

                                    // GetBadgeIcon never returns null, so in practice a badge is
                                    // shown only when both a name and a description were found.
                                    if(addBadge.IconURL != null && addBadge.BadgeName != null && addBadge.BadgeDesc != null)
                                    {
                                        l_BadgesToReturn.Add(addBadge);
                                    }

                                    // Child entries are created without an icon, so badges with
                                    // more than one child copy their own icon onto each child for
                                    // the child view.
                                    if(addBadge.ChildBadges.Count > 1)
                                    {
                                        foreach (MIRIVOBadgeData childBadge in addBadge.ChildBadges)
                                        {
                                            childBadge.IconURL = addBadge.IconURL;
                                        }
                                    }

                                }

                                // The UI update is queued on the main thread; if no badge
                                // qualified, the "Retrieving" label stays and nothing is drawn.
                                Device.BeginInvokeOnMainThread(() => {
                                    if (l_BadgesToReturn.Count > 0) {
                                        fr_Badges.Children.Clear();
                                        fr_Badges.Children.Add(sl_FilterList);
                                        // The first draw uses the "My" filter, matching the label
                                        // that starts in the Primary colour.
                                        DrawBadges(l_BadgesToReturn, true); }
                                });
                            });
                        });
        }

        /// <summary>
        /// The file name is the entry's Id with ".png"; entries not parented to 1 sit under a
        /// folder named after their Parent_Id, falling back to the base folder if that string is
        /// not a well-formed address, and global entries sit directly in the base folder.
        /// </summary>
        private static Uri GetBadgeIcon(Generic_Configuration BadgeLookupData)
        {
            var GetFileName = BadgeLookupData.Id + ".png";
            Uri url = null;
            if (BadgeLookupData.Parent_Id != 1)
            {
                url = new Uri("https://cdn.portal.example/badges/" + BadgeLookupData.Parent_Id.ToString() + "/" + GetFileName);
                if (!url.IsWellFormedOriginalString())
                {
                    url = new Uri("https://cdn.portal.example/badges/" + GetFileName);
                }
            }
            else
            {
                url = new Uri("https://cdn.portal.example/badges/" + GetFileName);
            }
            return url;
        }

        /// <summary>
        /// Rebuilds the tile grid from the given list: applies the "My" filter, adds a Back tile in
        /// child view, lays tiles out row by row and, only in the unfiltered top-level view, adds a
        /// progress bar of earned badges.
        /// </summary>
        private void DrawBadges(List<MIRIVOBadgeData> l_BadgesReturn, bool ShowMyBadges = false, bool ShowChildBadges = false)
        {
            // An empty list hides the tile grid and leaves the filter row as it is.
            if(l_BadgesReturn.Count == 0)
            {
                fr_DisplayBadges.IsVisible = false;
                return;
            }

            double screenWidth = Application.Current.MainPage.Width;
            // On a 360-wide page each tile is 360/3 - 20 = 100, and 360/100 = 3.6 rounds to 4,
            // minus 1 gives 3 columns.
            double FilterLogoWidth = (Application.Current.MainPage.Width / 3) - 20;

            double MaxColumn = Math.Round(screenWidth / FilterLogoWidth, 0, MidpointRounding.AwayFromZero) - 1;

            fr_Badges.IsVisible = true;
            fr_DisplayBadges.IsVisible = true;

            int GridColumnCnt = 0;

            Grid gr_InnerGrid = new Grid();
            gr_InnerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            fr_DisplayBadges.Children.Clear();
            fr_DisplayBadges.Children.Add(gr_InnerGrid);

            // A copy, so inserting the Back tile never changes the list passed in, such as a
            // badge's ChildBadges.
            List<MIRIVOBadgeData> l_Badges = l_BadgesReturn.ToList();



            // The "My" filter keeps only earned badges; in child view it is skipped and every
            // child is shown.
            if(ShowMyBadges && !ShowChildBadges)
            {
                l_Badges = l_BadgesReturn.Where(w => w.EarntBadge).ToList();
            }

            if(ShowChildBadges)
            {
                // The Back tile is recognised by its BadgeName "Back", both when choosing its
                // image and when handling its tap.
                l_Badges.Insert(0, new MIRIVOBadgeData { BadgeDesc = "Back", BadgeName = "Back", EarntBadge = true });
            }

            foreach(MIRIVOBadgeData hbd in l_Badges)
            {
                StackLayout st_LogoData = new StackLayout();
                CachedImage imgLogo = new CachedImage
                {
                    Source = hbd.BadgeName == "Back" ? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BadgeReturn.png") : ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BadgePlaceholder.png"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = FilterLogoWidth,
                    HeightRequest = FilterLogoWidth,
                    DownsampleToViewSize = true,
                    Opacity = hbd.EarntBadge ? 1 : 0.4,
                };

                
                // The source set in the initializer is replaced here: the Back tile keeps the
                // return image and every other tile uses its icon address.
                if (hbd.BadgeName == "Back") 
                {
                    imgLogo.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BadgeReturn.png");
                }
                else
                {
                    imgLogo.Source = hbd.IconURL;
                }

                st_LogoData.Children.Add(imgLogo);
                st_LogoData.Children.Add(new FontLabel { Text = hbd.BadgeName != null ? hbd.BadgeName : "", FontFamily = DataManager.Options.TextFamilyBold, TextColor = hbd.EarntBadge ? Color.Black : Color.Gray, HorizontalTextAlignment = TextAlignment.Center, FontSize = 16, Margin = new Thickness(0,5,0,10), MaxLines = 3 });

                // Back redraws the top-level badges with the filter read from the "My" label's
                // colour; an earned badge with more than one child opens the child view; every
                // other tap shows the description with a collected or not-collected notice.
                st_LogoData.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => 
                {
                    if(hbd.BadgeName == "Back") 
                    {
                        DrawBadges(l_BadgesToReturn, fl_MyBadges.TextColor == DataManager.Options.Primary);
                    }
                    else
                    {
                        if(hbd.EarntBadge) 
                        {
                            if(hbd.ChildBadges.Count > 1) 
                            {
                                DrawBadges(hbd.ChildBadges, ShowMyBadges: true, ShowChildBadges: true);
                            }
                            else 
                            {
                                DisplayAlert(hbd.BadgeDesc, "Badge collected", "OK");
                            }
                        }
                        else 
                        {
                            DisplayAlert(hbd.BadgeDesc, "Badge not collected", "OK");
                        }
                    }
                })});

                // Tiles go into the last row at the current column; once the column count reaches
                // MaxColumn a new auto row is added, so with 3 columns 7 tiles fill rows 0 and 1
                // and put one tile in row 2.
                gr_InnerGrid.Children.Add(st_LogoData, GridColumnCnt, gr_InnerGrid.RowDefinitions.Count - 1);

                GridColumnCnt += 1;

                if (GridColumnCnt >= MaxColumn)
                {
                    gr_InnerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    GridColumnCnt = 0;
                }
            }

            // The progress bar appears only in the unfiltered top-level view.
            if (!ShowMyBadges && !ShowChildBadges)
            {
                double TotalBadges = 0;
                // 100 is the full scale the earned percentage is measured against.
                double BadgesEarnt = 100;

                if (l_Badges.Count > 0)
                {
                    // Earned share as a percentage: 3 earned of 12 gives 0.25, scaled to 25.
                    TotalBadges = (double)l_Badges.Count(c => c.EarntBadge == true) / (double)l_Badges.Count;

                    if (TotalBadges > 0)
                    {
                        TotalBadges *= 100;
                    }
                }

                // The bar gets a row of its own after the tiles.
                gr_InnerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                Grid gr_InnerGrid2 = new Grid
                {
                    Padding = 0,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin = new Thickness(15, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 10
                };

                Grid gr_InnerGridProgress = new Grid
                {
                    Padding = 0,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = DataManager.Options.LightGrey
                };

                gr_InnerGridProgress.ColumnDefinitions.Add(new ColumnDefinition());
                gr_InnerGridProgress.ColumnDefinitions.Add(new ColumnDefinition());

                // At exactly 100 percent the filled part uses a separate completion colour instead
                // of Primary.
                gr_InnerGridProgress.Children.Add(new BoxView { BackgroundColor = TotalBadges == 100 ? Color.FromHex("52EAC1") : DataManager.Options.Primary });
                gr_InnerGridProgress.Children.Add(new BoxView { BackgroundColor = DataManager.Options.LightGrey }, 1, 0);;

                

                gr_InnerGrid2.Children.Add(gr_InnerGridProgress);

                // The bar spans from column 0 across MaxColumn columns in the new last row.
                gr_InnerGrid.Children.Add(gr_InnerGrid2, 0, (int)MaxColumn, gr_InnerGrid.RowDefinitions.Count - 1, gr_InnerGrid.RowDefinitions.Count);

                // With nothing earned, the filled column is given zero width and the empty column
                // takes all the space.
                if(TotalBadges == 0 || l_Badges.Count == 0)
                {
                    gr_InnerGridProgress.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Absolute);
                    gr_InnerGridProgress.ColumnDefinitions[1].Width = new GridLength(100, GridUnitType.Star);
                }
                else
                {

                    // Star widths split the bar in proportion: 25 earned gives 25* filled and 75*
                    // empty; at 100 the empty column is set to zero width.
                    gr_InnerGridProgress.ColumnDefinitions[0].Width = new GridLength(TotalBadges, GridUnitType.Star);

                    if (BadgesEarnt == TotalBadges)
                    {
                        gr_InnerGridProgress.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Absolute);
                    }
                    else
                    {
                        gr_InnerGridProgress.ColumnDefinitions[1].Width = new GridLength(BadgesEarnt - TotalBadges, GridUnitType.Star); ;
                    }
                }
            }
        }

        //Get data from API
        private void GetAuditTrailSummary()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuditTrailProfileSummary", new List<Param>
                    {
                        new Param("MultiId", MultiUser.MultiId),
                        new Param("MultiUserId", MultiUser.MultiUserId)
                    }, GetAuditTrailProfileSummaryCompleted);
        }

        private void GetAuditTrailProfileSummaryCompleted(IAsyncResult result)
        {
            try
            {
                // Kept for DrawPage, which reads position changes from these rows.
                AuditTrailProfileSummary = DataManager.DataAccess.GetList<GetAuditTrailProfileSummaryResult>(result, true);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSiteMulti", new List<Param> { new Param("MultiUserId", MultiUser.MultiUserId) }, GetSiteInfoCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetSiteInfoCompleted(IAsyncResult result)
        {
            try
            {
                var values = DataManager.DataAccess.GetList<SiteInformation>(result, true);
                // The first site row supplies the company name; without one, _siteInfo stays null
                // and DrawPage shows "Head Office".
                if (values != null && values.Count > 0)
                {
                    _siteInfo = values.FirstOrDefault();
                }

                // The bio is a configuration value parented to the user, with table 2 and key 221.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new List<Param>
                {
                    new Param("Parent_Id", MultiUser.MultiUserId),
                    new Param("Table_Id", 2),
                    new Param("Key_Id", 221)
                }, GetBioCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetBioCompleted(IAsyncResult result)
        {
            try
            {
                config = DataManager.DataAccess.GetList<Generic_Configuration>(result, true);
                if (config != null && config.Count > 0)
                {
                    // The last row wins when several exist, and a stored "not set" in any letter
                    // case is replaced by the translated text.
                    ProfileBio = config.LastOrDefault().Value;

                    if (ProfileBio.ToLower() == "not set")
                        ProfileBio = HelperMethods.GetTranslationText("Not set", DataManager);
                }
                // DrawPage runs even when no bio row was found, so the page is drawn once this
                // step is reached.
                Device.BeginInvokeOnMainThread(DrawPage);

            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion

        #region UI

        /// <summary>
        /// Fills the card from the data the user chain collected; it must run on the main thread
        /// and only after GetBioCompleted.
        /// </summary>
        private void DrawPage()
        {
            // Position changes with a non-blank new description, newest Id first: rows with Id 10
            // "Clerk" and Id 14 "Manager" make "Manager" the job title.
            var snn = AuditTrailProfileSummary.Where(w => w.ColumnName == "PositionId" && !String.IsNullOrWhiteSpace(w.NewDescription)).OrderByDescending(o => o.Id).ToList();

            // The picture address is requested only for a positive id; an empty reply keeps the
            // placeholder picture.
            if (ProfilePictureId > 0)
            {
                DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("ContainerName", "userprofilepics"),
                    new Param("FileName", ProfilePictureId + ".jpg"),
                }, ar =>
                {
                    StringResult sr = DataManager.DataAccess.GetObject<StringResult>(ar);

                    if (sr == null || string.IsNullOrWhiteSpace(sr.Value))
                    {

                    }
                    else
                    {
                        // The reply arrives on a callback, so the image source is set on the main
                        // thread.
                        Device.BeginInvokeOnMainThread(() => {
                                profilePicture.Source = ImageSource.FromUri(new Uri(sr.Value));
                            });
                    }
                });
            }

            if (snn.Count > 0)
            {
                var posTitle = snn.FirstOrDefault();
                if (posTitle != null)
                {
                    jobDescription.Text = posTitle.NewDescription;
                    // The job title gets ", " plus the company name, or ", Head Office" when there
                    // is no site info or its company name is blank.
                    string siteName = _siteInfo == null || String.IsNullOrWhiteSpace(_siteInfo.CompanyName) ? ", Head Office" : ", " + _siteInfo.CompanyName;
                    jobDescription.Text += siteName;
                }
            }


            name.Text = MultiUser.Firstname.Trim() + " " + MultiUser.Surname.Trim();
            // Dates are shown as a month abbreviation, a two-digit day and a four-digit year; a
            // missing start date shows the translated "not set".
            startDate.Text = HelperMethods.GetTranslationText("Start Date", DataManager) + ": " + (MultiUser.StartDate.HasValue ? MultiUser.StartDate.Value.ToString("MMM dd, yyyy") : HelperMethods.GetTranslationText("not set", DataManager));

            lbl_Bio.Text = ProfileBio.ConvertUnicode();

            userInfoActivityIndicator.IsVisible = false;
        }

        /// <summary>
        /// ProfileBio and lbl_Bio are internal, so the editor page, which receives this instance,
        /// can reach them.
        /// </summary>
        private void EditButtonClick(object sender, EventArgs e)
        {
            Navigation.PushAsync(new UserProfileEditBio(DataManager, ProfileBio, this));
        }

        /// <summary>
        /// Confirms first, then returns if an upload is already running, gets a photo, copies it
        /// into memory and creates a configuration row whose new id starts the chunked upload in
        /// Create_Generic_ConfigurationCompleted.
        /// </summary>
        private async void ChangeProfilePictureTap_Tapped(object sender, EventArgs e)
        {
            var ans = await DisplayAlert("Change Profile Picture?", "Do you wish to change your profile picture?", "OK", "Cancel");

            if (!ans)
            {
                return;
            }

            if (isUploading)
                return;

            (ContentType type, Plugin.Media.Abstractions.MediaFile file) photo = await MediaController.GetPhotoFromUserAction();

            // No file means the user cancelled or picked nothing; a notice is shown and nothing is
            // uploaded.
            if (photo.file == null)
            {
                await DisplayAlert(
                    HelperMethods.GetTranslationText("Notice", DataManager),
                    HelperMethods.GetTranslationText("Please select a photo", DataManager),
                    HelperMethods.GetTranslationText("Close", DataManager));

                return;
            }

            fileUpload = new FileUpload();

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                photo.file.GetStream().CopyTo(ms);
                // "jpg" is passed to FileExtention alongside the file's path.
                fileUpload.FileExtention = photo.file.Path.FileExtention("jpg");
                // The whole picture is held as a list of bytes so UploadNextChunk can take and
                // remove chunks from its front.
                fileUpload.BytesToUpload = ms.ToArray().ToList();
                photo.file.Dispose();

                TogglePictureUploadIndicator(true);

                // A configuration row with the value "Upload Started" is created for the signed-in
                // user; its new id becomes the upload id.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Configuration", new List<Param>
                {
                    new Param("Parent_Id", DataManager.MultiUser.MultiUserId),
                    new Param("Generic_Configuration_Table_Id", 2),
                    new Param("Generic_Configuration_Key_Id", 167),
                    new Param("Value", "Upload Started"),
                    new Param("Create_Id", DataManager.MultiUser.MultiUserId)
                }, Create_Generic_ConfigurationCompleted);
            }
        }

        /// <summary>
        /// Queued on the main thread so it can be called from callbacks; while active it shows the
        /// spinner and hides the account and edit controls.
        /// </summary>
        private void TogglePictureUploadIndicator(bool active)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                pictureLoader.IsRunning = active;
                pictureLoader.IsVisible = active;
                btn_ManageAccount.IsVisible = !active;
                editButton.IsVisible = !active;
            });
        }

        #endregion

        #region Upload File

        private void Create_Generic_ConfigurationCompleted(IAsyncResult result)
        {
            try
            {
                var values = DataManager.DataAccess.GetList<NewIdObj>(result, true);

                // Exactly one returned row supplies the upload id; the same id is kept as the new
                // picture id.
                if (values.Count == 1)
                {
                    fileUpload.UploadId = values[0].NewId;
                }

                ProfilePictureId = values[0].NewId;

                // A positive id starts the chunk loop from chunk 0; otherwise an error alert is
                // shown.
                if (fileUpload.UploadId > 0)
                {
                    fileUpload.CurrentChunk = 0;

                    isUploading = true;

                    UploadNextChunk();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        DisplayAlert(HelperMethods.GetTranslationText("Error", DataManager), HelperMethods.GetTranslationText("Error starting upload", DataManager), "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Sends the picture one chunk at a time and moves on only when UploadFilePartCompleted
        /// reports success; when no bytes remain it asks the server to finish the upload.
        /// </summary>
        private void UploadNextChunk()
        {
            if (fileUpload.BytesToUpload.Count > 0)
            {
                // Takes up to ChunkSize bytes from the front and removes them: with a ChunkSize of
                // 100, 250 bytes go as chunks 1, 2 and 3 of 100, 100 and 50 bytes.
                var bytes = fileUpload.BytesToUpload.Take(fileUpload.ChunkSize).ToArray();
                fileUpload.BytesToUpload.RemoveRange(0, bytes.Length);
                // Incremented before sending, so the first chunk sent is numbered 1.
                fileUpload.CurrentChunk++;

                DataManager.DataAccess.GetData("UploadFilePart", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", fileUpload.UploadId),
                    new Param("Extension", fileUpload.FileExtention.Replace(".", "")),
                    new Param("Container", "userprofilepics"),
                    new Param("ChunkNo", fileUpload.CurrentChunk),
                    new Param("BytesBase64String", Convert.ToBase64String(bytes))
                }, UploadFilePartCompleted);
            }
            else
            {
                DataManager.DataAccess.GetData("EndUserProfilePicUpload", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", fileUpload.UploadId)
                }, EndUserProfilePicUploadCompleted);
            }
        }

        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                // A "Success" reply sends the next chunk; any other non-blank reply is shown
                // translated as the failure reason, and a blank reply shows "Unknown Error".
                var sr = DataManager.DataAccess.GetObject<StringResult>(result);

                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    if (sr.Value == "Success")
                    {
                        UploadNextChunk();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => 
                        {
                            // Cleared on the main thread together with the alert, which ends the
                            // chunk loop.
                            isUploading = false;
                            DisplayAlert(HelperMethods.GetTranslationText("Upload Failed", DataManager), HelperMethods.GetTranslationText(sr.Value, DataManager), "OK");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        isUploading = false;
                        DisplayAlert(HelperMethods.GetTranslationText("Upload Failed", DataManager), HelperMethods.GetTranslationText("Unknown Error", DataManager), "OK"); 
                    });

                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void EndUserProfilePicUploadCompleted(IAsyncResult result)
        {
            try
            {
                // A non-blank reply is taken as the new picture address; a blank reply leaves the
                // page as it is.
                StringResult sr = DataManager.DataAccess.GetObject<StringResult>(result);

                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The cast uses the string conversion Xamarin.Forms defines for
                        // ImageSource.
                        profilePicture.Source = (ImageSource)sr.Value;
                        isUploading = false;
                        TogglePictureUploadIndicator(false);

                        DisplayAlert(
                       HelperMethods.GetTranslationText("Notice", DataManager),
                       HelperMethods.GetTranslationText("Profile picture has been updated successfully", DataManager) + "!",
                       HelperMethods.GetTranslationText("Close", DataManager));

                        // A QuizHome parent receives the new address so it can show the updated
                        // picture.
                        if (_parentPage != null && _parentPage is QuizHome)
                        {
                            ((QuizHome)_parentPage).parentPageIndividualURL = sr.Value;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception while finishing is shown to the user with its message.
                Device.BeginInvokeOnMainThread(() => { DisplayAlert(HelperMethods.GetTranslationText("Error", DataManager), ex.Message, "OK"); });
            }
        }
        #endregion
    }
}
