/*
 * Supplies the main menu's sidebar behaviour, along with helpers that wrap news HTML for display
 * and turn a news item's start date into a short timestamp label. GenerateSidebar does no work
 * itself. It adds two handlers to RenderCompleteEventHandlers, h first and h_Completed second. The
 * first refreshes the footer name and sidebar data and requests the last year of news. For a multi
 * user it also opens any live, unfinished survey and starts the terms flow. The second sets the
 * navigation bar colour, then shows, hides or adds social media frames from the user's
 * GenericConfigMultiLevel list. GetLocationPermission is a standalone static check-then-request
 * helper for location access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    public partial class MainMenuV3 : BaseMenuData
    {
        /// <summary>
        /// Calls ConvertUnicode on the news body and wraps the result in a minimal HTML document.
        /// On iOS the head also declares an ISO-8859-1 content type and gives span elements a 10px
        /// vertical margin. Other platforms get an empty head.
        /// </summary>
        private string NewsContentWithHTML(string _newscontent)
        {
            if(Device.RuntimePlatform == Device.iOS)
            {
                return "<!DOCTYPE html><html><head><meta http-equiv=\"Content-Type\"content=\"text/html; charset=ISO-8859-1\"><style>span { margin: 10px 0; }</style></head><body>" + _newscontent.ConvertUnicode() + "</body></html>";
            }

            return "<!DOCTYPE html><html><head></head><body>" + _newscontent.ConvertUnicode() + "</body></html>";
        }

        /// <summary>
        /// Describes Live_Start_Date relative to DateTime.Now, so that value must be set, since
        /// .Value is read without a check. The cases run in order: a different year, the same day,
        /// within seven days, and otherwise day and month. When a translated phrase contains "~",
        /// the number replaces it; otherwise an English phrase is built.
        /// </summary>
        private string TimeCreated(NewsWithReadFlag nw)
        {
            string unit = "";
            string localisedUnit = "";
            // A different calendar year gives an absolute date with a two-digit year, for example
            // "3 Feb 21".
            if (nw.Live_Start_Date.Value.Date.Year != DateTime.Now.Date.Year)
                return nw.Live_Start_Date.Value.ToString("d MMM yy");

            if (nw.Live_Start_Date.Value.Date == DateTime.Now.Date)
            {
                // On the same day and clock hour, only the minute fields are compared. Example: a
                // start at 14:05 and now 14:06 gives 6 <= 7, so "Just now". Now 14:20 gives 20 > 7
                // and unit "15".
                if (DateTime.Now.Hour == nw.Live_Start_Date.Value.Hour)
                {
                    if (DateTime.Now.Minute <= (nw.Live_Start_Date.Value.AddMinutes(2).Minute))
                        return HelperMethods.GetTranslationText("Just now", DataManager);
                    else
                    {
                        // The minute difference is inserted into the translated "minutes ago" text
                        // wherever the translation marks a slot with "~".
                        unit = (DateTime.Now.Minute - nw.Live_Start_Date.Value.Minute).ToString();
                        localisedUnit = HelperMethods.GetTranslationText("minutes ago", DataManager);

                        if (localisedUnit.Contains("~"))
                            return localisedUnit.Replace("~", unit);
                        else
                            return unit + " minutes ago";
                    }
                }
                else if (DateTime.Now.Hour == nw.Live_Start_Date.Value.AddHours(1).Hour)
                    return HelperMethods.GetTranslationText("1 hour ago", DataManager);
                else
                {
                    // Otherwise the label is the plain hour difference. Example: 14 - 9 = "5" for
                    // a start at 09:30 and now 14:10.
                    unit = (DateTime.Now.Hour - nw.Live_Start_Date.Value.Hour).ToString();
                    localisedUnit = HelperMethods.GetTranslationText("hours ago", DataManager);
                    if (localisedUnit.Contains("~"))
                        return localisedUnit.Replace("~", unit);
                    else
                        return unit + " hours ago";
                }
            }

            // This is reached only for an earlier day of the same year. It covers up to seven days
            // after the start date. Example: a start on 1 Mar and today 6 Mar gives 6 Mar <= 8
            // Mar.
            if (DateTime.Now.Date <= nw.Live_Start_Date.Value.Date.AddDays(7))
            {
                // Exactly one calendar day later gives the fixed "1 day ago" phrase.
                if (DateTime.Now.Date == nw.Live_Start_Date.Value.Date.AddDays(1))
                    return HelperMethods.GetTranslationText("1 day ago", DataManager);
                else
                {
                    // The day count comes from DayOfYear. Example: 65 - 60 = "5" for 6 Mar and 1
                    // Mar in a non-leap year.
                    unit = (DateTime.Now.DayOfYear - nw.Live_Start_Date.Value.DayOfYear).ToString();
                    localisedUnit = HelperMethods.GetTranslationText("days ago", DataManager);
                    if (localisedUnit.Contains("~"))
                        return localisedUnit.Replace("~", unit);
                    else
                        return unit + " days ago";
                }
            }

            // For dates older than a week, a culture is built from the UI culture's two-letter
            // language code so the month abbreviation follows the user's language, for example "12
            // Jan".
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

            // The year is left out here because the earlier check already guarantees the date is
            // in the current year.
            return nw.Live_Start_Date.Value.ToString("d MMM",culture);
        }

        /// <summary>
        /// Both handlers close over this menu's fields (footerGrid, nameLabel, sl_SocialMedia,
        /// g_SocialMedia, tap_SocialMedia, i_Page). Those must exist by the time render completes
        /// and the handlers are raised.
        /// </summary>
        public void GenerateSidebar()
        {
            EventHandler<MenuEventArgs> h = new EventHandler<MenuEventArgs>((sender, e) =>
            {
                DisplayNameInFooter(footerGrid, nameLabel);

                // The sidebar data is replaced with a new MenuSidebarData wrapping the current
                // _menuNavigationItems on each render completion.
                SidebarData = new MenuSidebarData { Items = _menuNavigationItems };

                // The news request covers a 365-day window. The "To" parameter receives the
                // current time and "From" the time 365 days earlier. GetNewsCompleted receives the
                // result.
                DateTime from = DateTime.Now;
                DateTime to = from - TimeSpan.FromDays(365);
                DataManager.DataAccess.GetData("GetAzureNewsDateRange", new List<Param> { new Param("Session", DataManager.SessionId), new Param("To", from), new Param("From", to) }, GetNewsCompleted);

                // The survey check and the terms flow run only when a multi user is signed in.
                if (DataManager.MultiUser != null)
                {
                    // Requests the student survey list for this user with LatestAssign set to 1
                    // and no specific SurveyId.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyStatus",
                        new List<Param> {
                            new Param("SurveyId", null),
                            new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                            new Param("DisplayType", (int)SurveyList.ListType.StudentSurveyList),
                            new Param("LatestAssign", 1)
                        }, res =>
                        {
                            List<SurveyList> itemList = DataManager.DataAccess.GetList<SurveyList>(res);
                            if (itemList != null)
                            {
                                // Takes the last survey whose status is neither Submitted nor
                                // Complete and whose live window contains the current time. The
                                // push is posted to the UI thread and assumes MainPage is a
                                // NavigationPage.
                                SurveyList latestSurvey = itemList.Where(l => !new[] { "Submitted", "Complete" }.Contains(l.Status) && l.LiveStartDate < DateTime.Now && l.LiveEndDate > DateTime.Now).LastOrDefault();
                                if (latestSurvey != null)
                                {
                                    Device.BeginInvokeOnMainThread(() => {
                                        (Application.Current.MainPage as NavigationPage).Navigation.PushAsync(new SplashSurvey(DataManager, latestSurvey));
                                    });
                                }
                            }
                        });

                    // On error, TermsCompleted shows an alert and logs out. When terms are not yet
                    // agreed, it opens the Welcome page modally, passing the event args and this
                    // menu. When terms are agreed, it does nothing.
                    var terms = new TermsManager(DataManager);
                    terms.TermsCompleted += (s, ea) =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (ea.Error)
                            {
                                await Application.Current.MainPage.DisplayAlert("Login Failed", "Please accept our terms and conditions to continue!", "OK");
                                DataManager.Logout(this);
                            }
                            else if (ea.Agreed == false)
                            {
                                await Application.Current.MainPage.Navigation.PushModalAsync(new Welcome(ea.DataManager, ea, this));
                            }
                        });
                    };
                    // After the user responds on the terms page, the error and agreed flags go to
                    // Get_LogoutOrPopModal on the UI thread.
                    terms.TermsAgreedCompleted += (s, ea) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Get_LogoutOrPopModal(ea.Error, ea.Agreed);
                        });
                    };
                    // GetTerms is deferred by 500 ms through a one-shot timer, since the callback
                    // returns false. Both terms handlers are attached before it fires.
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () => { terms.GetTerms(); return false; });
                }
            });
            EventHandler<MenuEventArgs> h_Completed = new EventHandler<MenuEventArgs>((sender, e) =>
            {
                // The navigation bar colour is reassigned only when it differs from the configured
                // NavBarBackground.
                if (DataManager != null && (Application.Current.MainPage as NavigationPage).BarBackgroundColor != DataManager.Options.NavBarBackground)
                {
                    (Application.Current.MainPage as NavigationPage).BarBackgroundColor = DataManager.Options.NavBarBackground;
                }

                // For ApplicationId 11, and at most once per instance because ElfySocialsAdded
                // guards it, four entries with keys 406, 407, 408 and 1532 are appended to the
                // user's list. This lets the visibility checks below find keys 406 to 408.
                if (Options.ApplicationId == 11 && !ElfySocialsAdded && DataManager.MultiUser != null)
                {
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration() { Generic_Configuration_Key_Id = 406, Parent_Id = DataManager.MultiUser.MultiId, Generic_Configuration_Table_Id = 1, Value = "https://www.facebook.com/ExampleOrg" });
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration() { Generic_Configuration_Key_Id = 407, Parent_Id = DataManager.MultiUser.MultiId, Generic_Configuration_Table_Id = 1, Value = "https://twitter.com/exampleorg" });
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration() { Generic_Configuration_Key_Id = 408, Parent_Id = DataManager.MultiUser.MultiId, Generic_Configuration_Table_Id = 1, Value = "https://www.linkedin.com/company/exampleorg" });
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration() { Generic_Configuration_Key_Id = 1532, Parent_Id = DataManager.MultiUser.MultiId, Generic_Configuration_Table_Id = 1, Value = "1" });
                    ElfySocialsAdded = true;
                }


                #region Social Media

                // Each built-in frame is located by ClassId and hidden when there is no multi user
                // or no entry with its key. Key 406 maps to Facebook, 407 to Twitter, 408 to
                // LinkedIn and 1432 to Instagram. A frame that isn't in sl_SocialMedia is skipped.
                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 406))
                {
                    Frame frame = sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "Facebook") as Frame;
                    if (frame != null) frame.IsVisible = false;
                }
                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 407))
                {
                    Frame frame = sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "Twitter") as Frame;
                    if (frame != null) frame.IsVisible = false;
                }

                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 408))
                {
                    Frame frame = sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "LinkedIn") as Frame;
                    if (frame != null) frame.IsVisible = false;
                }

                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 1432))
                {
                    Frame frame = sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "Instagram") as Frame;
                    if (frame != null) frame.IsVisible = false;
                }

                // The whole g_SocialMedia section is hidden only when none of the four keys is
                // present and no extra items are configured.
                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => new[] { 406, 407, 408, 1432 }.Contains(a.Generic_Configuration_Key_Id)))
                {
                    if (DataManager.Options.kvp_ExtraSocialMediaItems.Count == 0)
                        g_SocialMedia.IsVisible = false;
                }

                // Each extra item pairs an image with an identifier. An item already present as a
                // Frame with that AutomationId is skipped, so repeated renders add no duplicates.
                foreach (KeyValuePair<ImageSource, string> kvp in Options.kvp_ExtraSocialMediaItems)
                {
                    if (!sl_SocialMedia.Children.Any(a => a is Frame && a.AutomationId == kvp.Value))
                    {
                        if (DataManager.MultiUser != null)
                        {
                            //loop over the value and search for the setting
                            Generic_Configuration gc = DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(a => a.Generic_Configuration_Key_Id == 1546 && a.Value.StartsWith(kvp.Value));

                            // The value must split on '|' into exactly two parts. For example,
                            // "abc|Xyz" becomes AutomationId "abc" and ClassId "Xyz". Any other
                            // shape is ignored.
                            if (gc != null)//we know the setting key exists
                            {
                                //settings values split using '|' char
                                string[] settingValues = gc.Value.ToString().Split('|');

                                if (settingValues.Length == 2)
                                {
                                    //We know ClassId has been specified for this key, do not want to allow this to be put in a command parameter as it is a referenface to a page name
                                    Frame frame = new Frame
                                    {
                                        AutomationId = settingValues[0],
                                        ClassId = settingValues[1],
                                        BackgroundColor = Color.White,
                                        Margin = new Thickness(10, 0),
                                        Padding = 0,
                                        HasShadow = false,
                                        HeightRequest = 80,
                                        WidthRequest = 80,
                                        Content = new CachedImage
                                        {
                                            Source = kvp.Key,
                                            DownsampleToViewSize = true,
                                            WidthRequest = 80,
                                            HeightRequest = 80,
                                            Aspect = Aspect.AspectFill,
                                            Margin = 0
                                        }
                                    };
                                    // The new frame is inserted at index 0 so it appears before
                                    // the built-in frames, then wired to the shared
                                    // tap_SocialMedia handler.
                                    sl_SocialMedia.Children.Insert(0, frame);
                                    frame.GestureRecognizers.Add(tap_SocialMedia);
                                }
                            }
                        }
                    }
                }

                // Add the social media label as the last element in g_SocialMedia
                g_SocialMedia.Children.Add(new Label
                {
                    Text = Options.SocialMediaHeaderText,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Options.LandingPageLoginTextColor,
                    FontFamily = Options.TextFamilyBold,
                    FontSize = 18,
                    Margin = new Thickness(10)
                });
                #endregion

                // Page activity and frame loading run last, after the social media section has
                // been rebuilt for this render.
                GetActivity(i_Page, e.Menu);

                LoadFrames();
            });

            // h is added before h_Completed.
            RenderCompleteEventHandlers.Add(h);
            RenderCompleteEventHandlers.Add(h_Completed);
        }

        /// <summary>
        /// Reads the current location permission status. When it isn't granted, the method shows a
        /// rationale alert if the platform asks for one, then requests the permission. If the
        /// result dictionary lacks the Location key, the earlier status is kept.
        /// </summary>
        public static async Task<bool> GetLocationPermission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

            if (status != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                {
                    await Application.Current.MainPage.DisplayAlert("Need location", "Gunna need that location", "OK");
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                //Best practice to always check that the key exists
                if (results.ContainsKey(Permission.Location))
                    status = results[Permission.Location];
            }

            // Only a final Granted status yields true. Denied, Unknown and any other status all
            // return false.
            if (status == PermissionStatus.Granted)
            {
                return true;
            }
            else if (status != PermissionStatus.Unknown)
            {
                return false;
            }
            else return false;
        }
    }
}
