/*
 * Shows a quiz team page with the team picture, an editable team name, a manage or team-leader bar
 * and the team's members with their summed league points. The constructor builds the layout and
 * wires picture upload, name editing and the QuizTeam page only for a team leader; for anyone else
 * it looks up the leader's name. Each OnAppearing applies membership toggles queued in
 * l_UpdateListVew to the shared QuizHome.l_YourTeamMembers, then GetPageData chains positions,
 * members, points and profile records before GetAllProfilePics fills the pictures. Saving a name
 * creates or updates the team's configuration record. A picture upload creates an upload record
 * and then sends chunks one per completion until a closing call returns the new URL.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    using ImageCircle = Bravatec.Xamarin.Forms.ImageCircle;
    public class QuizTeamDetails : MenuContainerPage
    {
        private readonly DataManager dm;
        /// <summary>
        /// Updated with the new URL when an upload finishes.
        /// </summary>
        ImageCircle TeamProfilePicture;
        /// <summary>
        /// Bound as the list's ItemsSource; cleared on each appearance and refilled by
        /// GetPageData's callbacks.
        /// </summary>
        private ObservableCollection<TeamMembers> l_TeamUsers = new ObservableCollection<TeamMembers>();
        private Grid g_Body;
        private Entry teamName;
        private ListView lv_TeamPlayers = new ListView();
        private Label lbl_teamName;
        private Label lbl_ManageTeam;
        private Image img_EditSaveIcon;
        /// <summary>
        /// Starts as a default Button so the Clicked subscription in the constructor works for
        /// non-leaders; only leaders replace it with the visible SAVE button.
        /// </summary>
        private Button btn_SaveName = new Button();
        private BoxView bv_Underline;
        /// <summary>
        /// Positions used at the multi, fetched first so each member's PositionId can be shown as a
        /// description.
        /// </summary>
        private List<Position> l_AllPostions = new List<Position>();
        /// <summary>
        /// A queue of membership toggles: on the next appearance each link is added to
        /// QuizHome.l_YourTeamMembers if absent or removed if present, then the queue is cleared.
        /// </summary>
        public List<GenericLink> l_UpdateListVew = new List<GenericLink>();
        /// <summary>
        /// Point rows for all team members, summed per member in GetPageData.
        /// </summary>
        private List<GenericLeaguePointTable> l_PointsTallys = new List<GenericLeaguePointTable>();
        /// <summary>
        /// Read once at construction; the team picture is half of it, so a 360-wide page gives a
        /// 180 by 180 picture.
        /// </summary>
        private readonly double d_ScreenWidth = Application.Current.MainPage.Width;
        /// <summary>
        /// UserRank and UserPoints are copied from the tapped member just before the profile page
        /// is pushed.
        /// </summary>
        public string UserRank = "0";
        public string UserPoints = "0";
        private Options opt;
        private ActivityIndicator ai_Loader;
        /// <summary>
        /// Below 325 units of width, smaller member name fonts are used.
        /// </summary>
        private bool smallScreen = Application.Current.MainPage.Width < 325;
        /// <summary>
        /// The home page receives the saved team name and the uploaded picture URL.
        /// </summary>
        private QuizHome qh_Parent;
        /// <summary>
        /// The team's configuration record. It stays null until a name is first saved, and picture
        /// upload and team management refuse to run while it is null.
        /// </summary>
        private Generic_Configuration gc_YourTeam;
        /// <summary>
        /// Resolved from DependencyService on first use and cached in _overlayController
        /// afterwards.
        /// </summary>
        public ILoadingOverlayControl OverlayController => _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
        private ILoadingOverlayControl _overlayController;
        private string parentPageTeamURL;
        /// <summary>
        /// Set while chunks are being sent; a picture tap is ignored while it is true.
        /// </summary>
        private bool isUploading;
        /// <summary>
        /// Holds the upload in progress: the remaining bytes, the chunk counter, the extension and
        /// the server upload id.
        /// </summary>
        FileUpload fileUpload;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // For example, if link 9 is already in the team and link 11 is not, a queue holding
            // both removes 9 and adds 11.
            if (l_UpdateListVew.Count > 0)
            {
                // The list is detached before the shared member list changes and is bound again
                // once GetPageData has data.
                lv_TeamPlayers.ItemsSource = null;
                foreach (var gl in l_UpdateListVew)
                {
                    if (QuizHome.l_YourTeamMembers.Any(c => c.Link_Id == gl.Link_Id) == false)
                        QuizHome.l_YourTeamMembers.Add(gl);
                    else
                    {
                        var file = QuizHome.l_YourTeamMembers.FirstOrDefault(f => f.Link_Id == gl.Link_Id);
                        if (file != null)
                            QuizHome.l_YourTeamMembers.Remove(file);
                    }
                }

                l_UpdateListVew.Clear();
            }

            // Cleared before reloading so members are not shown twice; if the team has no members
            // GetPageData does nothing and the list stays empty.
            l_TeamUsers.Clear();
            GetPageData();
        }

        public QuizTeamDetails(DataManager dataManager, Generic_Configuration gc_YT, QuizHome qh, bool TeamLeader) : base(false)
        {
            dm = dataManager;

            qh_Parent = qh;
            gc_YourTeam = gc_YT;

            // The title is the team name, or null when there is no team yet.
            Title = gc_YourTeam?.Value;

            opt = dataManager.Options;
            // The navigation bar is shown only on iOS.
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);
            BackgroundColor = Color.White;

            // The loader keeps running while hidden; it is shown and hidden through IsVisible
            // alone.
            ai_Loader = new ActivityIndicator
            {
                Color = dm.Options.ActivityIndicatorColor,
                IsVisible = false,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The body has three rows: the team header, a fixed 65-unit manage bar and the member
            // list.
            g_Body = new Grid { RowSpacing = 0 };
            g_Body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Image img_BackGround = new Image
            {
                Source = dataManager.Options.QuizBG,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Aspect = Aspect.Fill
            };

            // The background image spans all three rows behind everything else.
            g_Body.Children.Add(img_BackGround, 0, 1, 0, 3);

            Grid g_TeamDetails = new Grid { RowSpacing = 0, VerticalOptions = LayoutOptions.FillAndExpand };
            g_TeamDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_TeamDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_TeamDetails.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            g_TeamDetails.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand });
            // The translucent white panel covers rows 1 and 2 of the header, behind the lower half
            // of the picture and the name footer.
            g_TeamDetails.Children.Add(new BoxView { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Opacity = dm.Options.QuizOpacity }, 0, 1, 1, 3);

            Grid g_TeamImage = new Grid { Margin = 0 };
            // The picture shows the team URL held by the home page, or a camera placeholder when
            // that URL is blank.
            TeamProfilePicture = new ImageCircle
            {
                Source = !string.IsNullOrWhiteSpace(qh_Parent.parentPageTeamURL) ? qh_Parent.parentPageTeamURL : ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Camera.png", null),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                ClassId = "individual",
                BorderColor = Color.White,
                BorderWidth = 4,
                WidthRequest = d_ScreenWidth / 2,
                HeightRequest = d_ScreenWidth / 2,
                DownsampleToViewSize = true
            };
            g_TeamImage.Children.Add(TeamProfilePicture);

            g_TeamDetails.Children.Add(g_TeamImage, 0, 1, 0, 2);

            TapGestureRecognizer tgrPropilePicture = new TapGestureRecognizer();

            // Only a team leader can tap the picture to upload a new one.
            if (TeamLeader)
            {
                g_TeamImage.GestureRecognizers.Add(tgrPropilePicture);
                tgrPropilePicture.Tapped += ChangeProfilePictureTapEvent;
            }

            Grid g_Footer = new Grid { Padding = 0, HeightRequest = 60 };

            g_Footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The extra 70-unit column holds the edit icon and the SAVE button, which share the
            // same cell and are swapped on demand.
            if (TeamLeader)
                g_Footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });

            // The entry starts hidden and limits names to 26 characters; it replaces the label
            // only while editing.
            teamName = new Entry
            {
                Text = gc_YourTeam != null ? gc_YourTeam.Value : "",
                TextColor = Color.FromHex("343434"),
                Placeholder = "Enter team name",
                PlaceholderColor = opt.DarkGrey,
                FontSize = 20,
                BackgroundColor = Color.Transparent,
                HeightRequest = 50,
                Keyboard = Keyboard.Text,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                MaxLength = 26,
                IsVisible = false,
                FontFamily = dm.Options.QuizFontFamily
            };
            g_Footer.Children.Add(teamName);

            // The label shows the placeholder text when there is no team yet.
            lbl_teamName = new Label { TextColor = Color.FromHex("343434"), Text = gc_YourTeam != null ? gc_YourTeam.Value : "Enter team name", FontSize = 20, HeightRequest = 40, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.End, Margin = new Thickness(4, 0, 0, 0), FontFamily = dm.Options.QuizFontFamily };
            g_Footer.Children.Add(lbl_teamName);

            TapGestureRecognizer tgrSaveTeamName = new TapGestureRecognizer();

            if (TeamLeader)
            {
                img_EditSaveIcon = new Image
                {
                    Source = opt.QuizEdit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 50,
                    HeightRequest = 50,
                    Margin = new Thickness(0, 0, 0, 10)
                };
                g_Footer.Children.Add(img_EditSaveIcon, 1, 0);
                img_EditSaveIcon.GestureRecognizers.Add(tgrSaveTeamName);

                btn_SaveName = new Button
                {
                    Text = "SAVE",
                    BackgroundColor = opt.Primary,
                    TextColor = opt.QuizPrimaryColor,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 70,
                    HeightRequest = 40,
                    IsVisible = false,
                    CornerRadius = 5
                };
                g_Footer.Children.Add(btn_SaveName, 1, 0);
            }

            // Subscribed for everyone, but only a leader's SAVE button is ever shown to be tapped.
            btn_SaveName.Clicked += SaveTeamName;

            bv_Underline = new BoxView { BackgroundColor = Color.FromHex("F2F2F2"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, HeightRequest = 2 };
            // The underline spans both columns for a leader and the single column otherwise.
            g_Footer.Children.Add(bv_Underline, 0, TeamLeader ? 2 : 1, 0, 1);

            g_TeamDetails.Children.Add(g_Footer, 0, 2);

            // Switches into edit mode; SaveTeamName switches the same views back.
            tgrSaveTeamName.Tapped += (sender, e) =>
                {
                    lbl_teamName.IsVisible = false;
                    teamName.IsVisible = true;
                    bv_Underline.IsVisible = false;
                    img_EditSaveIcon.IsVisible = false;
                    btn_SaveName.IsVisible = true;
                };

            g_Body.Children.Add(g_TeamDetails);

            Grid g_Manage = new Grid
            {
                Padding = 0,
                BackgroundColor = Color.FromHex("FBFBFB"),
                Opacity = dm.Options.QuizOpacity,
                HeightRequest = 65,
                ColumnSpacing = 10,
                Margin = 0
            };

            g_Manage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            g_Manage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Manage.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = opt.DarkGrey, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start }, 0, 2, 0, 1);

            if (TeamLeader)
                g_Manage.Children.Add(new ImageCircle { Source = opt.QuizManageTeam, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, BorderColor = opt.QuizPrimaryColor, BorderWidth = 2, WidthRequest = 40, HeightRequest = 40, DownsampleToViewSize = true });

            // A leader sees "Manage team members"; anyone else sees "Team Leader: " with the
            // leader's name appended once it loads.
            lbl_ManageTeam = new Label
            {
                TextColor = opt.QuizPrimaryColor,
                Text = TeamLeader ? "Manage team members" : "Team Leader: ",
                FontSize = 20,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TeamLeader ? TextAlignment.Start : TextAlignment.Center
            };
            // For a leader the text sits beside the icon in column 1; otherwise it is centred
            // across both columns.
            g_Manage.Children.Add(lbl_ManageTeam, TeamLeader ? 1 : 0, 2, 0, 1);
            g_Manage.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = opt.DarkGrey, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End }, 0, 2, 0, 1);

            g_Body.Children.Add(g_Manage, 0, 1);

            TapGestureRecognizer tgrAddTeam = new TapGestureRecognizer();

            if (TeamLeader)
            {
                g_Manage.GestureRecognizers.Add(tgrAddTeam);
            }

            tgrAddTeam.Tapped += (sender, e) =>
                {
                    // Team members cannot be managed until the team has been created by saving a
                    // name.
                    if (gc_YourTeam == null)
                    {
                        DisplayAlert("Oops!", "Please add a Team Name", "OK");
                        return;
                    }
                    // QuizTeam receives this page as its third argument.
                    Navigation.PushAsync(new QuizTeam(dm, gc_YourTeam, this));
                };

            lv_TeamPlayers.SeparatorVisibility = SeparatorVisibility.None;

            lv_TeamPlayers.RowHeight = 60;
            lv_TeamPlayers.ItemTemplate = new DataTemplate(typeof(ListViewTeamMembers));
            lv_TeamPlayers.ItemTapped += Lv_TeamPlayers_ItemTapped;

            g_Body.Children.Add(ai_Loader);
            // The member list fills the third body row; the loader sits in the first row, over the
            // header.
            g_Body.Children.Add(lv_TeamPlayers, 0, 2);
            Content = g_Body;

            // A non-leader looks up the leader by the team record's Amend_Id, so gc_YT must not be
            // null for a non-leader.
            if (TeamLeader == false)
            {
                dm.DataAccess.CallProcedure(dm.SessionId, "Get_MultiUser", new List<Param>
                {
                    new Param("Id", gc_YT.Amend_Id)
                }, res =>
                {
                    List<MultiUser> l_Leader = dm.DataAccess.GetList<MultiUser>(res, true, null);
                    if (l_Leader != null && l_Leader.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The name is appended on the main thread to the "Team Leader: "
                            // prefix.
                            lbl_ManageTeam.Text += l_Leader[0].Firstname + " " + l_Leader[0].Surname;
                        });
                    }
                });
            }
        }

        private void SaveTeamName(object sender, object e)
        {
            // A blank name is rejected and the page stays in edit mode.
            if (string.IsNullOrWhiteSpace(teamName.Text))
            {
                DisplayAlert("Oops!", "Please add a Team Name", "OK");
                return;
            }
            // The page returns to display mode right away, before the server answers; the loader
            // shows until the completion runs.
            ai_Loader.IsVisible = true;
            lbl_teamName.IsVisible = true;
            teamName.IsVisible = false;
            lbl_teamName.Text = teamName.Text;
            img_EditSaveIcon.IsVisible = true;
            btn_SaveName.IsVisible = false;
            bv_Underline.IsVisible = true;

            if (gc_YourTeam == null)
            {
                // No team yet (CREATE TEAM): its name creates it, an organisation team led by the user who created it
                dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_Configuration", new List<Param>
                {
                    new Param("Parent_Id", dm.MultiUser.MultiId),
                    new Param("Generic_Configuration_Table_Id", 1),
                    new Param("Generic_Configuration_Key_Id", 1026),
                    new Param("Value", teamName.Text.ConvertUnicode()),
                    new Param("Create_Id", dm.MultiUser.MultiUserId)
                }, res =>
                {
                    try
                    {
                        // The new id is read from the result and the record is rebuilt locally
                        // with the same fields, so the next save takes the update path.
                        gc_YourTeam = new Generic_Configuration { Id = dm.DataAccess.GetList<NewIdObj>(res, true, null)[0].NewId, Parent_Id = dm.MultiUser.MultiId, Generic_Configuration_Table_Id = 1, Generic_Configuration_Key_Id = 1026, Create_Id = dm.MultiUser.MultiUserId };
                        // Reusing the update completion shows the same success alert and passes
                        // the name to the home page.
                        UpdateTeamNameCompleted(res);
                    }
                    catch (Exception ee)
                    {
                        dm.GenericFaultHandling(ee);
                    }
                });
                return;
            }

            // The update reuses the stored ids and keys and changes only the value and the
            // amending user.
            dm.DataAccess.CallProcedure(dm.SessionId, "Update_Generic_Configuration", new List<Param>
            {
                new Param("Id", gc_YourTeam.Id),
                new Param("Parent_Id", gc_YourTeam.Parent_Id),
                new Param("Generic_Configuration_Table_Id", gc_YourTeam.Generic_Configuration_Table_Id),
                new Param("Generic_Configuration_Key_Id", gc_YourTeam.Generic_Configuration_Key_Id),
                new Param("Value", teamName.Text.ConvertUnicode()),
                new Param("Amend_Id", dm.MultiUser.MultiUserId)
            }, UpdateTeamNameCompleted);
        }

        private void GetPageData()
        {
            // Nothing is requested when the shared member list is null or empty.
            if (QuizHome.l_YourTeamMembers != null && QuizHome.l_YourTeamMembers.Count > 0)
            {
                // Each of the four calls runs inside the previous callback because it needs that
                // result: positions, then members, then points, then profile records.
                dm.DataAccess.CallProcedure(dm.SessionId, "GetPositionsUsedAtMulti", new List<Param>
                {
                    new Param("MultiId", dm.MultiUser.MultiId),
                    new Param("Active", 1)
                }, res =>
                {
                    l_AllPostions = dm.DataAccess.GetList<Position>(res, true, null);

                    dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsers", new List<Param>
                    {
                        new Param("MultiId", dm.MultiUser.MultiId),
                        new Param("Active", 1),
                        new Param("MultiUserIds", "idlist", QuizHome.l_YourTeamMembers.Select(s => (object)s.Link_Id).ToArray(), "Input")
                    }, results =>
                    {
                        List<MultiUser> l_Team = dm.DataAccess.GetList<MultiUser>(results, true, null);

                        // Each member is wrapped as an earner with Type_Id 2 and the __type string
                        // the service expects for this list.
                        Object_Type_Id[] iId = new Object_Type_Id[l_Team.Count];
                        for (int i = 0; i < l_Team.Count; i++)
                        {
                            iId[i] = new Object_Type_Id { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = l_Team[i].MultiUserId, Type_Id = 2 };
                        }

                        dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_League_Point", new List<Param>
                        {
                            new Param("Id", null),
                            new Param("MultiId", dm.MultiUser.MultiId),
                            new Param("Parent_Id", null),
                            new Param("Generic_Configuration_Table_Id", null),
                            new Param("Earner","Object_Type_Id_List", iId, "Input")
                        }, resPoints =>
                        {
                            l_PointsTallys = dm.DataAccess.GetList<GenericLeaguePointTable>(resPoints, true, null);

                            foreach (var multiusers in l_Team)
                            {
                                Position pos = l_AllPostions.FirstOrDefault(f => f.PositionId == multiusers.PositionId);
                                // A member's points are the sum of Value over rows whose Create_Id
                                // is that member, so rows worth 10 and 5 give "15".
                                List<GenericLeaguePointTable> asd = l_PointsTallys.Where(f => f.Create_Id == multiusers.MultiUserId).ToList();
                                int pointsScored = 0;
                                if (asd != null)
                                {
                                    pointsScored = asd.Sum(g => g.Value);
                                }
                                string Name = multiusers.Firstname + " " + multiusers.Surname;
                                // Members start with a placeholder picture, which
                                // GetAllProfilePics replaces when a URL is found.
                                l_TeamUsers.Add(new TeamMembers
                                {
                                    MultiUserId = multiusers.MultiUserId,
                                    UserPosition = pos != null ? pos.Description : "No Position",
                                    ProfilePic = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png", null),
                                    FullName = Name,
                                    UserPoints = pointsScored.ToString(),
                                    TeamMember = true,
                                    StaffList = false,
                                    NameSize = Name.Length > 20 ? smallScreen ? 12 : 14 : smallScreen ? 13 : 15,
                                    TitleFont = dm.Options.QuizFontFamilyBold,
                                    NormalFont = dm.Options.QuizFontFamily
                                });

                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The list is bound and the loader hidden on the main thread once
                                // all members are built.
                                lv_TeamPlayers.ItemsSource = l_TeamUsers;
                                ai_Loader.IsVisible = false;
                            });
                            //Gets all the profile objects then gets the picture attached
                            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Configuration", new List<Param>
                            {
                                new Param("Id", null),
                                new Param("Generic_Configuration_Table_Id", 2),
                                new Param("Generic_Configuration_Key_Id", 167),
                                new Param("Parent_Id_List","idlist", l_TeamUsers.Select(s =>(object)s.MultiUserId).ToArray(), "Input")
                            }, ar2 =>
                            {

                                var l_ProfileIds = dm.DataAccess.GetList<Generic_Configuration>(ar2, true, null);
                                // Only the last record for each Parent_Id is kept, so each member
                                // ends with at most one profile record.
                                l_ProfileIds = l_ProfileIds.GroupBy(g => g.Parent_Id).Select(s => s.Last()).ToList();
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    //gets all the profile pics after fetching objects from SQL
                                    GetAllProfilePics(l_ProfileIds);
                                });
                            });


                        });
                    });



                });
            }

        }

        private void Lv_TeamPlayers_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Taps on anything other than a TeamMembers item are ignored.
            var item = e.Item as TeamMembers;
            if (item != null)
            {
                // The tapped member's rank and points are copied to the public fields before the
                // profile page opens.
                UserRank = item.RankingOrder;
                UserPoints = item.UserPoints;
                Navigation.PushAsync(new UserProfile(dm, item.MultiUserId, false));
            }
        }

        /// <summary>
        /// The result is not inspected; any call shows "Saved" and pushes the entry text to the
        /// home page.
        /// </summary>
        private void UpdateTeamNameCompleted(IAsyncResult result)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    qh_Parent.parentPageTeamName = teamName.Text;
                    ai_Loader.IsVisible = false;
                    DisplayAlert("Success", "Saved", "OK");
                });
            }
            catch (Exception ee)
            {
                dm.GenericFaultHandling(ee);
            }
        }

        /// <summary>
        /// Gets the profile pic by using the List<GC> param which holds MultiUser Id, which then
        /// matches the Profile pic using the GC ID Value (Its pic name) from Azure.
        /// </summary>
        /// <param name="l_ProfileIds">List of generic configuartion objects.</param>
        private void GetAllProfilePics(List<Generic_Configuration> l_ProfileIds)
        {
            // An empty list sends no request.
            if (l_ProfileIds.Count > 0)
            {
                List<string> sFileNames = new List<string>();
                foreach (Generic_Configuration proPic in l_ProfileIds)
                {
                    // Each picture file is named after its profile record's Id, so record 61 looks
                    // for "61.jpg".
                    sFileNames.Add(proPic.Id + ".jpg");
                }

                // The storage call returns key and value pairs of file name and URL from the
                // "userprofilepics" container.
                dm.DataAccess.GetData("GetAzureStorageUrls", new List<Param>
                {
                    new Param("Session", dm.SessionId),
                    new Param("ContainerName", "userprofilepics"),
                    new Param("FileNames", sFileNames.ToArray())
                }, resDoc =>
                {
                    try
                    {
                        var l_KeyValues = dm.DataAccess.GetList<KeyValueDatabaseObject>(resDoc, true, null);
                        foreach (KeyValueDatabaseObject kvdo in l_KeyValues)
                        {
                            // The key with ".jpg" removed is compared to the record Id text to
                            // find the record.
                            var gc_ProfileUser = l_ProfileIds.FirstOrDefault(f => f.Id.ToString() == kvdo.Key.Replace(".jpg", ""));
                            if (gc_ProfileUser != null)
                            {
                                // The record's Parent_Id is the member's MultiUserId.
                                var tm = l_TeamUsers.FirstOrDefault(f => f.MultiUserId == gc_ProfileUser.Parent_Id);
                                if (tm != null)
                                {
                                    tm.ProfilePic = (kvdo.Value);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                });
            }
        }

        async void ChangeProfilePictureTapEvent(object sender, EventArgs e)
        {
            // A tap during an upload is ignored.
            if (isUploading)
                return;
            if (gc_YourTeam == null)
            {
                await DisplayAlert("Oops!", "Please add a Team Name", "OK");
                return;
            }

            // The chosen button text comes back; Cancel or dismissal matches no case and nothing
            // happens.
            var action = await DisplayActionSheet("Upload Image", "Cancel", null, "Camera", "Gallery");
            switch (action)
            {
                case "Camera":
                    // A fresh FileUpload is created for each attempt so no bytes or counter carry
                    // over.
                    fileUpload = new FileUpload();
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Error", "Cannot access device camera", "Close");
                    return;
                }

                // The photo is taken with the front camera, compressed to quality 50, saved to the
                // album and given a random file name.
                var cameraOptions = new StoreCameraMediaOptions
                {
                    Directory = "userprofile",
                    Name = Guid.NewGuid() + ".jpg",
                    SaveToAlbum = true,
                    DefaultCamera = CameraDevice.Front,
                    CompressionQuality = 50
                };

                var cameraMedia = await CrossMedia.Current.TakePhotoAsync(cameraOptions);

                // A cancelled capture returns null and nothing is uploaded.
                if (cameraMedia == null)
                    return;

                using (var memoryStream = new System.IO.MemoryStream())
                {
                    cameraMedia.GetStream().CopyTo(memoryStream);
                    fileUpload.FileExtention = cameraMedia.Path.FileExtention("jpg");
                    // The bytes are kept as a List so UploadNextChunk can remove each sent chunk
                    // from the front.
                    fileUpload.BytesToUpload = memoryStream.ToArray().ToList();

                    ai_Loader.IsVisible = true;

                    OverlayController.ShowOverlay();
                    OverlayController.ChangeOverlayText("Uploading Picture");

                    // An upload record is created under the team's id with the text "Upload
                    // Started"; its new id becomes the UploadId in the completion.
                    dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_Configuration", new List<Param>
                    {
                        new Param("Parent_Id", gc_YourTeam.Id),
                        new Param("Generic_Configuration_Table_Id", 17),
                        new Param("Generic_Configuration_Key_Id", 167),
                        new Param("Value", "Upload Started"),
                        new Param("Create_Id", dm.MultiUser.MultiUserId)
                    }, Create_Generic_ConfigurationCompleted);
                }
                break;
                case "Gallery":
                    fileUpload = new FileUpload();
                    await CrossMedia.Current.Initialize();

                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await DisplayAlert("Notice", "Photo picking is not supported on your device.", "Close");
                        return;
                    }

                    // Gallery photos are requested at medium size with quality 50.
                    var pickPhotoOptions = new PickMediaOptions { PhotoSize = PhotoSize.Medium, CompressionQuality = 50 };
                    var imageMediaToUpload = await CrossMedia.Current.PickPhotoAsync(pickPhotoOptions);
                    if (imageMediaToUpload == null)
                    {
                        await DisplayAlert("Please select an image", "", "OK");
                        return;
                    }
                    using (var memoryStream = new System.IO.MemoryStream())
                    {
                        imageMediaToUpload.GetStream().CopyTo(memoryStream);
                        fileUpload.FileExtention = imageMediaToUpload.Path.FileExtention("jpg");
                        fileUpload.BytesToUpload = memoryStream.ToArray().ToList();
                        // The picked media is disposed once its bytes are copied.
                        imageMediaToUpload.Dispose();

                        ai_Loader.IsVisible = true;

                        OverlayController.ShowOverlay();
                        OverlayController.ChangeOverlayText("Uploading Picture");

                        dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_Configuration", new List<Param>
                        {
                            new Param("Parent_Id", gc_YourTeam.Id),
                            new Param("Generic_Configuration_Table_Id", 17),
                            new Param("Generic_Configuration_Key_Id", 167),
                            new Param("Value", "Upload Started"),
                            new Param("Create_Id", dm.MultiUser.MultiUserId)
                        }, Create_Generic_ConfigurationCompleted);
                    }
                    break;
            }
        }

        //Below is the encapsulated code for the upload functions

        private void Create_Generic_ConfigurationCompleted(IAsyncResult result)
        {
            try
            {
                var l_NewId = dm.DataAccess.GetList<NewIdObj>(result, true, null);
                // An UploadId is taken only when exactly one new id comes back.
                if (l_NewId.Count == 1)
                {
                    fileUpload.UploadId = l_NewId[0].NewId;
                }
                // Without a positive UploadId no chunk is sent and an error is shown.
                if (fileUpload.UploadId > 0)
                {
                    // The counter restarts at 0 so the first chunk is sent as number 1.
                    fileUpload.CurrentChunk = 0;

                    this.isUploading = true;
                    UploadNextChunk();
                }
                else
                {
                    OverlayController.HideOverlay();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Error starting upload", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                dm.GenericFaultHandling(ex);
            }
        }

        private void UploadNextChunk()
        {
            // Each call takes up to ChunkSize bytes from the front and sends them, and the part
            // completion calls back here. If ChunkSize were 100000, a 250000-byte image would go
            // as chunks 1, 2 and 3 of 100000, 100000 and 50000 bytes, followed by the closing
            // call.
            if (fileUpload.BytesToUpload.Count > 0)
            {
                var chunk = fileUpload.BytesToUpload.Take(fileUpload.ChunkSize).ToArray();
                fileUpload.BytesToUpload.RemoveRange(0, chunk.Length);

                fileUpload.CurrentChunk++;

                dm.DataAccess.GetData("UploadFilePart", new List<Param>
                {
                    new Param("Session", dm.SessionId),
                    new Param("Id", fileUpload.UploadId),
                    new Param("Extension", fileUpload.FileExtention.Replace(".","")),
                    new Param("Container", "userprofilepics"),
                    new Param("ChunkNo", fileUpload.CurrentChunk),
                    new Param("BytesBase64String", Convert.ToBase64String(chunk))
                }, UploadFilePartCompleted);
            }
            else
            {
                // Once no bytes remain, the closing call asks the server to finish the upload and
                // return the picture URL.
                dm.DataAccess.GetData("EndUserProfilePicUpload", new List<Param>
                {
                    new Param("Session", dm.SessionId),
                    new Param("Id", fileUpload.UploadId)
                }, EndUserProfilePicUploadCompleted);
            }
        }

        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sr = dm.DataAccess.GetObject<StringResult>(result);
                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    // Only the exact text "Success" sends the next chunk; any other text stops the
                    // upload and is shown as the failure message.
                    if (sr.Value == "Success") //if successful continue uploading
                        UploadNextChunk();
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.isUploading = false;
                            this.ai_Loader.IsVisible = false;
                            DisplayAlert("Upload Failed", sr.Value, "OK");

                            OverlayController.HideOverlay();
                        });
                    }
                }
                else
                {
                    // A blank reply stops the upload as an unknown error.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.isUploading = false;
                        this.ai_Loader.IsVisible = false;
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");

                        OverlayController.HideOverlay();
                    });
                }
            }
            catch (Exception ex)
            {
                // On an exception the upload state and loader are reset before the shared fault
                // handling runs.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.isUploading = false;
                    this.ai_Loader.IsVisible = false;
                    OverlayController.HideOverlay();
                });
                dm.GenericFaultHandling(ex);
            }
        }

        private void EndUserProfilePicUploadCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sr = dm.DataAccess.GetObject<StringResult>(result);
                // A non-blank value is taken as the new picture URL.
                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        TeamProfilePicture.Source = sr.Value;
                        // The URL is also stored on the home page, which this page's constructor
                        // reads for the picture.
                        qh_Parent.parentPageTeamURL = sr.Value;
                        isUploading = false;
                        ai_Loader.IsVisible = false;

                        OverlayController.HideOverlay();
                        DisplayAlert("Notice", "Team picture has been updated successfully!", "Close");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        isUploading = false;
                        ai_Loader.IsVisible = false;
                        OverlayController.HideOverlay();
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    isUploading = false;
                    ai_Loader.IsVisible = false;
                    OverlayController.HideOverlay();
                    // On an exception the message is shown directly and the upload state is reset.
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }
    }
}
