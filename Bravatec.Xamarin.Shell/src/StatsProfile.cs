/*
 * Shows a user's profile page and lets the signed-in user replace their own profile picture. The
 * constructor shows a spinner and starts a chain of asynchronous data calls: the user record, then
 * the picture id, then the audit trail summary. Each call is started from the previous one's
 * callback. The last callback queues DrawPage on the main thread, which builds the header, job
 * title and site history, telephone and email sections. The upload path takes image bytes from the
 * gallery or camera, creates a tracking record, then sends the bytes in base64 chunks one call at
 * a time, each chunk started from the previous one's completion callback, and finishes with an end
 * call that returns the new image source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using System.IO;
using FFImageLoading.Forms;
using Plugin.Media;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page built from async server results. Its fields hold the state shared between the load
    /// callbacks, DrawPage, the tap handlers and the chunked upload callbacks, so those methods
    /// must run in the order the callbacks chain them.
    /// </summary>
    public class StatsProfile : MenuContainerPage
    {
        DataManager DataManager;

        /// <summary>
        /// Id of the profile being shown; DrawPage compares it with the signed-in user's id to
        /// decide whether the upload button appears.
        /// </summary>
        int i_MultiUserId;
        /// <summary>
        /// Stays 0 unless GetUserProfilePicId returns exactly one row; DrawPage only fetches a
        /// remote picture when this is above 0.
        /// </summary>
        int i_ProfilePicId;
        MultiUser mu_MultiUser;

        /// <summary>
        /// Assigned by the last load callback and read by DrawPage, so DrawPage must not run before
        /// GetAuditTrailProfileSummaryCompleted.
        /// </summary>
        List<GetAuditTrailProfileSummaryResult> l_AuditTrailData;

        /// <summary>
        /// Created in DrawPage and later read by the tap handler and written by
        /// EndUserProfilePicUploadCompleted, so those only work once DrawPage has run.
        /// </summary>
        CachedImage img_ProfilePic;

        Button btn_UploadProfilePic;
        public bool ProfilePicUpload = false;
        string s_UploadFileExtension = "";
        /// <summary>
        /// Upload queue consumed from the front by UploadNextChunk; when it is empty the upload is
        /// finished and the end call is made.
        /// </summary>
        List<byte> l_BytesToUpload = new List<byte>();
        int i_TotalBytesToUpload = 0;
        /// <summary>
        /// Maximum bytes per upload part; a 100,000 byte image goes as three parts of 46080, 46080
        /// and 7840 bytes.
        /// </summary>
        int i_UploadChunkSize = 46080;
        /// <summary>
        /// Server id returned by Create_Generic_Configuration; every part and the end call are tied
        /// to it.
        /// </summary>
        int i_UploadId;
        /// <summary>
        /// One-based part counter, reset to 0 before the first part and incremented before each
        /// send.
        /// </summary>
        int i_CurrentChunkNo;

        /// <summary>
        /// Applies display options from DataManager and shows a spinner. It then requests the user
        /// record; the rest of loading continues in GetMultiUserCompleted.
        /// </summary>
        public StatsProfile (DataManager dataManager, int MultiUserId) : base (false)
        {
            DataManager = dataManager;

            if (DataManager.Options.BackgroundImage != null) {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton (this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar (this, DataManager.Options.ShowNavBarMenu);

            BackgroundColor = DataManager.Options.PageBackground;
            Title = "View Profile";

            i_MultiUserId = MultiUserId;

            //Display Activity Indicator While Loading Page
            var actIndLoading = new ActivityIndicator {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            Grid gridActivity = new Grid {
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            gridActivity.Children.Add (actIndLoading);

            // The spinner grid stays as the page content until DrawPage replaces it with the
            // scroll view, so a failed load step leaves the spinner showing.
            Content = gridActivity;

            //Call For Multi User Data
            DataManager.DataAccess.CallProcedure (DataManager.SessionId, "GetMultiUser", new List<Param>() { new Param ("MultiUserId", i_MultiUserId) }, GetMultiUserCompleted);
        }

        /// <summary>
        /// First load callback: reads the user list and, only when there is exactly one match,
        /// stores it and asks for that user's profile picture id.
        /// </summary>
        private void GetMultiUserCompleted (IAsyncResult result)
        {
            try {

                List<MultiUser> l_User = DataManager.DataAccess.GetList<MultiUser> (result, true, null);
                // With zero or several matches nothing further is requested, DrawPage never runs
                // and the page keeps the spinner.
                if (l_User.Count == 1) {
                    mu_MultiUser = l_User[0];
                    //get the profile pic id
                    DataManager.DataAccess.CallProcedure (DataManager.SessionId, "GetUserProfilePicId", new List<Param>() { new Param ("MultiUserId", mu_MultiUser.MultiUserId) }, GetUserProfilePicIdCompleted);
                }
            }
            catch (Exception ex) {
                DataManager.GenericFaultHandling (ex);
            }
        }

        /// <summary>
        /// Second load callback: records the picture id if exactly one came back, then always
        /// requests the audit trail summary for the stored user.
        /// </summary>
        private void GetUserProfilePicIdCompleted (IAsyncResult result)
        {
            try {
                List<IdObj> Ids = DataManager.DataAccess.GetList<IdObj> (result, true, null);
                // A missing id is not an error; i_ProfilePicId stays 0 and the placeholder image
                // is kept.
                if (Ids.Count == 1) {
                    i_ProfilePicId = Ids[0].Id;
                }

                //Call For Audit Trail Changes
                DataManager.DataAccess.CallProcedure (DataManager.SessionId, "GetAuditTrailProfileSummary", new List<Param>() { new Param ("MultiId", mu_MultiUser.MultiId), new Param ("MultiUserId", mu_MultiUser.MultiUserId) }, GetAuditTrailProfileSummaryCompleted);
            }
            catch (Exception ex) {
                DataManager.GenericFaultHandling (ex);
            }
        }

        /// <summary>
        /// Last load callback: keeps the audit rows and hands off to DrawPage.
        /// </summary>
        private void GetAuditTrailProfileSummaryCompleted (IAsyncResult result)
        {
            try {

                l_AuditTrailData = DataManager.DataAccess.GetList<GetAuditTrailProfileSummaryResult> (result, true, null);
                // DrawPage builds views and assigns Content, so it is queued onto the main thread
                // rather than called directly from the callback.
                Device.BeginInvokeOnMainThread (() => DrawPage ());
            }
            catch (Exception ex) {

                DataManager.GenericFaultHandling (ex);

            }

        }

        /// <summary>
        /// Builds the whole page from mu_MultiUser, i_ProfilePicId and l_AuditTrailData, stacking
        /// each section into sl_Main. It puts that stack in a scroll view that becomes the page
        /// content.
        /// </summary>
        void DrawPage()
        {
            var sl_Main = new StackLayout {
                BackgroundColor = DataManager.Options.PageBackground,
                Spacing = 5,
                Padding = 0
            };

            var gridUser = new Grid {
                Padding = 10,
                BackgroundColor = Color.White,
                ColumnSpacing = 10
            };
            gridUser.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) });
            gridUser.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

            // Starts with the embedded placeholder so something shows while the remote URL is
            // fetched, or permanently if there is no picture.
            img_ProfilePic = new CachedImage {
                HeightRequest = 70,
                DownsampleHeight = 70,
                DownsampleToViewSize = true,
                VerticalOptions = LayoutOptions.Center,
                Source = ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png", null)
            };
            // The picture is looked up by file name built from the id, for example id 42 requests
            // "42.jpg" in the userprofilepics container. The returned URL then replaces the
            // placeholder.
            if (i_ProfilePicId > 0) {
                DataManager.DataAccess.GetData ("GetAzureStorageUrl", new List<Param>() {
                    new Param ("Session", DataManager.SessionId),
                    new Param ("ContainerName", "userprofilepics"),
                    new Param ("FileName", i_ProfilePicId.ToString () + ".jpg")
                }, result => {
                    try {
                        var sr = DataManager.DataAccess.GetObject<StringResult> (result);
                        // A null result or blank URL leaves the placeholder in place; the source
                        // swap is marshalled to the main thread.
                        if (sr != null && ! string.IsNullOrWhiteSpace (sr.Value)) {
                            var picUri = new System.Uri (sr.Value);
                            Device.BeginInvokeOnMainThread (() => {
                                img_ProfilePic.Source = ImageSource.FromUri (picUri);
                            });
                        }
                    }
                    catch (Exception ex) {
                        DataManager.GenericFaultHandling (ex);
                    }
                });
            }
            // onclick event
            img_ProfilePic.GestureRecognizers.Add (new TapGestureRecognizer {
                Command = new Command (x => {

                    SocialLearningPost.SelectedItem = 1;

                    // Only a remote image opens the full-size view; tapping the embedded
                    // placeholder does nothing.
                    if (img_ProfilePic.Source is UriImageSource) {

                        if (Device.RuntimePlatform == "Android") {
                            // can't use modal due to our page layout (top bar, side menu etc)
                            // using this technique results in a back button being shown which we do not want.
                            Navigation.PushAsync (new ContentPage {
                                Title = "View Image",
                                BackgroundColor = DataManager.Options.PageBackground,
                                Content = new Image {
                                    Source = ((UriImageSource) img_ProfilePic.Source)
                                }
                            });
                        }
                        else {
                            // ios
                            Page pageImage = new ContentPage {
                                Title = "View Image",
                                BackgroundColor = DataManager.Options.PageBackground,
                                Content = new Image {
                                    Source = ((UriImageSource) img_ProfilePic.Source)
                                }
                            };

                            Navigation.PushAsync (pageImage);
                        }
                    }
                })
            });
            // Added without a position, so the picture lands in row 0, column 0, the Auto-width
            // column sized to the image; the name goes in the Star column 1.
            gridUser.Children.Add (img_ProfilePic);

            //label for firstname, surname
            var lbl_User = new Label {
                Text = mu_MultiUser.Firstname + " " + mu_MultiUser.Surname,
                FontSize = 20,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.None
            };

            //If Current User
            if (i_MultiUserId == (DataManager.MultiUser as MultiUser).MultiUserId) {
                // Only when the viewed profile is the signed-in user's own is the name stacked
                // above an upload button; other profiles get just the name label.
                var slUser = new StackLayout {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                slUser.Children.Add (lbl_User);

                //Button for upload profile pic
                btn_UploadProfilePic = new Button {
                    FontSize = 14,
                    BackgroundColor = Color.White,
                    TextColor = DataManager.Options.ButtonAlternativeBackground,
                    HorizontalOptions = LayoutOptions.Start,
                    Text = "Upload Profile Picture"
                };
                // Starts the upload flow; the button is disabled while an upload runs and
                // re-enabled on every failure path and on completion.
                btn_UploadProfilePic.Clicked += btn_UploadProfilePicClicked;
                slUser.Children.Add (btn_UploadProfilePic);

                gridUser.Children.Add (slUser, 1, 0);
            }
            else {
                gridUser.Children.Add (lbl_User, 1, 0);
            }

            sl_Main.Children.Add (gridUser);


            // This thin separator line, and the identical ones after each section, only appears
            // for one specific branding name.
            if (DataManager.Options.BrandingName == "Loungers") {
                sl_Main.Children.Add (new BoxView {
                    BackgroundColor = DataManager.Options.DarkGrey,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });
            }


            #region Audit Trail Job Title

            // Job title changes, newest first by Id. The first row becomes the current title and
            // the rest feed the previous roles list.
            var lJobTitles = l_AuditTrailData.Where (w => w.ColumnName == "PositionId" && !string.IsNullOrWhiteSpace(w.NewDescription)).OrderByDescending (o => o.Id).ToList ();
            if (lJobTitles.Count > 0) {
                //Show Current Job Title

                var AuditTrailJobTitle = lJobTitles.First ();

                var gridCurrentjobRole = new Grid {
                    Padding = 10,
                    RowSpacing = 1,
                    ColumnSpacing = 10
                };
                // Two Star columns in a 5:2 ratio give the description 5/7 of the width and the
                // date 2/7; the same layout is used for every history grid.
                gridCurrentjobRole.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (5, GridUnitType.Star) });
                gridCurrentjobRole.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
                gridCurrentjobRole.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });
                gridCurrentjobRole.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });

                // Row 0 holds the header and row 1 the content, matching the two row definitions
                // just added.
                AddHeaderRow (gridCurrentjobRole, "Current Job Title:", "Since:");
                AddContentRow (gridCurrentjobRole, AuditTrailJobTitle.NewDescription, AuditTrailJobTitle.ChangeDate.HasValue ? AuditTrailJobTitle.ChangeDate.Value.ToString ("dd/MM/yy") : "");

                sl_Main.Children.Add (gridCurrentjobRole);

                // A highest Id of 0 marks a default entry. It is shown as current but dropped so
                // it does not appear again in the previous roles list; with a single such row the
                // previous section is skipped.
                if (AuditTrailJobTitle.Id == 0) {
                    // remove latest default job title
                    lJobTitles.RemoveAt (0);
                }

                if (DataManager.Options.BrandingName == "Loungers") {
                    sl_Main.Children.Add (new BoxView {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
                }
            }

            // Previous roles lists each change except the newest with its own change date, then
            // ends with the oldest change's old title dated from the user's start date.
            if (lJobTitles.Count > 0) {
                var gridPreviousJobRoles = new Grid {
                    Padding = 10,
                    RowSpacing = 1,
                    ColumnSpacing = 10
                };
                gridPreviousJobRoles.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (5, GridUnitType.Star) });
                gridPreviousJobRoles.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
                gridPreviousJobRoles.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });

                AddHeaderRow (gridPreviousJobRoles, "Previous Job Roles:", "Since:");

                foreach (GetAuditTrailProfileSummaryResult jobTitle in lJobTitles) {
                    // The row whose Id equals the list maximum is skipped because it is already
                    // shown as current. With Ids 7, 5, 3 rows are added for 5 and 3.
                    if (jobTitle.Id != (from m in lJobTitles select m.Id).Max ()) {
                        // A row definition must be added before each AddContentRow call, because
                        // that method writes into the last defined row.
                        gridPreviousJobRoles.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });
                        AddContentRow (gridPreviousJobRoles, jobTitle.NewDescription, jobTitle.ChangeDate.HasValue ? jobTitle.ChangeDate.Value.ToString ("dd/MM/yy") : "");
                    }
                }

                var jobTitleCurrent = lJobTitles.Last ();
                gridPreviousJobRoles.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });
                // Continuing 7, 5, 3: the final row shows the title held before change 3, that is
                // its OldDescription, with the user's start date.
                AddContentRow (gridPreviousJobRoles, jobTitleCurrent.OldDescription, mu_MultiUser.StartDate.HasValue ? mu_MultiUser.StartDate.Value.ToString ("dd/MM/yy") : "");

                sl_Main.Children.Add (gridPreviousJobRoles);

                if (DataManager.Options.BrandingName == "Loungers") {
                    sl_Main.Children.Add (new BoxView {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
                }
            }

            #endregion

            #region Sites History

            // Site history follows exactly the same current, default-removal and previous pattern
            // as job titles, keyed on SiteId changes.
            var lSites = l_AuditTrailData.Where (w => w.ColumnName == "SiteId" && !string.IsNullOrWhiteSpace(w.NewDescription)).OrderByDescending (o => o.Id).ToList ();
            if (lSites.Count > 0) {
                //Show Current Site

                var AtSite = lSites.First ();

                var gridCurrentSpecialism = new Grid {
                    Padding = 10,
                    RowSpacing = 1,
                    ColumnSpacing = 10
                };
                gridCurrentSpecialism.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (5, GridUnitType.Star) });
                gridCurrentSpecialism.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
                gridCurrentSpecialism.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });
                gridCurrentSpecialism.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });

                AddHeaderRow (gridCurrentSpecialism, "Current Site:", "Since:");
                AddContentRow (gridCurrentSpecialism, AtSite.NewDescription, AtSite.ChangeDate.HasValue ? AtSite.ChangeDate.Value.ToString ("dd/MM/yy") : "");

                sl_Main.Children.Add (gridCurrentSpecialism);

                // As with job titles, a top row with Id 0 is shown as current but kept out of the
                // previous sites list.
                if (AtSite.Id == 0) {
                    // remove latest default site
                    lSites.RemoveAt (0);
                }

                if (DataManager.Options.BrandingName == "Loungers") {
                    sl_Main.Children.Add (new BoxView {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
                }
            }

            if (lSites.Count > 0) {
                var gridPreviousSites = new Grid {
                    Padding = 10,
                    RowSpacing = 1,
                    ColumnSpacing = 10
                };
                gridPreviousSites.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (5, GridUnitType.Star) });
                gridPreviousSites.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
                gridPreviousSites.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });

                AddHeaderRow (gridPreviousSites, "Previous Sites:", "Since:");

                foreach (var AtSite in lSites) {
                    // Skips the highest Id already shown as current site; all others get a row
                    // with their new site and change date.
                    if (AtSite.Id != (from m in lSites select m.Id).Max ()) {
                        gridPreviousSites.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });
                        AddContentRow (gridPreviousSites, AtSite.NewDescription, AtSite.ChangeDate.HasValue ? AtSite.ChangeDate.Value.ToString ("dd/MM/yy") : "");
                    }
                }

                var AtSiteCurrent = lSites.Last ();
                gridPreviousSites.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });
                // The oldest change's OldDescription gives the site the user started at, dated
                // from the user's start date.
                AddContentRow (gridPreviousSites, AtSiteCurrent.OldDescription, mu_MultiUser.StartDate.HasValue ? mu_MultiUser.StartDate.Value.ToString ("dd/MM/yy") : "");

                sl_Main.Children.Add (gridPreviousSites);

                if (DataManager.Options.BrandingName == "Loungers") {
                    sl_Main.Children.Add (new BoxView {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
                }
            }

            #endregion

            #region Mobile

            // The telephone section is only built when the number, after stripping formatting, is
            // entirely digits.
            if (! string.IsNullOrWhiteSpace (mu_MultiUser.Telephone)) {
                long iTelephone = 0;
                // Removes spaces, plus signs and brackets before the digit check, so "+1 (555)
                // 010" becomes "1555010" and parses as a long.
                var telctlMobile = mu_MultiUser.Telephone.Replace (" ", "").Replace ("+", "").Replace ("(", "").Replace (")", "");
                if (long.TryParse (telctlMobile, out iTelephone)) {
                    var g_Tel = new Grid {
                        Padding = 10,
                        RowSpacing = 1,
                        ColumnSpacing = 10
                    };
                    g_Tel.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
                    g_Tel.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) });

                    g_Tel.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });
                    g_Tel.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });

                    AddHeaderRow (g_Tel, "Telephone:", "");
                    AddContentRow (g_Tel, mu_MultiUser.Telephone, "");

                    // The whole grid is tappable; the tap fades it back from half opacity, asks
                    // for confirmation, then opens the dialer.
                    g_Tel.GestureRecognizers.Add (new TapGestureRecognizer {
                        Command = new Command (async x => {
                            // add basic press opacity effect
                            g_Tel.Opacity = 0.5;
                            await g_Tel.FadeTo (1, 250);

                            bool callUser = await DisplayAlert ("Call " + mu_MultiUser.Firstname, "Do you want to call " + mu_MultiUser.Firstname + " " + mu_MultiUser.Surname + "?", "OK", "Cancel");

                            // The tel: URI only strips spaces and brackets, so a leading plus sign
                            // is kept for the dialer even though it was removed for the digit
                            // check.
                            if (callUser) {
                                //Open Dialer With Telephone Number
                                Device.OpenUri (new Uri ("tel:" + mu_MultiUser.Telephone.Replace (" ", "").Replace ("(", "").Replace (")", "")));
                            }
                        })
                    });

                    sl_Main.Children.Add (g_Tel);
                }

                if (DataManager.Options.BrandingName == "Loungers") {
                    sl_Main.Children.Add (new BoxView {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
                }
            }

            #endregion

            #region Email

            //If Not Empty
            if (! string.IsNullOrWhiteSpace (mu_MultiUser.Email) && mu_MultiUser.Email.Contains ("@") && mu_MultiUser.Email.Contains (".") && ! mu_MultiUser.Email.Trim ().Contains (" ")) {

                // Only built when the email is non-blank, contains both "@" and ".", and has no
                // spaces once trimmed; otherwise the section is omitted.
                var g_Email = new Grid {
                    Padding = 10,
                    RowSpacing = 1,
                    ColumnSpacing = 10
                };
                g_Email.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
                g_Email.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Auto) });

                g_Email.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });
                g_Email.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) });

                AddHeaderRow (g_Email, "Email:", "");
                AddContentRow (g_Email, mu_MultiUser.Email.Trim (), "");

                g_Email.GestureRecognizers.Add (new TapGestureRecognizer {
                    Command = new Command (async x => {
                        // add basic press opacity effect
                        g_Email.Opacity = 0.5;
                        // The fade is awaited first, so the confirmation dialog only appears after
                        // the press effect finishes.
                        await g_Email.FadeTo (1, 250);

                        //Ask Are You Sure ?
                        bool yes = await DisplayAlert ("Email " + mu_MultiUser.Firstname, "Send an email to " + mu_MultiUser.Firstname + " " + mu_MultiUser.Surname + "?", "OK", "Cancel");

                        // Opens the device mail app with the trimmed address only after the user
                        // confirms.
                        if (yes) {
                            Device.OpenUri (new Uri ("mailto:" + mu_MultiUser.Email.Trim ()));
                        }
                    })
                });

                sl_Main.Children.Add (g_Email);

                if (DataManager.Options.BrandingName == "Loungers") {
                    sl_Main.Children.Add (new BoxView {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
                }
            }

            #endregion

            // Wrapping the stack in a ScrollView lets long histories scroll; assigning it replaces
            // the spinner.
            var sv = new ScrollView {
                Content = sl_Main,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 0
            };

            Content = sv;
        }

        /// <summary>
        /// Writes the header labels into row 0. The first goes to column 0 through the positionless
        /// Add, the second to column 1, so the grid needs at least one row definition first.
        /// </summary>
        private void AddHeaderRow(Grid CurrentGrid, string ColumnOneText, string ColumnTwoText)
        {
            CurrentGrid.Children.Add (
                new Label {
                    Text = ColumnOneText,
                    FontSize = 13,
                    TextColor = DataManager.Options.DarkText,
                    HorizontalOptions = LayoutOptions.Start
                });

            CurrentGrid.Children.Add (
                new Label {
                    Text = ColumnTwoText,
                    FontSize = 13,
                    TextColor = DataManager.Options.DarkText,
                    HorizontalOptions = LayoutOptions.Center
                }, 1, 0);
        }

        /// <summary>
        /// Fills the grid's last row definition, so callers add a row before each call. A white
        /// BoxView spans both columns behind the text, then the italic description goes in column 0
        /// and the second text in column 1.
        /// </summary>
        private void AddContentRow(Grid CurrentGrid, string ColumnOneText, string ColumnTwoText)
        {
            // The four numbers are left, right, top and bottom: columns 0 up to 2 and only the
            // current row, giving one white band across the row.
            CurrentGrid.Children.Add (
                new BoxView {
                    BackgroundColor = Color.White,
                },
                0, 2,
                CurrentGrid.RowDefinitions.Count - 1, CurrentGrid.RowDefinitions.Count
            );

            // The Frame adds horizontal padding of 10 and vertical of 3 around the description
            // label.
            CurrentGrid.Children.Add (
                new Frame {
                    Padding = new Thickness (10, 3),
                    BackgroundColor = DataManager.Options.Transparent,
                    HasShadow = false,
                    Content = new Label {
                        Text = ColumnOneText,
                        FontSize = 13,
                        TextColor = DataManager.Options.DarkText,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        FontAttributes = FontAttributes.Italic
                    }
                },
                0, CurrentGrid.RowDefinitions.Count - 1
            );

            CurrentGrid.Children.Add (
                new Label {
                    Text = ColumnTwoText,
                    FontSize = 13,
                    TextColor = DataManager.Options.DarkText,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Italic
                },
                1, CurrentGrid.RowDefinitions.Count - 1
            );
        }

        /// <summary>
        /// Asks whether to use the camera or gallery. Both paths load the image into
        /// l_BytesToUpload, disable the button and create a tracking record whose callback starts
        /// the chunked upload. Cancel or dismissing matches neither case and does nothing.
        /// </summary>
        async void btn_UploadProfilePicClicked (object sender, EventArgs e)
        {
            string action = await DisplayActionSheet ("Upload profile picture", "Cancel", null/*no destructive option*/, "Take photo", "Gallery");

            switch (action) {
            case "Gallery":
                var MediaPicker = DependencyService.Get<ISettingsManager>().InitMediaPicker();
                // The gallery path continues in this event handler, so its work happens after the
                // picker reports a selection rather than when this method returns.
                MediaPicker.ItemSelected += (s, ea) => {
                    // A selection with no image bytes shows a prompt and stops before any upload
                    // state is changed.
                    if (MediaPicker.ImageBytes == null) {
                        DisplayAlert ("Please select an image", "", "OK");
                        return;
                    }

                    s_UploadFileExtension = MediaPicker.FileExtension;
                    // Copied into a list so UploadNextChunk can remove sent bytes from the front.
                    l_BytesToUpload = MediaPicker.ImageBytes.ToList ();

                    btn_UploadProfilePic.IsEnabled = false;

                    i_TotalBytesToUpload = l_BytesToUpload.Count;

                    //Track Using Generic Configuration
                    DataManager.DataAccess.CallProcedure (DataManager.SessionId, "Create_Generic_Configuration", new List<Param>() {
                        new Param ("Parent_Id", (DataManager.MultiUser as MultiUser).MultiUserId),
                        new Param ("Generic_Configuration_Table_Id", 2),//Audit_User_Generic_Configuration
                        new Param ("Generic_Configuration_Key_Id", 167),//User_Profile_Pic_Upload
                        new Param ("Value", "Upload Started"),//Start
                        new Param ("Create_Id", (DataManager.MultiUser as MultiUser).MultiUserId)
                    }, Create_Generic_ConfigurationCompleted);
                };
                break;
            case "Take photo":

                // The media plugin is initialised before checking camera support; without a usable
                // camera the user sees an error and nothing is uploaded.
                await CrossMedia.Current.Initialize ();

                if (! CrossMedia.Current.IsCameraAvailable || ! CrossMedia.Current.IsTakePhotoSupported) {
                    await DisplayAlert ("Error", "Cannot access device camera", "Close");
                    return;
                }
                var file = await CrossMedia.Current.TakePhotoAsync (new Plugin.Media.Abstractions.StoreCameraMediaOptions {
                    Directory = "emote",
                    Name = Guid.NewGuid () + ".jpg",
                    SaveToAlbum = true,
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Front
                });

                // A null file means no photo was taken, so the method returns with no upload
                // started.
                if (file == null) {
                    return;
                }
                else {
                    // The photo stream is copied into memory so the complete byte array is
                    // available before chunking.
                    using (var memoryStream = new MemoryStream ()) {
                        file.GetStream ().CopyTo (memoryStream); //Convert Stream To Bytes Array

                        //generic upload
                        //get default id, then decompose bytes array into byte GENERIC_UPLOAD_CHUNK_SIZE and upload. server combines them back and saves in the attachment proper folder

                        s_UploadFileExtension = "jpg";
                        l_BytesToUpload = memoryStream.ToArray ().ToList (); //MemoryStream To List

                        btn_UploadProfilePic.IsEnabled = false;

                        i_TotalBytesToUpload = l_BytesToUpload.Count;

                        //Track Using Generic Configuration
                        DataManager.DataAccess.CallProcedure (DataManager.SessionId, "Create_Generic_Configuration", new List<Param>() {
                            new Param ("Parent_Id", (DataManager.MultiUser as MultiUser).MultiUserId),
                            new Param ("Generic_Configuration_Table_Id", 2),//Audit_User_Generic_Configuration
                            new Param ("Generic_Configuration_Key_Id", 167),//User_Profile_Pic_Upload
                            new Param ("Value", "Upload Started"),//Start
                            new Param ("Create_Id", (DataManager.MultiUser as MultiUser).MultiUserId)
                        }, Create_Generic_ConfigurationCompleted);

                    }
                }

                break;
            }

        }

        /// <summary>
        /// Reads the new tracking id and either starts sending parts or re-enables the button and
        /// reports that the upload could not start.
        /// </summary>
        private void Create_Generic_ConfigurationCompleted (IAsyncResult result)
        {
            try {

                //Get New Id From Database
                List<NewIdObj> NewId = DataManager.DataAccess.GetList<NewIdObj> (result, true, null);
                // Reset first so a result without exactly one row is treated as failure rather
                // than reusing an earlier upload's id.
                i_UploadId = 0;
                if (NewId.Count == 1) {

                    i_UploadId = NewId[0].NewId;
                }

                if (i_UploadId > 0) {

                    // The counter restarts for each upload so the first part is numbered 1.
                    i_CurrentChunkNo = 0;
                    UploadNextChunk ();
                }
                else {
                    Device.BeginInvokeOnMainThread (() => {
                        btn_UploadProfilePic.IsEnabled = true;
                        DisplayAlert ("Error", "Error starting upload", "OK");
                    });
                }

            }
            catch (Exception ex) {
                DataManager.GenericFaultHandling (ex);
            }

        }

        /// <summary>
        /// Sends the next part, or makes the end call once the queue is empty. It is called again
        /// from UploadFilePartCompleted after each successful part, so parts go strictly one at a
        /// time and in order.
        /// </summary>
        private void UploadNextChunk()
        {
            //Chunk To Upload
            if (l_BytesToUpload.Count > 0) {

                byte[] bytesSend;
                // Takes up to the chunk size from the front and then removes exactly that many
                // bytes, so the final, shorter part empties the list.
                bytesSend = l_BytesToUpload.Take (i_UploadChunkSize).ToArray (); //List To Array
                l_BytesToUpload.RemoveRange (0, bytesSend.Length); //Remove Sent Bytes From List

                // Incremented before sending, giving part numbers 1, 2, 3 and so on.
                i_CurrentChunkNo += 1;


                // The part's bytes travel as a base64 string together with the upload id, part
                // number and the extension with any dot removed.
                DataManager.DataAccess.GetData ("UploadFilePart", new List<Param>() {
                    new Param ("Session", DataManager.SessionId),
                    new Param ("Id", i_UploadId),
                    new Param ("Extension", s_UploadFileExtension.Replace (".", "")),
                    new Param ("Container", "userprofilepics"),
                    new Param ("ChunkNo", i_CurrentChunkNo),
                    new Param ("BytesBase64String", Convert.ToBase64String (bytesSend))
                }, UploadFilePartCompleted);

            }
            else {
                //End Upload
                DataManager.DataAccess.GetData ("EndUserProfilePicUpload", new List<Param>() {
                    new Param ("Session", DataManager.SessionId),
                    new Param ("Id", i_UploadId)
                }, EndUserProfilePicUploadCompleted);

            }
        }

        /// <summary>
        /// Continues the chain only when the server replies exactly "Success"; any other text, a
        /// blank reply or an exception stops the upload and re-enables the button. The bytes not
        /// yet sent stay in the list.
        /// </summary>
        private void UploadFilePartCompleted (IAsyncResult result)
        {
            try {

                var sr = DataManager.DataAccess.GetObject<StringResult> (result);
                if (sr.Value != null && ! string.IsNullOrWhiteSpace (sr.Value)) {

                    if (sr.Value == "Success") {
                        UploadNextChunk ();
                    }
                    else {
                        // The server's reply text is shown as the failure message.
                        Device.BeginInvokeOnMainThread (() => {
                            btn_UploadProfilePic.IsEnabled = true;
                            DisplayAlert ("Upload Failed", sr.Value, "OK");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread (() =>
                    {
                        btn_UploadProfilePic.IsEnabled = true;
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
                }


            }
            catch (Exception ex) {
                // On an exception the full exception text is shown to the user.
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_UploadProfilePic.IsEnabled = true;
                    DisplayAlert("Upload Failed", ex.ToString(), "OK");
                });

            }
        }

        /// <summary>
        /// Final step: the returned value becomes the picture source and the button is enabled
        /// again; a blank reply leaves the old picture and the button disabled.
        /// </summary>
        private void EndUserProfilePicUploadCompleted (IAsyncResult result)
        {
            try {
                var sr = DataManager.DataAccess.GetObject<StringResult> (result);
                if (sr.Value != null && ! string.IsNullOrWhiteSpace (sr.Value)) {
                    Device.BeginInvokeOnMainThread (() => {
                        // The string converts implicitly to an ImageSource; an absolute web URL
                        // becomes a UriImageSource, which the picture's tap handler can then open
                        // full size.
                        img_ProfilePic.Source = sr.Value;
                        btn_UploadProfilePic.IsEnabled = true;
                    });
                }
            }
            catch (Exception ex) {
                // Only the message is shown here, and the upload button stays disabled.
                Device.BeginInvokeOnMainThread (() => {
                    DisplayAlert ("Error", ex.Message, "OK");
                });
            }
        }
    }
}
