/*
 * Builds a manager's page listing the staff below them and lets the manager drill into each
 * person's authorisation folders and checklist items, authorise them and leave comments. The
 * constructor lays out the page and starts the server call for descendant assignments. It also
 * starts, when needed, a separate chain that loads the authorisation groups and authorisations
 * into DataManager. The descendant results are filtered by excluded groups, reduced to one row per
 * staff member and drawn by DrawStaffList. Tapping a person or folder records a breadcrumb and
 * sets s_ParentGroupId. GetHitLinks then reloads evidence links and calls DrawStaffAuthorisations,
 * which redraws sl_Authorisations for that level from DataManager.l_DescendantAssigns and
 * DataManager.l_MultiAuthGroups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Plugin.Media.CrossMedia;
using Bravatec.Xamarin.Forms;
using System.Xml.Serialization;
using SlideOverKit;
using Plugin.DeviceInfo;
using Plugin.FilePicker;
using Microsoft.AppCenter.Crashes;
using Plugin.Media.Abstractions;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms.Controls;
using FFImageLoading.Svg.Forms;
using ImageCircle.Forms.Plugin.Abstractions;

namespace Bravatec.Xamarin.Shell
{
	public class AuthsV2StaffList : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
	{
		#region Properties

		DataManager DataManager;
		FontLabel lbl_NoStaffAuthorisationsMsg;
		AuthsV2Main s_ParentPage;
		StackLayout sl_Authorisations;
		ActivityIndicator ai_Loading;

		/// <summary>
		/// Set to the row whose resource icon was tapped, just before the action sheet opens.
		/// </summary>
		AuthorisationsAssign_View aav_Picked;

		/// <summary>
		/// One entry per staff member, filled once the descendant assignments have been filtered.
		/// DrawStaffList reads it for the first draw and again when the root breadcrumb arrow is
		/// tapped.
		/// </summary>
		internal List<AuthorisationsAssign_View> l_StaffDescendants = new List<AuthorisationsAssign_View>();

		/// <summary>
		/// Id of the folder being shown, kept as a string and compared with ToString() of group
		/// ids. "Root" means the top level of the selected staff member's folders.
		/// </summary>
		string s_ParentGroupId = "Root";
		/// <summary>
		/// Nothing in this class assigns it, so it keeps its default of false and the
		/// unauthorised-count badge is drawn on every folder row.
		/// </summary>
		bool AuthoriseGroupText;

		/// <summary>
		/// Navigation trail shown above the list. Tapping a staff member adds a placeholder group
		/// with id 0 and the person's name, and each folder drilled into is appended after it.
		/// </summary>
		List<AuthorisationGroups> l_Breadcrumbs = new List<AuthorisationGroups>();



		/// <summary>
		/// Holds the latest text typed into a manager comment editor, or read from one when a
		/// checkbox is toggled.
		/// </summary>
		string s_Text = "";
		int i_StaffMuid = 0;//HIT CRITERIA LINKS

		#endregion

		/// <summary>
		/// Builds the layout and starts the loads. The list stays empty, with the spinner showing,
		/// until the descendant assignments arrive and DrawStaffList runs on the main thread.
		/// </summary>
		public AuthsV2StaffList(DataManager dataManager, AuthsV2Main ParentPage) : base(false)
		{
			DataManager = dataManager;
			s_ParentPage = ParentPage;

			BackgroundColor = DataManager.Options.PageBackground;
			Padding = 0;

			// Row 0 sizes to the optional navigation buttons, and row 1 takes the rest of the
			// height for the list, spinner and empty message.
			Grid g_Main = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = 0 };
			g_Main.BackgroundColor = DataManager.Options.PageBackground;
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			if (DataManager.MultiUser != null)
			{
				// Added without a position, so it lands in row 0. ScrollNavButtonIntoView relies
				// on it being child 0 of this grid.
				AuthorisationsNavButtons nav = new AuthorisationsNavButtons(DataManager, s_ParentPage, AuthorisationsPage.AuthorisationsPages.StaffAuthorisations);

				g_Main.Children.Add(nav);
			}

			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);


			Grid g_SwitchAndMainPage = new Grid() { RowSpacing = 0 };
			g_SwitchAndMainPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_SwitchAndMainPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			Grid g_Switch = new Grid();
			g_Switch.VerticalOptions = LayoutOptions.Start;
			g_Switch.HorizontalOptions = LayoutOptions.Fill;
			g_Switch.BackgroundColor = DataManager.Options.PageBackground;
			g_Switch.Padding = 7;
			g_Switch.RowSpacing = 0;
			g_Switch.ColumnSpacing = 10;
			g_Switch.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

			sl_Authorisations = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 3 };
			ScrollView sv_Main = new ScrollView { Content = sl_Authorisations, Padding = new Thickness(0, 1) };
			g_SwitchAndMainPage.Children.Add(sv_Main, 0, 1);

			ai_Loading = new ActivityIndicator { Color = DataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

			g_Main.Children.Add(ai_Loading, 0, 1);
			// The spinner, the scrolling list and the "No Staff Authorisations" label all share
			// row 1 and are shown or hidden in turn rather than stacked.
			g_Main.Children.Add(g_SwitchAndMainPage, 0, 1);

			lbl_NoStaffAuthorisationsMsg = new FontLabel
			{
				Text = "No Staff Authorisations",
				IsVisible = false,
				FontSize = 16,
				TextColor = DataManager.Options.DarkText,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				FontFamily = DataManager.Options.TextFamilyBold
			};
			g_Main.Children.Add(lbl_NoStaffAuthorisationsMsg, 0, 1);

			Content = g_Main;

			// Depth of the descendant search, 4 unless a configuration entry with key 303 exists.
			// The last such entry wins, and a value that fails int.TryParse leaves i_Levels at 0.
			int i_Levels = 4;
			if (dataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(a => a.Generic_Configuration_Key_Id == 303) != null)
			{
				int.TryParse(dataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(a => a.Generic_Configuration_Key_Id == 303).Value, out i_Levels);
			}
			// Asks for the assignments of staff below this user down to i_Levels levels. The
			// callback feeds CheckForExcludedGroups and then DrawStaffList.
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Direct_Descendant_Authorisation_Assigns", new List<Param> { new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId), new Param("Levels", i_Levels) }, GetDescendantsAuthorisationsCompleted);
			// Groups and authorisations are loaded only when DataManager has none cached. This
			// runs as its own chain: groups first, then authorisations from the groups callback,
			// with no ordering against the descendants call.
			if (DataManager.l_MultiAuths.Count == 0)
			{
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationGroupsByMultiId", new List<Param> { new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId), new Param("Expired", true) }, GetAuthorisationGroupsCompleted);
			}
		}

		internal void ScrollNavButtonIntoView(double deviceWidth)
		{
			// The cast and scroll only happen when the first child of the page grid is the
			// navigation bar, which exists only when DataManager.MultiUser was not null at
			// construction.
			if (((Grid)Content).Children[0] is AuthorisationsNavButtons) { ((AuthorisationsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth); }
		}

		#region Logic

		/// <summary>
		/// Stores the groups for this MultiId, including expired ones as requested by the Expired
		/// parameter. It then starts the authorisations request, so that list is only filled after
		/// the groups arrive. Faults go to GenericFaultHandling and stop the chain.
		/// </summary>
		void GetAuthorisationGroupsCompleted(IAsyncResult result)
		{
			try
			{
				DataManager.l_MultiAuthGroups = DataManager.DataAccess.GetList<AuthorisationGroups>(result, true);
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationsByMultiId", new List<Param> { new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId) }, GetAuthorisationsCompleted);

			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		void GetAuthorisationsCompleted(IAsyncResult result)
		{
			try
			{
				// Final step of the groups chain. It replaces the cached authorisations, which
				// makes the constructor skip this chain the next time the page is built.
				DataManager.l_MultiAuths = DataManager.DataAccess.GetList<Authorisations>(result, true);
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}
		/// <summary>
		/// Stores every descendant assignment in DataManager, unfiltered. Later counts, drill-downs
		/// and checkbox lookups read this full list, while only the staff summary goes through the
		/// exclusion filter.
		/// </summary>
		void GetDescendantsAuthorisationsCompleted(IAsyncResult result)
		{
			try
			{
				DataManager.l_DescendantAssigns = DataManager.DataAccess.GetList<AuthorisationsAssign_View>(result, true);
				CheckForExcludedGroups();

			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}
		void CheckForExcludedGroups()
		{
			// Fetches configuration rows for table 44, key 946, with Value "1". The Parent_Id of
			// each row names an authorisation group whose assignments must not produce a staff
			// entry.
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Configuration", new List<Param>
			{
				new Param("Id", null),
				new Param("Generic_Configuration_Table_Id", 44),
				new Param("Generic_Configuration_Key_Id", 946),
				new Param("Parent_Id", null),
				new Param("Value", "1"),
			}, (ar) =>
			{
				try
				{
					List<Generic_Configuration> exclusions = DataManager.DataAccess.GetList<Generic_Configuration>(ar, true);
					// Works on a copy so removing excluded entries leaves
					// DataManager.l_DescendantAssigns intact.
					List<AuthorisationsAssign_View> filteredList = DataManager.l_DescendantAssigns.ToList();

					foreach (Generic_Configuration gc in exclusions)
					{
						// ToList() snapshots the matches before removal, because removing from
						// filteredList while enumerating a live Where over it would throw.
						foreach (AuthorisationsAssign_View aa_Filtered in filteredList.Where(w => w.AuthorisationGroupId == gc.Parent_Id).ToList()) { filteredList.Remove(aa_Filtered); }
					}


					//GROUPING LOGIC, REMOVES DUPLICATES
					foreach (AuthorisationsAssign_View aa_Names in filteredList.OrderByDescending(o => o.AuthDisplayOrder))
					{
						// Walking in descending AuthDisplayOrder keeps, for each MultiUserId, the
						// entry with the highest display order. For example, orders 5 and 2 for
						// the same person keep the order-5 entry. Since the list is never cleared,
						// a repeat run adds nobody twice.
						if (l_StaffDescendants.Count(c => c.MultiUserId == aa_Names.MultiUserId) == 0)
						{
							l_StaffDescendants.Add(aa_Names);
						}
					}
					DrawStaffList(l_StaffDescendants);
				}
				catch
				{
				}
			});
		}

		void GetHitLinks(AuthorisationsAssign_View auth_Assign)
		{
			// Loads evidence links for the staff member in i_StaffMuid, not the passed row. The
			// row argument is ignored, which is why breadcrumb taps can pass null. On failure the
			// redraw is skipped.
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_HIT_Criteria_Links", new List<Param> { new Param("MultiUserId", i_StaffMuid) }, (res2) =>
			{
				try
				{
					// Stored on the parent page so DrawStaffAuthorisations and the resource action
					// sheet can check evidence per assignment.
					s_ParentPage.l_StaffAuthEvidence = DataManager.DataAccess.GetList<GenericLink>(res2, true);
				}
				catch (Exception ex)
				{
					DataManager.GenericFaultHandling(ex);
					return;
				}

				Device.BeginInvokeOnMainThread(() =>
				{
					List<AuthorisationsAssign_View> auths = new List<AuthorisationsAssign_View>();
					// Rebuilds the chosen person's assignments from the full descendant list on
					// every navigation, so local edits made by ManagerAuthToggled and the comment
					// Save button show up after a redraw.
					auths = DataManager.l_DescendantAssigns.Where(w => w.MultiUserId == i_StaffMuid).ToList();

					// An empty or "0" folder id is treated as the root view.
					DrawStaffAuthorisations(auths, s_ParentGroupId == "" || s_ParentGroupId == "0" ? "Root" : s_ParentGroupId);
				});
			});
		}

		/// <summary>
		/// Draws the top-level staff list on the main thread, replacing whatever sl_Authorisations
		/// held. The spinner is hidden here whether or not anyone was found.
		/// </summary>
		void DrawStaffList(List<AuthorisationsAssign_View> l_StaffNames)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				sl_Authorisations.Children.Clear();
				ai_Loading.IsVisible = false;
				ai_Loading.IsRunning = false;

				if (l_StaffNames.Count > 0)
				{
					lbl_NoStaffAuthorisationsMsg.IsVisible = false;

					Grid g_Heading = new Grid() { BackgroundColor = Color.White };
					g_Heading.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
					// The heading grid uses the same four columns as each staff row: avatar, name,
					// and two 60-wide count columns.
					g_Heading.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
					g_Heading.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					g_Heading.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
					g_Heading.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });

					g_Heading.Children.Add(new Label { Text = "Team Members", FontFamily = DataManager.Options.TextFamily, FontSize = 16, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(10, 0) }, 1, 0);
					g_Heading.Children.Add(new Label { Text = "Folders", FontFamily = DataManager.Options.TextFamily, FontSize = 16, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center }, 2, 0);
					g_Heading.Children.Add(new Label { Text = "Items", FontFamily = DataManager.Options.TextFamily, FontSize = 16, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center }, 3, 0);

					sl_Authorisations.Children.Add(g_Heading);

					// The list is hidden while rows are built and then faded in at the end of this
					// branch.
					sl_Authorisations.Opacity = 0;

					// Staff are shown alphabetically by surname, regardless of the display-order
					// choice made during de-duplication.
					foreach (AuthorisationsAssign_View aav in l_StaffNames.OrderBy(o => o.Surname))
					{
						Grid g_App = new Grid() { BackgroundColor = Color.White, ColumnSpacing = 10 };

						g_App.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });

						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });

						BoxView bv_circle = new BoxView
						{
							BackgroundColor = Color.FromHex("C9005C"),
							CornerRadius = 20,
							Margin = 5,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center
						};

						g_App.Children.Add(bv_circle);

						// Initials come from the first character of Firstname and Surname, so both
						// must be non-empty or indexing throws.
						Label lbl_Circle = new Label
						{
							Text = aav.Firstname[0].ToString() + aav.Surname[0].ToString(),
							BackgroundColor = Color.Transparent,
							TextColor = Color.White,
							VerticalTextAlignment = TextAlignment.Center,
							HorizontalTextAlignment = TextAlignment.Center
						};

						g_App.Children.Add(lbl_Circle);

						// folderCount is the total number of this person's assignments, and
						// itemCount is the number of distinct groups among them. For example,
						// three assignments in two groups give 3 and 2.
						int folderCount = DataManager.l_DescendantAssigns.Count(c => c.MultiUserId == aav.MultiUserId);
						int itemCount = DataManager.l_DescendantAssigns.Where(c => c.MultiUserId == aav.MultiUserId).Select(t => t.AuthorisationGroupId).Distinct().Count();

						// Column 2, under the "Folders" heading, shows the distinct-group count.
						// Column 3, under "Items", shows the total assignment count.
						g_App.Children.Add(new FontLabel { VerticalOptions = LayoutOptions.CenterAndExpand, Text = itemCount.ToString(), FontFamily = DataManager.Options.TextFamilyLight, FontSize = 11, HorizontalTextAlignment = TextAlignment.Center }, 2, 0);
						g_App.Children.Add(new FontLabel { VerticalOptions = LayoutOptions.CenterAndExpand, Text = folderCount.ToString(), FontFamily = DataManager.Options.TextFamilyLight, FontSize = 11, HorizontalTextAlignment = TextAlignment.Center }, 3, 0);

						FontLabel fl_Name = new FontLabel
						{
							TextColor = DataManager.Options.DarkText,
							VerticalOptions = LayoutOptions.Center,
							FontSize = 13,
							FontFamily = DataManager.Options.TextFamilyBold,
							HorizontalTextAlignment = TextAlignment.Start,
							Margin = new Thickness(10, 0)
						};

						fl_Name.Text = aav.Firstname + " " + aav.Surname;

						g_App.Children.Add(fl_Name, 1, 0);

						sl_Authorisations.Children.Add(g_App);

						g_App.GestureRecognizers.Add(
							new TapGestureRecognizer
							{
								Command = new Command((x) =>
								{
									// Dims the row and fades it back over 250 ms as tap feedback.
									g_App.Opacity = 0.5;
									g_App.FadeTo(1, 250);

									// Placeholder breadcrumb with id 0 for the person's name.
									// Tapping it later maps id 0 back to "Root".
									AuthorisationGroups dummy = new AuthorisationGroups { AuthorisationGroupId = 0, Description = aav.Firstname + " " + aav.Surname };
									l_Breadcrumbs.Add(dummy);

									// GetHitLinks reads the staff id from this field, so it must
									// be set before the call.
									i_StaffMuid = aav.MultiUserId;
									GetHitLinks(aav);

								})
							});
					}
					sl_Authorisations.FadeTo(1, 250);
				}
				else
				{
					lbl_NoStaffAuthorisationsMsg.IsVisible = true;
				}

			});
		}
		/// <summary>
		/// Redraws the list for one staff member at one level. l_AuthorisationsList holds that
		/// person's assignments, and s_Parent is the folder id captured when the draw was
		/// requested. The method builds l_Doubled_Up with one row per folder plus the checklist
		/// items of the current folder, adds the breadcrumbs, then renders each row with its badge,
		/// checkbox, comments and tap handler.
		/// </summary>
		void DrawStaffAuthorisations(List<AuthorisationsAssign_View> l_AuthorisationsList, string s_Parent)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// box1 and box2 make sure the "Folders" and "Checklist" headings are each added
				// once, before the first row that qualifies for them.
				bool box1 = false;
				bool box2 = false;

				// Rows to render, each group id appearing once. Folder rows built here copy the
				// staff member's name and id so later taps and labels still work.
				List<AuthorisationsAssign_View> l_Doubled_Up = new List<AuthorisationsAssign_View>();
				sl_Authorisations.Children.Clear();
				sl_Authorisations.Opacity = 0;


				//The purpose of this loop is to compare the descendant authorisation list of the selected user to the complete auth group list of the multiuser
				if (s_Parent == "Root")
				{
					// Root view: only top-level groups, those with ParentGroupId 0, are shown. An
					// assignment deeper in the tree is represented by its top-level ancestor.
					foreach (AuthorisationsAssign_View av in l_AuthorisationsList)
					{

						if (DataManager.l_MultiAuthGroups.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId && c.ParentGroupId == 0) == 1)
						{
							//If the auth group is in our root list and is not added yet, add it to our root list
							if (l_Doubled_Up.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId) == 0)
							{
								l_Doubled_Up.Add(av);
							}
						}
						else
						{
							//Retrieve the root authorisation group, by looping up the chain until we find the parent authorisation group.

							AuthorisationGroups ag_Root = DataManager.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == av.AuthorisationGroupId);

							if (ag_Root != null)
							{
								// Climbs parent links until ParentGroupId is 0. Single throws
								// unless every parent id on the chain appears exactly once in
								// l_MultiAuthGroups.
								while (ag_Root.ParentGroupId != 0)
									ag_Root = DataManager.l_MultiAuthGroups.Single(s => s.AuthorisationGroupId == ag_Root.ParentGroupId);



								//Check if this authorisation group is not already in the root list
								if (l_Doubled_Up.Count(c => c.AuthorisationGroupId == ag_Root.AuthorisationGroupId) == 0)
								{

									l_Doubled_Up.Add(new AuthorisationsAssign_View
									{
										AuthorisationAssignId = 0,
										AuthorisationGroupId = int.Parse(ag_Root.AuthorisationGroupId.ToString()),
										AuthorisationGroup = ag_Root.Description,
										MultiUserId = av.MultiUserId,
										Firstname = av.Firstname,
										Surname = av.Surname
									});
								}

							}
						}
					}
				}
				else
				{
					// Inner view: each direct child group of the current folder becomes a folder
					// row if the person has an assignment in it or it has subgroups of its own.
					// Subgroups count even when they hold none of this person's assignments.
					foreach (AuthorisationGroups ag in DataManager.l_MultiAuthGroups.Where(w => w.ParentGroupId.ToString() == s_ParentGroupId))
					{
						if (l_Doubled_Up.Count(c => c.AuthorisationGroupId == ag.AuthorisationGroupId) == 0)
						{
							if ((l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag.AuthorisationGroupId) > 0) || (DataManager.l_MultiAuthGroups.Count(c => c.ParentGroupId == ag.AuthorisationGroupId) > 0))
							{
								// Copies identity from the first assignment, so this branch
								// expects l_AuthorisationsList to be non-empty whenever a child
								// group qualifies.
								l_Doubled_Up.Add(new AuthorisationsAssign_View
								{
									AuthorisationAssignId = 0,
									AuthorisationGroupId = Convert.ToInt32(ag.AuthorisationGroupId),
									AuthorisationGroup = ag.Description,
									GroupDisplayOrder = ag.DisplayOrder,
									MultiUserId = l_AuthorisationsList[0].MultiUserId,
									Firstname = l_AuthorisationsList[0].Firstname,
									Surname = l_AuthorisationsList[0].Surname
								});
							}
						}
					}

					// Assignments in the current folder itself are added as they are and become
					// checklist rows. Assignments in a direct child group add a folder row for
					// that group unless one is already present.
					foreach (AuthorisationsAssign_View av in l_AuthorisationsList)
					{
						if (av.AuthorisationGroupId.ToString() == s_ParentGroupId)
						{
							l_Doubled_Up.Add(av);
						}
						else
						{
							if (DataManager.l_MultiAuthGroups.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId && c.ParentGroupId.ToString() == s_ParentGroupId) == 1)
							{
								AuthorisationGroups ag_Single = DataManager.l_MultiAuthGroups.Single(s => s.AuthorisationGroupId == av.AuthorisationGroupId && s.ParentGroupId.ToString() == s_ParentGroupId);

								if (l_Doubled_Up.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId) == 0)
								{
									l_Doubled_Up.Add(new AuthorisationsAssign_View
									{
										AuthorisationAssignId = 0,
										AuthorisationGroupId = Convert.ToInt32(av.AuthorisationGroupId),
										AuthorisationGroup = av.AuthorisationGroup,
										GroupDisplayOrder = ag_Single.DisplayOrder,
										MultiUserId = av.MultiUserId,
										Firstname = av.Firstname,
										Surname = av.Surname
									});
								}
							}
						}
					}
				}

				// Rows with AllowComments 99 are moved to the end of the list. The later sort
				// keeps their relative order among rows with equal sort keys.
				foreach (AuthorisationsAssign_View aa in l_Doubled_Up.ToList().Where(a => a.AllowComments == 99))
				{
					l_Doubled_Up.Remove(aa);
					l_Doubled_Up.Insert(l_Doubled_Up.Count, aa);
				}

				// The breadcrumb bar is always the first child of the redrawn list.
				Grid g_BreadCrumbs = DrawBreadCrumbs(l_AuthorisationsList, sl_Authorisations);
				sl_Authorisations.Children.Add(g_BreadCrumbs);


				// Higher GroupDisplayOrder comes first, and ties are ordered by group name.
				foreach (AuthorisationsAssign_View aav in l_Doubled_Up.OrderByDescending(o => o.GroupDisplayOrder).ThenBy(o => o.AuthorisationGroup))
				{

					//You can only drill into authorisation/activity details on the root folder, or on a authorisation group (i.e. folder)
					if (aav.AuthorisationId == 0 || s_ParentGroupId == "Root")
					{
						// On the root view every row counts as a folder. Elsewhere only rows with
						// AuthorisationId 0 do.
						if (!box1)
						{
							sl_Authorisations.Children.Add(new Label { Text = "Folders", Margin = new Thickness(10, 0), FontFamily = DataManager.Options.TextFamilyBold, TextColor = Color.Black, FontSize = 20 });
							box1 = true;
						}
					}

					if (aav.AuthorisationId > 0 && box2 == false && s_ParentGroupId != "Root")
					{
						sl_Authorisations.Children.Add(new Label { Text = "Checklist", Margin = new Thickness(10, 0), FontFamily = DataManager.Options.TextFamilyBold, TextColor = Color.Black, FontSize = 20 });
						box2 = true;
					}

					Grid g_App = new Grid() { BackgroundColor = Color.White, ColumnSpacing = 10 };
					g_App.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });

					// Folder rows get a ClassId of "AG" plus the group id, and checklist rows get
					// the assignment id. Both branches add the same 10-wide leading column.
					if (s_Parent == "Root" || aav.AuthorisationId == 0)
					{
						g_App.ClassId = "AG" + aav.AuthorisationGroupId.ToString();
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
					}
					else
					{
						g_App.ClassId = aav.AuthorisationAssignId.ToString();
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
					}

					//Column for authorisation (i.e. folder/checklist/activity) title
					g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

					AuthorisationGroups ag;

					// The 25-wide resource icon appears only on checklist rows whose authorisation
					// is in the parent page's upload list and for which this staff member has
					// evidence on this assignment.
					if (s_Parent != "Root" && s_ParentPage.l_ResourceNeedUpload.Any(a => a.Parent_Id == aav.AuthorisationId) && s_ParentPage.l_StaffAuthEvidence.Any(c => c.Create_Id == aav.MultiUserId && c.Object_Id == aav.AuthorisationAssignId))
					{
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute) });
						Image img_NeedsResource = new Image { HorizontalOptions = LayoutOptions.Center, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreIcon.png"), WidthRequest = 25 };
						g_App.Children.Add(img_NeedsResource, 2, 0);
						img_NeedsResource.GestureRecognizers.Add(new TapGestureRecognizer
						{
							Command = new Command((x) =>
							{
								List<string> l_Options = new List<string>();

								// The action sheet offers "Open Resource" when resource
								// configuration exists for the authorisation and "Show Evidence"
								// when matching evidence exists. With neither option, nothing is
								// shown.
								if (DataManager.l_MultiAuthResourceConfig.Count(c => c.Parent_Id == aav.AuthorisationId) > 0)
									l_Options.Add("Open Resource");
								if (s_ParentPage.l_StaffAuthEvidence.Count(c => c.Create_Id == aav.MultiUserId && c.Object_Id == aav.AuthorisationAssignId) > 0)
									l_Options.Add("Show Evidence");

								aav_Picked = aav;

								Device.BeginInvokeOnMainThread(async () =>
								{
									if (l_Options.Count > 0)
									{
										string option = await Application.Current.MainPage.DisplayActionSheet("Select Action", "Cancel", null, l_Options.ToArray());
										switch (option)
										{
											case "Open Resource":
												await Navigation.PushAsync(new AuthorisationsResources(DataManager, aav, null, false));
												break;
											case "Show Evidence":
												// Evidence is filtered by assignment id only,
												// without the creator check used to decide whether
												// to offer the option.
												await Navigation.PushAsync(new AuthorisationsResources(DataManager, aav, s_ParentPage.l_StaffAuthEvidence.Where(w => w.Object_Id == aav.AuthorisationAssignId).ToList(), true));
												break;
										}
									}
								});
							})
						});
					}

					ag = null;
					if (DataManager?.l_MultiAuthGroups != null)
						ag = DataManager.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == aav.AuthorisationGroupId && f.Expired == 1);

					// Checklist rows only: they get an authoriser label and a checkbox whose
					// ClassId is the assignment id, which ManagerAuthToggled uses to find the
					// record.
					if (s_Parent != "Root" && aav.AuthorisationId != 0)
					{
						FontLabel fl_Authoriser = new FontLabel();
						fl_Authoriser.FontSize = 11;
						fl_Authoriser.VerticalOptions = LayoutOptions.Center;
						fl_Authoriser.HorizontalTextAlignment = TextAlignment.Center;
						fl_Authoriser.TextColor = DataManager.Options.DarkText;
						fl_Authoriser.FontFamily = DataManager.Options.TextFamilyLight;

						Bravatec.Xamarin.Forms.Controls.Checkbox ck_Checkbox = new Checkbox();
						ck_Checkbox.ClassId = aav.AuthorisationAssignId.ToString();
						ck_Checkbox.VerticalOptions = LayoutOptions.Center;
						ck_Checkbox.WidthRequest = 35;

						//If it's a self authorisation
						if (aav.SelfAuthDate.HasValue)
						{
							// A self-authorisation date takes precedence over the N/A flag for the
							// grey label text.
							fl_Authoriser.Text = "Authorised by " + aav.Firstname;
						}


						//Grey label that shows who authorised or authoriser options eg tick provided
						else if (aav.NA.HasValue && aav.NA.Value == 1)
						{
							fl_Authoriser.Text = "N/A";
						}

						//Disabled checkbox (if the group is expired) - This indicates you cannot authorise as you have no active Activity/Sub-Activity associated with this activity.
						if (ag != null)
						{
							// An expired group disables the checkbox, but an already authorised
							// item still shows as ticked below.
							ck_Checkbox.IsEnabled = false;
						}


						//If it's authorised already
						if (aav.AuthorisedDate.HasValue)
						{
							// An item already authorised is locked as ticked, so it cannot be
							// unticked from this page.
							ck_Checkbox.IsChecked = true;
							ck_Checkbox.IsEnabled = false;
						}

						ck_Checkbox.OnCheckChanged += ManagerAuthToggled;

						// Rows that allow comments, with any value but 99, get comment-icon, label
						// and checkbox columns of 40, 70 and 40. Otherwise only the label and
						// checkbox columns are added. Without the resource icon, a commentable row
						// has five columns, with the icon at 2, the label at 3 and the checkbox at
						// 4.
						if (aav.AllowComments.HasValue && aav.AllowComments.Value != 99)
						{
							g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });

							g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) });

							g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });

							CachedImageExtended cachedImgCommentCount = new CachedImageExtended
							{
								ClassId = aav.AuthorisationAssignId.ToString(),
								HorizontalOptions = LayoutOptions.Center,
								Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.AuthComment.png"),
								WidthRequest = 30,
								HeightRequest = 30
							};

							// Placed three columns from the end, so it still lines up when the
							// 25-wide resource column is present.
							g_App.Children.Add(cachedImgCommentCount, g_App.ColumnDefinitions.Count - 3, 0);
							cachedImgCommentCount.GestureRecognizers.Add(new TapGestureRecognizer
							{
								Command = new Command((x) =>
								{
									// Toggles visibility of every view in the row's text stack
									// whose AutomationId is null. The title and "Authorised by"
									// labels carry AutomationId "ShowAll" and stay visible, while
									// comment labels, the editor and the Save button flip.
									foreach (View v in ((StackLayout)g_App.Children.FirstOrDefault(f => f is StackLayout)).Children)
									{
										if (v.AutomationId == null)
											v.IsVisible = !v.IsVisible;
									}
								})
							});


						}
						else
						{
							g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) });
							g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });

						}

						// The label and checkbox always take the last two columns, whichever
						// column set was added above.
						g_App.Children.Add(fl_Authoriser, g_App.ColumnDefinitions.Count - 2, 0);
						g_App.Children.Add(ck_Checkbox, g_App.ColumnDefinitions.Count - 1, 0);
					}

					int i_UnauthorisedCount = 0;
					// The badge count for a folder is its own unauthorised assignments plus those
					// in all nested subgroups, via CountUnauthorisedDescendants.
					AuthorisationGroups ag_Child = DataManager.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == aav.AuthorisationGroupId);
					if (s_Parent == "Root" || aav.AuthorisationId == 0)
					{
						if (ag_Child != null)
						{
							//Count the unauthorised amount for children
							i_UnauthorisedCount = l_AuthorisationsList.Count(c => c.AuthorisationGroupId == aav.AuthorisationGroupId && c.AuthorisedDate == null);

							//Check for more levels
							i_UnauthorisedCount += CountUnauthorisedDescendants(ag_Child, l_AuthorisationsList);

							if (!AuthoriseGroupText)
							{

								Grid g_HolderForNavText = new Grid();
								g_HolderForNavText.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(DataManager.Options.NotificationSize, GridUnitType.Absolute) });
								g_HolderForNavText.RowDefinitions.Add(new RowDefinition { Height = new GridLength(DataManager.Options.NotificationSize, GridUnitType.Absolute) });
								g_HolderForNavText.VerticalOptions = LayoutOptions.Center;
								g_HolderForNavText.HorizontalOptions = LayoutOptions.End;
								g_HolderForNavText.Margin = new Thickness(10, 0);

								Label lbl_Number = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = DataManager.Options.NotificationTextSize, TextColor = Color.White, Text = i_UnauthorisedCount.ToString() };

								CircleImage bv_Circle = new CircleImage { BackgroundColor = Color.Transparent, WidthRequest = DataManager.Options.NotificationSize, HeightRequest = DataManager.Options.NotificationSize, Aspect = Aspect.AspectFill, BorderColor = Color.FromHex("00A98F"), FillColor = Color.FromHex("00A98F"), BorderThickness = 0, HorizontalOptions = LayoutOptions.Center };
								g_HolderForNavText.Children.Add(bv_Circle);
								g_HolderForNavText.Children.Add(lbl_Number);

								// Spans from column 1 up to the current column count. At this
								// point a folder row has only its 10-wide and title columns, so
								// the badge sits at the right end of the title column.
								g_App.Children.Add(g_HolderForNavText, 1, g_App.ColumnDefinitions.Count, 0, 1);
							}

							// Adds the 30-wide column that holds the coloured strip and the arrow
							// image rotated 180 degrees, marking the row as one that drills
							// deeper.
							g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
							g_App.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Color = DataManager.Options.Primary }, 2, 0);
							g_App.Children.Add(new CachedImage { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.navigation_arrow_black.png"), Rotation = 180, DownsampleToViewSize = true }, 2, 0);
						}
					}

					StackLayoutExtended sl_Text = new StackLayoutExtended();
					sl_Text.Padding = new Thickness(0, 15);
					sl_Text.Orientation = StackOrientation.Vertical;
					if (s_Parent != "Root" && aav.AuthorisationId != 0 && aav.AuthorisedById.HasValue && !aav.AuthorisedDate.HasValue)
					{
						// Items with an authoriser recorded but no authorised date get less
						// vertical padding.
						sl_Text.Padding = new Thickness(0, 10);
					}

					// The "ShowAll" AutomationId keeps the title visible when the comment icon
					// toggles the other views.
					FontLabel fl_Title = new FontLabel { AutomationId = "ShowAll", FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.TailTruncation, FontAttributes = FontAttributes.None, FontFamily = DataManager.Options.TextFamilyBold, MaxLines = 2 };
					if (s_Parent == "Root" || aav.AuthorisationId == 0)
					{
						fl_Title.Text = aav.AuthorisationGroup.ConvertUnicode();
					}
					else
					{
						fl_Title.Text = aav.AuthorisationDescription.ConvertUnicode();
					}

					sl_Text.Children.Add(fl_Title);

					// AllowComments selects what is shown: 1 manager comments, 2 employee
					// comments, 3 both. Dates use dd/MM/yyyy, and any other value shows no comment
					// views.
					if (s_Parent != "Root" && aav.AuthorisationId != 0 && aav.AllowComments.HasValue)
					{
						string s_CommentsLabel = aav.Firstname + " " + aav.Surname + ": ";
						string s_ManagerComments = "";
						switch (aav.AllowComments.Value)
						{
							case 1:
								if (!String.IsNullOrWhiteSpace(aav.Comments))
								{
									s_ManagerComments = aav.Commentor + ": " + aav.Comments.ConvertUnicode();
								}
								if (aav.CommentDate != null) { s_ManagerComments += " - " + aav.CommentDate.Value.ToString("dd/MM/yyyy"); }
								break;
							case 2:
								if (!String.IsNullOrWhiteSpace(aav.EmployeeComments))
								{
									s_CommentsLabel += aav.EmployeeComments.ConvertUnicode();
								}
								break;
							case 3:
								if (!String.IsNullOrWhiteSpace(aav.EmployeeComments))
								{
									s_CommentsLabel += aav.EmployeeComments.ConvertUnicode();
								}
								// Case 3 joins Commentor and Comments without the ": " separator
								// used in case 1, and does not check Comments for whitespace
								// first.
								s_ManagerComments = aav.Commentor + aav.Comments.ConvertUnicode();
								if (aav.CommentDate != null) { s_ManagerComments += " - " + aav.CommentDate.Value.ToString("dd/MM/yyyy"); }
								break;
						}



						// Authorised items show comments read-only, as hidden labels revealed by
						// the comment icon.
						if (aav.AuthorisedDate.HasValue)
						{
							if (new int[] { 2, 3 }.Contains(aav.AllowComments.Value))
							{
								FontLabel lbl_EmployeeComment = new FontLabel { IsVisible = false, Text = "Comments: " + s_CommentsLabel.ConvertUnicode(), FontSize = 12, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.WordWrap, FontFamily = DataManager.Options.TextFamilyLight };
								sl_Text.Children.Add(lbl_EmployeeComment);
							}

							if (new int[] { 1, 3 }.Contains(aav.AllowComments.Value))
							{
								FontLabel fl_CommentsLabel = new FontLabel { IsVisible = false, Text = s_ManagerComments.ConvertUnicode(), FontSize = 12, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.WordWrap, FontFamily = DataManager.Options.TextFamilyLight };
								sl_Text.Children.Add(fl_CommentsLabel);

							}
						}
						else
						{
							//Label for employee comments
							if (new int[] { 2, 3 }.Contains(aav.AllowComments.Value) && aav.MultiUserId != ((MultiUser)DataManager.MultiUser).MultiUserId)
							{
								// Unauthorised items belonging to someone other than the signed-in
								// user get the employee comment as a hidden label and, for values
								// 1 or 3, an editable manager comment.
								FontLabel fl_CommentsLabel = new FontLabel { IsVisible = false, IsEnabled = false, ClassId = "Emp" + aav.AuthorisationAssignId.ToString(), Text = s_CommentsLabel.ConvertUnicode(), FontSize = 13, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, FontFamily = DataManager.Options.TextFamilyLight };
								sl_Text.Children.Add(fl_CommentsLabel);
							}

							//Text boxes for manager comments
							if (new int[] { 1, 3 }.Contains(aav.AllowComments.Value) && aav.MultiUserId != ((MultiUser)DataManager.MultiUser).MultiUserId)
							{
								// The editor shares its ClassId, the assignment id, with its Save
								// button, which is how ManagerCommentsChanged and the Save handler
								// find each other.
								EditorAutoHeight edt_Comments = new EditorAutoHeight { IsVisible = false, ClassId = aav.AuthorisationAssignId.ToString(), Text = aav.Comments.ConvertUnicode(), FontSize = 13, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex("F4F4f4") };

								sl_Text.Children.Add(edt_Comments);

								edt_Comments.TextChanged += ManagerCommentsChanged;

								// Starts disabled, and ManagerCommentsChanged enables it on the
								// first edit.
								Button btn_SaveComment = new Button { IsVisible = false, IsEnabled = false, Text = "Save", ClassId = aav.AuthorisationAssignId.ToString(), FontSize = DataManager.Options.PrimaryTextSize, HeightRequest = 40, FontFamily = DataManager.Options.TextFamily, BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, CornerRadius = 0, HorizontalOptions = LayoutOptions.FillAndExpand };

								sl_Text.Children.Add(btn_SaveComment);
								btn_SaveComment.Clicked += (sender, e) =>
								{
									Button btn = (Button)sender;
									StackLayoutExtended sl_Parent = (StackLayoutExtended)btn.Parent;
									// Single requires exactly one descendant assignment with this
									// id.
									AuthorisationsAssign_View aa_Text = DataManager.l_DescendantAssigns.Single(s => s.AuthorisationAssignId.ToString() == btn.ClassId);

									EditorAutoHeight ed = (EditorAutoHeight)sl_Parent.Children.FirstOrDefault(f => f is EditorAutoHeight && f.ClassId == btn.ClassId);

									btn.IsEnabled = false;
									// Sends the editor text to the server and writes it into the
									// cached assignment at once. The button stays disabled until
									// the text is edited again.
									DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAuthorisationAssignComment", new List<Param> { new Param("AuthorisationAssignId", aa_Text.AuthorisationAssignId), new Param("Comment", ed.Text) }, UpdateAuthorisationAssignComment);
									AuthorisationsAssign_View toUpdate = DataManager.l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Text.AuthorisationAssignId);

									if (toUpdate != null)
									{
										toUpdate.Comments = ed.Text;
									}
								};
							}

						}
					}

					if (aav.AuthorisedById.HasValue && s_Parent != "Root" && aav.AuthorisationId != 0)
					{
						// Shown for any checklist item with an authoriser id, and adds the date
						// only when one is set.
						FontLabel fl_AuthorisedBy = new FontLabel { AutomationId = "ShowAll", Text = "Authorised by " + aav.AuthoriserFirstname + " " + aav.AuthoriserSurname + (aav.AuthorisedDate.HasValue ? " - " + aav.AuthorisedDate.Value.ToString("dd/MM/yyyy") : ""), FontSize = 12, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.WordWrap, FontFamily = DataManager.Options.TextFamilyLight };
						sl_Text.Children.Add(fl_AuthorisedBy);
					}

					g_App.Children.Add(sl_Text, 1, 0);

					sl_Authorisations.Children.Add(g_App);


					g_App.GestureRecognizers.Add(
							new TapGestureRecognizer
							{
								Command = new Command((x) =>
								{
									g_App.Opacity = 0.5;
									g_App.FadeTo(1, 250);

									// Taps are ignored while the spinner is visible.
									if (!ai_Loading.IsVisible)
									{
										//Folders are drilled into, checklist items open their detail page
										if (s_Parent == "Root" || aav.AuthorisationId == 0)
										{
											// Folder rows drill in: the new folder id is set and
											// breadcrumbed, then GetHitLinks reloads and redraws.
											// A group missing from l_MultiAuthGroups leaves
											// s_ParentGroupId changed without a redraw.
											s_ParentGroupId = aav.AuthorisationGroupId.ToString();

											AuthorisationGroups ag_Nest = DataManager.l_MultiAuthGroups.FirstOrDefault(t => t.AuthorisationGroupId == aav.AuthorisationGroupId);

											if (ag_Nest != null)
											{
												l_Breadcrumbs.Add(ag_Nest);

												GetHitLinks(aav);
											}
										}
										else
										{
											// Checklist rows open the single-item page with the
											// row and the person's full assignment list.
											Navigation.PushAsync(new AuthV2Single(DataManager, aav, s_ParentPage, l_AuthorisationsList));
										}

									}
								})
							});
				}

				sl_Authorisations.FadeTo(1, 250);
				// The spinner is hidden after every redraw.
				ai_Loading.IsVisible = false;
				ai_Loading.IsRunning = false;
			});
		}

		/// <summary>
		/// Recursively sums unauthorised assignments in every group below ag_Parent. For example,
		/// child B holding 2 and B's child C holding 1 give 3. Each level is found by matching
		/// ParentGroupId.
		/// </summary>
		private int CountUnauthorisedDescendants(AuthorisationGroups ag_Parent, List<AuthorisationsAssign_View> l_AuthorisationsList)
		{
			int i_Count = 0;
			foreach (AuthorisationGroups ag_Nest in DataManager.l_MultiAuthGroups.Where(w => w.ParentGroupId == ag_Parent.AuthorisationGroupId).ToList())
			{
				i_Count += l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag_Nest.AuthorisationGroupId && c.AuthorisedDate == null);
				i_Count += CountUnauthorisedDescendants(ag_Nest, l_AuthorisationsList);
			}
			return i_Count;
		}

		/// <summary>
		/// Builds the breadcrumb bar: column 0 is a root arrow that returns to the staff list, an
		/// optional "more" column follows, and then one column per visible crumb. Crumbs that do
		/// not fit are hidden from the left and offered through an action sheet.
		/// </summary>
		Grid DrawBreadCrumbs(List<AuthorisationsAssign_View> l_AuthorisationsList, StackLayout sl_Authorisations)
		{
			int i_Margin = 10;
			int i_Arrow = 40;
			int i_BreadcrumbWidth = 150;

			//Breadcrumb wrapping for x number of items hidden.
			Grid g_BreadCrumbs = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand, Margin = i_Margin, ColumnSpacing = 2 };
			g_BreadCrumbs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
			g_BreadCrumbs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(i_Arrow, GridUnitType.Absolute) });

			Grid g_ArrowRoot = new Grid() { BackgroundColor = Color.White };
			g_ArrowRoot.Children.Add(new SvgCachedImage { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Source = DataManager.Options.SvgFooterProfileUrl, DownsampleToViewSize = true, HeightRequest = 20, WidthRequest = 20 });

			g_BreadCrumbs.Children.Add(g_ArrowRoot, 0, 0);

			g_ArrowRoot.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					// Returning home clears the trail and redraws the de-duplicated staff list
					// without another server call.
					sl_Authorisations.Children.Clear();
					l_Breadcrumbs.Clear();
					s_ParentGroupId = "Root";
					DrawStaffList(l_StaffDescendants);
				})
			});

			bool hiddenSet = false;

			// Next free column index, starting after the root arrow in column 0.
			int hiddenCount = 1;

			//Width of the device - i_Margin*2 - i_Arrow
			List<AuthorisationGroups> l_Collection = new List<AuthorisationGroups>();
			// Space for crumbs is the page width minus both margins and the arrow column, with
			// each crumb needing 150.
			int w = (int)(Application.Current.MainPage.Width - (i_Margin * 2) - i_Arrow);
			if (w >= (i_BreadcrumbWidth * l_Breadcrumbs.Count))
			{
				//Show all breadcrumbs
				l_Collection = l_Breadcrumbs;
			}
			else
			{
				//Calculated what details view allows
				hiddenSet = true;


				// Hides the oldest crumbs. For example, a width of 400 gives w = 340, which fits 2
				// crumbs. With 4 crumbs, 2 are hidden and only the last 2 are drawn after the
				// "more" column.
				int i_HiddenCount = l_Breadcrumbs.Count - (w / i_BreadcrumbWidth);
				g_BreadCrumbs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(i_Arrow, GridUnitType.Absolute) });

				l_Collection = l_Breadcrumbs.Skip(i_HiddenCount).ToList();

				Grid g_ThreeDot = new Grid() { BackgroundColor = Color.White };
				g_ThreeDot.Children.Add(new CachedImage
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreIcon.png"),
					DownsampleToViewSize = true,
					HeightRequest = 20,
					WidthRequest = 20
				});

				g_BreadCrumbs.Children.Add(g_ThreeDot, hiddenCount, 0);

				hiddenCount++;

				g_ThreeDot.GestureRecognizers.Add(
					new TapGestureRecognizer
					{
						Command = new Command(async () =>
						{
							//Present actionsheet with all of the hidden folders

							string action = await DisplayActionSheet("Select Folder", "Cancel", null, l_Breadcrumbs.Skip(0).Take(i_HiddenCount).Select(t => t.Description).Distinct().ToArray());
							switch (action)
							{
								case "":
								case "Cancel":
									break;
								default:

									// The choice is looked up among all groups by name. The
									// staff-name placeholder is not a group, so choosing it falls
									// to the else branch, which keeps only the first crumb and
									// returns to the root view.
									AuthorisationGroups group = DataManager.l_MultiAuthGroups.FirstOrDefault(t => t.Description == action);

									if (group != null)
									{
										// Keeps the crumbs before the chosen group and re-adds it,
										// so everything after it is dropped.
										l_Breadcrumbs = l_Breadcrumbs.TakeWhile(t => t.AuthorisationGroupId != group.AuthorisationGroupId).ToList();
										l_Breadcrumbs.Add(group);
										sl_Authorisations.Children.Clear();
										s_ParentGroupId = group.AuthorisationGroupId.ToString();
										GetHitLinks(null);
									}
									else
									{
										l_Breadcrumbs = l_Breadcrumbs.Take(1).ToList();
										sl_Authorisations.Children.Clear();
										s_ParentGroupId = "Root";
										GetHitLinks(null);
									}


									break;
							}



						})
					});

			}

			// Each visible crumb takes a fixed 150 when all fit, or a star share when some are
			// hidden.
			foreach (AuthorisationGroups ag in l_Collection)
			{





				g_BreadCrumbs.ColumnDefinitions.Add(new ColumnDefinition { Width = hiddenSet ? new GridLength(1, GridUnitType.Star) : new GridLength(i_BreadcrumbWidth, GridUnitType.Absolute) });
				// The last crumb, the current location, is shaded and gets no tap handler.
				Grid g_Breadcrumb = new Grid() { BackgroundColor = ag == l_Collection.Last() ? Color.FromHex("F4F4F4") : Color.White };
				g_Breadcrumb.Children.Add(new Label { Text = ag.Description, TextColor = Color.Black, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontFamily = DataManager.Options.TextFamilyBold, MaxLines = 1, LineBreakMode = LineBreakMode.TailTruncation, Margin = new Thickness(5, 0) });

				g_BreadCrumbs.Children.Add(g_Breadcrumb, hiddenCount, 0);

				hiddenCount++;

				if (ag != l_Collection.Last())
				{
					g_Breadcrumb.GestureRecognizers.Add(
					new TapGestureRecognizer
					{
						Command = new Command(() =>
						{
							AuthorisationGroups group = ag;
							if (group != null)
							{
								l_Breadcrumbs = l_Breadcrumbs.TakeWhile(t => t.AuthorisationGroupId != group.AuthorisationGroupId).ToList();
								l_Breadcrumbs.Add(group);
								sl_Authorisations.Children.Clear();
								// Id 0 is the staff-name placeholder, so tapping it returns to
								// that person's root view.
								s_ParentGroupId = group.AuthorisationGroupId != 0 ? group.AuthorisationGroupId.ToString() : "Root";
								GetHitLinks(null);
							}
						})
					});
				}
			}

			return g_BreadCrumbs;
		}

		/// <summary>
		/// Handles a checkbox change on a checklist row. It sends the authorise or cancel call and
		/// updates the cached assignment immediately, without waiting for the server.
		/// </summary>
		void ManagerAuthToggled(object sender, EventArgs e)
		{
			Bravatec.Xamarin.Forms.Controls.Checkbox sw = (Bravatec.Xamarin.Forms.Controls.Checkbox)sender;
			// Relies on the checkbox being a direct child of its row grid.
			Grid g_App = (Grid)sw.Parent;

			// ClassId holds the assignment id, and Single needs exactly one matching descendant
			// assignment.
			AuthorisationsAssign_View aa_Toggled = DataManager.l_DescendantAssigns.Single(s => s.AuthorisationAssignId.ToString() == sw.ClassId);

			if (aa_Toggled.AllowComments.HasValue && new int[] { 1, 3 }.Contains(aa_Toggled.AllowComments.Value))
			{
				// For rows that allow manager comments, captures the current editor text when an
				// editor is present, or null when it is not.
				s_Text = ((EditorAutoHeight)((StackLayoutExtended)g_App.Children.FirstOrDefault(f => f is StackLayoutExtended)).Children.FirstOrDefault(f => f is EditorAutoHeight && f.ClassId == sw.ClassId))?.Text;
			}

			if (sw.IsChecked)
			{
				// Both calls pass the assignment and the signed-in manager, and the result goes to
				// the same completion handler.
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ManagerAuthorisation", new List<Param> { new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId), new Param("ManagerMultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId) }, ManagerAuthorisationCompleted);
			}
			else
			{
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "CancelManagerAuthorisation", new List<Param> { new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId), new Param("ManagerMultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId) }, ManagerAuthorisationCompleted);
			}
			AuthorisationsAssign_View aa_Toggle = DataManager.l_DescendantAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);

			if (aa_Toggle != null)
			{
				if (sw.IsChecked)
				{
					// Stamps the cache with the local time and the current user, so the next
					// redraw shows the item as authorised by them.
					aa_Toggle.AuthorisedDate = DateTime.Now;
					aa_Toggle.AuthorisedById = ((MultiUser)DataManager.MultiUser).MultiUserId;
					aa_Toggle.AuthoriserFirstname = ((MultiUser)DataManager.MultiUser).Firstname;
					aa_Toggle.AuthoriserSurname = ((MultiUser)DataManager.MultiUser).Surname;
				}
				else
				{
					aa_Toggle.AuthorisedDate = null;
					aa_Toggle.AuthorisedById = null;
					aa_Toggle.AuthoriserFirstname = null;
					aa_Toggle.AuthoriserSurname = null;

				}
			}

		}

		/// <summary>
		/// Reads the reply only so a failed call reaches GenericFaultHandling. The returned value
		/// is not used.
		/// </summary>
		void ManagerAuthorisationCompleted(IAsyncResult result)
		{
			try
			{
				DataManager.DataAccess.GetObject<StringResult>(result);
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}


		/// <summary>
		/// Fires on every keystroke in a manager comment editor and enables the Save button with
		/// the same ClassId in the same stack.
		/// </summary>
		void ManagerCommentsChanged(object sender, TextChangedEventArgs e)
		{
			Editor ed_Sender = (Editor)sender;
			StackLayoutExtended sl_Parent = (StackLayoutExtended)ed_Sender.Parent;

			s_Text = ed_Sender.Text;
			((Button)sl_Parent.Children.FirstOrDefault(f => f is Button && f.ClassId == ed_Sender.ClassId)).IsEnabled = true;
		}

		/// <summary>
		/// Same pattern as ManagerAuthorisationCompleted: the reply is read so faults are reported,
		/// and the cache was already updated by the Save handler.
		/// </summary>
		void UpdateAuthorisationAssignComment(IAsyncResult result)
		{
			try
			{
				DataManager.DataAccess.GetObject<StringResult>(result);

			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		#endregion


	}
}
