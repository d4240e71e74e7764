/*
 * Shows a playlist's videos as a searchable, paged, two-column grid of tiles, and lets the user
 * play or download a tapped video. The constructor builds the layout and calls DrawVideosList.
 * DrawVideosList filters the full item list by the search text and passes the result to
 * AddHowToVids, which pages it and creates the tiles. A tile tap stores the item in r_ClickedItem
 * and asks the data layer for a storage URL. The URL callback either plays the video or, for
 * downloads, goes through CheckFileExistsAndPromt and DownloadRequested to the download progress
 * handlers. The activity indicator works as a busy flag shared by all these steps, and the
 * finishing paths reset it and hide the overlay.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;


namespace Bravatec.Xamarin.Shell
{
	public class VideosPlaylistItems : MenuContainerPage
	{
		/// <summary>
		/// Cached overlay service, filled on the first read of OverlayController.
		/// </summary>
		ILoadingOverlayControl _overlayController;
		private DataManager DataManager;
		ScrollView sv_Videos;
		Grid g_Vids;
		/// <summary>
		/// Zero-based page shown by AddHowToVids; DrawVideosList resets it to 0 on every search
		/// change.
		/// </summary>
		int i_CurrentPageIndex;
		Entry e_SearchVids;
		StackLayout sl_Videos;
		/// <summary>
		/// Full, unfiltered playlist passed to the constructor; each search filters from this list,
		/// so clearing the search brings back every item.
		/// </summary>
		List<GetPlaylistItemsResult> l_Items;
		/// <summary>
		/// Item of the last accepted tap; the storage URL callbacks, filePath and download naming
		/// all read it, and taps are ignored while the activity indicator runs, which keeps this
		/// value stable during one request.
		/// </summary>
		GetPlaylistItemsResult r_ClickedItem;

		public ILoadingOverlayControl OverlayController
		{
			get
			{
				// Resolves the service once and stores it; DependencyService.Get returns null when
				// no implementation is registered, and in that case the lookup repeats on the next
				// read.
				return this._overlayController ??
					(this._overlayController = DependencyService.Get<ILoadingOverlayControl>());
			}
		}

		ActivityIndicator ai_Loading;
		private DownloadManager downloadManager;

		IDevice _iDevice;

		public IDevice IDevice
		{
			get
			{
				// Resolved lazily on first access and reused afterwards; fileDownloadFolder
				// depends on it for the gallery path.
				if(_iDevice == null)
					_iDevice = DependencyService.Get<IDevice>();
				
				return _iDevice;
			}
		}

		/// <summary>
		/// Filtered and ordered subset of l_Items that paging works on; it stays empty until the
		/// constructor's first DrawVideosList call.
		/// </summary>
		List<GetPlaylistItemsResult> l_CurrentHowToVids = new List<GetPlaylistItemsResult>();
		/// <summary>
		/// Recomputed on every read: it blocks on the asynchronous folder lookup through Result, so
		/// each use of filePath or of the existence check performs a fresh lookup.
		/// </summary>
		private IFolder fileDownloadFolder => FileSystem.Current.GetFolderFromPathAsync(IDevice.GetLocalGalleryPath()).Result;
		
		/// <summary>
		/// Target path for a download, built from the clicked item's file name with spaces removed,
		/// so "Team Intro" becomes "TeamIntro" inside the gallery folder; r_ClickedItem must be set
		/// before this is read.
		/// </summary>
		private string filePath => System.IO.Path.Combine(fileDownloadFolder.Path, r_ClickedItem.ResourceFileName.Replace(" ", String.Empty));
		/// <summary>
		/// Copies appearance options from DataManager and keeps Items as the unfiltered source. It
		/// then builds a search entry above the two-column tile grid inside a scroll view and
		/// renders the first page.
		/// </summary>
		public VideosPlaylistItems(DataManager dataManager, string PlaylistTitle, List<GetPlaylistItemsResult> Items) : base(false)
		{
			DataManager = dataManager;
			if (DataManager.Options.BackgroundImage != null)
			{
				BackgroundImage = DataManager.Options.BackgroundImage;
			}
			BackgroundColor = DataManager.Options.PageBackground;
			Title = PlaylistTitle;
			l_Items = Items;

			// The outer grid holds the scroll view and the activity indicator in the same cell, so
			// the centred spinner draws on top of the list.
			var g1 = new Grid
			{
				RowSpacing = 10,
				ColumnSpacing = 1

			};
			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
			
			sv_Videos = new ScrollView
			{
				BackgroundColor = DataManager.Options.Transparent,
				Padding = 10,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			g_Vids = new Grid
			{
				ColumnSpacing = 4,
				RowSpacing = 4
			};
			g_Vids.ColumnDefinitions.Add(new ColumnDefinition());
			g_Vids.ColumnDefinitions.Add(new ColumnDefinition());

			sl_Videos = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 10
			};

			e_SearchVids = new Entry
			{
				Placeholder = HelperMethods.GetTranslationText("Search",DataManager),
				BackgroundColor = DataManager.Options.SearchBar,
				TextColor = DataManager.Options.DarkText,
				VerticalOptions = LayoutOptions.Start,
				Keyboard = Keyboard.Create(KeyboardFlags.None)

			};
			// Every text change logs activity code 37 with the current text and rebuilds the list
			// from the first page.
			e_SearchVids.TextChanged += (sender, e) => 
				{
					DataManager.RecordActivity(37, "Videos - Playlist Page - " + e_SearchVids.Text);
					DrawVideosList();
				};

			sl_Videos.Children.Add(e_SearchVids);
			sl_Videos.Children.Add(g_Vids);
			sv_Videos.Content = sl_Videos;

			g1.Children.Add(sv_Videos);

			ai_Loading = new ActivityIndicator
			{
				Color = DataManager.Options.ActivityIndicatorColor,
				IsVisible = false,
				IsRunning = false,
				WidthRequest = 30,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			g1.Children.Add(ai_Loading);

			Content = g1;
			// Runs last because DrawVideosList reads e_SearchVids.Text and fills g_Vids, and both
			// are created above.
			DrawVideosList();
		}

		private void DrawVideosList()
		{
			i_CurrentPageIndex = 0;
			// A blank or whitespace search becomes an empty string, and since every string
			// contains the empty string, all items pass the filter.
			string s_SearchText = !string.IsNullOrWhiteSpace(e_SearchVids.Text) ? e_SearchVids.Text : "";
			// Case-insensitive substring match on Title through ToLower, then ordered by
			// DisplayOrder.
			l_CurrentHowToVids = 
				l_Items
					.Where(w => w.Title.ToLower().Contains(s_SearchText.ToLower()))
					.OrderBy(o => o.DisplayOrder).ToList();
			AddHowToVids();
		}

		void AddHowToVids()
		{
			int i = 0;
			g_Vids.Children.Clear();
			g_Vids.RowDefinitions.Clear();
			// Page size is 30 tiles, or 20 on Android. For example, with 45 matches on Android,
			// page 0 shows items 0–19, page 1 shows items 20–39 and page 2 shows items 40–44.
			int i_MaxVideos = 30;

			if (Device.OS == TargetPlatform.Android)
			{
				i_MaxVideos = 20;
			}

			// An empty result shows a single 200-unit row with a "No videos" label spanning both
			// columns, and returns before any paging buttons are added.
			if (l_CurrentHowToVids.Count == 0)
			{
				g_Vids.RowDefinitions.Add(new RowDefinition
				{
					Height = new GridLength(200, GridUnitType.Absolute)
				});

				var lbl = new Label
				{
					Text = "No videos",
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					TextColor = DataManager.Options.DarkText,
					FontSize = 14
				};
				Grid.SetColumnSpan(lbl, 2);
				g_Vids.Children.Add(lbl);
				return;
			}

			foreach (var item in l_CurrentHowToVids.Skip(i_MaxVideos * i_CurrentPageIndex).Take(i_MaxVideos))
			{
				// i is the column index (0 or 1), and a new auto-sized row is added whenever a
				// tile starts in column 0. So 5 tiles fill rows 0–2, with the last tile alone in
				// column 0.
				if (i == 0)
				{
					g_Vids.RowDefinitions.Add(new RowDefinition());
				}
				var grd = new Grid
				{
					BackgroundColor = DataManager.Options.LightGrey,
					HeightRequest = 120
				};
				// ClassId encodes the source as "R" plus ResourceId or "U" plus UserUploadId,
				// which PopulateHowToVidGrid can parse back when called without data; items with
				// neither id above zero keep no ClassId.
				if (item.ResourceId > 0)
				{
					grd.ClassId = "R" + item.ResourceId.ToString();
				}
				else if(item.UserUploadId > 0)
				{
					grd.ClassId = "U" + item.UserUploadId.ToString();
				}

				Grid.SetColumn(grd, i);
				Grid.SetRow(grd, g_Vids.RowDefinitions.Count - 1);
				PopulateHowToVidGrid(grd, true, item);

				grd.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(async x =>
					{
						// The running indicator acts as a busy flag: further taps do nothing until
						// the current request resets it.
						if (!ai_Loading.IsRunning)
						{
							r_ClickedItem = item;
							ai_Loading.IsRunning = true;
							ai_Loading.IsVisible = true;
							// The storage name for a resource is "{ResourceId}_{ResourceFileName}"
							// in the "resources" container, so id 12 with "intro.mp4" gives
							// "12_intro.mp4". User uploads instead use
							// "{UserUploadId}.{UserUploadFileType}" in "useruploads".
							var s_FileName = Convert.ToInt32(item.ResourceId).ToString() + "_" + item.ResourceFileName;
							var s_Container = "resources";
							if (item.UserUploadId > 0)
							{
								s_FileName = item.UserUploadId.ToString() + "." + item.UserUploadFileType;
								s_Container = "useruploads";
							}
							// Items of type "url" (in any case) skip the storage lookup:
							// ResourceFileName goes straight to PlayVideo and the busy state is
							// cleared at once.
							if (!string.IsNullOrWhiteSpace(item.ResourceType) && item.ResourceType.ToLower() == "url")
							{
								DataManager.PlayVideo(item.Title, item.ResourceFileName, item.ResourceId, 0);
								ai_Loading.IsRunning = false;
								ai_Loading.IsVisible = false;
								if (OverlayController != null && OverlayController.IsOverlayVisible())
								{
									OverlayController.HideOverlay();
									OverlayController.ChangeOverlayText("Please Wait...");
								}
								return;
							}
							// Without the download option, a tap always plays: the overlay is
							// shown, activity code 34 is logged, and
							// GetAzureStorageUrlVideoCompleted plays the returned URL.
							if (!DataManager.Options.ShowDownloadButton)
							{
								if (OverlayController != null && !OverlayController.IsOverlayVisible())
								{
									OverlayController.ShowOverlay();
									OverlayController.ChangeOverlayText("Loading video...");
								}
								DataManager.RecordActivity(34, "Videos - Play ResourceId:" + item.ResourceId.ToString());
								DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>()
								{
									new Param("Session", DataManager.SessionId),
									new Param("ContainerName", s_Container),
									new Param("FileName", s_FileName)
								},
								GetAzureStorageUrlVideoCompleted);
							}
							else
							{
								string[] actions = { "Download", "Watch" };

								// The sheet returns the chosen label, "Cancel", or null when it is
								// dismissed.
								var action = await Application.Current.MainPage.DisplayActionSheet("What would you like to do?", "Cancel", null, actions);
								// Cancel does not return here: execution falls through to the
								// activity log below, and neither the Watch branch nor the
								// Download branch matches.
								if (action == "Cancel" || action == null)
								{
									Device.BeginInvokeOnMainThread(() => 
									{
										if (OverlayController != null && !OverlayController.IsOverlayVisible())
										{
											OverlayController.HideOverlay();
											OverlayController.ChangeOverlayText("Please Wait...");
											ai_Loading.IsRunning = false;
											ai_Loading.IsVisible = false;
											
										}
									});
									
								}

								DataManager.RecordActivity(34, "Videos -" + action + "ResourceId:" + item.ResourceId.ToString());
							
								if (action == "Watch")
								{
									if (OverlayController != null && !OverlayController.IsOverlayVisible())
									{
										OverlayController.ShowOverlay();
										OverlayController.ChangeOverlayText("Loading video...");
									}
									
									DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>()
									{
										new Param("Session", DataManager.SessionId),
										new Param("ContainerName", s_Container),
										new Param("FileName", s_FileName)
									},
									GetAzureStorageUrlVideoCompleted);

								}
								// The download manager is told to write to filePath, which is
								// evaluated only when the lambda runs. The URL result then goes to
								// AzureStorageUrlVideoRetrievedForDownload instead of playback.
								if (action == "Download")
								{
									CrossDownloadManager.Current.PathNameForDownloadedFile = file => filePath;
									if (OverlayController != null && !OverlayController.IsOverlayVisible())
									{
										Device.BeginInvokeOnMainThread(() => 
										{
											OverlayController.ShowOverlay();
											OverlayController.ChangeOverlayText("Preparing video for download...");
										});
										
									}
									DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>()
									{
										new Param("Session", DataManager.SessionId),
										new Param("ContainerName", s_Container),
										new Param("FileName", s_FileName)
									},
								   AzureStorageUrlVideoRetrievedForDownload);
								}
							}

						}
					})
				});

				g_Vids.Children.Add(grd);
				// Wraps the column index back to 0 after the last column, so with two columns i
				// alternates 0, 1, 0, 1.
				if (i == g_Vids.ColumnDefinitions.Count - 1)
				{
					i = 0;
				}
				else
				{
					i++;
				}
			}

			// A trailing star-sized row after the tiles holds the Back and Next buttons.
			g_Vids.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			// Back appears on every page after the first and sits in column 0; it reloads the
			// previous page and scrolls the list to a fixed offset.
			if (i_CurrentPageIndex > 0)
			{
				var btn_Back = new Button
				{
					Text = "Back",
					BackgroundColor = DataManager.Options.Transparent,
					TextColor = DataManager.Options.DarkText,
					FontSize = 14,
					BorderWidth = 0,
					FontAttributes = FontAttributes.Bold
				};
				btn_Back.Clicked += (sender, e) =>
				{
					i_CurrentPageIndex = i_CurrentPageIndex - 1;
					AddHowToVids();

					sv_Videos.ScrollToAsync(0, 45, true);
				};
				Grid.SetRow(btn_Back, g_Vids.RowDefinitions.Count - 1);
				g_Vids.Children.Add(btn_Back);
			}

			// Next appears while items remain beyond this page. With 45 items and a page size of
			// 20, page 0 (45 > 20) and page 1 (45 > 40) show it, but page 2 (45 > 60) does not.
			if (l_CurrentHowToVids.Count > ((i_CurrentPageIndex + 1) * i_MaxVideos))
			{
				var btn_Next = new Button
				{
					Text = "Next",
					BackgroundColor = DataManager.Options.Transparent,
					TextColor = DataManager.Options.DarkText,
					FontSize = 14,
					BorderWidth = 0,
					FontAttributes = FontAttributes.Bold
				};
				btn_Next.Clicked += (sender, e) =>
				{
					i_CurrentPageIndex = i_CurrentPageIndex + 1;
					AddHowToVids();
				};
				Grid.SetRow(btn_Next, g_Vids.RowDefinitions.Count - 1);
				Grid.SetColumn(btn_Next, 1);
				g_Vids.Children.Add(btn_Next);
			}
		}
		/// <summary>
		/// Callback for the download lookup. A non-null URL moves on to the permission and
		/// existence checks. A null URL or an exception clears the spinner and overlay, with those
		/// UI changes marshalled to the main thread.
		/// </summary>
		async void AzureStorageUrlVideoRetrievedForDownload(IAsyncResult result)
		{
			try
			{
				var s_Url = DataManager.DataAccess.GetObject<StringResult>(result).Value;
				
				if (s_Url != null)
					CheckFileExistsAndPromt(s_Url);
				else
					Device.BeginInvokeOnMainThread(() =>
					{
						ai_Loading.IsRunning = false;
						ai_Loading.IsVisible = false;
						if (OverlayController != null && OverlayController.IsOverlayVisible())
						{
							OverlayController.HideOverlay();
							OverlayController.ChangeOverlayText("Please Wait...");
						}
					});
			}
			catch (Exception ex)
			{

				// Exceptions from reading the result go to the shared fault handler before the
				// busy state is undone.
				DataManager.GenericFaultHandling(ex);
				Device.BeginInvokeOnMainThread(() =>
				{
					ai_Loading.IsRunning = false;
					ai_Loading.IsVisible = false;
					if (OverlayController != null && OverlayController.IsOverlayVisible())
					{
						OverlayController.HideOverlay();
						OverlayController.ChangeOverlayText("Please Wait...");
					}
				});
			}
		}
		/// <summary>
		/// Reuses one DownloadManager for each page instance.
		/// </summary>
		async void DownloadRequested(string url)
		{
			if(downloadManager == null)
			{
				downloadManager = new DownloadManager();
			}

			// Removing the handler before adding it keeps exactly one subscription, even when the
			// same manager is reused for several downloads. The HandleDownloadCallback overload
			// attached is the one that matches the event's delegate type.
			downloadManager.DownloadPropertyChangedEvent -= HandleDownloadCallback;

			downloadManager.DownloadPropertyChangedEvent += HandleDownloadCallback;

			//create a new download file instance	
			downloadManager.IntializeDownload(url, r_ClickedItem.ResourceFileName.Replace(" ", String.Empty));
		}

		/// <summary>
		/// Handles DownloadEventArgs on the main thread. On completion it hides the overlay, tells
		/// the user where the file went (Downloads on Android, Gallery elsewhere) and clears the
		/// spinner; otherwise it shows the current percentage in the overlay.
		/// </summary>
		void HandleDownloadCallback(object sender, Bravatec.Xamarin.Forms.DownloadEventArgs args)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (args.Complete)
				{
					OverlayController.HideOverlay();
					OverlayController.ChangeOverlayText("Please Wait...");
					if (Device.RuntimePlatform == Device.Android)
					{
						await DisplayAlert("Notice", "The video has successfully been saved to your Downloads!", "Close");
					}
					else
					{
						await DisplayAlert("Notice", "The video has successfully been saved to your Gallery!", "Close");
					}
					ai_Loading.IsRunning = false;
					ai_Loading.IsVisible = false;
				}
				else
				{
					OverlayController.ChangeOverlayText(args.CurrentPercentage + "%");

				}
			});

		}
		/// <summary>
		/// Reacts to property changes on the IDownloadFile sender: Status changes finish the flow,
		/// byte-count changes update the overlay percentage, and other properties are ignored.
		/// </summary>
		async void HandleDownloadCallback(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{

			var downloadFile = (IDownloadFile)sender;

			switch (e.PropertyName)
			{
				case nameof(downloadFile.Status):

					// Completed, failed and canceled each hide the overlay, reset its text and
					// clear the spinner. Only completed waits for its alert before clearing, and
					// failed adds StatusDetails to its message.
					if(downloadFile.Status == DownloadFileStatus.COMPLETED)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							OverlayController.HideOverlay();
							OverlayController.ChangeOverlayText("Please Wait...");
							if (Device.RuntimePlatform == Device.Android)
							{
								await DisplayAlert("Notice", "The video has successfully been saved to your Downloads!", "Close");
							}
							else
							{
								await DisplayAlert("Notice", "The video has successfully been saved to your gallery!", "Close");
							}
							ai_Loading.IsRunning = false;
							ai_Loading.IsVisible = false;
						});
					}

					else if(downloadFile.Status == DownloadFileStatus.FAILED)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							OverlayController.HideOverlay();
							OverlayController.ChangeOverlayText("Please Wait...");
							ai_Loading.IsRunning = false;
							ai_Loading.IsVisible = false;
							Application.Current.MainPage.DisplayAlert("Download Failed", "An error has occured, more details below: " + downloadFile?.StatusDetails, "OK");
						});
					}
					else if(downloadFile.Status == DownloadFileStatus.CANCELED)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							OverlayController.HideOverlay();
							OverlayController.ChangeOverlayText("Please Wait...");
							ai_Loading.IsRunning = false;
							ai_Loading.IsVisible = false;
							Application.Current.MainPage.DisplayAlert("Download Canceled", "Operation was cancelled", "OK");
						});
					}

					break;
				case nameof(downloadFile.StatusDetails):
					break;
				case nameof(downloadFile.TotalBytesExpected):
				case nameof(downloadFile.TotalBytesWritten):

					if (e.PropertyName == "TotalBytesWritten" || e.PropertyName == "TotalBytesExpected")
					{

						var size_total = downloadFile.TotalBytesExpected;
						var size_current = downloadFile.TotalBytesWritten;

						// Skipped until the expected total is known and positive, which also
						// avoids dividing by zero.
						if (size_total > 0)
						{
							var percentage = Math.Round(((size_current / size_total) * 100));

							Device.BeginInvokeOnMainThread(() => 
							{
								OverlayController.ChangeOverlayText(percentage + "%");
							});
							
						}
					}
					break;
				default:
					break;
			}

		}

		/// <summary>
		/// On Android, storage permission is checked first and requested if not granted, with a
		/// rationale alert first when the platform asks for one. A refusal stops the download and
		/// clears the busy state. Other platforms go straight to the existence check.
		/// </summary>
		async void CheckFileExistsAndPromt(string url)
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				var hasStoragePermission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
				if (hasStoragePermission != PermissionStatus.Granted)
				{
					if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
					{
						await DisplayAlert("Need Access", "This app requires access to storage in order to download files", "OK");
					}
					var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

					var s = results[Permission.Storage];
					if (s != PermissionStatus.Granted)
					{
						await DisplayAlert("Storage Access Denied", "Operation cannot continue", "OK");
						OverlayController.HideOverlay();
						OverlayController.ChangeOverlayText("Please Wait...");
						ai_Loading.IsRunning = false;
						ai_Loading.IsVisible = false;
						return;
					}
				}
			}

			//If we are here we already have permission

			ExistenceCheckResult fileExistanceCheckResult = await fileDownloadFolder.CheckExistsAsync(r_ClickedItem.ResourceFileName.Replace(" ", String.Empty) + ".mp4");

			// When a file with that name already exists, the user chooses between overwriting and
			// cancelling before any download starts.
			if (fileExistanceCheckResult == ExistenceCheckResult.FileExists)
			{
				Device.BeginInvokeOnMainThread(async () =>
			   {
				   // DisplayAlert returns true for the accept button, labelled "Cancel" here, and
				   // false for "Overwrite", so false means go ahead with the download.
				   var overwriteAnswer = await Application.Current.MainPage.DisplayAlert("File Exists", "A file with the same name already exists, would you like to overwrite it? ", "Cancel", "Overwrite");
				   if (overwriteAnswer == false)
				   {
					   DownloadRequested(url);
				   }
				   else
				   {
					   if (OverlayController != null && OverlayController.IsOverlayVisible())
					   {
						   OverlayController.HideOverlay();
						   OverlayController.ChangeOverlayText("Please Wait...");

					   }
					   ai_Loading.IsVisible = false;
					   ai_Loading.IsRunning = false;

				   }
			   });
			}
			else
			{
				DownloadRequested(url);
			}
		}


		/// <summary>
		/// Playback callback: it reads the URL from the async result and then, on the main thread,
		/// clears the spinner, plays the URL with the clicked item's title and ids, and hides the
		/// overlay. Failures go to the shared fault handler and reset the busy state.
		/// </summary>
		void GetAzureStorageUrlVideoCompleted(IAsyncResult result)
		{
			try
			{
				var s_Url = DataManager.DataAccess.GetObject<StringResult>(result).Value;

				Device.BeginInvokeOnMainThread(() =>
				{
					ai_Loading.IsRunning = false;
					ai_Loading.IsVisible = false;
					DataManager.PlayVideo(r_ClickedItem.Title, s_Url, Convert.ToInt32(r_ClickedItem.ResourceId), r_ClickedItem.UserUploadId);
					if (OverlayController != null && OverlayController.IsOverlayVisible())
					{
						OverlayController.HideOverlay();
						OverlayController.ChangeOverlayText("Please Wait...");
					}
				});
			}
			catch (Exception ex)
			{

				DataManager.GenericFaultHandling(ex);
				Device.BeginInvokeOnMainThread(() =>
				{
					ai_Loading.IsRunning = false;
					ai_Loading.IsVisible = false;
					if (OverlayController != null && OverlayController.IsOverlayVisible())
					{
						OverlayController.HideOverlay();
						OverlayController.ChangeOverlayText("Please Wait...");
					}
				});
			}
		}

		/// <summary>
		/// Fills a tile with three layers in the same cell: a thumbnail, a centred play icon and a
		/// title strip at the bottom. Without Data, the item is looked up in l_CurrentHowToVids
		/// using the "R"/"U" ClassId prefix. Passing false for PopulateImageSources leaves both
		/// images without a source.
		/// </summary>
		void PopulateHowToVidGrid(Grid VidGrid, bool PopulateImageSources, GetPlaylistItemsResult Data = null)
		{
			if (Data == null)
			{
				if (VidGrid.ClassId.StartsWith("R"))
				{
					Data = l_CurrentHowToVids.FirstOrDefault(f => f.ResourceId == int.Parse(VidGrid.ClassId.Substring(1)));
				}
				else if (VidGrid.ClassId.StartsWith("U"))
				{
					Data = l_CurrentHowToVids.FirstOrDefault(f => f.UserUploadId > 0 && f.UserUploadId == int.Parse(VidGrid.ClassId.Substring(1)));
				}
			}
			var imgVidThumbnail = new Image
			{
				Aspect = Aspect.AspectFill,
				Opacity = 1
			};
			if (PopulateImageSources)
			{
				// A thumbnail is set only for resources that have a ThumbnailResourceId and a
				// matching entry in DataManager.l_VideoItems; user uploads get an empty image.
				if (Data.ResourceId > 0 && Data.ThumbnailResourceId != null)
				{
					var resource = DataManager.l_VideoItems.FirstOrDefault(f => f.ResourceId == Data.ResourceId);
					if (resource != null)
					{
						imgVidThumbnail.Source = resource.ThumbnailUrl;

					}
				}

			}
			VidGrid.Children.Add(imgVidThumbnail);

			var imgPlayButton = new Image
			{
				Opacity = 0.8,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit,
				WidthRequest = 30
			};
			if (PopulateImageSources)
			{
				imgPlayButton.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PlayIcon.png");
			}

			var frmPlayButton = new Frame
			{
				Content = imgPlayButton,
				BackgroundColor = DataManager.Options.Transparent,
				Padding = new Thickness(0, 0, 0, 20),
				HasShadow = false
			};

			VidGrid.Children.Add(frmPlayButton);

			var grdTitle = new Grid
			{
				Opacity = 1,
				BackgroundColor = DataManager.Options.VideoTitleBackground,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Padding = 4
			};

			grdTitle.Children.Add(new Label
			{
				TextColor = DataManager.Options.LightText,
				FontSize = 12,
				Text = Data.Title,
				HorizontalOptions = LayoutOptions.Center
			});
			VidGrid.Children.Add(grdTitle);

		}
	}
}
