/*
 * Shows one user's training records as a list and lets the user add, open or archive them. The
 * constructor builds a three-row grid (column headings, list, Add button) and then asks the stored
 * procedure "Get_TrainingRecord" for that user's records. Its callback,
 * GetTrainingRecordCompleted, moves to the main thread and hands the rows to DrawListView.
 * DrawListView keeps the active rows, sorts them newest id first and wraps each in a
 * TrainingRecordView that ListViewTrainingRecord cells bind to by property name. Each wrapper
 * holds the page and the raw list, so archiving a row can write Active = 0 back, update the raw
 * list and redraw the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class TrainingRecordHistory : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
	{
		/// <summary>
		/// Supplies the option colours and fonts, the translation lookups, DataAccess and the
		/// session id used for every procedure call on this page.
		/// </summary>
		private DataManager DataManager;

		Grid g_Main;

		/// <summary>
		/// The user whose records are loaded; it is passed on to every pushed TrainingRecordAddEdit
		/// page.
		/// </summary>
		int i_CurrentMultiUserId;
		Button btn_Add;
		ListView lv_List;

		ActivityIndicator ai_Loader;

		private ILoadingOverlayControl _overlayController;

		public ILoadingOverlayControl OverlayController
		{
			// Resolves the overlay service once and caches it; if the lookup yields null it is
			// retried on the next access, which is why callers test for null before using it.
			get { return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>()); }
		}

		/// <summary>
		/// Builds the whole layout before starting the fetch, so lv_List, g_Main and ai_Loader
		/// already exist when the callback reaches DrawListView.
		/// </summary>
		public TrainingRecordHistory(DataManager dataManager, int MultiUserId, string Name) : base(false)
		{
			ai_Loader = new ActivityIndicator
			{
				IsRunning = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			// Both lists start empty because DrawListView clears l_ItemsToDraw and the raw list is
			// only replaced when the fetch returns.
			l_ItemsToDraw = new List<TrainingRecordView>();
			l_TrainingRecords = new List<Bravatec.Xamarin.Forms.TrainingRecord>();

			this.DataManager = dataManager;
			BackgroundColor = this.DataManager.Options.PageBackground;

			Padding = 0;
            Title = Name;

			i_CurrentMultiUserId = MultiUserId;

			NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);
			NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);


			#region Main Grid
			g_Main = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				Padding = 0,
				BackgroundColor = Color.Transparent
			};

			// Rows: 50-unit heading, list filling the remaining height, 50-unit button bar.
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });


			Grid g_TitleRow = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 50,
				BackgroundColor = Color.White
			};

			// A 3:1:1 split gives the description 60% of the width and each date 20%;
			// ListViewTrainingRecord uses the same ratios so the cells line up under these
			// headings.
			g_TitleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
			g_TitleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			g_TitleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			#region Heading Row
			g_TitleRow.Children.Add(new FontLabel
			{
				Text = "Description",
				TextColor = this.DataManager.Options.DarkGrey,
				FontFamily = this.DataManager.Options.TextFamilyLight,
				FontSize = 15,
				HorizontalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(10, 0, 0, 0)
			});
			g_TitleRow.Children.Add(new FontLabel
			{
				Text = "Start Date",
				TextColor = this.DataManager.Options.DarkGrey,
				FontFamily = this.DataManager.Options.TextFamilyLight,
				FontSize = 15,
				HorizontalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			}, 1, 0);
			g_TitleRow.Children.Add(new FontLabel
			{
				Text = "End Date",
				TextColor = this.DataManager.Options.DarkGrey,
				FontFamily = this.DataManager.Options.TextFamilyLight,
				FontSize = 15,
				HorizontalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center
			}, 2, 0);

			// A one-unit line spanning all three columns at the bottom of the heading row, acting
			// as its lower border.
			g_TitleRow.Children.Add(new BoxView { BackgroundColor = Color.LightGray, HeightRequest = 1, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand }, 0, 3, 0, 1);
			#endregion


			g_Main.Children.Add(g_TitleRow);

			#region Loading 
			// The spinner shares row 1 with the list and stays until DrawListView removes it.
			g_Main.Children.Add(ai_Loader, 0, 1);
			#endregion


			#region Response List
			// With RecycleElement, cells are reused across rows, so each cell must take all of its
			// content from bindings, as ListViewTrainingRecord does.
			lv_List = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				RowHeight = 60,
				BackgroundColor = Color.White,
				SeparatorVisibility = SeparatorVisibility.None
			};

			lv_List.ItemTemplate = new DataTemplate(typeof(ListViewTrainingRecord));

			g_Main.Children.Add(lv_List, 0, 1);

			lv_List.ItemTapped += Lv_List_ItemTapped;
			#endregion


			#region Button fields
			btn_Add = new Button
			{
				Text = HelperMethods.GetTranslationText("Add new", DataManager),
				BackgroundColor = this.DataManager.Options.ButtonBackground,
				TextColor = this.DataManager.Options.ButtonText,
				FontSize = 15,
				FontFamily = this.DataManager.Options.TextFamily,
				CornerRadius = 0
			};

			g_Main.Children.Add(btn_Add, 0, 2);
			#endregion
			
			btn_Add.Clicked += (sender, e) =>
			{
				// Ignores repeat taps until OnAppearing clears the flag on return to this page.
				if (IsNavigating)
				{
					return;
				}

				IsNavigating = true;
				if(OverlayController != null && !OverlayController.IsOverlayVisible())
				{
					OverlayController.ShowOverlay();
					OverlayController.ChangeOverlayText("Loading...");
				}

				// The one-shot timer (returning false stops it) pushes the add page 100 ms later,
				// after this handler has shown the overlay.
				Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
				{
					Navigation.PushAsync(new TrainingRecordAddEdit(this.DataManager, i_CurrentMultiUserId, Name, this));
					return false;
				});
			};

			Content = g_Main;
			#endregion



			// The reply goes to GetTrainingRecordCompleted, which marshals all UI work back to the
			// main thread.
			this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_TrainingRecord", new List<Param>() {
				new Param("TrainingRecordId"),
				new Param("MultiUserId", i_CurrentMultiUserId)
			}, GetTrainingRecordCompleted);
		}

		/// <summary>
		/// Shared by the Add button and item taps so that only one page is pushed at a time.
		/// </summary>
		bool IsNavigating = false;

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Returning from a pushed page lands here, re-enabling Add and item taps.
			IsNavigating = false;
		}

		void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Clears the selection at once so the same row can be tapped again later.
			TrainingRecord tr = e.Item as TrainingRecord;
			((ListView)sender).SelectedItem = null;

			if (IsNavigating)
			{
				return;
			}

			IsNavigating = true;
			if (OverlayController != null && !OverlayController.IsOverlayVisible())
			{
				OverlayController.ShowOverlay();
				OverlayController.ChangeOverlayText("Loading Training Record");
			}

			// The log text carries the tapped record's id.
			DataManager.RecordActivity(34, "Stats - Training Record - Load TrainingRecordId:" + tr.TrainingRecordId);


			Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
			{
				Navigation.PushAsync(new TrainingRecordAddEdit(this.DataManager, i_CurrentMultiUserId, tr.Description, this,  tr));
				return false;
			});
		}

		/// <summary>
		/// Exceptions from reading the result and from drawing are caught separately, because
		/// drawing runs later on the main thread, outside the outer try.
		/// </summary>
		void GetTrainingRecordCompleted(IAsyncResult result)
		{
			try
			{
				l_TrainingRecords = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.TrainingRecord>(result);
				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
						DrawListView(l_TrainingRecords);
					}
					catch (Exception ex)
					{
						DataManager.GenericFaultHandling(ex);
					}
				});
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		internal void DrawListView(List<Bravatec.Xamarin.Forms.TrainingRecord> l_Training_Records)
		{
			// The same l_ItemsToDraw instance is detached, cleared and refilled, then assigned
			// again, so the ListView sees the new contents.
			this.lv_List.ItemsSource = null;
			l_ItemsToDraw.Clear();

			// A null Active counts as active. Example: ids 5 (null), 7 (1) and 9 (0) give the
			// display order 7, 5.
			List<Bravatec.Xamarin.Forms.TrainingRecord> display = l_Training_Records.Where(w => !w.Active.HasValue || (w.Active.HasValue && w.Active.Value == 1)).OrderByDescending(o => o.TrainingRecordId).ToList();

			foreach (var item in display)
			{
				// Text fields go through ConvertUnicode; each wrapper also holds the DataManager,
				// this page and the unfiltered list so that archiving can update and redraw.
				TrainingRecordView newItem = new TrainingRecordView
				{
					Description = item.Description.ConvertUnicode(),
					Department = item.Department.ConvertUnicode(),
					Location = item.Location.ConvertUnicode(),
					Comments = item.Comments.ConvertUnicode(),
					CreateDate = item.CreateDate,
					CreateId = item.CreateId,
					AmendDate = item.AmendDate,
					AmendId = item.AmendId,
					Active = item.Active,
					EndDate = item.EndDate,
					MultiUserId = item.MultiUserId,
					Outcome = item.Outcome.ConvertUnicode(),
					ProductId = item.ProductId,
					StartDate = item.StartDate,
					Supplier = item.Supplier.ConvertUnicode(),
					dm = this.DataManager,
					TrainingRecordId = item.TrainingRecordId,
					tr_Parent = this,
					l_ParentRecords = l_Training_Records
				};

				l_ItemsToDraw.Add(newItem);
			}

			Device.BeginInvokeOnMainThread(() =>
			{
				lv_List.ItemsSource = l_ItemsToDraw;
				// Removing the spinner again on later redraws has no effect, because it is no
				// longer a child.
				g_Main.Children.Remove(ai_Loader);
			});
		}

		/// <summary>
		/// Replaced wholesale by each fetch; archiving changes Active on its entries in place.
		/// </summary>
		internal List<Bravatec.Xamarin.Forms.TrainingRecord> l_TrainingRecords;
		List<TrainingRecordView> l_ItemsToDraw;
	}


	/// <summary>
	/// Row view model: adds display-ready text and colours plus the archive command to a record
	/// copied in DrawListView.
	/// </summary>
	public class TrainingRecordView : TrainingRecord
	{
		private bool _navigating;

		public List<Bravatec.Xamarin.Forms.TrainingRecord> l_ParentRecords { get; set; }
		public TrainingRecordHistory tr_Parent { get; set; }
		public DataManager dm { get; set; }

		public string DescriptionText
		{
			get
			{
				return Description.ConvertUnicode();
			}
		}
		public string StartDateText
		{
			get
			{
				// Day/month/two-digit year, as shown under the Start Date heading.
				return this.StartDate.ToString("dd/MM/yy");
			}
		}
		public string EndDateText
		{
			get
			{
				return this.EndDate.ToString("dd/MM/yy");
			}
		}

		public Color DescriptionColor
		{
			get
			{
				return dm.Options.DarkerGrey;
			}
		}
		public Color DateColor
		{
			get
			{
				return dm.Options.DarkGrey;
			}
		}

		public bool ShowTrainingRecord
		{
			get
			{
				// Items drawn have already passed the same test, so a row hides only when Active
				// is later set to 0 on this wrapper.
				return !Active.HasValue || (Active.HasValue && Active.Value == 1);
			}
		}

		/// <summary>
		/// Guards the archive command while its procedure call is pending; the call's callback
		/// clears it in finally.
		/// </summary>
		public bool Navigating
		{
			get
			{
				return _navigating;
			}

			set
			{
				_navigating = value;
			}
		}

		private Command _RemoveTrainingRecord;
		public Command RemoveTrainingRecord
		{
			get
			{
				// Created once on first access; the context menu's Command binding reads it.
				return _RemoveTrainingRecord ?? (_RemoveTrainingRecord = new Command(ExecuteRemoveTrainingRecord, () => !Navigating));
			}
		}

		/// <summary>
		/// Archives by sending every field back through "Create_TrainingRecord" with Active = 0,
		/// stamping the current user as AmendId and the current time as AmendDate.
		/// </summary>
		private void ExecuteRemoveTrainingRecord()
		{
			if (Navigating)
			{
				return;
			}

			Navigating = true;
			dm.DataAccess.CallProcedure(dm.SessionId, "Create_TrainingRecord", new List<Param>() {
				new Param("MultiUserId", this.MultiUserId),
				new Param("Description", this.Description),
				new Param("StartDate", "datetime", this.StartDate, "Input"),
				new Param("EndDate", "datetime", this.EndDate, "Input"),
				new Param("Outcome", this.Outcome),
				new Param("Supplier", this.Supplier),
				new Param("Location", this.Location),
				new Param("Active", 0), /* Flagged for delete */
				new Param("CreateId", this.CreateId),
				new Param("CreateDate", "datetime", this.CreateDate, "Input"),
				new Param("AmendId", "int", dm.MultiUser.MultiUserId, "Input"),
				new Param("AmendDate", "datetime", DateTime.Now, "Input"),
				new Param("Comments", this.Comments),
				new Param("TrainingRecordId", TrainingRecordId)
			}, ar =>
			{
				try
				{
					// Reading the reply raises the call's failure as an exception, so the steps
					// below run only when the call succeeded.
					StringResult success = dm.DataAccess.GetObject<StringResult>(ar);
					Active = 0;
					// Hides this row at once through the cell's IsVisible binding, before the
					// redraw.
					OnPropertyChanged("ShowTrainingRecord");
					// Updates the matching raw record too, so the redraw's Active filter drops it
					// from the list.
					var TrainingRecord = l_ParentRecords.FirstOrDefault(f => f.TrainingRecordId == this.TrainingRecordId);
					TrainingRecord.Active = 0;
					Device.BeginInvokeOnMainThread(() =>
					{
						tr_Parent.DrawListView(l_ParentRecords);
						Application.Current.MainPage.DisplayAlert(HelperMethods.GetTranslationText("Removed", dm), HelperMethods.GetTranslationText("Training Record has been removed", dm), "OK");
					});
				}
				catch (Exception ex)
				{
					dm.GenericFaultHandling(ex);
				}
				finally
				{
					// Runs on success and failure alike, so a failed call does not block a retry.
					Navigating = false;
				}
			});
		}
	}

	/// <summary>
	/// Cell layout for one TrainingRecordView row; all binding paths are property names on that
	/// class and must be renamed together with it.
	/// </summary>
	public class ListViewTrainingRecord : ViewCell
	{
		public ListViewTrainingRecord()
		{
			#region Main Grid with bindings
			Grid g_Main = new Grid();

			g_Main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
			g_Main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			g_Main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


			// Hides the row as soon as its record is archived.
			g_Main.SetBinding(VisualElement.IsVisibleProperty, "ShowTrainingRecord");

			#region Description field
			Label lbl_Description = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 13,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(10, 0, 0, 0),
				MaxLines = 3
			};
			lbl_Description.SetBinding(Label.TextProperty, "DescriptionText");
			lbl_Description.SetBinding(Label.TextColorProperty, "DescriptionColor");

			g_Main.Children.Add(lbl_Description);
			#endregion


			#region Date fields
			Label lbl_StartDate = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 13,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0, 0, 0)
			};
			lbl_StartDate.SetBinding(Label.TextProperty, "StartDateText");
			lbl_StartDate.SetBinding(Label.TextColorProperty, "DateColor");

			g_Main.Children.Add(lbl_StartDate, 1, 0);


			Label lbl_EndDate = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = 13,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0, 0, 0)
			};
			lbl_EndDate.SetBinding(Label.TextProperty, "EndDateText");
			lbl_EndDate.SetBinding(Label.TextColorProperty, "DateColor");

			g_Main.Children.Add(lbl_EndDate, 2, 0);
			#endregion

			// Faint divider across all three columns at the cell's bottom edge, standing in for
			// the list's disabled separators.
			g_Main.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("F0F0F0"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End }, 0, 3, 0, 1);

			// add to the ViewCell too.
			View = g_Main;
			#endregion


			#region Context menu
			// Archive action in the row's context menu; it runs the bound RemoveTrainingRecord
			// command of that row's TrainingRecordView.
			MenuItem mi_Delete = new MenuItem { IsDestructive = true, Text = "Archive" };
			mi_Delete.SetBinding(ClassIdProperty, "TrainingRecordId");
			mi_Delete.SetBinding(MenuItem.CommandProperty, "RemoveTrainingRecord");
			ContextActions.Add(mi_Delete);
			#endregion
		}
	}
}
