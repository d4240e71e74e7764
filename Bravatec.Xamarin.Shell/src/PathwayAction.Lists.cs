/*
 * Builds the list-style views of a pathway action page and routes taps on their rows. Resources
 * returned for a category become PathwayItem rows in l_ResourceItems before DrawBookshelf redraws.
 * Appraisals and surveys each get one three-column grid row per entry, and tapping a row pushes a
 * detail page. Generic pathway items get a row whose transparent BoxView carries an encoded
 * ClassId, and one shared tap handler splits it to fetch a resource, load products, open a
 * resource category or push a new carousel. LaunchCourse builds a launch key, exchanges it through
 * SsoSet for an SSO guid and opens the course URL, with view work marshalled back to the main
 * thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using SkiaSharp.Views.Forms;

namespace Bravatec.Xamarin.Shell
{
	public partial class PathwayAction : MenuContainerPage
	{
		/// <summary>
		/// Called when the result from GetResourcesByCategory comes back
		/// </summary>
		/// <param name="result">Result.</param>
		private void GetResourcesByCategoryCompleted(IAsyncResult result)
		{
			// Everything sits inside the try so a failed parse or lookup in this async completion
			// goes to GenericFaultHandling instead of escaping the callback.
			try
			{
				List<Bravatec.Xamarin.Forms.Resources> l_Resources = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Resources>(result, true);
				// Cleared before refilling, so the list holds only rows from the category just
				// fetched.
				l_ResourceItems.Clear();
				// A resource whose ResourceId is already in DataManager.l_Resources adds no row;
				// each remaining one becomes either a category row or a resource row.
				foreach (Bravatec.Xamarin.Forms.Resources r in l_Resources)
				{
					//Check resource doesn't already exist
					if (DataManager.l_Resources.Count(c => c.ResourceId == r.ResourceId) == 0)
					{
						// Exact, case-sensitive match on the type text; any other ResourceType is
						// treated as a plain resource.
						if (r.ResourceType == "Category")
						{
							//If Category, find the matching category under the current parent and add it
							var matchingCat = DataManager.l_ResourceCategories.FirstOrDefault(f => f.ParentCategoryId == this.i_ActionData && f.Description == r.Description);
							// The category must sit under i_ActionData, which the resource
							// category tap handler sets before this request. It is added only once
							// per id and description pair: two "Category" resources with the same
							// description under parent 12 that both map to category 40 give a
							// single row.
							if (matchingCat != null && l_ResourceItems.Count(c => c.Action_Data == matchingCat.ResourceCategoryId.ToString() && c.Description == matchingCat.Description) == 0)
							{
								// The Action text "Resource Category" is what DrawGenericList's
								// tap handler matches after lower-casing, so tapping this row
								// opens that category in turn.
								l_ResourceItems.Add(new Bravatec.Xamarin.Forms.PathwayItem { Action_Data = matchingCat.ResourceCategoryId.ToString(), Action = "Resource Category", Description = matchingCat.Description, AlternativeAction = "Resource Category" });
							}
						}
						else if(l_ResourceItems.Count(c => c.Action_Data == r.ResourceId.ToString() && c.Description == r.Description) == 0)
						{
							//Else resource. Create resource item, assign to list making sure it doesn't already exist
                            l_ResourceItems.Add(new Bravatec.Xamarin.Forms.PathwayItem { Action_Data = r.ResourceId.ToString(), Action = "Resource", Description = r.Description, AlternativeAction = "Resource" });
						}
					}
				}

				//Redraw
				Device.BeginInvokeOnMainThread(() =>
				{
					// The redraw is queued on the main thread because it changes views and this
					// completion is not assumed to run there.
					DrawBookshelf(false, true);
				});
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// Launches the course
		/// </summary>
		void LaunchCourse(int ProductId, int CustomCourseId, string Title, bool Scorm)
		{
			//Record activity
			DataManager.RecordActivity(34, "Courses - Launch ProductId:" + ProductId.ToString());
            //ProductId: is product ID or quickcourse ID if CustomCourseId is 0
			string s_Encrypt = (CustomCourseId > 0 ? CustomCourseId.ToString() : ProductId.ToString()) + "-"
				                 + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "-"
				                 + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0");

			// For a non-SCORM launch the dash-joined key is replaced by a tilde-joined one that
			// adds an app return scheme built from ApplicationId and the lower-cased bundle
			// identifier, then "~false". A SCORM launch keeps the dash form; for example ProductId
			// 5, SingleUser 7 and no MultiUser give "5-7-0". A missing user always contributes
			// "0".
			if (!Scorm)
			{
				// Here a positive ProductId takes precedence, whereas the dash form above prefers
				// a positive CustomCourseId.
				if (ProductId > 0)
				{
					s_Encrypt = ProductId + "~"
					+ (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "~"
					+ (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0") + "~"
					+ String.Format("cplapps{0}://{1}", DataManager.Options.ApplicationId, DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower())
					+ "~false";
				}
				else
				{
					// With ProductId 0, CustomCourseId 12, SingleUser 7 and MultiUser 3 the key
					// starts "12~7~3~", followed by the scheme and "~false".
					s_Encrypt = CustomCourseId + "~"
					+ (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "~"
					+ (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0") + "~"
					+ String.Format("cplapps{0}://{1}", DataManager.Options.ApplicationId, DependencyService.Get<IDeviceInfo>().GetBundleIdentifier().ToLower())
					+ "~false";
				}
			}
			// The completion callback reads this field rather than the Title parameter when it
			// builds the CourseViewer.
			s_LaunchedCourseTitle = Title;
			// The Guid parameter is a readable label of the launch kind and platform. Custom is
			// checked before SCORM, then the branding name. The returned StringResult value is the
			// SSO guid used in the launch URL.
			DataManager.DataAccess.GetData("SsoSet", new List<Param> {
					 new Param("Session", DataManager.SessionId),
					 new Param("Key", s_Encrypt),
					 new Param("Guid", 
                               "Launch " + (CustomCourseId > 0 ? "Custom " : (Scorm ? "Scorm " : DataManager.Options.BrandingName == "MIRIVOSystems" ? "MIRIVOSystems" : "")) + "Course inside app - " + Device.RuntimePlatform.ToString())
					 }, (IAsyncResult result) =>
			{
				// Parsing the SSO result may throw; the catch shows an alert and clears
				// _isNavigating so the user can try again.
				try
				{
					//Retrieve SsoGuid and launch learning
					string s_SsoGuid = this.DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result).Value;
					Device.BeginInvokeOnMainThread(async () =>
					{
						// The viewer is built with the stored title and only has its WebView
						// source set below; it is not pushed onto navigation here.
						CourseViewer cv = new CourseViewer(DataManager, s_LaunchedCourseTitle);

						if (Scorm)
						{
							// The SCORM path drops "/5console" from ConsoleRootUrl and opens the
							// framed launch page with the SSO guid.
							Device.OpenUri(new Uri(DataManager.Options.ConsoleRootUrl.Replace("/5console", "") + "/ScormLaunchFramed.aspx?SSO=" + s_SsoGuid));
						}
						else
						{
							// The host is chosen in order: a custom course first, then the test
							// service when UseTestWebservice is set, otherwise the production
							// course host.
							string url = CustomCourseId > 0 ? "https://customcourse.learning.example/?sso=" + s_SsoGuid
								   : Options.UseTestWebservice ? "https://coursedev.learning.example/?SSO=" + s_SsoGuid
								   : "https://course.learning.example/?SSO=" + s_SsoGuid;
							cv.wv_WebView.Source = url;
							// Device.OpenUri hands the URL to the platform, so the course opens
							// outside this page.
							Device.OpenUri(new Uri(url));
						}

						// Cleared on both the success and failure paths so later navigation from
						// this page is not blocked.
						_isNavigating = false;
					});
				}
				catch (Exception ex)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await DisplayAlert("Oops", "Something went wrong when launching the course. Please try again", "OK");
					});
					_isNavigating = false;
				}
			});
		}

		//Used to return a list of appraisals the user is part of
		private void DrawUserAppraisals(List<Bravatec.Xamarin.Forms.AppraisalAssignView> AppraisalsList)
		{
			// All work is queued on the main thread because the caller may be a data-access
			// completion.
			Device.BeginInvokeOnMainThread(() =>
			{
				// Cleared first, so a null or empty list leaves an empty list with the loader
				// hidden.
				sl_List.Children.Clear();
				// With a null list the null-conditional gives null, and null > 0 is false, so no
				// rows are built.
				if (AppraisalsList?.Count > 0)
				{
					// The list is hidden and then faded in once all rows exist.
					sl_List.Opacity = 0;
					// Rows run newest first by AssignDate; each entry needs an AssignDate value
					// because the assigned label reads .Value.
					foreach (var aav in AppraisalsList.OrderByDescending(o => o.AssignDate))
					{
						//We need to create a Grid per row, rather than separate children of a StackLayout
						Grid g_App = new Grid
						{
							BackgroundColor = Color.White,
							HeightRequest = 50,
							Padding = 0,
							ColumnSpacing = 3
						};

						// Column 0 is a fixed 30-unit strip for the status marker, and the two
						// star columns split the remaining width 2:1.
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

						// The coloured marker appears when the status contains "Employee" or is
						// exactly "Awaiting Both".
						if (aav.AppraisalStatus.Contains("Employee") || aav.AppraisalStatus == "Awaiting Both")
						{
							g_App.Children.Add(new BoxView { WidthRequest = 18, HeightRequest = 50, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, BackgroundColor = DataManager.Options.Primary });
						}
						Label lbl_Title = new Label
						{
							TextColor = DataManager.Options.DarkText,
							VerticalOptions = LayoutOptions.Center,
							FontSize = 13
						};
						// A completed appraisal gets its completion date appended in dd/MM/yyyy
						// after the status.
						if (aav.CompleteDate.HasValue)
						{
							lbl_Title.Text = aav.Title + " - " + aav.AppraisalStatus + " (" + aav.CompleteDate.Value.ToString("dd/MM/yyyy") + ")";
						}
						else
						{
							lbl_Title.Text = aav.Title + " - " + aav.AppraisalStatus;
						}
						// The left, right, top and bottom arguments make the title span columns 1
						// and 2 of row 0.
						g_App.Children.Add(lbl_Title, 1, 3, 0, 1);
						Label lbl_Assigned = new Label
						{
							Text = "Assigned: " + aav.AssignDate.Value.ToString("dd/MM/yyyy"),
							TextColor = DataManager.Options.DarkText,
							VerticalOptions = LayoutOptions.Center,
							FontSize = 13
						};
						g_App.Children.Add(lbl_Assigned, 3, 0);


						//Add grid
						sl_List.Children.Add(g_App);
						//Tap gesture recogniser
						g_App.GestureRecognizers.Add(new TapGestureRecognizer()
						{
							Command = new Command((x) =>
							{
								// Half opacity then fading back to 1 gives tap feedback.
								g_App.Opacity = 0.5;
								g_App.FadeTo(1);
								// This one appraisal id gets an alert instead of opening the
								// appraisal page.
								if (aav.AppraisalId == 389)
								{
									DisplayAlert("Oops!", "You cannot access the Care Certificate on a mobile device", "OK");
								}
								else
								{
									// Opens the appraisal in the "Employee" role for the assigned
									// employee's MultiUserId.
									Navigation.PushAsync(new AppraisalsContent(DataManager, aav.EmployeeMultiUserId, "Employee", aav));
								}
							})
						});
					}
					sl_List.FadeTo(1);
				}
				ai_Loading.IsVisible = false;
				ai_Loading.IsRunning = false;
			});
		}

		//Used to return a list of surveys the user has been assigned
		private void DrawSurveyList(List<Bravatec.Xamarin.Forms.SurveyList> SurveysList)
		{
			// Same row layout as the appraisals list, but rows keep the incoming order and have no
			// status marker.
			Device.BeginInvokeOnMainThread(() =>
						{
							sl_List.Children.Clear();
							if (SurveysList?.Count > 0)
							{
								sl_List.Opacity = 0;
								foreach (var aav in SurveysList)
								{
									//We need to create a Grid per row, rather than separate children of a StackLayout
									Grid g_App = new Grid
									{
										BackgroundColor = Color.White,
										HeightRequest = 50,
										Padding = 0,
										ColumnSpacing = 3
									};
									g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
									g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
									g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

									Label lbl_Title = new Label
									{
										TextColor = DataManager.Options.DarkText,
										VerticalOptions = LayoutOptions.Center,
										FontSize = 13
									};
									lbl_Title.Text = aav.Title + " - " + aav.Status;
									g_App.Children.Add(lbl_Title, 1, 3, 0, 1);
									Label lbl_Assigned = new Label
									{
										Text = "Assigned:\n" + aav.StartDateFormatted,
										TextColor = DataManager.Options.DarkText,
										VerticalOptions = LayoutOptions.Center,
										FontSize = 13
									};
									g_App.Children.Add(lbl_Assigned, 3, 0);

									//Add grid
									sl_List.Children.Add(g_App);
									//Tap gesture recogniser
									g_App.GestureRecognizers.Add(new TapGestureRecognizer()
									{
										Command = new Command((x) =>
										{
											g_App.Opacity = 0.5;
											g_App.FadeTo(1);
											// SurveyInfo gets null for its second argument and the
											// tapped survey as its third.
											Navigation.PushAsync(new SurveyInfo(DataManager, null, aav));
										})
									});
								}
								sl_List.FadeTo(1);
							}
							ai_Loading.IsVisible = false;
							ai_Loading.IsRunning = false;
						});
		}

		//Used to display items from loop
		private void DrawGenericList(List<Bravatec.Xamarin.Forms.PathwayItem> l_Items)
		{
			// Unlike the other draw methods this one touches views directly, so it must be called
			// on the main thread.
			sl_List.Children.Clear();
			sl_List.Opacity = 0;

			//Tap gesture
			TapGestureRecognizer act_tap = new TapGestureRecognizer();
			foreach (var p_Item in l_Items)
			{

				//We need to create a Grid per row, rather than separate children of a StackLayout so the BoxView covering it doesn't obscure icons
				Grid g_App = new Grid
				{
					BackgroundColor = Color.White,
					HeightRequest = 50,
					Padding = 0,
					ColumnSpacing = 3
				};

				g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
				g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

				//Icons
				string s_CDN = "";
				//Get icon cdn from list
				Bravatec.Xamarin.Forms.PathwayIcon picon = DataManager.l_PathwayIcons.FirstOrDefault(f => f.Id == p_Item.Icon_Id);
				// Items whose Icon_Id matches no entry in l_PathwayIcons leave column 0 empty.
				if (picon != null)
				{
					s_CDN = picon.CDN_Address;

					g_App.Children.Add(new CachedImage
					{
						Source = s_CDN,
						WidthRequest = 20,
						HeightRequest = 20,
						Margin = 5
					});
				}

				//Label
				Label lbl_Title = new Label
				{
					TextColor = DataManager.Options.DarkText,
					VerticalOptions = LayoutOptions.Center,
					FontSize = 13
				};
				lbl_Title.Text = p_Item.Description;
				g_App.Children.Add(lbl_Title, 1, 3, 0, 1);

				//Box view
				BoxView bv_Open = new BoxView
				{
					ClassId = p_Item.Action + "_" + p_Item.Action_Data + "_" + (p_Item.Category_Id.HasValue ? p_Item.Category_Id.Value.ToString() : "-1"),
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				// Added after the label over the same columns, the transparent BoxView lies on top
				// and receives the taps.
				g_App.Children.Add(bv_Open, 1, 3, 0, 1);

				//Add grid
				sl_List.Children.Add(g_App);
				//Tap gesture recogniser
				bv_Open.GestureRecognizers.Add(act_tap);
			}

			sl_List.FadeTo(1);

			ai_Loading.IsVisible = false;
			ai_Loading.IsRunning = false;


			// Attached once after the loop; because the recognizer is shared, this one
			// subscription serves every row.
			act_tap.Tapped += (sender, e) =>
					  {

						  // The split assumes Action and Action_Data hold no underscore, so that
						  // indexes 0, 1 and 2 line up with the three encoded parts.
						  string[] s_ClassId = ((BoxView)sender).ClassId.Split(new char[] { '_' }, StringSplitOptions.None);
						  String s_Action = s_ClassId[0];
						  String s_Data = s_ClassId[1];
						  int i_Data = 0;
						  // "-1" parses to -1; a non-numeric part leaves i_Data at 0.
						  Int32.TryParse(s_ClassId[2], out i_Data);
						  //If we're viewing a pathway, we need to return the folder the user is in.
						  //Otherwise pass null - generally, this invokation is via the administrator or recently viewed.
						  Bravatec.Xamarin.Forms.PathwayFolder  fold  = null;
						  // A folder is passed only when the parent is a PathwayCarousel, a
						  // MultiUser is signed in and the action is not "N/A".
						  if (this.p_ParentPage is PathwayCarousel && DataManager.MultiUser != null && s_Action != "N/A")
						  {
							  fold = ((PathwayCarousel)this.p_ParentPage).pf_CurrentFolder;
						  }

						  // Lower-casing lets "Resource", "Resource Category" and similar text
						  // match the lower-case cases.
						  switch (s_Action.ToLower())
						  {
							  case "resource":
							  case "resource non mandatory":
								  //Go get the resource
								  DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetResourceById", new List<Param> { new Param("ResourceId", Int32.Parse(s_Data)) }, (IAsyncResult result) =>
								  {
									  List<Bravatec.Xamarin.Forms.Resources> l_Resources = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Resources>(result, true);
									  // A null or empty result does nothing.
									  if (l_Resources != null && l_Resources.Count > 0)
									  {
                                          //Assign resource to data store
                                          r_ClickedResource = l_Resources[0];
                                          // A FileName that is already an http or https URL opens
                                          // as it is. Any other name is resolved to a storage URL
                                          // in the "resources" container as
                                          // "<ResourceId>_<FileName>", so id 15 with "guide.pdf"
                                          // asks for "15_guide.pdf".
                                          if (r_ClickedResource.FileName.ToLower().StartsWith("http://") || r_ClickedResource.FileName.ToLower().StartsWith("https://")) {
                                              OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), r_ClickedResource.FileName, r_ClickedResource.Description, false);
                                          } else
                                          {
                                              DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param> {
                                new Param("Session", DataManager.SessionId),
                                new Param("ContainerName", "resources"),
                                new Param("FileName", Convert.ToInt32(r_ClickedResource.ResourceId).ToString() + "_" + r_ClickedResource.FileName)
                            }, (IAsyncResult ar) => {
                                              string s_Url = DataManager.DataAccess.GetObject<StringResult>(ar).Value;
                                              OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), s_Url, r_ClickedResource.Description, false);
                                          });
                                          }
                                          
									  }
								  });
								  break;
							  //Load Product
							  case "elearning":
								  //Get product information, fetching it if not yet loaded
								  //Async call - results in passed function
								  if (DataManager.l_ProductsUsed.Count == 0 && !b_GettingProds)
								  {
									  // Setting the flag before the request means a tap during the
									  // fetch takes the else branch instead of starting a second
									  // fetch.
									  b_GettingProds = true;
									  //Go get
									  DataManager.DataAccess.GetData("GetProductsUsed", new List<Param> { new Param("Session", DataManager.SessionId) }, (IAsyncResult ar) =>
									  {
										  // The list is kept in DataManager, so later taps skip
										  // the fetch once it is non-empty.
										  DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.ProductsUsed>(ar, true);
										  //Back on main thread
										  Device.BeginInvokeOnMainThread(() =>
										  {
											  //Go back to starting method
											  OpenProducts(s_Data);
										  });
									  });
								  }
								  else
								  {
									  //Go back to starting method
									  OpenProducts(s_Data);
								  }


								  break;
							  case "resource category":
								  //Get folder name
								  DataManager.DataAccess.CallProcedure(DataManager.SessionId, "sp_MultiUsers_ResourceCategory", new List<Param> { new Param("MultiUserId", DataManager.MultiUser?.MultiUserId), new Param("ExcludeEmptyCategories", 1) }, (IAsyncResult ar) =>
								  {
									  // Set before the resources request so
									  // GetResourcesByCategoryCompleted matches categories against
									  // this parent id.
									  Int32.TryParse(s_Data, out i_ActionData);
									  // Categories are refreshed first and the resource request is
									  // nested in this callback, so the matching step sees the new
									  // category list.
									  DataManager.l_ResourceCategories = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.ResourceCategories>(ar, true);
									  //Go get resources within folder
									  DataManager.DataAccess.GetData("GetResourcesByCategory", new List<Param> {
                                new Param("Session", DataManager.SessionId),
                                new Param("CategoryId", "int", s_Data, "Input")
                            }, GetResourcesByCategoryCompleted);
								  });

								  break;
							  case "label":
								  //Do nothing - it's a label!
								  break;
							  // Any other action pushes a new PathwayCarousel with the folder, the
							  // page's pathway group, the parsed category value and the raw action
							  // text.
							  default:
								  PathwayCarousel pcViewer = null;
								  pcViewer = new PathwayCarousel(DataManager, fold, pg_PathwayGroup, i_Data, false, s_Action);
								 
								  // The push goes through the application's main page navigation
								  // rather than this page's own.
								  Application.Current.MainPage.Navigation.PushAsync(pcViewer);
								  break;
						  }
					  };
		}
	}
}
