/*
 * Builds a detail page for one chosen site. The page shows a fixed map centred on the site with a
 * pin, the site's name, address lines and distance, and two buttons. Get Directions opens a
 * platform maps URL built from the site's coordinates. Submit Review makes two chained procedure
 * calls: the first creates a survey assignment for the guest id, and the second links that
 * assignment to the site. Only when both calls return rows does it swap the options and push a
 * feedback survey page. While the calls run, the loader shows, both buttons are disabled and the
 * back button is swallowed, and each outcome path restores them on the main thread.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bravatec.Xamarin.Forms;
using System.Collections.Generic;
using System.Globalization;
using FFImageLoading.Forms;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;

namespace Bravatec.Xamarin.Shell
{
	public class SiteFinderList : ContentPage
	{
		DataManager dm;

		ActivityIndicator ai_Loader;

		/// <summary>
		/// Returning true consumes the back press, so the user cannot leave while the review
		/// request is running. When the loader is hidden, the default back navigation applies.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
            if (ai_Loader != null && ai_Loader.IsVisible)
            {
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
		}

		/// <summary>
		/// This id is sent as MultiUserId and CreateId in the assignment call and as Amend_Id in
		/// the link call.
		/// </summary>
		int i_GuestUser = 1145975;

        /// <summary>
        /// This field is replaced by a populated instance only after both review calls succeed, and
        /// that instance is what FeedbackSurvey receives.
        /// </summary>
        Bravatec.Xamarin.Forms.SurveyList sa_Survey = new SurveyList();

        public SiteFinderList (DataManager dataManager, List<Bravatec.Xamarin.Forms.Multi> l_ClosestSites, Bravatec.Xamarin.Forms.Multi mp_Chosen)
		{
			dm = dataManager;

			ai_Loader = new ActivityIndicator
			{
				Color = dataManager.Options.ActivityIndicatorColor,
				IsVisible = false,
				IsRunning = false,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};

			ScrollView sv = new ScrollView();

			StackLayout sl_Main = new StackLayout
			{
				Spacing = 0
			};

			// The caller's list is changed in place so that the chosen site comes first: for [A,
			// B, C] with B chosen, it becomes [B, A, C]. Remove drops only the first match, and
			// Insert still adds the site if it was absent.
			l_ClosestSites.Remove(mp_Chosen);
			l_ClosestSites.Insert (0, mp_Chosen);

			BackgroundColor = Color.White;

			Grid grd_Map = new Grid
            {
                HeightRequest = 200
            };

            Map map = new Map
            {
                HasScrollEnabled = false,
                HasZoomEnabled = false,
                IsShowingUser = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // This sets a half-mile radius around the site. Because it reads .Value, both
            // coordinates must be set before the page is built.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(mp_Chosen.Latitude.Value, mp_Chosen.Longitude.Value), Distance.FromMiles(0.5)));

			grd_Map.Children.Add(map);

			Pin pin = new Pin
			{
				Type = PinType.Place,
				Position = new Position(Convert.ToDouble(mp_Chosen.Latitude.Value), Convert.ToDouble(mp_Chosen.Longitude.Value)),
				Label = mp_Chosen.CompanyName,
				Address = mp_Chosen.Address1
			};
			map.Pins.Add(pin);

			sl_Main.Children.Add(grd_Map);

			sl_Main.Children.Add(new BoxView
			{
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = dataManager.Options.LightGrey,
				Margin = new Thickness(0, 0)
			});

			Grid grd_InnerContent = new Grid
			{
				Padding = new Thickness(15.0, 10.0, 5.0, 10.0),
			};

			// The five auto-height rows hold, in order, the name, the address line, the town, the
			// postcode and the distance.
			grd_InnerContent.RowDefinitions.Add(new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)});
			grd_InnerContent.RowDefinitions.Add(new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)});
			grd_InnerContent.RowDefinitions.Add(new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)});
			grd_InnerContent.RowDefinitions.Add(new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)});
			grd_InnerContent.RowDefinitions.Add(new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)});

			// With no row or column given, the name label lands in row 0, column 0.
			grd_InnerContent.Children.Add(new Label
			{
				Text = mp_Chosen.CompanyName,
				FontSize = 24,
				FontFamily = dataManager.Options.TextFamily,
				TextColor = dataManager.Options.DarkText,
				Margin = new Thickness(5, 10)
			});

			grd_InnerContent.Children.Add(new Label
			{
				Text = mp_Chosen.Address1,
				FontSize = 18,
				FontFamily = dataManager.Options.TextFamily,
				TextColor = dataManager.Options.DarkGrey,
				Margin = new Thickness(5, 0)
			}, 0, 1);

			grd_InnerContent.Children.Add(new Label
			{
				Text = mp_Chosen.Town,
				FontSize = 18,
				FontFamily = dataManager.Options.TextFamily,
				TextColor = dataManager.Options.DarkGrey,
				Margin = new Thickness(5, 0)
			}, 0, 2);

			grd_InnerContent.Children.Add(new Label
			{
				Text = mp_Chosen.Postcode,
				FontSize = 18,
				FontFamily = dataManager.Options.TextFamily,
				TextColor = dataManager.Options.DarkGrey,
				Margin = new Thickness(5, 0)
			}, 0, 3);

			// The distance is rounded to two places and joined using the current culture, so
			// 1.23456 gives "1.23 miles away".
			grd_InnerContent.Children.Add(new Label
			{
				Text = Math.Round(mp_Chosen.Distance, 2) + " miles away",
				FontSize = 16,
				FontFamily = dataManager.Options.TextFamily,
				TextColor = dataManager.Options.DarkText,
				Margin = new Thickness(5, 10)
			}, 0, 4);

			sl_Main.Children.Add(grd_InnerContent);

			// The arguments are left, right, top and bottom, so the spinner spans column 0 across
			// rows 0 to 3 and overlays the name and address labels.
			grd_InnerContent.Children.Add(ai_Loader, 0, 1, 0, 4);

			sl_Main.Children.Add(new BoxView
			{
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = dataManager.Options.LightGrey,
				Margin = new Thickness(0, 5)
			});

			Button btn_Feedback = new Button
			{
				Text = "Submit Review",
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = dm.Options.ButtonBackground,
				CornerRadius = 4,
				BorderWidth = 0,
				HeightRequest = 50,
				FontSize = 16,
				Margin = new Thickness(5)
			};

			sl_Main.Children.Add(btn_Feedback);

			Button btn_Directions = new Button
			{
				Text = "Get Directions",
				TextColor = dm.Options.ButtonBackground,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.White,
				CornerRadius = 4,
				BorderWidth = 2,
				BorderColor = dm.Options.ButtonBackground,
				HeightRequest = 50,
				FontSize = 16,
				Margin = new Thickness(5)
			};

			sl_Main.Children.Add(btn_Directions);

			btn_Directions.Clicked += delegate
			{
				string url = null;

				// The destination host depends on the platform, and daddr carries the destination
				// coordinates.
				if (Device.RuntimePlatform == Device.iOS)
					url = "https://maps.apple.com/?daddr=";
				else if (Device.RuntimePlatform == Device.Android)
					url = "https://maps.google.com/?daddr=";

				// Invariant culture keeps '.' as the decimal separator whatever the device locale,
				// so 51.5 and -0.12 give "daddr=51.5,-0.12".
				Device.OpenUri(new Uri(url + Convert.ToString(mp_Chosen.Latitude, CultureInfo.InvariantCulture) + "," + Convert.ToString(mp_Chosen.Longitude, CultureInfo.InvariantCulture)));
			};

			btn_Feedback.Clicked += delegate
            {
                // Disabling both buttons and showing the loader blocks repeat submissions while
                // the request runs. OnBackButtonPressed checks the same loader visibility.
                btn_Feedback.IsEnabled = false;
                btn_Directions.IsEnabled = false;
                ai_Loader.IsVisible = true;
                ai_Loader.IsRunning = true;

                // The first call creates the survey assignment, and its callback reads the result
                // rows with GetList.
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Insert_Generic_SurveyAssign",
                new List<Bravatec.Xamarin.Forms.Param>
                {
                    new Bravatec.Xamarin.Forms.Param("SurveyId", 3633),
                    new Bravatec.Xamarin.Forms.Param("MultiUserId", i_GuestUser),
                    new Bravatec.Xamarin.Forms.Param("Active", 1),
                    new Bravatec.Xamarin.Forms.Param("CreateId", i_GuestUser),
                }, delegate (IAsyncResult ar) 
                {
					var l_AssignId = dataManager.DataAccess.GetList<IdObj>(ar, true);

					// The link call needs the new assignment id, so it runs only when at least one
					// row came back. It takes the first row's Id.
					if (l_AssignId.Count > 0) 
                    {
						// The second call links the assignment from the first call to the chosen
						// site's MultiId.
						dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_Link",
						new List<Bravatec.Xamarin.Forms.Param>
						{
							new Bravatec.Xamarin.Forms.Param("Object_Id", l_AssignId[0].Id),
							new Bravatec.Xamarin.Forms.Param("Object_Generic_Configuration_Table_Id", 34),
							new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Key_Id", 638),
							new Bravatec.Xamarin.Forms.Param("Link_Id", mp_Chosen.MultiId),
							new Bravatec.Xamarin.Forms.Param("Link_Generic_Configuration_Table_Id", 50),
							new Bravatec.Xamarin.Forms.Param("Amend_Id", i_GuestUser),
							new Bravatec.Xamarin.Forms.Param("Id", null),
						}, delegate (IAsyncResult ar2) 
                        {
							var l = dm.DataAccess.GetList<IdObj>(ar2, true);

							if (l != null && l.Count > 0) 
                            {
								// The survey record keeps the assignment id from the first call,
								// and its live end date is one day after now.
								sa_Survey = new SurveyList() 
                                {
									SurveyId = 3633,
									SurveyAssignId = l_AssignId[0].Id,
									CreateDate = DateTime.Now,
									LiveEndDate = DateTime.Now.AddDays(1),
									Active = "true",
									Title = "Feedback Survey",
								};

								// Navigation and control changes are marshalled to the main thread
								// because they come from a data-access callback.
								Device.BeginInvokeOnMainThread(async () =>
								{
                                    // The shared DataManager's Options is replaced with a new
                                    // instance of LoginPageType. The pushed page, and anything
                                    // else holding dm, sees these new options.
                                    dm.Options = (Options)Activator.CreateInstance(dm.Options.LoginPageType);

									await Navigation.PushAsync(new FeedbackSurvey(this.dm, sa_Survey));

									// This reset runs after PushAsync completes, so the controls
									// are usable again when the user returns to this page.
									ai_Loader.IsVisible = false;
									ai_Loader.IsRunning = false;
									btn_Feedback.IsEnabled = true;
									btn_Directions.IsEnabled = true;
								});
							}
							else 
                            {
								// This branch covers the case where the link call returned no
								// rows.
								Device.BeginInvokeOnMainThread(() => 
                                {
									// DisplayAlert is not awaited, so the reset below runs while
									// the alert is still showing.
									DisplayAlert("Notice", "Something went wrong. Please check your connection and try again", "OK");
									ai_Loader.IsVisible = false;
									ai_Loader.IsRunning = false;
									btn_Feedback.IsEnabled = true;
									btn_Directions.IsEnabled = true;
								});
							}
						});
					}
					else 
                    {
						// This branch covers the case where the assignment call returned no rows,
						// so the link call is never made.
						Device.BeginInvokeOnMainThread(() => 
                        {
							DisplayAlert("Notice", "Something went wrong. Please check your connection and try again", "OK");
							ai_Loader.IsVisible = false;
							ai_Loader.IsRunning = false;
							btn_Feedback.IsEnabled = true;
							btn_Directions.IsEnabled = true;
						});
					}
				});
			};

			// The ScrollView wraps the whole stack so that the buttons below the map and details
			// stay reachable on short screens.
			sv.Content = sl_Main;

			this.Content = sv;
		}
	}
}
