/*
 * Builds the tappable row lists for event and evidence pathway items in the parent carousel's
 * current folder, and opens the evidence resource a user taps. DrawEventList and DrawEvidence each
 * clear sl_List and filter DataManager.l_PathwayItems by action, optional category and folder.
 * They then add one grid row per item with an icon, a description and a completion tick, and fade
 * the list in. Tapping an evidence row either requests an Azure storage URL, whose callback
 * GetAzureStorageUrlCompleted passes the result on, or calls OpenBookshelfItem directly, which
 * records the view and shows the content. The tap handler sets r_ClickedResource before either
 * path runs, and both later steps read it.
 */
using System;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace Bravatec.Xamarin.Shell
{
	public partial class PathwayAction : Forms.Menu.MenuContainerPage
    {
		void DrawEventList()
		{
			sl_List.Children.Clear();
			// The list is hidden while its rows are rebuilt; FadeTo(1) at the end reveals it
			// again.
			sl_List.Opacity = 0;
			// The cast throws InvalidCastException if the parent page is not a PathwayCarousel.
			var pc = (PathwayCarousel)p_ParentPage;
			var l_ResourcesToAdd = new List<PathwayItem>();
			// The category is filtered only when i_PathwayCategoryId is positive; zero or below
			// lists every event item in the folder whatever its category.
			if (i_PathwayCategoryId > 0)
			{
				// Action is lowercased before comparing, so "Event" and "EVENT" both match; group
				// id and parent id must both equal the current folder's.
				l_ResourcesToAdd = DataManager.l_PathwayItems.Where(w => w.Action.ToLower() == "event" && w.Category_Id == i_PathwayCategoryId && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
			}
			else
			{
				l_ResourcesToAdd = DataManager.l_PathwayItems.Where(w => w.Action.ToLower() == "event" && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
			}
			foreach (var pi in l_ResourcesToAdd)
			{
				// ClassId keeps Action_Data as text so the tap handler can match the row to an
				// event course later.
				var g = new Grid()
				{
					ClassId = pi.Action_Data.ToString(),
					HeightRequest = 60,
					Padding = 0,
					ColumnSpacing = 5,
					RowSpacing = 0,
					BackgroundColor = Color.White
				};
				// Three columns give a 60-wide icon, a star-sized description and a 60-wide status
				// cell; rows of 59 and 1 add up to the 60 HeightRequest.
				g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
				g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
				g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(59, GridUnitType.Absolute) });
				g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
				// Stays empty when no icon has the item's Icon_Id.
				string s_imgSource = "";
				var pathway_icon = DataManager.l_PathwayIcons.FirstOrDefault(f => f.Id == pi.Icon_Id);
				if (pathway_icon != null)
				{
					s_imgSource = pathway_icon.CDN_Address;
				}
				// Added without coordinates, so it lands in column 0, row 0.
				g.Children.Add(new CachedImage { Source = s_imgSource, WidthRequest = 100, DownsampleWidth = 100, HeightRequest = 10.2, DownsampleHeight = 100, Margin = 5 });
				g.Children.Add(new Label
				{
					Text = pi.Description,
					TextColor = DataManager.Options.DarkText,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
					FontSize = 14
				}, 1, 0);
				var g2 = new Grid()
				{
					Padding = 0,
					ColumnSpacing = 0,
					RowSpacing = 0,
					BackgroundColor = Color.Transparent,
				};
				g2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				var img3 = new Image
				{
					WidthRequest = 30,
					HeightRequest = 30,
					Aspect = Aspect.AspectFit,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				// The tick is shown only when exactly one passed entry matches, compared as
				// strings; with zero or duplicate matches img3 has no source.
				if (DataManager.l_EventCourseNamesPassed.Where(c => c.EventCourseNamesId.ToString() == pi.Action_Data.ToString()).Count() == 1)
				{
					// BespokeCourseStatusIcons picks the configured complete icon over the
					// embedded tick image.
					if (!DataManager.Options.BespokeCourseStatusIcons)
					{
                        img3.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.tick2.png");
                    }
                    else
					{
                        img3.Source = DataManager.Options.CourseCompleteIcon;
                    }
                }
				g2.Children.Add(img3);
				g.Children.Add(g2, 2, 0);
				g.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command((x) =>
					{
						// Non-members are stopped unless the multi-level configuration has an
						// entry with key id 620 and value "1".
						if (!pg_PathwayGroup.Is_Member)
						{
							if (DataManager.MultiUser.GenericConfigMultiLevel.Where(c => c.Generic_Configuration_Key_Id == 620 && c.Value == "1").Count() == 0)
							{
								DisplayAlert("Warning!", "You must be assigned this section before accessing this event", "OK");
								return;
							}
						}
						// Availability is checked against the page's l_EventCourseNames, not the
						// passed list, using the ClassId captured for this row.
						if (l_EventCourseNames.FirstOrDefault(f => f.EventCourseNamesId.ToString() == g.ClassId) != null)
						{
							// The Events page receives only DataManager.
							Navigation.PushAsync(new Events(DataManager));
						}
						else
						{
							DisplayAlert("Not Available", "No future events have been scheduled for this course at present", "OK");
						}
					})
				});
				sl_List.Children.Add(g);
				// A thin separator follows every row, so the list holds two children per item.
				sl_List.Children.Add(new BoxView
				{
					HeightRequest = 0.75,
					BackgroundColor = DataManager.Options.LightGrey,
					HorizontalOptions = LayoutOptions.FillAndExpand
				});
			}
            // The spinner stops and Pageloaded is set even when no rows were added.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            sl_List.FadeTo(1);
            Pageloaded = true;
        }

		/// <summary>
		/// s_Type is compared with the lowercased Action, so only a lowercase value can match
		/// anything.
		/// </summary>
		void DrawEvidence(string s_Type)
		{
			sl_List.Children.Clear();
			sl_List.Opacity = 0;
            var pc = (PathwayCarousel)p_ParentPage;
            var l_ResourcesToAdd = new List<PathwayItem>();
			if (i_PathwayCategoryId > 0)
			{
				l_ResourcesToAdd = DataManager.l_PathwayItems.Where(w => w.Action.ToLower() == s_Type && w.Category_Id == i_PathwayCategoryId && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
			}
			else
			{
				l_ResourcesToAdd = DataManager.l_PathwayItems.Where(w => w.Action.ToLower() == s_Type && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
			}
			foreach (var pi in l_ResourcesToAdd)
			{
				var g = new Grid()
				{
					ClassId = pi.Action_Data.ToString(),
					HeightRequest = 60,
					Padding = 0,
					ColumnSpacing = 5,
					RowSpacing = 0,
					BackgroundColor = Color.White
				};
				g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
				g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
				g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(59, GridUnitType.Absolute) });
				g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
				string s_imgSource = "";
				var pathway_icon = DataManager.l_PathwayIcons.FirstOrDefault(f => f.Id == pi.Icon_Id);
				if (pathway_icon != null)
				{
					s_imgSource = pathway_icon.CDN_Address;
				}
				else
				{
					// Without an icon the first column shrinks from 60 to 10, so the description
					// starts near the left edge.
					g.ColumnDefinitions[0].Width = 10;
				}
				g.Children.Add(new CachedImage { Source = s_imgSource, WidthRequest = 100, DownsampleWidth = 100, HeightRequest = 10.2, DownsampleHeight = 100, Margin = 5 });
				g.Children.Add(new Label
				{
					Text = pi.Description,
					TextColor = DataManager.Options.DarkText,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
					FontSize = 14
				}, 1, 0);
				var g2 = new Grid()
				{
					Padding = 0,
					ColumnSpacing = 0,
					RowSpacing = 0,
					BackgroundColor = Color.Transparent,
				};
				g2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
				var img3 = new Image
				{
					WidthRequest = 30,
					HeightRequest = 30,
					Aspect = Aspect.AspectFit,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				// Action_Data is compared with each viewed ResourceId as text; exactly one match
				// counts as viewed.
				if (DataManager.l_ResourceIdsViewed.Where(c => c.ResourceId.ToString() == pi.Action_Data).Count() == 1)
				{
					// Sets ItemComplete on the first pathway item with the same Action_Data; pi
					// itself is in the list, so First always finds one.
					DataManager.l_PathwayItems.First(w => w.Action_Data == pi.Action_Data).ItemComplete = true;
					if (!DataManager.Options.BespokeCourseStatusIcons)
					{
                        img3.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.tick2.png");
                    }
                    else
                    {
						img3.Source = DataManager.Options.CourseCompleteIcon;
                    }
                }
				g2.Children.Add(img3);
				g.Children.Add(g2, 2, 0);
				g.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command((x) =>
					{
						// First throws if no resource has this id; the result goes in a field so
						// the asynchronous callback can read it.
						r_ClickedResource = DataManager.l_AllResources.First(f => f.ResourceId.ToString() == pi.Action_Data);
						// For "Azure Storage" hosting, Local_Url is sent as the Id and the URL
						// arrives later in GetAzureStorageUrlCompleted.
						if (r_ClickedResource.Hosting_Type == "Azure Storage")
						{
							DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAzureStorageUrl", new List<Param>
							{
								new Param ("Id", r_ClickedResource.Local_Url)
							}, GetAzureStorageUrlCompleted);
						}
						else
						{
							// int.Parse throws if Action_Data is not numeric; Action_Data_2 is
							// used as the URL.
							OpenBookshelfItem(int.Parse(pi.Action_Data), pi.Action_Data_2, pi.Description);
						}
					})
				});
				sl_List.Children.Add(g);
				sl_List.Children.Add(new BoxView
				{
					HeightRequest = 0.75,
					BackgroundColor = DataManager.Options.LightGrey,
					HorizontalOptions = LayoutOptions.FillAndExpand
				});
			}
			// Every matched item adds two children, so zero children means no item matched.
			if (sl_List.Children.Count == 0)
			{
				sl_List.Children.Add(new Label
				{
					Margin = new Thickness(0, 10),
					Text = "No evidence assigned at present",
					FontSize = 11,
					TextColor = DataManager.Options.PathwayTextColour,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				});
			}
			ai_Loading.IsRunning = false;
			ai_Loading.IsVisible = false;
			sl_List.FadeTo(1);
			Pageloaded = true;
		}

		/// <summary>
		/// Any exception, including one from GetObject, goes to GenericFaultHandling instead of
		/// opening the resource.
		/// </summary>
		void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
			try
			{
				var s_Url = DataManager.DataAccess.GetObject<StringResult>(result);
				OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), s_Url.Value, r_ClickedResource.Description, true);
			}
            catch (Exception e)
            {
				DataManager.GenericFaultHandling(e);
            }
		}

		/// <summary>
		/// ReDrawBookshelf defaults to true, and both callers in this file leave it on.
		/// </summary>
		void OpenBookshelfItem(int ResourceId, string Url, string Description, bool ReDrawBookshelf = true)
		{
			// The server call is not awaited; its completion goes to
			// DataManager.MarkResourceViewedCompleted.
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "MarkResourceViewed", new List<Param>
						{
							new Param ("MultiUserId", DataManager.MultiUser.MultiUserId),
							new Param ("ResourceId", ResourceId)
						}, DataManager.MarkResourceViewedCompleted);
			DataManager.b_RefreshAppraisalAssignList = true;
			// The local viewed list is updated at once, with a duplicate guard, so a redraw can
			// show the tick before the server replies.
			if (DataManager.l_ResourceIdsViewed.Where(c => c.ResourceId == ResourceId).Count() == 0)
			{
				DataManager.l_ResourceIdsViewed.Add(new GetMultiUserResourcesViewedResult { ResourceId = ResourceId });
			}
			// The resource type comes from r_ClickedResource, not from the parameters.
			if (r_ClickedResource.ResourceType == "Image")
			{
				// Images are wrapped in HTML at full width and shown in a CustomWKWebView on a new
				// page.
				Device.BeginInvokeOnMainThread(() =>
				{
					var p_Page = new ContentPage
					{
						Title = Description,
						BackgroundColor = DataManager.Options.PageBackground,
					};
					var wv_Web = new CustomWKWebView
					{
						BackgroundColor = DataManager.Options.PageBackground,
					};
					Navigation.PushAsync(p_Page);
					// The URL passes through HelperMethods.GetUrl before it is written into the
					// img src.
					Url = HelperMethods.GetUrl(Url);
					var s_Html = "<html><head><style type=\"text/css\"> " +
						"html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; " +
						"font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style>" +
						"</head><body>" +
						"<div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" + Url + "\" /></div>" +
						"</body></html>";
					wv_Web.Source = new HtmlWebViewSource { Html = s_Html };
					p_Page.Content = wv_Web;
				});
			}
			else if (Device.RuntimePlatform == Device.Android && r_ClickedResource.ResourceType != "Video")
			{
				// On Android, anything that is not an image or video opens outside the app; a URL
				// that is not absolute makes the Uri constructor throw UriFormatException.
				Device.OpenUri(new System.Uri(Url, UriKind.Absolute));
			}
			else
			{
				// Videos, and non-image resources on other platforms, open in an in-app WebView.
				Device.BeginInvokeOnMainThread(() =>
				{
					var p_Page = new ContentPage
					{
						Title = Description,
						BackgroundColor = DataManager.Options.PageBackground,
					};
					var wv_Web = new WebView
					{
						BackgroundColor = DataManager.Options.PageBackground,
					};
					p_Page.Content = wv_Web;
					Navigation.PushAsync(p_Page);
					wv_Web.Source = HelperMethods.GetUrl(Url);
				});
			}
			if (ReDrawBookshelf)
            {
				// The redraw runs on the main thread; MultiId 692 alone passes true as the second
				// argument.
				Device.BeginInvokeOnMainThread(() =>
				{
					if (DataManager.MultiUser.MultiId == 692)
					{
						DrawBookshelf(false, true);
					}
					else
					{
						DrawBookshelf(false, false);
					}
				});
			}
		}

		/// <summary>
		/// The status string from ISettingsManager decides the path: "no connection" alerts,
		/// "cellular" asks first, and any other value launches at once.
		/// </summary>
		void CheckConnectionBeforeLaunch(int ProductId, int CustomCourseId, string Title, bool Scorm)
		{
			if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection")
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
					// _isNavigating is cleared whenever no launch follows.
					_isNavigating = false;
				});
				return;
			}
			else if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "cellular")
			{
				// The lambda is async because the two-button DisplayAlert must be awaited before
				// choosing.
				Device.BeginInvokeOnMainThread(async () =>
				{
					var b_Response = await DisplayAlert("Warning", "We recommend courses are taken on a WiFi connection as they may use a large amount of data", "Continue", "Cancel");
					if (b_Response == true)
					{
						LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
					}
					else
					{
						_isNavigating = false;
					}
				});
				return;
			}
			// Reached for any status other than the two checked above.
			LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
		}
	}
}
