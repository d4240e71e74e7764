/*
 * Builds one screen's list of authorisation groups or items for the signed-in user as a stack of
 * grid rows, and handles the check, NA, comment and evidence-upload actions on those rows. The
 * constructor moves final sign-off items to the end of their group, loads the evidence
 * requirements when no parent page is given, then calls DrawAuthsList, which adds each row's
 * controls to the caller's layout and wires their handlers. Checkbox ClassIds carry the assignment
 * id plus "FinalSignOffNotMet" or "ViewResourceNotMet" markers. SelfAuthToggled reads these
 * markers to block sign-off, and upload code removes them. An evidence upload runs as a chain of
 * server callbacks: InsertDocument, InsertDocumentCompleted, UploadNextChunk once per chunk, then
 * EndDocumentUploadCompleted, all sharing the upload fields at the end of the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// The rows are added to the sl_Authorisations layout passed in, not to this instance's own
	/// children.
	/// </summary>
	public class DrawUserAuthsList : StackLayout
	{
		/// <summary>
		/// Set by DrawAuthsList once a real authorisation row is drawn outside the root view;
		/// nothing in this class resets it, and it decides whether lbl_Authorise is shown.
		/// </summary>
		private bool b_HeaderShow;
		/// <summary>
		/// Same pattern for the NA column: becomes true when any drawn row has ShowNAOption, then
		/// reveals lbl_NA.
		/// </summary>
		private bool b_NAShow;
		private DataManager dm;

		public DrawUserAuthsList(DataManager data, List<AuthorisationsAssign_View> l_AuthorisationsList, string s_Parent, string s_ParentGroupId, StackLayout sl_Authorisations, Label lbl_NoAuthorisationsMsg, Label lbl_Name, Label lbl_NA, Label lbl_Authorise, AuthorisationsPage ParentPage, List<Generic_Dependency> l_depend)
		{
			dm = data;
			s_ParentPage = ParentPage;
			l_DependencyItems = l_depend.ToList();

			//Get multiple AV Ids
			foreach (AuthorisationsAssign_View aav in l_AuthorisationsList.ToList().Where(w => w.AllowComments == 99))
			{
				// Moves each final sign-off item (AllowComments 99) to just after the last item of
				// its group when the group has more than one item; the count includes the item
				// itself. Example: [A1, F, A2] all in group 5: removing F gives [A1, A2], the last
				// group-5 item A2 is at index 1, so F is inserted at 2, giving [A1, A2, F]. The
				// loop walks a ToList snapshot, so the list can be changed inside it.
				if (l_AuthorisationsList.Where(t => t.AuthorisationGroupId == aav.AuthorisationGroupId).Count() > 1)
				{
					l_AuthorisationsList.Remove(aav);
					l_AuthorisationsList.Insert((l_AuthorisationsList.IndexOf(l_AuthorisationsList.Where(t => t.AuthorisationGroupId == aav.AuthorisationGroupId).Last()) + 1), aav);
				}
			}

			// Snapshot of the reordered list; SelfAuthToggled updates dates and NA on entries
			// found here and scans it for final sign-off state.
			l_DrawnAuthorisationsList = l_AuthorisationsList.ToList();

			// DrawAuthsList reads l_ResourceNeedUpload and l_AuthEvidence from the parent page.
			// Without a page, a new one is created and both lists are fetched first. The second
			// procedure starts only in the first one's callback, and drawing is posted to the main
			// thread because it creates views.
			if (s_ParentPage == null)
			{
				s_ParentPage = new AuthorisationsPage(data, 0);

				dm.DataAccess.CallProcedure(dm.SessionId, "Get_Evidence_Required_Auths", new List<Param> { new Param("MultiId", dm.MultiUser.MultiId) }, res =>
				{
					s_ParentPage.l_ResourceNeedUpload = dm.DataAccess.GetList<Generic_Configuration>(res);
					dm.DataAccess.CallProcedure(dm.SessionId, "Get_HIT_Criteria_Links", new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res2 =>
					{
						s_ParentPage.l_AuthEvidence = dm.DataAccess.GetList<GenericLink>(res2);

						Device.BeginInvokeOnMainThread(() =>
						{
							DrawAuthsList(dm, l_AuthorisationsList, s_Parent, s_ParentGroupId, sl_Authorisations, lbl_NoAuthorisationsMsg, lbl_Name, lbl_NA, lbl_Authorise, s_ParentPage);
						});
					});
				});
			}
			else
			{
				// With a page supplied, its evidence lists are taken as already loaded and drawing
				// happens at once.
				DrawAuthsList(dm, l_AuthorisationsList, s_Parent, s_ParentGroupId, sl_Authorisations, lbl_NoAuthorisationsMsg, lbl_Name, lbl_NA, lbl_Authorise, s_ParentPage);
			}
		}

		/// <summary>
		/// Turns the assignments into rows. In "Root" mode it shows one row per top-level group.
		/// Otherwise it shows rows for the child groups of s_ParentGroupId followed by that group's
		/// own items, or every item when s_ParentGroupId is "Pathway". Group rows are either a
		/// top-level group's first assignment or synthetic views built with AuthorisationAssignId 0
		/// and no AuthorisationId set; later code treats a row as a group row when s_Parent is
		/// "Root" or AuthorisationId is 0.
		/// </summary>
		private void DrawAuthsList(DataManager data, List<AuthorisationsAssign_View> l_AuthorisationsList, string s_Parent, string s_ParentGroupId, StackLayout sl_Authorisations, Label lbl_NoAuthorisationsMsg, Label lbl_Name, Label lbl_NA, Label lbl_Authorise, AuthorisationsPage ParentPage)
		{
			// Rows to draw, built below from l_AuthorisationsList and then sorted for display.
			List<AuthorisationsAssign_View> l_Authorisations = new List<AuthorisationsAssign_View>();

			if (l_AuthorisationsList.Count > 0)
			{
				//Hide the No Authorisations here
				if (lbl_NoAuthorisationsMsg != null)
				{
					lbl_NoAuthorisationsMsg.IsVisible = false;
				}

				//Filter authgroups to ensure they are in BRAVATEC Group
				if (s_Parent == "Root")
				{
					foreach (AuthorisationsAssign_View av in l_AuthorisationsList)
					{
						// A group counts as top-level when exactly one entry has this id with
						// ParentGroupId 0. Its first assignment then stands in for the whole
						// group, and later ones are skipped by the check below.
						if (dm.l_MultiAuthGroups.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId && c.ParentGroupId == 0) == 1)
						{
							if (l_Authorisations.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId) == 0)
							{
								l_Authorisations.Add(av);
							}
						}
						else
						{
							// For a nested group, follow the ParentGroupId links up to the group
							// whose parent is 0 and add one synthetic row for that root. Single
							// throws if a parent id is missing from l_MultiAuthGroups or appears
							// more than once.
							AuthorisationGroups ag_Root = dm.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == av.AuthorisationGroupId);

							if (ag_Root != null)
							{
								while (ag_Root.ParentGroupId != 0)
								{
									ag_Root = dm.l_MultiAuthGroups.Single(s => s.AuthorisationGroupId == ag_Root.ParentGroupId);
								}

								if (l_Authorisations.Count(c => c.AuthorisationGroupId == ag_Root.AuthorisationGroupId) == 0)
								{
									l_Authorisations.Add(new AuthorisationsAssign_View() { AuthorisationAssignId = 0, AuthorisationGroupId = Convert.ToInt32(ag_Root.AuthorisationGroupId), AuthorisationGroup = ag_Root.Description, GroupDisplayOrder = ag_Root.DisplayOrder});
								}
							}
						}
					}
				}
				else
				{
					// A child group of the current group becomes a row only if it holds
					// assignments here or has subgroups of its own, so empty branches are not
					// drawn. ParentGroupId is compared as a string because s_ParentGroupId is one.
					foreach (AuthorisationGroups ag in dm.l_MultiAuthGroups.Where(w => w.ParentGroupId.ToString() == s_ParentGroupId))
					{
						if (l_Authorisations.Count(c => c.AuthorisationGroupId == ag.AuthorisationGroupId) == 0)
						{
							if (l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag.AuthorisationGroupId) > 0 || dm.l_MultiAuthGroups.Count(c => c.ParentGroupId == ag.AuthorisationGroupId) > 0)
							{
								l_Authorisations.Add(new AuthorisationsAssign_View() { AuthorisationAssignId = 0, AuthorisationGroupId = Convert.ToInt32(ag.AuthorisationGroupId), AuthorisationGroup = ag.Description, GroupDisplayOrder = ag.DisplayOrder});
							}
						}
					}

					// Items whose group is the current group are drawn as themselves, and in
					// "Pathway" mode every item is. An item one level down only makes sure its
					// child group has a row, which the loop above normally added already; deeper
					// items add nothing here.
					foreach (AuthorisationsAssign_View av in l_AuthorisationsList)
					{
						if (av.AuthorisationGroupId.ToString() == s_ParentGroupId || s_ParentGroupId == "Pathway")
						{
							l_Authorisations.Add(av);
						}
						else
						{
							//Find insert - this bit means the av doesn't get added until one higher
							if (dm.l_MultiAuthGroups.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId && c.ParentGroupId.ToString() == s_ParentGroupId) == 1)
							{
								// The display order comes from the group definition and the name
								// from the assignment.
								AuthorisationGroups ag = dm.l_MultiAuthGroups.Single(s => s.AuthorisationGroupId == av.AuthorisationGroupId && s.ParentGroupId.ToString() == s_ParentGroupId);

								if (l_Authorisations.Count(c => c.AuthorisationGroupId == av.AuthorisationGroupId) == 0)
								{
									l_Authorisations.Add(new AuthorisationsAssign_View() { AuthorisationAssignId = 0, AuthorisationGroupId = Convert.ToInt32(av.AuthorisationGroupId), AuthorisationGroup = av.AuthorisationGroup, GroupDisplayOrder = ag.DisplayOrder});
								}
							}
						}
					}
				}

				// Group names that already have a header in Pathway mode, so each name gets one
				// header; its count also gives the first header a smaller top margin.
				List<string> l_Pathways = new List<string>();

				// Rows that have a GroupDisplayOrder sort first, because false orders before true,
				// then by that order, then by AuthDisplayOrder. Example: group orders 2, null, 1
				// come out as 1, 2, null.
				foreach (AuthorisationsAssign_View aav in l_Authorisations.OrderBy(o => !o.GroupDisplayOrder.HasValue).ThenBy(t => t.GroupDisplayOrder).ThenBy(th => th.AuthDisplayOrder))
				{
					//Show NA and Comment
					if (s_ParentGroupId != "Root")
					{
						// Any real authorisation row means the Authorise column header is needed.
						if (aav.AuthorisationId != 0)
						{
							b_HeaderShow = true;
						}

						if (aav.ShowNAOption.HasValue)
						{
							b_NAShow = true;
						}
					}

					//This will return pathway but only one group instead of multi group
					#region Pathway Group

					//New Sections
					if (s_ParentGroupId == "Pathway" && !l_Pathways.Contains(aav.AuthorisationGroup))
					{
						l_Pathways.Add(aav.AuthorisationGroup);

						Grid g_Header = new Grid
						{
							BackgroundColor = data.Options.HighlightBackground,
							ColumnSpacing = 10,
							Padding = new Thickness(20, 5, 0, 5)
						};

						// The first pathway header sits 10 units below what precedes it and later
						// ones 20, which separates the sections.
						if (l_Pathways.Count == 1)
						{
							g_Header.Margin = new Thickness(0, 10, 0, 0);
						}
						else
						{
							g_Header.Margin = new Thickness(0, 20, 0, 0);
						}

						g_Header.Children.Add(new Label
						{
							Text = aav.AuthorisationGroup,
							FontSize = 14,
							TextColor = data.Options.DarkText,
							HorizontalOptions = LayoutOptions.Start,
							LineBreakMode = LineBreakMode.WordWrap,
							FontAttributes = FontAttributes.None
						});

						// The header is added to the caller's layout just before the first row
						// that carries its group name.
						sl_Authorisations.Children.Add(g_Header);
					}
					#endregion

					//Pathway Group Items
					Grid g_App = new Grid()
					{
						BackgroundColor = Color.White,
						ColumnSpacing = 10,
						Padding = 5,
					};

					// Each row grid has one star-sized row. Columns are appended left to right as
					// optional parts are added, so the column indices used below depend on which
					// parts exist. Column 0 is a 10-unit spacer and column 1 holds the
					// description.
					g_App.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star)});

					// ClassId "AG" plus the group id marks group rows; "A" plus the assignment id
					// marks item rows.
					if (s_Parent == "Root" || aav.AuthorisationId == 0)
					{
						g_App.ClassId = "AG" + aav.AuthorisationGroupId.ToString();
						g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Absolute)});
					}
					else
					{
						g_App.ClassId = "A" + aav.AuthorisationAssignId.ToString();

						g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Absolute)});
					}

					g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star)});

					//Evidence Required
					bool b_Image = false;

					// The evidence column appears when the authorisation has linked resources
					// configured or evidence that must be uploaded. The image then sits in column
					// 2, and b_Image shifts every later column by one.
					if (s_Parent != "Root")
					{
						if (dm.l_MultiAuthResourceConfig.Count(c => c.Parent_Id == aav.AuthorisationId)  > 0 || s_ParentPage.l_ResourceNeedUpload.Count(c => c.Parent_Id == aav.AuthorisationId) > 0)
						{
							g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Absolute)});

							Image img_Resource = new Image()
							{
								ClassId = aav.AuthorisationAssignId.ToString(),
								HorizontalOptions = LayoutOptions.Center,
								Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreIcon.png"),
								WidthRequest = 25
							};

							g_App.Children.Add(img_Resource, 2, 0);

							b_Image = true;

							img_Resource.GestureRecognizers.Add(new TapGestureRecognizer()
							{
								Command = new Command(x =>
								{
									// Remembers which checkbox the upload should update. Matching
									// on the ClassId with its markers stripped finds the
									// self-authorisation checkbox, not the NA one, whose id has an
									// "NA" prefix.
									sw_Picker = g_App.Children.FirstOrDefault(f => f is Checkbox && f.ClassId.Replace("FinalSignOffNotMet", "").Replace("ViewResourceNotMet", "") == img_Resource.ClassId) as Checkbox;

									// The menu entries depend on what exists for this item: Open
									// Resource for configured resources, Upload Evidence when
									// evidence is required, and Show Evidence when evidence links
									// already exist.
									List<string> l_Buttons = new List<string>();

									if (dm.l_MultiAuthResourceConfig.Count(c => c.Parent_Id == aav.AuthorisationId) > 0)
									{
										l_Buttons.Add("Open Resource");
									}

									if (s_ParentPage.l_ResourceNeedUpload.Count(c => c.Parent_Id == aav.AuthorisationId) > 0)
									{
										l_Buttons.Add("Upload Evidence");
									}

									// The upload callbacks read aav_Picked later to link the
									// document, so it must be set before an upload starts.
									aav_Picked = aav;

									if (s_ParentPage.l_AuthEvidence.Count(c => c.Object_Id == aav_Picked.AuthorisationAssignId) > 0)
									{
										l_Buttons.Add("Show Evidence");
									}

									if (l_Buttons.Count > 0)
									{
										Device.BeginInvokeOnMainThread(async () =>
										{
											// DisplayActionSheet returns the chosen label;
											// "Cancel" matches no case and ends the handler.
											string s_Action = await Application.Current.MainPage.DisplayActionSheet("Select Action", "Cancel", null,
												l_Buttons.ToArray());

											switch (s_Action)
											{
												case "Open Resource":
													await Navigation.PushAsync(new AuthorisationsResources(dm, aav));
													break;
												case "Upload Evidence":
													await Application.Current.MainPage.DisplayAlert("Notice", "You can only upload images from the app", "OK");

													string s_Action_AttachImage = await Application.Current.MainPage.DisplayActionSheet("Attach image", "Cancel", null, "Camera", "Gallery");

													if (s_Action_AttachImage == "Gallery")
													{
														// Initialize is awaited before the support flags or
														// the picker are used.
														await CrossMedia.Current.Initialize();

														if (!CrossMedia.Current.IsPickPhotoSupported)
														{
															await Application.Current.MainPage.DisplayAlert("Notice", "Cannot access device gallery!", "Close");
															return;
														}

														DrawUserAuthsList dual = this;

														// ConfigureAwait(true) resumes on the captured
														// context, so AttachImageSelection and its overlay
														// work continue there. AttachImageSelection returns
														// early when no file comes back.
														MediaFile mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
														{
															PhotoSize = PhotoSize.Medium,
															CompressionQuality = 50
														}).ConfigureAwait(true);

														dual.AttachImageSelection(mediaFile);
														dual = null;

													}
													else if (s_Action_AttachImage == "Camera")
													{
														await CrossMedia.Current.Initialize();

														if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
														{
															await Application.Current.MainPage.DisplayAlert("Notice", "Cannot access device camera", "Close");
															return;
														}

														// Checks the camera permission, shows a rationale
														// when the platform asks for one, then requests it.
														// The request returns a map keyed by permission,
														// hence the indexer.
														PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera).ConfigureAwait(true);

														if (status != PermissionStatus.Granted)
														{
															if (await CrossPermissions.Current
																.ShouldShowRequestPermissionRationaleAsync(Permission.Camera).ConfigureAwait(true))
															{
																await Application.Current.MainPage.DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
															}

															status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera).ConfigureAwait(true))[Permission.Camera];
														}

														// Still not granted after the request: stop without
														// opening the camera.
														if (status != PermissionStatus.Granted)
														{
															await Application.Current.MainPage.DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
															return;
														}

														DrawUserAuthsList duac = this;

														// Uses the rear camera at compression quality 50, in
														// a "messages" directory, and also saves the photo
														// to the device album.
														MediaFile mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
														{
															Directory = "messages",
															SaveToAlbum = true,
															DefaultCamera = CameraDevice.Rear,
															CompressionQuality = 50,
															AllowCropping = false
														}).ConfigureAwait(true);

														duac.AttachImageSelection(mediaFile);
														duac = null;
													}

													// Both picker branches have already handed the file
													// to AttachImageSelection, which starts the upload
													// chain.
													return;
												case "Show Evidence":
													// Shows only the evidence links whose Object_Id is
													// this assignment.
													await Navigation.PushAsync(new AuthorisationsResources(dm, aav, s_ParentPage.l_AuthEvidence.Where(w => w.Object_Id == aav.AuthorisationAssignId).ToList(), true));
													break;
											}
										});
									}
								})
							});
						}
					}

					//Authorised Ticket, Comments - Only when it's an authorisation
					if (s_Parent != "Root" && aav.AuthorisationId != 0)
					{
						// i_Comments becomes 1 when a comment column exists, which shifts the
						// checkbox columns right by one.
						int i_Comments = 0;

						// Final sign-off items (99) get no comment icon.
						if (aav.AllowComments.HasValue && aav.AllowComments.Value != 99)
						{
							i_Comments = 1;

							g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute)});

							CachedImageExtended img_Comments = new CachedImageExtended()
							{
								ClassId = aav.AuthorisationAssignId.ToString(),
								HorizontalOptions = LayoutOptions.Center,
								Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.AuthComment.png"),
								WidthRequest = 30,
								HeightRequest = 30
							};

							// The comment icon goes in column 3 after an evidence image, otherwise
							// in column 2.
							g_App.Children.Add(img_Comments, b_Image ? 3 : 2, 0);

							img_Comments.GestureRecognizers.Add(new TapGestureRecognizer()
							{
								Command = new Command(x =>
								{
									//Toggle the comments
									foreach (View v_Child in (g_App.Children.FirstOrDefault(f => f is StackLayout) as StackLayout).Children)
									{
										if (v_Child.AutomationId == null)
										{
											v_Child.IsVisible = !v_Child.IsVisible;
										}
									}
								})
							});
						}

						// Fixed columns of 40 and 60 units for the NA and self-authorisation
						// checkboxes, always the last two columns.
						g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute)});
						g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute)});

						//Self Auth Checkbox Column
						Checkbox sw = new Checkbox()
						{
							ClassId = aav.AuthorisationAssignId.ToString(),
							VerticalOptions = LayoutOptions.Center,
							WidthRequest = 35,
							IsChecked = false,
						};

						// The ClassId "NA" plus the assignment id lets NAToggled and
						// SelfAuthToggled find the partner checkbox.
						Checkbox sw_NA = new Checkbox()
						{
							ClassId = $"NA" + aav.AuthorisationAssignId.ToString(),
							VerticalOptions = LayoutOptions.Center,
							WidthRequest = 35,
							Margin = new Thickness(0, 0, 0, 0),
						};

						// Column trace: with an image and a comment icon the columns are 0 spacer,
						// 1 description, 2 image, 3 comments, 4 (40) and 5 (60), so sw lands at
						// 4+1=5 and sw_NA at 3+1=4. With neither, sw is at 3 and sw_NA at 2.
						// Without ShowNAOption the 40-unit column stays empty.
						if (aav.ShowNAOption.HasValue)
						{
							if (b_Image)
							{
								g_App.Children.Add(sw, 4 + i_Comments, 0);
								g_App.Children.Add(sw_NA, 3 + i_Comments, 0);
							}
							else
							{
								g_App.Children.Add(sw, 3 + i_Comments, 0);
								g_App.Children.Add(sw_NA, 2 + i_Comments, 0);
							}
						}
						else
						{
							if (b_Image)
							{
								g_App.Children.Add(sw, 4 + i_Comments, 0);
							}
							else
							{
								g_App.Children.Add(sw, 3 + i_Comments, 0);
							}
						}

						// The checked states are set before the change handlers are attached
						// below, so these assignments do not call the server.
						if (aav.SelfAuthDate != null || aav.AuthorisedDate != null)
						{
							sw.IsChecked = true;
						}

						if (aav.NA.HasValue && aav.NA.Value == 1)
						{
							sw_NA.IsChecked = true;
						}

						AuthorisationGroups ag_Expired = null;

						if (dm?.l_MultiAuthGroups != null)
						{
							// A group marked Expired locks both checkboxes and adds blocking
							// markers below.
							ag_Expired = dm.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == aav.AuthorisationGroupId && f.Expired == 1);
						}

						//Lock all toggles if it's authorised
						if (aav.AuthorisedDate != null || ag_Expired != null)
						{
							sw.IsEnabled = false;
							sw_NA.IsEnabled = false;
						}

						//Final sign off
						if (aav.AllowComments.HasValue && aav.AllowComments.Value == 99)
						{
							// For a final sign-off item, each other item in the group with neither
							// a self-authorisation nor an authorised date appends
							// "FinalSignOffNotMet" to the checkbox ClassId and disables NA. When
							// the group is expired, every pass appends it. SelfAuthToggled then
							// refuses the check.
							foreach (AuthorisationsAssign_View av in l_Authorisations.Where(w => w.AuthorisationGroupId == aav.AuthorisationGroupId).OrderBy(o => o.AuthDisplayOrder).ToList())
							{
								//Allow for manager sign off
								if (av != aav && av.SelfAuthDate == null && av.AuthorisedDate == null || ag_Expired != null)
								{
									sw.ClassId += "FinalSignOffNotMet";
									sw_NA.IsEnabled = false;
								}
							}
						}

						sw.OnCheckChanged += SelfAuthToggled;
						sw_NA.OnCheckChanged += NAToggled;

						//Linked resources need viewing and evidence uploading before sign off
						if (b_Image)
						{
							// Each configured resource not found in l_ResourceIdsViewed, compared
							// as strings against gc.Value, appends one "ViewResourceNotMet", so
							// the marker can occur several times.
							foreach (Generic_Configuration gc in dm.l_MultiAuthResourceConfig.Where(w => w.Parent_Id == aav.AuthorisationId))
							{
								if (dm.l_ResourceIdsViewed.Count(c => c.ResourceId.ToString() == gc.Value) == 0 || ag_Expired != null)
								{
									sw.ClassId += "ViewResourceNotMet";
								}
							}

							// One more marker is added when evidence is required but no link with
							// table id 76 to this assignment exists yet, or whenever the group is
							// expired. EndDocumentUploadCompleted removes one occurrence after the
							// first evidence upload.
							if (s_ParentPage.l_ResourceNeedUpload.Count > 0 && s_ParentPage.l_ResourceNeedUpload.Count(c => c.Parent_Id == aav.AuthorisationId) > 0 && s_ParentPage.l_AuthEvidence.Count(c => c.Object_Generic_Configuration_Table_Id == 76 && c.Object_Id == aav.AuthorisationAssignId) == 0 || ag_Expired != null)
							{
								sw.ClassId += "ViewResourceNotMet";
							}
						}
					}

					AuthorisationGroups ag = dm.l_MultiAuthGroups.FirstOrDefault(f => f.AuthorisationGroupId == aav.AuthorisationGroupId);

					//Visual message if everything is not completed
					bool b_Remaining = false;
					int i_Remaining = 0;

					// Only group rows get a "remaining" count.
					if (s_Parent == "Root" || aav.AuthorisationId == 0)
					{
						//Group not collapsed
						if (ag != null)
						{
							//If there is anything awaiting completion at group level
							if (l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag.AuthorisationGroupId && c.SelfAuthDate == null && c.NA == null) > 0)
							{
								//Count Remaining
								b_Remaining = true;
								// The label appears only if some item has neither SelfAuthDate nor
								// NA. The count also includes items whose NA is set to anything
								// other than 1. Example: three items, none self-authorised, with
								// NA null, 0 and 1 give 2 remaining.
								i_Remaining = l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag.AuthorisationGroupId && c.SelfAuthDate == null && (c.NA == null || (c.NA != null && c.NA.Value != 1)));
							}

							// Breadth-first walk over every descendant group that adds their
							// pending items. ag is reused as the loop cursor, so it no longer
							// holds the row's own group afterwards.
							List<AuthorisationGroups> l_PendingGroups = new List<AuthorisationGroups> { ag };
							while (l_PendingGroups.Count != 0)
							{
								ag = l_PendingGroups[0];
								l_PendingGroups.RemoveAt(0);
								List<AuthorisationGroups> l_NestedGroups = dm.l_MultiAuthGroups.Where(c => c.ParentGroupId == ag.AuthorisationGroupId).ToList();
								l_PendingGroups.AddRange(l_NestedGroups);

								//Find out if all nested groups are complete
								foreach (AuthorisationGroups ag_Nest in l_NestedGroups)
								{
									if (l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag_Nest.AuthorisationGroupId && c.SelfAuthDate == null && c.NA == null) > 0)
									{
										ag = ag_Nest;
										i_Remaining += l_AuthorisationsList.Count(c => c.AuthorisationGroupId == ag_Nest.AuthorisationGroupId && c.SelfAuthDate == null && (c.NA == null || (c.NA != null && c.NA.Value != 1)));
										b_Remaining = true;

									}
									else
									{
										ag = ag_Nest;
									}
								}
							}

							//Add Remaining
							if (b_Remaining)
							{
								// The label spans from column 1 up to the last column (the right
								// bound is exclusive in this overload), so it sits at the far end
								// of the row.
								g_App.Children.Add(new FontLabel()
								{
									HorizontalOptions = LayoutOptions.End,
									VerticalOptions = LayoutOptions.CenterAndExpand,
									Text = $"{i_Remaining} remaining",
									FontFamily = data.Options.TextFamilyLight,
									FontSize = 11
								}, 1, g_App.ColumnDefinitions.Count, 0, 1);
							}
						}
					}

					//Description and Comments
					StackLayout sl_Desc_Comm = new StackLayout
					{
						ClassId = aav.AuthorisationAssignId.ToString(),
						Padding = new Thickness(0, 15),
						Orientation = StackOrientation.Vertical,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					};

					// Rows that have an authoriser but no authorised date get less vertical
					// padding.
					if (s_Parent != "Root" && aav.AuthorisationId != 0 && aav.AuthorisedById.HasValue && aav.AuthorisedDate == null)
					{
						sl_Desc_Comm.Padding = new Thickness(0, 10);
					}

					Label lbl_Desc = new FontLabel()
					{
						AutomationId = "Show",
						FontSize = 14,
						TextColor = data.Options.DarkText,
						HorizontalOptions = LayoutOptions.Start,
						LineBreakMode = LineBreakMode.WordWrap,
						FontAttributes = FontAttributes.None,
						FontFamily = data.Options.TextFamilyBold
					};

					if (s_Parent == "Root" || aav.AuthorisationId == 0)
					{
						lbl_Desc.Text = aav.AuthorisationGroup.ConvertUnicode();
					}
					else
					{
						// The item description has the "(once selected please close this window)"
						// phrase removed before display.
						lbl_Desc.Text = aav.AuthorisationDescription.Replace("(once selected please close this window)", "").ConvertUnicode();
					}

					sl_Desc_Comm.Children.Add(lbl_Desc);

					//ALlow Comments
					if (s_Parent != "Root" && aav.AuthorisationId != 0 && aav.AllowComments.HasValue)
					{
						// s_EmplComm holds the employee text, and s_Comments builds a "name: text
						// - date" line for the manager side.
						string s_EmplComm = "";
						// The prefix is the authoriser's name when AuthorisedById is set,
						// otherwise "Manager".
						string s_Comments = $"{(aav.AuthorisedById.HasValue ? $"{aav.AuthoriserFirstname} {aav.AuthoriserSurname}" : "Manager")}: ";

						// By the controls added below, 1 gives manager comments, 2 employee
						// comments and 3 both.
						switch (aav.AllowComments.Value)
						{
							//Manager comments
							case 1:
								if (!String.IsNullOrWhiteSpace(aav.Comments))
								{
									s_Comments += aav.Comments.ConvertUnicode();
								}

								if (aav.CommentDate.HasValue)
								{
									// Dates are shown day first, e.g. 05/03/2021.
									s_Comments += $" - {aav.CommentDate.Value.ToString("dd/MM/yyyy")}";
								}
								break;
							//Employee comments
							case 2:
								//Which is employee which is manager?
								if (!String.IsNullOrWhiteSpace(aav.Comments))
								{
									s_EmplComm = aav.Comments.ConvertUnicode();
								}
								break;
							//Employee and Manager comments
							case 3:
								if (!String.IsNullOrWhiteSpace(aav.EmployeeComments))
								{
									s_EmplComm = aav.EmployeeComments.ConvertUnicode();
								}

								//Which is employee which is manager?
								s_Comments += $"{aav.Commentor}{aav.Comments.ConvertUnicode()}";

								if (aav.CommentDate.HasValue)
								{
									s_Comments += $" - {aav.CommentDate.Value.ToString("dd/MM/yyyy")}";
								}
								break;
							//Comments to sign Authorisations
							case 99:

								//Check that these are complete
								bool canCheck = true;
								foreach (AuthorisationsAssign_View av in l_Authorisations.Where(w => w.AuthorisationGroupId == aav.AuthorisationGroupId && w != aav))
								{
									if (av.AuthorisedById == null || av.AuthorisedById != null && av.AuthorisedById == 0)
									{
										canCheck = false;
									}
								}
								break;
							default:
								//Ignored
								break;
						}

						//Manager sign off date and comments
						if (aav.AuthorisedDate != null)
						{
							//Employee comments
							if (new List<int> {2, 3}.Contains(aav.AllowComments.Value))
							{
								// Once authorised, comments become read-only hidden labels that
								// the comment icon reveals.
								Label lbl_EmplComm = new Label
								{
									IsVisible = false,
									Text = $"Comments: {s_EmplComm.ConvertUnicode()}",
									FontSize = 12,
									TextColor = data.Options.DarkText,
									HorizontalOptions = LayoutOptions.Start,
									LineBreakMode = LineBreakMode.WordWrap,
									FontAttributes = FontAttributes.Italic
								};
								sl_Desc_Comm.Children.Add(lbl_EmplComm);
							}

							//Manager comments
							if (new List<int> {1, 3}.Contains(aav.AllowComments.Value))
							{
								//Manager comments and date
								Label lbl_Comm = new Label
								{
									IsVisible = false,
									Text = s_Comments,
									FontSize = 12,
									TextColor = data.Options.DarkText,
									HorizontalOptions = LayoutOptions.Start,
									LineBreakMode = LineBreakMode.WordWrap,
									FontAttributes = FontAttributes.Italic
								};
								sl_Desc_Comm.Children.Add(lbl_Comm);
							}
						}
						else
						{
							//Employee comments/ Administration editor
							if (new List<int> {2, 3}.Contains(aav.AllowComments.Value))
							{
								// The assignment's own user may edit the employee comments; anyone
								// else sees them as a label.
								if (aav.MultiUserId == dm.MultiUser.MultiUserId)
								{
									EditorAutoHeight ed_SelfComments = new EditorAutoHeight
									{
										IsVisible = false,
										ClassId = aav.AuthorisationAssignId.ToString(),
										Text = aav.EmployeeComments.ConvertUnicode(),
										FontSize = 12,
										TextColor = data.Options.DarkText,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										BackgroundColor = Color.FromHex("F4F4F4")
									};
									sl_Desc_Comm.Children.Add(ed_SelfComments);

									// Save stays disabled until the editor text changes.
									Button btn_SaveSelfComments = new Button
									{
										IsVisible = false,
										IsEnabled = false,
										Text = "Save",
										ClassId = aav.AuthorisationAssignId.ToString(),
										FontSize = data.Options.PrimaryTextSize,
										HeightRequest = 40,
										FontFamily = data.Options.TextFamily,
										BackgroundColor = data.Options.ButtonBackground,
										TextColor = data.Options.ButtonText,
										FontAttributes = FontAttributes.Bold,
										CornerRadius = 0,
										HorizontalOptions = LayoutOptions.FillAndExpand
									};
									sl_Desc_Comm.Children.Add(btn_SaveSelfComments);

									btn_SaveSelfComments.Clicked += delegate (object sender, EventArgs e)
									{
										// The assignment and editor are found through ClassId,
										// which holds the assignment id. Single throws unless
										// dm.l_UserAssigns has exactly one match.
										Button btn = (Button) sender;
										StackLayout sl = (StackLayout) btn.Parent;

										AuthorisationsAssign_View aa_Text = dm.l_UserAssigns.Single(s => s.AuthorisationAssignId.ToString() == btn.ClassId);

										EditorAutoHeight ed_Text = sl.Children.FirstOrDefault(f => f is EditorAutoHeight && f.ClassId == btn.ClassId) as EditorAutoHeight;

										// The button stays disabled until the next edit, so a
										// second click cannot resend unchanged text.
										btn.IsEnabled = false;

										dm.DataAccess.CallProcedure(dm.SessionId, "UpdateAuthorisationAssignEmployeeComments", new List<Param>
										{
										new Param("AuthorisationAssignId", aa_Text.AuthorisationAssignId),
										new Param("EmployeeComment", ed_Text.Text)
										}, UpdateAuthorisationAssignEmployeeCommentsCompleted);

										// Updates the cached assignment at once, without waiting
										// for the server result that
										// UpdateAuthorisationAssignEmployeeCommentsCompleted
										// handles.
										AuthorisationsAssign_View aa = dm.l_UserAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Text.AuthorisationAssignId);

										if (aa != null)
										{
											aa.EmployeeComments = ed_Text.Text;
										}
									};

									ed_SelfComments.TextChanged += (sender, e) =>
									{
										(sl_Desc_Comm.Children.FirstOrDefault(f => f is Button && f.ClassId == ed_SelfComments.ClassId) as Button).IsEnabled = true;
									};
								}
								else
								{
									Label lbl_EmplComm = new Label
									{
										IsVisible = false,
										Text = aav.EmployeeComments.ConvertUnicode(),
										FontSize = 12,
										TextColor = data.Options.DarkText,
										HorizontalOptions = LayoutOptions.Start,
										LineBreakMode = LineBreakMode.WordWrap,
										FontAttributes = FontAttributes.Italic
									};
									sl_Desc_Comm.Children.Add(lbl_EmplComm);
								}
							}

							//Manager comments
							if (new List<int> {1, 3}.Contains(aav.AllowComments.Value))
							{
								// The assignment's own user only reads the manager comments; other
								// users get an editor whose ClassId is "Man" plus the id.
								if (aav.MultiUserId == dm.MultiUser.MultiUserId)
								{
									Label lbl_Comm = new Label
									{
										IsVisible = false,
										Text = s_Comments,
										FontSize = 12,
										TextColor = data.Options.DarkText,
										HorizontalOptions = LayoutOptions.Start,
										LineBreakMode = LineBreakMode.WordWrap,
										FontAttributes = FontAttributes.Italic
									};
									sl_Desc_Comm.Children.Add(lbl_Comm);
								}
								else
								{
									Editor ed_Comments = new Editor
									{
										IsVisible = false,
										ClassId = "Man" + aav.AuthorisationAssignId.ToString(),
										Text = aav.Comments.ConvertUnicode(),
										FontSize = 12,
										TextColor = data.Options.DarkText,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										BackgroundColor = Color.FromHex("F4F4F4")
									};
									sl_Desc_Comm.Children.Add(ed_Comments);
								}
							}
						}
					}

					//Manager username and date
					if (aav.AuthorisedById.HasValue && s_Parent != "Root" && aav.AuthorisationId != 0)
					{
						// AuthorisedDate may be null here, which leaves the date empty after the
						// dash.
						Label lbl_AuthBy = new Label
						{
							AutomationId = "Show",
							Text = $"Authorised by {aav.AuthoriserFirstname} {aav.AuthoriserSurname} - {aav.AuthorisedDate?.ToString("dd/MM/yyyy")}",
							FontSize = 12,
							TextColor = data.Options.DarkText,
							HorizontalOptions = LayoutOptions.Start,
							LineBreakMode = LineBreakMode.WordWrap,
							FontAttributes = FontAttributes.Italic
						};
						sl_Desc_Comm.Children.Add(lbl_AuthBy);
					}

					// The description stack goes in column 1, and the finished row then joins the
					// caller's layout.
					g_App.Children.Add(sl_Desc_Comm, 1, 0);
					sl_Authorisations.Children.Add(g_App);

					sl_Desc_Comm.GestureRecognizers.Add(new TapGestureRecognizer
					{
						Command = new Command(x =>
						{
							// A brief fade serves as tap feedback.
							g_App.Opacity = 0.5;
							g_App.FadeTo(1, 250);
							// Values such as "Root" or "Pathway" fail to parse and leave i_Para at
							// 0.
							int.TryParse(s_ParentGroupId, out int i_Para);
							// Only group rows navigate, pushing a nested UserAuthorisations page
							// for that group. "s_Parent is object" is a null check.
							if(s_Parent == "Root" || (aav.AuthorisationId == 0 && s_Parent is object))
							{
								Navigation.PushAsync(new UserAuthorisations(dm, s_ParentPage, aav.AuthorisationGroupId.ToString(), aav.AuthorisationGroup, i_Para));
							}					
						})
					});
				}

				// The header flags reflect every row drawn so far. lbl_Name is narrowed to a span
				// of one column when the Authorise header shows.
				if (b_HeaderShow)
				{
					lbl_Authorise.Opacity = 1;

					//If only one column currently spanning
					if (lbl_Name != null)
					{
						Grid.SetColumnSpan(lbl_Name, 1);
					}
				}

				if (b_NAShow)
				{
					lbl_NA.Opacity = 1;
				}

				// Fades the filled layout to full opacity.
				sl_Authorisations.FadeTo(1, 250);
			}
			else
			{
				// Empty input only reveals the no-authorisations message.
				if (lbl_NoAuthorisationsMsg != null)
				{
					lbl_NoAuthorisationsMsg.IsVisible = true;
				}
			}
		}

		/// <summary>
		/// Takes the chosen photo, buffers all its bytes and starts the server-side upload chain; a
		/// null file ends here.
		/// </summary>
		private void AttachImageSelection(MediaFile mediaFile)
		{
			if (mediaFile == null)
			{
				return;
			}

			if (fileUploads == null)
			{
				fileUploads = new List<FileUpload>();
			}

			// The image is read fully into memory before the file is disposed. Its bytes fill two
			// lists: FileUpload.BytesToUpload, which InsertDocument uses to find pending uploads,
			// and l_BytesToUpload, which UploadNextChunk consumes.
			using (var md = new MemoryStream())
			{
				mediaFile.GetStream().CopyTo(md);

				FileUpload fileUpload = new FileUpload
				{
					FileExtention = mediaFile.Path.FileExtention("jpg"),
					BytesToUpload = md.ToArray().ToList(),//retrieve byte array
					CurrentChunk = 0,
					FileName = "MobileUpload"
				};

				l_BytesToUpload = md.ToArray().ToList();
				// Chunk numbering restarts for each upload. UploadNextChunk increments before
				// sending, so the first chunk is numbered 1.
				i_CurrentChunkNo = 0;

				fileUploads.Add(fileUpload);

				isUploading = false;

				mediaFile.Dispose();

				//Start the upload on this thread
				InsertDocument();

				// The overlay is shown on the main thread, and skipped if no overlay service
				// exists or it is already visible.
				Device.BeginInvokeOnMainThread(() =>
				{
					// running on MainThread
					if (OverlayController != null && !OverlayController.IsOverlayVisible())
					{
						OverlayController.ShowOverlay();
					}
				});
			}
		}

		/// <summary>
		/// When the NA option has been toggled
		/// </summary>
		private void NAToggled(object sender, EventArgs e)
		{
			// sender is the NA checkbox, since NAToggled is attached to sw_NA. The Single finds
			// the self-authorisation checkbox whose ClassId, without markers, equals the sender's
			// id after its two-letter "NA" prefix, and throws unless exactly one matches.
			Checkbox sw = (Checkbox) sender;
			Checkbox sw_NA = (Checkbox) (sw.Parent as Grid).Children.Single(s => s is Checkbox && s.ClassId.Replace("FinalSignOffNotMet", "").Replace("ViewResourceNotMet", "") == sw.ClassId.Substring(2));

			// Checking NA unchecks self-authorisation, so both boxes are never checked together.
			if (sw.IsChecked)
			{
				sw_NA.IsChecked = false;
			}

			AuthorisationsAssign_View aa_Toggled = dm.l_UserAssigns.Single(s => s.AuthorisationAssignId.ToString() == sw.ClassId.Substring(2));

			//Either mark as NA or unmark it
			if (sw.IsChecked)
			{
				// Both calls report to UnMarkAuthorisationCompleted.
				dm.DataAccess.CallProcedure(dm.SessionId, "MarkAuthorisationAsNA", new List<Param> {new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId)}, UnMarkAuthorisationCompleted);
			}
			else
			{
				dm.DataAccess.CallProcedure(dm.SessionId, "UnMarkAuthorisationAsNA", new List<Param> {new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId)}, UnMarkAuthorisationCompleted);
			}

			// In the cache, checking NA clears SelfAuthDate and sets NA to 1. Unchecking sets NA
			// to 0, not null, which the remaining count still includes.
			AuthorisationsAssign_View c = dm.l_UserAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);

			if (c != null)
			{
				if (sw.IsChecked)
				{
					c.SelfAuthDate = null;
				}

				if (sw.IsChecked)
				{
					c.NA = 1;
				}
				else
				{
					c.NA = 0;
				}
			}
		}

		/// <summary>
		/// Completion callback for marking and unmarking NA. The result is read only so that
		/// failures reach GenericFaultHandling; its value is ignored.
		/// </summary>
		private void UnMarkAuthorisationCompleted(IAsyncResult result)
		{
			try
			{
				dm.DataAccess.GetObject<StringResult>(result);
			}
			catch (Exception e)
			{
				dm.GenericFaultHandling(e);
			}
		}

		/// <summary>
		/// When the self authorisation has been toggled
		/// </summary>
		private void SelfAuthToggled(object sender, EventArgs e)
		{
			// The whole handler runs on the main thread because it shows alerts and changes
			// controls.
			Device.BeginInvokeOnMainThread(async () =>
			{
				Checkbox sw = (Checkbox) sender;
				Grid g_Row = (Grid) sw.Parent;

				if (sw.ClassId != null)
				{
					// A blocking marker is present: alert, then uncheck with the handler detached
					// so the reset does not re-enter, and reattach after 500 ms. Returning false
					// makes the timer run once.
					if (sw.ClassId.Contains("FinalSignOffNotMet") || sw.ClassId.Contains("ViewResourceNotMet"))
					{
						if (sw.ClassId.Contains("FinalSignOffNotMet"))
						{
							await Application.Current.MainPage.DisplayAlert("Final Sign Off", "Other authorisations need to be checked prior to final sign off", "OK");
						}
						else
						{
							await Application.Current.MainPage.DisplayAlert("View Resources", "Linked resources need to be viewed prior to sign off", "OK");
						}

						sw.OnCheckChanged -= SelfAuthToggled;
						sw.IsChecked = false;
						Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
						{
							sw.OnCheckChanged += SelfAuthToggled;
							return false;
						});

						return;
					}
				}

				// Disabled while the dependency check runs; it is re-enabled once the check passes
				// or the item is locked.
				sw.IsEnabled = false;

				//Remove "FinalSignOffNotMet" - Checks above have been done
				string s_ClassId = sw.ClassId.Replace("FinalSignOffNotMet", "").Replace("ViewResourceNotMet", "");

				//If dependencies then they need checking here
				if (l_DependencyItems.Count > 0)
				{
					// The dependency target is the pathway item for this assignment, or failing
					// that the one for its group.
					PathwayItem pi_Dep = dm.l_PathwayItems.FirstOrDefault(f => f.Action == "Authorisations" && f.Action_Data == s_ClassId);

					if (pi_Dep == null)
					{
						AuthorisationsAssign_View aa_DependGroup = dm.l_UserAssigns.FirstOrDefault(f => f.AuthorisationAssignId.ToString() == s_ClassId);
						pi_Dep = dm.l_PathwayItems.FirstOrDefault(f => f.Action == "AuthorisationGroups" && f.Action_Data == aa_DependGroup.AuthorisationGroupId.ToString());
					}

					// Keeps the dependencies whose Object_Id is that pathway item's Id. When no
					// pathway item was found, pi_Dep?.Id is null.
					List<Generic_Dependency> l_DependentOnItems = l_DependencyItems.Where(w => w.Object_Id == pi_Dep?.Id).ToList();

					//If dependent on pathway
					if (l_DependentOnItems.Count(d => d.Dependency_Generic_Configuration_Table_Id == 88) > 0)
					{
						// With a dependency of type 88, the item stays locked while the pathway
						// item named by the first dependency's Dependency_Value is incomplete.
						PathwayItem pi = dm.l_PathwayItems.FirstOrDefault(f => f.Id == l_DependentOnItems[0].Dependency_Value && f.ItemComplete == false);

						if (pi != null)
						{
							sw.OnCheckChanged -= SelfAuthToggled;
							sw.IsChecked = false;
							sw.IsEnabled = true;

							// The alert is not awaited; the timer reattaches the handler after 500
							// ms.
							Application.Current.MainPage.DisplayAlert("Locked", $"This section is dependent on you completing the {pi.Description} section", "OK");

							Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
							{
								sw.OnCheckChanged += SelfAuthToggled;
								return false;
							});

							return;
						}
					}
				}

				sw.IsEnabled = true;

				//Check if it's been marked as NA
				Checkbox sw_NA = (Checkbox) g_Row.Children.FirstOrDefault(f => f is Checkbox && f.ClassId == "NA" + s_ClassId);

				// Checking self-authorisation clears NA, so the two boxes never stay checked
				// together.
				if (sw_NA != null)
				{
					//So unselect it if it has been
					if (sw.IsChecked)
					{
						sw_NA.IsChecked = false;
					}
				}

				// Comments stay null unless the item takes employee comments (2 or 3) and the row
				// has an employee editor.
				string s_Comments = null;

				//Does the authorisation allow comments
				AuthorisationsAssign_View aa_Toggled = dm.l_UserAssigns.Single(s => s.AuthorisationAssignId.ToString() == s_ClassId);

				// Single throws unless exactly one cached assignment has this id.
				if (aa_Toggled.AllowComments.HasValue && new List<int> {2, 3}.Contains(aa_Toggled.AllowComments.Value))
				{
					s_Comments = ((g_Row.Children.FirstOrDefault(f => f is StackLayout && f.ClassId == s_ClassId) as StackLayout).Children.FirstOrDefault(f => f is EditorAutoHeight && f.ClassId == s_ClassId) as EditorAutoHeight)?.Text;
				}

				//Either selfauthorise or uncheck it
				if (sw.IsChecked)
				{
					// The same completion handler serves both calls.
					dm.DataAccess.CallProcedure(dm.SessionId, "SelfAuthorisation", new List<Param> {new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId), new Param("Comments", s_Comments)}, SelfAuthorisationCompleted);
				}
				else
				{
					dm.DataAccess.CallProcedure(dm.SessionId, "CancelSelfAuthorisation", new List<Param> {new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId), new Param("Comments", s_Comments)}, SelfAuthorisationCompleted);
				}

				// Updates the drawn snapshot, not dm.l_UserAssigns; checking also clears NA there.
				AuthorisationsAssign_View c = l_DrawnAuthorisationsList.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);

				if (c != null)
				{
					if (sw.IsChecked)
					{
						c.SelfAuthDate = DateTime.Now;
					}
					else
					{
						c.SelfAuthDate = null;
					}

					c.EmployeeComments = s_Comments;

					if (sw.IsChecked)
					{
						c.NA = null;
					}
				}

				//If final sign off
				AuthorisationsAssign_View aa_FinalSignOff = l_DrawnAuthorisationsList.FirstOrDefault(f => f.AuthorisationGroupId == aa_Toggled.AuthorisationGroupId && f.AllowComments == 99);

				// When the group has a final sign-off item, checks whether every other non-99 item
				// now has a SelfAuthDate. Any item that lacks one stops the handler here and
				// leaves the final box as it is.
				if (aa_FinalSignOff != null)
				{
					//Last one?
					foreach (AuthorisationsAssign_View av in l_DrawnAuthorisationsList.Where(w => w.AuthorisationGroupId == aa_FinalSignOff.AuthorisationGroupId))
					{
						if (s_ClassId != av.AuthorisationAssignId.ToString() && av.SelfAuthDate == null &&
						    (av.AllowComments == null || av.AllowComments != 99))
						{
							return;
						}
					}

					//Is Final Sign Off checkbox
					Grid g_FinalSignOff =
						((((sw.Parent as Grid).Parent as StackLayout)?.Children.LastOrDefault(l => l is Grid)) as Grid);

					// The final sign-off row is taken to be the last Grid in the layout that holds
					// this row.
					if (g_FinalSignOff != null)
					{
						// Matched by a ClassId that contains the id, so markers do not stop the
						// match.
						Checkbox sw_FinalSignOffSw = g_FinalSignOff.Children.FirstOrDefault(f => f is Checkbox && f.ClassId.Contains(aa_FinalSignOff.AuthorisationAssignId.ToString())) as Checkbox;

						if (sw_FinalSignOffSw != null)
						{
							//Add FinalSignOffNotMet
							if (sw.IsChecked)
							{
								// Checked: Replace removes every "FinalSignOffNotMet" from the
								// final box. Unchecked: the marker is added again and the final
								// box is unchecked.
								sw_FinalSignOffSw.ClassId = sw_FinalSignOffSw.ClassId.Replace("FinalSignOffNotMet", "");
							}
							else
							{
								sw_FinalSignOffSw.ClassId += "FinalSignOffNotMet";
								sw_FinalSignOffSw.IsChecked = false;
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Completion callback for self-authorisation calls; it reads the result only so failures
		/// reach GenericFaultHandling.
		/// </summary>
		private void SelfAuthorisationCompleted(IAsyncResult result)
		{
			try
			{
				dm.DataAccess.GetObject<StringResult>(result);
			}
			catch (Exception e)
			{
				dm.GenericFaultHandling(e);
			}
		}

		/// <summary>
		/// Completion callback for the comment save, handled the same way.
		/// </summary>
		private void UpdateAuthorisationAssignEmployeeCommentsCompleted(IAsyncResult result)
		{
			try
			{
				dm.DataAccess.GetObject<StringResult>(result);
			}
			catch (Exception e)
			{
				dm.GenericFaultHandling(e);
			}
		}

		/// <summary>
		/// Insert the document. You need to upload byte array within 46080 chunks
		/// </summary>
		private void InsertDocument()
		{
			//get next file upload in line
			_currentFileUpload = fileUploads.FirstOrDefault(d => d.BytesToUpload != null && d.BytesToUpload.Count > 0);

			//If null exit
			if (_currentFileUpload == null)
			{
				// No upload has bytes left. Finished uploads have BytesToUpload cleared, so they
				// are skipped here.
				return;
			}

			//Mark as uploading
			isUploading = true;

			// Creates the document record; the new id comes back in InsertDocumentCompleted.
			dm.DataAccess.CallProcedure(dm.SessionId, "InsertDocument", new List<Param>
            {
              new Param("MultiUserId", dm.MultiUser.MultiUserId),
              new Param("DocumentType", "EvidenceUpload"),
              new Param("FileName",  _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention), //get the file name
              new Param("CreateId",  dm.MultiUser.MultiUserId), //get the logged in user id
              new Param("ItemId", 0), // auto
              new Param("Active", 1) // 1 is active - other will see this file
            }, 
			InsertDocumentCompleted);
		}

		/// <summary>
		/// Stores the new document id and links the document to aav_Picked's assignment. Chunks are
		/// sent only after the link call returns ids. An empty id list ends the chain here.
		/// </summary>
		private void InsertDocumentCompleted(IAsyncResult result)
		{
			try
			{
				documentId = dm.DataAccess.GetList<NewIdObj>(result); //we need the document id
				if (documentId == null || documentId.Count == 0)
				{
					return;
				}

				// UploadId becomes the Id for every chunk and for the end call.
				_currentFileUpload.UploadId = documentId[0].NewId; //preset upload id for the future call

				dm.DataAccess.CallProcedure(dm.SessionId, "Create_Generic_Link", new List<Param>
				{
					new Param("Object_Id", aav_Picked.AuthorisationAssignId),
					new Param("Object_Generic_Configuration_Table_Id", 76),
					new Param("Generic_Configuration_Key_Id", 454),
					new Param("Link_Id", _currentFileUpload.UploadId),
					new Param("Link_Generic_Configuration_Table_Id", 74),
					new Param("Amend_Id", dm.MultiUser.MultiUserId),
					new Param("Id", null)
				}, ar =>
				{
					List<IdObj> l = dm.DataAccess.GetList<IdObj>(ar);

					if (l != null && l.Count > 0)
					{
						UploadNextChunk();
					}
					else
					{
						// A failed link shows an alert and sends no chunks.
						s_ParentPage.DisplayAlert("Oops", "Something went wrong. Please try again", "OK");
					}
				});
			}
			catch (Exception ex)
			{
				dm.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// Upload next chunk, 46080 bytes chunk = multiple of 256, might need to be changed according to your server setup
		/// </summary>
		private void UploadNextChunk()
		{
			//There are more chunks
			if (l_BytesToUpload.Count > 0)
			{
				//Get the chunk 
				byte[] bytesToUpload = l_BytesToUpload.Take(i_UploadChunkSize).ToArray();

				//remove the ones we already got
				l_BytesToUpload.RemoveRange(0, bytesToUpload.Length);

				//count the chunks we got
				i_CurrentChunkNo = i_CurrentChunkNo + 1;

				// Worked example: 100000 bytes go as chunk 1 and chunk 2 of 46080 bytes and chunk
				// 3 of 7840 bytes, each Base64-encoded. The fourth call finds the list empty and
				// ends the upload. Each next chunk is sent from UploadFilePartCompleted, one at a
				// time.
				dm.DataAccess.GetData("UploadFilePart", new List<Param>
					{
						new Param("Session", dm.SessionId),
						new Param("Id", _currentFileUpload.UploadId),
						new Param("Extension", _currentFileUpload.FileExtention),
						new Param("Container", "documents"),
						new Param("ChunkNo", i_CurrentChunkNo),
						new Param("BytesBase64String", Convert.ToBase64String(bytesToUpload))
					},
					UploadFilePartCompleted);
			}
			else
			{
				//End the upload
				_currentFileUpload.BytesToUpload.Clear();
				// Clearing BytesToUpload makes InsertDocument skip this FileUpload on later calls.
				dm.DataAccess.GetData("EndDocumentUpload", new List<Param> {new Param("Session", dm.SessionId), new Param("Id", _currentFileUpload.UploadId), new Param("FileExtension", _currentFileUpload.FileExtention)}, EndDocumentUploadCompleted);
			}
		}

		/// <summary>
		/// On a non-blank result, records the new evidence link in the parent page so the Show
		/// Evidence menu and later draws see it. The success alert, the overlay hide and the
		/// checkbox updates then run on the main thread whatever the value was.
		/// </summary>
		private void EndDocumentUploadCompleted(IAsyncResult result)
		{
			try
			{
				bool b_FirstEvidence = false;

				// b_FirstEvidence is computed before the link is added, so it is true only for the
				// first evidence on this assignment.
				if (!String.IsNullOrWhiteSpace(dm.DataAccess.GetObject<StringResult>(result).Value))
				{
					//All Done
					b_FirstEvidence = s_ParentPage.l_AuthEvidence.Count(c => c.Object_Generic_Configuration_Table_Id == 76 && c.Object_Id == aav_Picked.AuthorisationAssignId) == 0;

					s_ParentPage.l_AuthEvidence.Add(new GenericLink
					{
						Object_Id = aav_Picked.AuthorisationAssignId,
						Object_Generic_Configuration_Table_Id = 76,
						Generic_Configuration_Key_Id = 454,
						Link_Generic_Configuration_Table_Id = 74,
						Link_Id = Convert.ToInt32(documentId[0].NewId.ToString()),
						Create_Id = dm.MultiUser.MultiUserId,
						Create_Date = DateTime.Now,
						Link_Additional = "EvidenceUpload",
						Link_Description = _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention
					});
				}

				Device.BeginInvokeOnMainThread(async () =>
				{
					await Application.Current.MainPage.DisplayAlert("Success", "Evidence has been uploaded", "OK");

					OverlayController.HideOverlay();

					// Re-enables the checkbox remembered when the evidence menu was opened.
					if (sw_Picker != null && sw_Picker.IsEnabled == false)
					{
						sw_Picker.IsEnabled = true;
					}

					// Removes a single "ViewResourceNotMet". Markers added for unviewed resources
					// remain and still block sign-off.
					if (b_FirstEvidence && sw_Picker != null && sw_Picker.ClassId.Contains("ViewResourceNotMet"))
					{
						sw_Picker.ClassId = sw_Picker.ClassId.Remove(sw_Picker.ClassId.LastIndexOf("ViewResourceNotMet"), "ViewResourceNotMet".Length);
					}
				});
			}
			catch (Exception ex)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					OverlayController.HideOverlay();
					s_ParentPage.DisplayAlert("Error", ex.Message, "OK");
				});
			}
		}

		/// <summary>
		/// "Success" sends the next chunk. Any other text, a blank value or an exception hides the
		/// overlay, pops the current page and shows the reason.
		/// </summary>
		private void UploadFilePartCompleted(IAsyncResult result)
		{
			try
			{
				StringResult sr = dm.DataAccess.GetObject<StringResult>(result);
				if (!String.IsNullOrWhiteSpace(sr.Value))
				{
					if (sr.Value == "Success")
					{
						//upload next chunk
						UploadNextChunk();
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							OverlayController.HideOverlay();
							Navigation.PopAsync();                                                                    
							s_ParentPage.DisplayAlert("Upload Failed", sr.Value, "OK");
						});
					}
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						OverlayController.HideOverlay();
						Navigation.PopAsync();
						s_ParentPage.DisplayAlert("Upload Failed", "Unknown Error", "OK");
					});
				}
			}
			catch (Exception ex)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					OverlayController.HideOverlay();
					Navigation.PopAsync();
					s_ParentPage.DisplayAlert("Upload Failed", ex.ToString(), "OK");
				});
			}
		}

		/// <summary>
		/// Checkbox of the row whose evidence menu was last opened.
		/// </summary>
		Checkbox sw_Picker;
		/// <summary>
		/// Picked images waiting to upload; the list is created on the first attach.
		/// </summary>
		List<FileUpload> fileUploads;
		bool isUploading;
		/// <summary>
		/// The upload being sent; its UploadId is set once the document record exists.
		/// </summary>
		FileUpload _currentFileUpload;

		#region Attachments

		public ILoadingOverlayControl OverlayController
		{
			// Resolved once through DependencyService and cached. Get returns null when no
			// implementation is registered, and resolution is then retried on each access.
			get { return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>()); }
		}

		private ILoadingOverlayControl _overlayController;
		AuthorisationsAssign_View aav_Picked;
		/// <summary>
		/// Bytes still to send for the current upload; UploadNextChunk removes them from the front.
		/// </summary>
		List<byte> l_BytesToUpload = new List<byte>();
		/// <summary>
		/// Bytes per chunk; 46080 is 180 × 256.
		/// </summary>
		private int i_UploadChunkSize = 46080;
		/// <summary>
		/// Parent page whose l_ResourceNeedUpload and l_AuthEvidence lists are read while drawing
		/// and updated after uploads.
		/// </summary>
		AuthorisationsPage s_ParentPage;
		/// <summary>
		/// Number of the chunk last sent, starting at 1 for each upload.
		/// </summary>
		int i_CurrentChunkNo;
		int i_TotalBytesToUpload;
		/// <summary>
		/// Filled from the constructor's dependency list and read by SelfAuthToggled.
		/// </summary>
		List<Generic_Dependency> l_DependencyItems = new List<Generic_Dependency>();
		/// <summary>
		/// New document id list; its first NewId is reused when recording the evidence link.
		/// </summary>
		List<Bravatec.Xamarin.Forms.NewIdObj> documentId;

		/// <summary>
		/// The list that holds the drawn authorisations
		/// </summary>
		List<AuthorisationsAssign_View> l_DrawnAuthorisationsList = new List<AuthorisationsAssign_View>();
		#endregion
	}
}
