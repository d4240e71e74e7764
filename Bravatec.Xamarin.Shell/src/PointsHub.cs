/*
 * Builds a points hub page with three parts. The top bar holds the profile picture, the miles
 * total and, for admins, a cog. Below it sit a two-by-two tile grid and a row of gift, FAQ and
 * terms buttons. After laying out the controls, the constructor starts two independent chains of
 * asynchronous procedure calls. One chain loads the user's point totals, sums them into the label,
 * fetches the per-earner breakdown and then the profile picture URL, and may push the profile
 * page. The other chain loads the site's users and only then wires up the tap and gift handlers.
 * Totals, breakdown, picture URL and user list live in static fields, so they outlive this page
 * and are shared by every instance.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
public class PointsHub : MenuContainerPage

{
	// this list contains individual details about where the points were earned
	public static List<GenericLeaguePointTable> l_MyBreakdown = new List<GenericLeaguePointTable>();
	/// <summary>
	/// Holds the sum of Total_Points over l_MyPoints. It is static, so OnAppearing re-shows
	/// whatever value it holds when the page comes back into view.
	/// </summary>
	public static int i_TotalPoints = 0;
	/// <summary>
	/// Written only when the storage URL lookup returns a non-blank value; otherwise it keeps its
	/// previous value.
	/// </summary>
	public static string MyProfilePicture = "";
	public List<PointsTotal> l_MyPoints = new List<PointsTotal>();
	/// <summary>
	/// Replaced wholesale by the Get_Multiusers callback in GetSiteMultiUsers.
	/// </summary>
	public static List<MultiUser> l_SiteUsers = new List<MultiUser>();
	Label lbl_totalPoints;
	Image img_profile;
	/// <summary>
	/// One recognizer is shared by the profile image, every tile and the cog. Tapped_Tapped tells
	/// the senders apart by their ClassId, so each grid's ClassId must match a case there.
	/// </summary>
	TapGestureRecognizer tapped = new TapGestureRecognizer();
	Button btn_sendgift;
	DataManager dataManager;
	Options Options;
	/// <summary>
	/// When true, GetProfilePic pushes PointProfile as soon as the picture id lookup returns.
	/// </summary>
	bool ReDirectToUserProfile;
	/// <summary>
	/// The whole layout is built before any data call starts, so the callbacks always find
	/// lbl_totalPoints, img_profile and btn_sendgift already assigned.
	/// </summary>
	public PointsHub(DataManager dm, Options options, bool ReDirectToProfile = false) : base(false)
	{
		this.Title = "FENVODOR Miles";
		this.ReDirectToUserProfile = ReDirectToProfile;
		this.BackgroundColor = Color.FromHex("E5E500");
		this.dataManager = dm;
		this.Options = options;
		Grid grid = new Grid() { Margin = 0, Padding = 0 };
		// The first row is fixed at 60 units and the rest is split 2:1. For example, on a 660-unit
		// page the remaining 600 gives 400 to the tiles and 200 to the button row.
		grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60, GridUnitType.Absolute) });
		grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });
		grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
		grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
		Grid gridTop = new Grid() { Padding = 10, BackgroundColor = Color.White };
		gridTop.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });
		gridTop.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
		gridTop.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });
		// Each ClassId set on a tappable grid is the routing key read in Tapped_Tapped.
		Grid gridProfileImage = new Grid() { ClassId = "ProfileImage" };
		img_profile = new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png") };
		gridProfileImage.Children.Add(img_profile);
		gridProfileImage.GestureRecognizers.Add(tapped);
		lbl_totalPoints = new Label() { Text = "0", FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, FontSize = 25, TextColor = Color.Black };
		Label lblMiles = new Label() { Text = "miles", VerticalTextAlignment = TextAlignment.Center, FontSize = 18, TextColor = Color.Black };
		var rightStack = new StackLayout() { Orientation = StackOrientation.Horizontal };
		rightStack.Children.Add(lbl_totalPoints);
		rightStack.Children.Add(lblMiles);
		Grid gridCog = new Grid() { ClassId = "Admin" };
		Image imgCog = new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.cog.png") };
		gridCog.Children.Add(imgCog, 0, 0);
		gridTop.Children.Add(gridProfileImage, 0, 0);
		gridTop.Children.Add(rightStack, 1, 0);
		// The cog is added only when the nullable Admin flag holds exactly 1. For null or any
		// other value it is left out of the tree, even though it still gets the shared recognizer
		// below.
		if (dataManager.MultiUser.Admin.HasValue && dataManager.MultiUser.Admin.Value == 1)
			gridTop.Children.Add(gridCog, 2, 0);

		// main body
		Grid gridMiddle = new Grid() { Padding = 15 };
		gridMiddle.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
		gridMiddle.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
		gridMiddle.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
		gridMiddle.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

		// Each tile splits its height 1:5:2, with the image in the middle row and the caption in
		// the bottom row.
		Grid gridAchievements = new Grid() { ClassId = "Achievements" };
		gridAchievements.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
		gridAchievements.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5, GridUnitType.Star) });
		gridAchievements.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });

		Image imgAch = new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.passport.png") };
		Button btnAch = new Button() { BackgroundColor = Color.White };
		Label lblAch = new FontLabel() { Text = "PASSPORT", HorizontalTextAlignment = TextAlignment.Center, FontFamily = options.PointsPageFontFamily, TextColor = Color.Black };

		// The button is added first and spans all three rows, so it forms a white backing and the
		// image and label added later draw on top of it.
		gridAchievements.Children.Add(btnAch, 0, 0);
		Grid.SetRowSpan(btnAch, 3);
		gridAchievements.Children.Add(imgAch, 0, 1);
		gridAchievements.Children.Add(lblAch, 0, 2);

		Grid gridActivity = new Grid() { ClassId = "Activity" };
		gridActivity.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
		gridActivity.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5, GridUnitType.Star) });
		gridActivity.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });

		Image imgActivity = new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.activity.png") };
		Button btnActivity = new Button() { BackgroundColor = Color.White };
		Label lblActivity = new FontLabel() { Text = "ACTIVITY", HorizontalTextAlignment = TextAlignment.Center, FontFamily = options.PointsPageFontFamily, TextColor = Color.Black };

		gridActivity.Children.Add(btnActivity, 0, 0);
		Grid.SetRowSpan(btnActivity, 3);
		gridActivity.Children.Add(imgActivity, 0, 1);
		gridActivity.Children.Add(lblActivity, 0, 2);

		Grid gridPrizes = new Grid() { ClassId = "Prizes" };
		gridPrizes.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
		gridPrizes.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5, GridUnitType.Star) });
		gridPrizes.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });

		Image imgPrizes = new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.prizes.png") };
		Button btnPrizes = new Button() { BackgroundColor = Color.White };
		Label lblPrizes = new FontLabel() { Text = "PRIZES", HorizontalTextAlignment = TextAlignment.Center, FontFamily = options.PointsPageFontFamily, TextColor = Color.Black };

		gridPrizes.Children.Add(btnPrizes, 0, 0);
		gridPrizes.Children.Add(imgPrizes, 0, 1);
		Grid.SetRowSpan(btnPrizes, 3);
		gridPrizes.Children.Add(lblPrizes, 0, 2);

		Grid gridLeaderboard = new Grid() { ClassId = "Leaders" };
		gridLeaderboard.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
		gridLeaderboard.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5, GridUnitType.Star) });
		gridLeaderboard.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });

		Image imgLeaderboard = new Image() { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.leaderboard.png") };
		Button btnLeaderboard = new Button() { BackgroundColor = Color.White };
		Label lblLeaderboard = new FontLabel() { Text = "LEADERBOARDS", HorizontalTextAlignment = TextAlignment.Center, FontFamily = options.PointsPageFontFamily, TextColor = Color.Black };

		gridLeaderboard.Children.Add(btnLeaderboard, 0, 0);
		gridLeaderboard.Children.Add(imgLeaderboard, 0, 1);
		Grid.SetRowSpan(btnLeaderboard, 3);
		gridLeaderboard.Children.Add(lblLeaderboard, 0, 2);

		gridMiddle.Children.Add(gridAchievements, 0, 0);
		gridMiddle.Children.Add(gridActivity, 1, 0);
		gridMiddle.Children.Add(gridPrizes, 0, 1);
		gridMiddle.Children.Add(gridLeaderboard, 1, 1);

		Grid menuMilesLower = new Grid() { Padding = 10 };
		menuMilesLower.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
		menuMilesLower.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
		menuMilesLower.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
		menuMilesLower.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

		// The button text is also the command key matched in Btn_Clicked. Changing "SEND GIFT",
		// "FAQS" or "T&Cs" here without changing the switch would leave that button doing nothing.
		btn_sendgift = new FontButton() { Text = "SEND GIFT", FontFamily = options.PointsPageFontFamily, BackgroundColor = Color.White, TextColor = Color.FromHex("3ACBB0"), Margin = 5, HeightRequest = 55 };
		Button btnInfo = new FontButton() { Text = "FAQS", BackgroundColor = Color.Yellow, TextColor = Color.Black, Margin = 5, FontFamily = options.PointsPageFontFamily };
		Button btnTCs = new FontButton() { Text = "T&Cs", BackgroundColor = Color.Yellow, TextColor = Color.Black, Margin = 5, FontFamily = options.PointsPageFontFamily };

		menuMilesLower.Children.Add(btn_sendgift, 0, 0);
		Grid.SetColumnSpan(btn_sendgift, 2);
		menuMilesLower.Children.Add(btnInfo, 0, 1);
		menuMilesLower.Children.Add(btnTCs, 1, 1);

		// The recognizer is attached now, but its Tapped handler is subscribed only after the site
		// user list loads, so taps before then are ignored.
		gridAchievements.GestureRecognizers.Add(tapped);
		gridActivity.GestureRecognizers.Add(tapped);
		gridPrizes.GestureRecognizers.Add(tapped);
		gridLeaderboard.GestureRecognizers.Add(tapped);
		gridCog.GestureRecognizers.Add(tapped);

		btnInfo.Clicked += Btn_Clicked;
		btnTCs.Clicked += Btn_Clicked;

		grid.Children.Add(gridTop, 0, 0);
		grid.Children.Add(gridMiddle, 0, 1);
		grid.Children.Add(menuMilesLower, 0, 2);

		this.Content = grid;
		// Both calls return right away and their callbacks run independently, so neither chain can
		// rely on the other's results being present.
		GetUserPointsTotal();
		GetSiteMultiUsers();
	}
	private void GetUserPointsTotal()
	{
		// The result is handled by GetUserPointsTotalCompleted, which continues the chain toward
		// the breakdown and the profile picture.
		dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point_Table", new List<Param>
		{
			new Param("MultiId", dataManager.MultiUser.MultiId),
			new Param("Generic_Configuration_Table_Id", 2),
			new Param("Parent_Id", dataManager.MultiUser.MultiUserId),
			new Param("Year", -1) //Specifically requesting a -1 value here so it doesn't filter by Year
		}, GetUserPointsTotalCompleted);
	}
	// returns a list of all users registered within your site
	private void GetSiteMultiUsers()
	{
		dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Multiusers", new List<Param>
		{
			new Param("MultiUserId", null),
			new Param("MultiId", dataManager.MultiUser.MultiId),
			new Param("SiteId", dataManager.MultiUser.SiteId)
		}, (ar) => { l_SiteUsers = dataManager.DataAccess.GetList<MultiUser>(ar, true); Device.BeginInvokeOnMainThread(() =>
		{
			// Subscribing here, after l_SiteUsers is filled, means the tiles and the gift button
			// act only once the user list exists. The constructor runs this once per page, so each
			// handler is attached once.
			tapped.Tapped += Tapped_Tapped;
			btn_sendgift.Clicked += Btn_Clicked;
		});
		});
	}
	/// <summary>
	/// Reads the totals rows, updates the label on the main thread, then either requests the
	/// per-earner breakdown or goes straight to the profile picture. Every path that completes
	/// without an exception ends in GetProfilePic.
	/// </summary>
	void GetUserPointsTotalCompleted(IAsyncResult result)
	{
		try
		{
			l_MyPoints = dataManager.DataAccess.GetList<PointsTotal>(result, true);
			// The total is reset on the callback thread, but the summing below runs later on the
			// main thread, over the list just assigned.
			i_TotalPoints = 0;
			Device.BeginInvokeOnMainThread(() =>
			{
				// For example, rows with Total_Points 120 and 30 give i_TotalPoints 150 and the
				// label "150".
				foreach (var item in l_MyPoints)
				{
					i_TotalPoints = i_TotalPoints + item.Total_Points;
				}
				lbl_totalPoints.Text = i_TotalPoints.ToString();
			});
			// get points breakdown here
			if (l_MyPoints.Count > 0)
			{
				// One Object_Type_Id entry is built per totals row, carrying that row's Parent_Id
				// with Type_Id 2. Two rows with Parent_Id 7 and 9 give a two-entry list passed as
				// the Earner input.
				var Earner = new Object_Type_Id[l_MyPoints.Count];
				for (int i = 0; i < l_MyPoints.Count; i++)
				{
					Earner[i] = new Object_Type_Id()
					{
						__type = "Object_Type_Id:#BravatecMobileDataAccess",
						Object_Id = l_MyPoints[i].Parent_Id,
						Type_Id = 2
					};
				}
				dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point", new List<Param>
				{
					new Param("Id", null),
					new Param("MultiId", null),
					new Param("Parent_Id", null),
					new Param("Generic_Configuration_Table_Id", null),
					new Param("Earner", "Object_Type_Id_List", Earner, "Input")
				}, GetIndividualPoints);
			}
			else
			{
				// With no totals rows there is nothing to break down, so the chain skips straight
				// to the picture lookup.
				GetProfilePic();
			}
		}
		catch (Exception e)
		{
		}
	}
	void GetIndividualPoints(IAsyncResult result)
	{
		try
		{
			// Replaces the static breakdown list before moving on to the profile picture.
			l_MyBreakdown = dataManager.DataAccess.GetList<GenericLeaguePointTable>(result, true);
			GetProfilePic();
		}
		catch (Exception ee)
		{
			ee.ToString();
		}
	}
	void GetProfilePic()
	{
		// First asks for the user's picture id, then, if it is positive, asks for a storage URL
		// for that file. Only a non-blank URL changes the image; otherwise the placeholder set in
		// the constructor stays.
		dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetUserProfilePicId", new List<Param>
		{
			new Param("MultiUserId", dataManager.MultiUser.MultiUserId)
		}, (ar) =>
		{
			var pic = dataManager.DataAccess.GetList<IdObj>(ar, true);
			var id = 0;
			// An empty result or an id of zero or less skips the URL request entirely.
			if (pic.Count > 0)
			{
				id = pic[0].Id;
				if (id > 0)
				{

					// The file name is the id with ".jpg" appended, for example id 42 gives
					// "42.jpg" in the "userprofilepics" container.
					dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
					{
						new Param("Session", dataManager.SessionId),
						new Param("ContainerName", "userprofilepics"),
						new Param("FileName", id + ".jpg")
					}, (ar2) =>
					{
						try
						{
							var sr = dataManager.DataAccess.GetObject<StringResult>(ar2);
							if (sr != null && !string.IsNullOrWhiteSpace(sr.Value))
							{
								MyProfilePicture = sr.Value;
								Device.BeginInvokeOnMainThread(() =>
								{
									// Image sources are changed on the main thread because this
									// callback arrives off it.
									this.img_profile.Source = ImageSource.FromUri(new Uri(sr.Value));
								});
							}
						}
						catch
						{
						}
					});
				}
			}
			// allows app to jump straight to the PointProfile page from the MenuPage header
			if(ReDirectToUserProfile)
				Device.BeginInvokeOnMainThread(() =>
				{
					// This redirect runs whether or not a picture was found, and it does not wait
					// for the URL request to finish.
					this.Navigation.PushAsync(new PointProfile(dataManager, Options, this));
				});
		});
	}
	/// <summary>
	/// Handles the gift, FAQ and terms buttons. It first checks connectivity, then routes by the
	/// button's Text to push the matching page.
	/// </summary>
	void Btn_Clicked(object sender, EventArgs e)
	{
		Button button = sender as Button;
		if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection")
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
			});
			return;
		}
		// The routing compares exact text, so casing and punctuation must match the strings set in
		// the constructor.
		var StrCommand = button.Text.ToString();
		switch (StrCommand)
		{
			case "SEND GIFT":
				{
					this.Navigation.PushAsync(new PointsGift(dataManager, Options, null));
					break;
				}
			case "FAQS":
				{
					this.Navigation.PushAsync(new PointsFAQ(dataManager, Options));
					break;
				}
			case "T&Cs":
				{
					this.Navigation.PushAsync(new PointsTCs(dataManager, Options));
					break;
				}
		}
	}
	/// <summary>
	/// Handles taps on the profile image, cog and tiles. It uses the same connectivity check, then
	/// routes on the tapped grid's ClassId. Each target page except the profile page receives this
	/// hub as its third argument.
	/// </summary>
	void Tapped_Tapped(object sender, EventArgs e)
	{
		Grid tapper = sender as Grid;
		if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection")
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
			});
			return;
		}
		var StrCommand = tapper.ClassId;
		switch (StrCommand)
		{
			case "ProfileImage":
				this.Navigation.PushAsync(new PointProfile(dataManager, Options, this));
				break;
			case "Admin":
				{
					this.Navigation.PushAsync(new PointManager(dataManager, Options, this));
					break;
				}
			case "Achievements":
				{
					this.Navigation.PushAsync(new Achievements(dataManager, Options, this));
					break;
				}
			case "Activity":
				{
					this.Navigation.PushAsync(new PointActivity(dataManager, Options, this));
					break;
				}
			case "Prizes":
				{
					this.Navigation.PushAsync(new PointPrizeMenu(dataManager, Options, this));
					break;
				}
			case "Leaders":
				{
					this.Navigation.PushAsync(new PointLeaders(dataManager, Options, this));
					break;
				}
		}
	}
	/// <summary>
	/// Re-shows the static total whenever the page appears. The null check covers an appearance
	/// before the label exists.
	/// </summary>
	protected override void OnAppearing()
	{
		base.OnAppearing();
		if(lbl_totalPoints != null)
		{
			lbl_totalPoints.Text = i_TotalPoints.ToString();
		}
	}
	bool UserManagedMiles;
}
}
