/*
 * Builds a profile page for either the logged-in user or a user summary passed in, and loads its
 * content through a chain of asynchronous stored-procedure calls. The constructor fetches the user
 * summary, then the biography, and only then builds the whole layout on the main thread, so the
 * page has no content until both calls return. Once the layout is set, GetGiftByPositionStatus
 * starts a second chain (position link, current period, league points) that fills NoLimitPerMonth
 * and i_PointsRemaining and may append a monthly allowance line to sl_profileContent.
 * Btn_SendGift_Clicked reads those two fields, so what it does depends on how far that second
 * chain has run.
 */
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PointProfile : MenuContainerPage
    {
        DataManager dataManager;
        Options Options;
        /// <summary>
        /// True while the page shows the logged-in user; the constructor clears it when a summary
        /// is passed in, which makes the picture come from the remote lookup instead of
        /// PointsHub.MyProfilePicture.
        /// </summary>
        bool b_ShowLoggedInUser = true;

        /// <summary>
        /// Set during layout to the logged-in user's config entry with key 879; its Value is the
        /// monthly allowance that GetMonthlyPointAllocationCompleted starts from.
        /// </summary>
        Bravatec.Xamarin.Forms.Generic_Configuration gc;
        /// <summary>
        /// Replaced by the first row of GetMultiUsersSummary; supplies the name, position, site,
        /// SiteId and PositionId that the page displays and that the gift checks use.
        /// </summary>
        Bravatec.Xamarin.Forms.MultiUserSummary ExtraProfileInfo = new Bravatec.Xamarin.Forms.MultiUserSummary();
        /// <summary>
        /// Starts as a default instance and is replaced only when a key 221 entry comes back, so
        /// the biography label can fall back to "Bio not set" when its Value is null.
        /// </summary>
        Bravatec.Xamarin.Forms.Generic_Configuration gc_Biography = new Bravatec.Xamarin.Forms.Generic_Configuration();
        /// <summary>
        /// Passed on unchanged to RecipientPicker when Search is tapped.
        /// </summary>
        object ph_Parent;
        /// <summary>
        /// Replaced when the layout is built; GetMonthlyPointAllocationCompleted later appends to
        /// whichever instance the field holds at that moment.
        /// </summary>
        StackLayout sl_profileContent = new StackLayout();
        /// <summary>
        /// The user whose profile is shown: dataManager.MultiUser for the logged-in case, otherwise
        /// a new object copied from the summary fields.
        /// </summary>
        Bravatec.Xamarin.Forms.MultiUserExtended mu_CurrentUser;
        /// <summary>
        /// Kept as a field so GetCurrentUserProfilePicture can swap its source after the layout
        /// already exists.
        /// </summary>
        Image img_profileImage;
        int ProfilePictureId { get; set; }
        /// <summary>
        /// Set only in the logged-in branch, so it stays 0 when another user is shown; the title
        /// choice depends on this.
        /// </summary>
        int ProfileId { get; set; }
        int i_ViewedMUID;
        int i_ViewedSiteID;
        /// <summary>
        /// Becomes true when the viewed profile's position is linked under key 1096; true lifts the
        /// monthly gift cap.
        /// </summary>
        bool NoLimitPerMonth;
        /// <summary>
        /// Remaining allowance computed by GetMonthlyPointAllocationCompleted; it is 0 until that
        /// method runs.
        /// </summary>
        int i_PointsRemaining;

        /// <summary>
        /// Stores dependencies, decides which user to show, and starts the summary request;
        /// everything visible is built inside the nested callbacks, not here.
        /// </summary>
        public PointProfile(DataManager dm, Options options, object parent, Bravatec.Xamarin.Forms.MultiUserSummary mu_profile = null) : base(false)
        {
            this.Title = "Personal Profile";
            dataManager = dm;
            Options = options;
            ph_Parent = parent;
            BackgroundColor = Color.White;

            //if the profile is the logged in user
            if (mu_profile == null)
            {
                ProfileId = dataManager.MultiUser.MultiUserId;
                mu_CurrentUser = dataManager.MultiUser;

            }
            else
            {
                b_ShowLoggedInUser = false;

                //display multiuser profile
                mu_CurrentUser = new Bravatec.Xamarin.Forms.MultiUserExtended
                {
                    MultiId = mu_profile.MultiId,
                    MultiUserId = mu_profile.MultiUserId,
                    Firstname = mu_profile.Firstname,
                    Surname = mu_profile.Surname,
                    Position = mu_profile.Position,
                    PositionId = mu_profile.PositionId,
                    SiteId = mu_profile.SiteId
                };

                i_ViewedMUID = mu_CurrentUser.MultiUserId;
                i_ViewedSiteID = mu_CurrentUser.SiteId.GetValueOrDefault();
            }

            // The user id is sent as a filter only when it is non-zero, e.g. id 0 sends null and
            // id 42 sends 42.
            int? i_Position = null;
            if (mu_CurrentUser.MultiUserId != 0)
            {
                i_Position = mu_CurrentUser.MultiUserId;
            }


            // Filters by MultiId, active users only, and the optional user and site; a SiteId of 0
            // is also sent as null.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                "GetMultiUsersSummary",
                new List<Bravatec.Xamarin.Forms.Param> {
                    new Bravatec.Xamarin.Forms.Param("MultiId", mu_CurrentUser.MultiId),
                    new Bravatec.Xamarin.Forms.Param("Active", 1),
                    new Bravatec.Xamarin.Forms.Param("MultiUserId",i_Position),
                    new Bravatec.Xamarin.Forms.Param("SiteId",((mu_CurrentUser.SiteId == 0) ? (int?)null : mu_CurrentUser.SiteId))
                },
                ar =>
                {
                    // This try covers reading the summary and issuing the biography request; the
                    // biography callback runs later, outside this try.
                    try
                    {
                        var lst_Profiles = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.MultiUserSummary>(ar);
                        // Only the first returned row is used.
                        ExtraProfileInfo = lst_Profiles.FirstOrDefault();
                        // Copies the server's id back, so the biography lookup and later id
                        // comparisons use the value returned by the summary.
                        mu_CurrentUser.MultiUserId = ExtraProfileInfo.MultiUserId;

                        //GET BIOGRAPHY
                        dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                                    "GetGenericConfig",
                                    new List<Bravatec.Xamarin.Forms.Param> {
                                        new Bravatec.Xamarin.Forms.Param("Parent_Id", mu_CurrentUser.MultiUserId),
                                        new Bravatec.Xamarin.Forms.Param("Table_Id", 2),
                                        new Bravatec.Xamarin.Forms.Param("Key_Id", 221),
                                    },
                                    ar2 =>
                                    {
                                        var lst_genconfig = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Generic_Configuration>(ar2);
                                        if (lst_genconfig != null && lst_genconfig.Count > 0)
                                        {
                                            // When several biography entries exist, the last one
                                            // is kept.
                                            gc_Biography = lst_genconfig.LastOrDefault();
                                        }

                                        // Controls are created and assigned through
                                        // Device.BeginInvokeOnMainThread, since this code runs
                                        // inside a data callback.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            // Because ProfileId is set only for the logged-in
                                            // user, the title becomes "My User Profile" on the own
                                            // profile and " User Profile" (leading space) for
                                            // another user, unless the logged-in id is 0.
                                            var s_MyProfile = this.ProfileId == this.dataManager.MultiUser.MultiUserId ? "My" : "";

                                            this.Title = s_MyProfile + " User Profile";

                                            // Three rows: a star row for the header, an auto row
                                            // for the scrolling details and a fixed 65-unit button
                                            // bar.
                                            var g_ParentContainer = new Grid();
                                            g_ParentContainer.RowDefinitions.Add(
                                                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                                            g_ParentContainer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                                            g_ParentContainer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(65, GridUnitType.Absolute) });

                                            var g_Content = new Grid() { Padding = 10 };
                                            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                                            img_profileImage = new Image()
                                            {
                                                HeightRequest = 150,
                                                WidthRequest = 150,
                                            };

                                            // The own profile uses the cached
                                            // PointsHub.MyProfilePicture string or the embedded
                                            // placeholder; another user gets the placeholder
                                            // first, and GetCurrentUserProfilePicture swaps in a
                                            // remote URL if one is found.
                                            if (b_ShowLoggedInUser)
                                            {
                                                if (string.IsNullOrWhiteSpace(PointsHub.MyProfilePicture))
                                                {
                                                    img_profileImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png");
                                                }
                                                else
                                                {
                                                    img_profileImage.Source = PointsHub.MyProfilePicture;
                                                }
                                            }
                                            else
                                            {
                                                img_profileImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png");
                                                GetCurrentUserProfilePicture();
                                            }

                                            var lbl_FullName = new Label()
                                            {
                                                Text = this.ExtraProfileInfo.Firstname + " " + ExtraProfileInfo.Surname,
                                                FontSize = 18,
                                                FontAttributes = FontAttributes.Bold,
                                                VerticalTextAlignment = TextAlignment.Center,
                                                HorizontalTextAlignment = TextAlignment.Center,
                                                TextColor = dm.Options.DarkText,
                                            };

                                            var lbl_Position = new Label()
                                            {
                                                Text = this.ExtraProfileInfo.Position,
                                                FontSize = 16,
                                                VerticalTextAlignment = TextAlignment.Center,
                                                HorizontalTextAlignment = TextAlignment.Center,
                                                TextColor = dm.Options.DarkText
                                            };

                                            var sl_ProfilestackLayout = new StackLayout()
                                            {
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.Center
                                            };

                                            sl_ProfilestackLayout.Children.Add(img_profileImage);
                                            sl_ProfilestackLayout.Children.Add(lbl_FullName);
                                            sl_ProfilestackLayout.Children.Add(lbl_Position);
                                            g_Content.Children.Add(sl_ProfilestackLayout, 0, 0);
                                            // Added without a position, so the header lands in row
                                            // 0, column 0.
                                            g_ParentContainer.Children.Add(g_Content);

                                            //points additional information for capping
                                            sl_profileContent = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = 20, Spacing = 15 };

                                            var lbl_LocationHeader = new FontLabel()
                                            {
                                                Text = "Location",
                                                FontAttributes = FontAttributes.Bold,
                                                FontFamily = options.PointsPageFontFamily,
                                                TextColor = dm.Options.DarkText
                                            };

                                            var lbl_LocationValue = new FontLabel()
                                            {
                                                FontFamily = options.PointsPageFontFamily,
                                                Text = ((ExtraProfileInfo?.SiteName != null) ? ExtraProfileInfo?.SiteName : "No Site"),
                                                TextColor = dm.Options.DarkText
                                            };

                                            var bx_LocationLine = new BoxView() { HeightRequest = 2, BackgroundColor = Color.Gray, Opacity = 0.8 };

                                            var lbl_BioHeader = new FontLabel()
                                            {
                                                Text = HelperMethods.GetTranslationText("Biography", dataManager),
                                                FontAttributes = FontAttributes.Bold,
                                                FontFamily = options.PointsPageFontFamily,
                                                TextColor = dm.Options.DarkText
                                            };

                                            var lbl_BioValue = new FontLabel()
                                            {
                                                FontFamily = options.PointsPageFontFamily,
                                                Text = ((gc_Biography?.Value != null) ? gc_Biography?.Value : "Bio not set"),
                                                TextColor = dm.Options.DarkText
                                            };

                                            var bx_BioLine = new BoxView() { HeightRequest = 2, BackgroundColor = Color.Gray, Opacity = 0.8 };

                                            var btn_SendGift = new FontButton()
                                            {
                                                ClassId = "Gift",
                                                Text = "Send Gift",
                                                BorderWidth = 2,
                                                BorderColor = Color.FromHex("3ACBB0"),
                                                BackgroundColor = Color.White,
                                                TextColor = Color.FromHex("3ACBB0"),
                                                FontFamily = options.PointsPageFontFamily,
                                            };
                                            // Looks up key 879 in the logged-in user's config;
                                            // when absent, gc stays null and the allowance later
                                            // starts from 0.
                                            gc = dataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(w => w.Generic_Configuration_Key_Id == 879);


                                            sl_profileContent.Children.Add(lbl_LocationHeader);
                                            sl_profileContent.Children.Add(lbl_LocationValue);
                                            sl_profileContent.Children.Add(bx_LocationLine);
                                            sl_profileContent.Children.Add(lbl_BioHeader);
                                            sl_profileContent.Children.Add(lbl_BioValue);
                                            sl_profileContent.Children.Add(bx_BioLine);



                                            // The gift button is added only when viewing someone
                                            // else, the logged-in user has a site, and the viewed
                                            // user's SiteId equals it.
                                            if (mu_CurrentUser.MultiUserId != dataManager.MultiUser.MultiUserId && this.dataManager.MultiUser.SiteId.HasValue && ExtraProfileInfo.SiteId == this.dataManager.MultiUser.SiteId.Value)
                                            {

                                                sl_profileContent.Children.Add(btn_SendGift);

                                            }




                                            var sv_ProfileStats = new ScrollView()
                                            {
                                                Content = sl_profileContent
                                            };

                                            // The details scroll into row 1, the auto-height row.
                                            g_ParentContainer.Children.Add(sv_ProfileStats, 0, 1);

                                            // Two auto-width columns hold the bottom buttons.
                                            var g_stackGrid = new Grid() { BackgroundColor = Color.Yellow };
                                            g_stackGrid.ColumnDefinitions.Add(
                                                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                                            g_stackGrid.ColumnDefinitions.Add(
                                                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

                                            var btn_Stats = new FontButton()
                                            {
                                                ClassId = "Stats",
                                                Text = "STATS",
                                                BackgroundColor = Color.Yellow,
                                                TextColor = Color.Black,
                                                FontFamily = options.PointsPageFontFamily,
                                            };

                                            var btn_Search = new FontButton()
                                            {
                                                ClassId = "Search",
                                                Text = "SEARCH USERS",
                                                BackgroundColor = Color.Yellow,
                                                TextColor = Color.Black,
                                                FontFamily = options.PointsPageFontFamily,
                                            };

                                            // For another user only Search is shown, spanning
                                            // columns 0 to 1 of row 0 (left 0, right 2, top 0,
                                            // bottom 1); on the own profile Search sits in column
                                            // 0 and Stats in column 1.
                                            if (mu_CurrentUser.MultiUserId != dataManager.MultiUser.MultiUserId)
                                            {
                                                g_stackGrid.Children.Add(
                                                    btn_Search, 0, 2, 0, 1);
                                            }
                                            else
                                            {
                                                g_stackGrid.Children.Add(btn_Search);
                                                g_stackGrid.Children.Add(btn_Stats, 1, 0);
                                            }

                                            // The button bar goes into row 2, the fixed 65-unit
                                            // row.
                                            g_ParentContainer.Children.Add(g_stackGrid, 0, 2);
                                            this.Content = g_ParentContainer;

                                            // Check if can gift
                                            GetGiftByPositionStatus();

                                            // Handlers are attached after the page is shown; Stats
                                            // and Search share Btn_Clicked, which dispatches on
                                            // ClassId.
                                            btn_SendGift.Clicked += Btn_SendGift_Clicked;
                                            btn_Stats.Clicked += Btn_Clicked;
                                            btn_Search.Clicked += Btn_Clicked;
                                        });
                                    });
                    }
                    catch
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.DisplayAlert("Notice", "Unable to retrieve profile data", "OK");
                        });
                    }

                });

        }


        /// <summary>
        /// First step of the allowance chain: reads links for table 43, key 1096 and link table 17,
        /// and marks the page unlimited if any link's Object_Id equals the viewed profile's
        /// PositionId. It calls CallGetPeriod whether or not a match was found.
        /// </summary>
        void GetGiftByPositionStatus()
        {
            dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                "Get_Generic_Link",
                new List<Bravatec.Xamarin.Forms.Param> {
                    new Bravatec.Xamarin.Forms.Param("Id",null),
                    new Bravatec.Xamarin.Forms.Param("Object_Generic_Configuration_Table_Id",43),
                    new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Key_Id",1096),
                    new Bravatec.Xamarin.Forms.Param("Link_Generic_Configuration_Table_Id",17)
                },
                ar_Link =>
                {
                    var lst_Link = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.GenericLink>(ar_Link);
                    if (lst_Link.Count(c => c.Object_Id == ExtraProfileInfo.PositionId) > 0)
                    {
                        NoLimitPerMonth = true;
                    }

                    CallGetPeriod();
                });
        }

        /// <summary>
        /// Requests the type 3 period under the logged-in user's MultiId that contains the current
        /// local time, and hands the result to GetPeriodCompleted.
        /// </summary>
        private void CallGetPeriod()
        {
            dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                "Get_Generic_Period",
                new List<Bravatec.Xamarin.Forms.Param> {
                    new Bravatec.Xamarin.Forms.Param("Id",null),
                    new Bravatec.Xamarin.Forms.Param("Parent_Id",dataManager.MultiUser.MultiId),
                    new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Table_Id",null),
                    new Bravatec.Xamarin.Forms.Param("Type_Id",3),
                    new Bravatec.Xamarin.Forms.Param("Period_For_Date", "DateTime", DateTime.Now, "Input"),
                },
                GetPeriodCompleted);
        }

        /// <summary>
        /// Uses only the first returned period and asks for league points in it under table 47
        /// created by the logged-in user. With no period nothing more happens: i_PointsRemaining
        /// stays 0 and no allowance line appears.
        /// </summary>
        private void GetPeriodCompleted(IAsyncResult result)
        {

            try
            {
                var lst_Period = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.TimeFrame_Period>(result);

                if (lst_Period.Count > 0)
                {
                    dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                    "Get_Generic_League_Point",
                    new List<Bravatec.Xamarin.Forms.Param> {
                    new Bravatec.Xamarin.Forms.Param("Id", null),
                    new Bravatec.Xamarin.Forms.Param("MultiId",dataManager.MultiUser.MultiId),
                    new Bravatec.Xamarin.Forms.Param("Parent_Id",lst_Period[0].Id),
                    new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Table_Id",47),
                    new Bravatec.Xamarin.Forms.Param("Create_Id",dataManager.MultiUser.MultiUserId)
                    },
                    GetMonthlyPointAllocationCompleted);
                }

            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Computes the allowance as the key 879 value minus every league point entry, floored at
        /// 0. Example: 100 with entries 30 and 50 gives 20; 100 with entries 80 and 40 gives -20,
        /// which is clamped to 0. With gc null the starting value is 0.
        /// </summary>
        private void GetMonthlyPointAllocationCompleted(IAsyncResult r)
        {
            var lst_GenericLeague = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.GenericLeaguePointTable>(r);
            i_PointsRemaining = Convert.ToInt32(gc?.Value);

            // For an unlimited position nothing is subtracted and no line is shown;
            // i_PointsRemaining keeps the raw value, which Btn_SendGift_Clicked does not check in
            // that case.
            if (!NoLimitPerMonth)
            {
                if (lst_GenericLeague.Count > 0)
                {
                    foreach (var gc_item in lst_GenericLeague)
                    {
                        i_PointsRemaining -= gc_item.Value;
                    }

                    if (i_PointsRemaining < 0)
                    {
                        i_PointsRemaining = 0;
                    }
                }

                // Appends a centred line such as "20 miles remaining to gift this month" to the
                // details list on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                    {

                        var sl_CappingText = new StackLayout()
                        { Orientation = StackOrientation.Horizontal, Spacing = 4, HorizontalOptions = LayoutOptions.Center };
                        var lbl_Value = new Label() { Text = "0", FontAttributes = FontAttributes.Bold, FontFamily = dataManager.Options.PointsPageFontFamily, WidthRequest = 50, TextColor = dataManager.Options.DarkText };
                        lbl_Value.Text = i_PointsRemaining.ToString();

                        var lbl_Text = new Label() { FontFamily = dataManager.Options.PointsPageFontFamily, Text = "miles remaining to gift this month", TextColor = dataManager.Options.DarkText };

                        sl_CappingText.Children.Add(lbl_Value);
                        sl_CappingText.Children.Add(lbl_Text);
                        sl_profileContent.Children.Add(sl_CappingText);
                    });
            }
        }

        /// <summary>
        /// The navigation target is chosen by the sender's ClassId; any other id does nothing.
        /// </summary>
        private void Btn_Clicked(object sender, EventArgs e)
        {
            var tagStr = (sender as FontButton).ClassId;
            switch (tagStr)
            {
                case "Stats":
                    // Stats open for the logged-in user's own data, which matches the button
                    // appearing only on the own profile.
                    Navigation.PushAsync(new StatsIndividual(dataManager, this, dataManager.MultiUser.MultiUserId, dataManager.MultiUser.UserName, dataManager.MultiUser.Position, true));
                    break;

                case "Search":
                    // Opens the recipient picker so another profile can be chosen, passing
                    // ph_Parent through.
                    var recipientpicker = new RecipientPicker(dataManager, this, null, true, ph_Parent);
                    recipientpicker.Title = "Select profile";
                    Navigation.PushAsync(recipientpicker);
                    break;
            }
        }

        /// <summary>
        /// Two-step lookup: reads key 167 config entries for the viewed user, then asks
        /// GetAzureStorageUrl for a file in the userprofilepics container named after the last
        /// entry's Id plus ".jpg", e.g. Id 512 gives "512.jpg". With no entries no URL is requested
        /// and the placeholder stays.
        /// </summary>
        private void GetCurrentUserProfilePicture()
        {
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Bravatec.Xamarin.Forms.Param>
            {
                new Bravatec.Xamarin.Forms.Param("Id",null),
                new Bravatec.Xamarin.Forms.Param("Parent_Id",this.mu_CurrentUser.MultiUserId),
                new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Table_Id",2),
                new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Key_Id",167)
            },
                        res =>
                        {
                            var lst_Genconfig = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Generic_Configuration>(res);

                            if (lst_Genconfig.Count > 0)
                            {
                                dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Bravatec.Xamarin.Forms.Param>{
                                new Bravatec.Xamarin.Forms.Param("Session", dataManager.SessionId),
                                new Bravatec.Xamarin.Forms.Param("ContainerName","userprofilepics"),
                                new Bravatec.Xamarin.Forms.Param("FileName", lst_Genconfig.Last().Id + ".jpg")},
                                    resDoc =>
                                    {
                                        try
                                        {

                                            // Any exception while reading the URL is caught by the
                                            // empty catch, leaving the placeholder image.
                                            var str_url = dataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(resDoc).Value;
                                            Device.BeginInvokeOnMainThread(() =>
                                            {

                                                // A blank URL also leaves the placeholder in place.
                                                if (!string.IsNullOrWhiteSpace(str_url))
                                                {
                                                    img_profileImage.Source = str_url;
                                                }
                                            });
                                        }
                                        catch
                                        { }
                                    });
                            }
                        });

        }


        /// <summary>
        /// Blocks the gift only when the cap applies and nothing remains; otherwise opens
        /// PointsGift for the viewed profile summary. Both fields start at false and 0, so a tap
        /// before the allowance chain finishes shows the warning unless the position has already
        /// been marked unlimited.
        /// </summary>
        async void Btn_SendGift_Clicked(object sender, EventArgs e)
        {
            if (!NoLimitPerMonth && i_PointsRemaining <= 0)
            {
                await DisplayAlert("Warning", "Unfortunately, you don't have enough miles to send a gift this month", "OK");
                return;
            }
            await Navigation.PushAsync(new PointsGift(dataManager, Options, ExtraProfileInfo));
        }
    }
}
