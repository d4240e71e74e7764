/*
 * Builds a page that creates or edits one user's training record, with General, Documents and
 * Comments tabs swapped into the middle row of a grid by tapping header labels. The constructor
 * builds every control, prefills them for an edit, and starts two asynchronous calls: one loads
 * previously used values for autocomplete suggestions and locked-down checks, the other lists
 * documents already linked to the record. Saving validates the form and calls
 * Create_TrainingRecord. New attachments then pass one at a time through a callback chain that
 * registers each document and uploads its bytes in chunks. Finally the parent page's list is
 * updated and this page closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using Newtonsoft.Json.Linq;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Serves as both the add and the edit screen. Edit mode is chosen only by whether a
	/// TrainingRecord is passed to the constructor, and that choice is kept in tr_TrainingRecordId
	/// for the page's whole life.
	/// </summary>
	public class TrainingRecordAddEdit : MenuContainerPage
	{
		DataManager DataManager;

		/// <summary>
		/// Five autocomplete fields. Their position among sl_General's children decides which
		/// existing-value type they search; see AutoComplete_TextChanged.
		/// </summary>
		AutoCompletePickerAmended e_Description;
		AutoCompletePickerAmended e_Outcome;
		AutoCompletePickerAmended e_Supplier;
		AutoCompletePickerAmended e_Department;
		AutoCompletePickerAmended e_Location;

		DatePicker dp_StartDate;
        DatePicker dp_EndDate;
        Editor e_Comments;

        Button btn_Save;
        Button btn_Attach;

        /// <summary>
        /// g_Main holds the headers in row 0, the active tab in row 1 and the Save button in row 2.
        /// g_Comments is built once and swapped into row 1.
        /// </summary>
        Grid g_Main, g_Comments;

		/// <summary>
		/// One recognizer is shared by all three header labels, so Tap_Headers_Tapped tells them
		/// apart by the sender's Text.
		/// </summary>
		TapGestureRecognizer tap_Headers = new TapGestureRecognizer();

		ScrollView sv_General = new ScrollView();
		/// <summary>
		/// The 60 top margin leaves room for btn_Attach. When Documents is shown the button shares
		/// row 1 with this view and takes 45 height plus a 10 top margin.
		/// </summary>
		ScrollView sv_Documents = new ScrollView()
        {
            Orientation = ScrollOrientation.Vertical,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(5, 60, 5, 5)
        };

		/// <summary>
		/// Only attachments picked on this page are added here; documents loaded for an existing
		/// record are drawn but never added, so they are not uploaded again. During saving each
		/// entry's BytesToUpload is drained chunk by chunk, and the bytes still remaining act as
		/// the upload progress.
		/// </summary>
		List<FileUpload> fileUploads = new List<FileUpload>();

		/// <summary>
		/// Set to true by InsertNextDocument and cleared by an upload failure or a new photo; while
		/// it is true, the Attach button and the remove crosses do nothing.
		/// </summary>
		bool isUploading;

		/// <summary>
		/// The file whose chunks are being sent. InsertNextDocument sets it, and the document,
		/// chunk and completion callbacks read it.
		/// </summary>
		FileUpload _currentFileUpload;

		/// <summary>
		/// Platform service used by AttachFileAndroid to list external storage and to read the
		/// chosen file.
		/// </summary>
		private readonly ISettingsManager ism;

		/// <summary>
		/// Resolved from DependencyService on first access and then cached. It can be null, which
		/// is why every caller checks it before use.
		/// </summary>
		public ILoadingOverlayControl OverlayController { get { return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>()); } }
		private ILoadingOverlayControl _overlayController;

		/// <summary>
		/// Horizontal strip of document tiles built by AddToStack and shown inside sv_Documents.
		/// </summary>
		StackLayout sl_Docs = new StackLayout();

		/// <summary>
		/// Set when either date picker gains focus. A new record saved while this is still false
		/// asks the user to confirm today's dates.
		/// </summary>
		bool DatePickerFocused;

		/// <summary>
		/// The user the record belongs to, sent with every procedure call. It is distinct from
		/// DataManager.MultiUser, which supplies the creating and amending user.
		/// </summary>
		int i_CurrentMultiUserId;

		/// <summary>
		/// Filled asynchronously by GetExistingValuesCompleted. Until then it is empty, so
		/// suggestions are empty and the locked-down checks in InsertTrainingRecord find no match.
		/// </summary>
		List<ExistingValues> l_AllExistingValues = new List<ExistingValues>();

		/// <summary>
		/// When a lock flag is set, the matching field accepts only a value found in
		/// l_AllExistingValues. Supplier, Department and Location are checked only when non-blank.
		/// </summary>
		bool LockDownOutcome;
		bool LockDownDescription;
		bool LockDownSupplier;
		bool LockDownDepartment;
		bool LockDownLocation;
		/// <summary>
		/// Default Outcome for new records and whether the Outcome field is disabled, both read
		/// from a pipe-separated configuration value in the constructor.
		/// </summary>
		string OutcomeHardcoded = "";
		bool OutcomeDisabled;

		/// <summary>
		/// Header labels in the order GENERAL, DOCUMENTS, COMMENTS. InsertTrainingRecord relies on
		/// this order to jump to a tab.
		/// </summary>
		StackLayout sl_FilterList = new StackLayout();

		/// <summary>
		/// Id of the saved record, parsed from the Create_TrainingRecord result. It is used as
		/// ItemId when inserting documents and as the new record's id in the parent list.
		/// </summary>
		int returnId;

		/// <summary>
		/// Null for a new record. Otherwise it is the record being edited: its values prefill the
		/// controls, and its id and creation fields are kept on save.
		/// </summary>
		TrainingRecord tr_TrainingRecordId;
		TrainingRecordHistory t_Parent;

		/// <summary>
		/// Suggestions for the field being typed in, keyed 0, 1, 2 and so on in display order. It
		/// is replaced on every text change.
		/// </summary>
		Dictionary<int, string> recipientDictionary = new Dictionary<int, string>();

		/// <summary>
		/// Builds the whole page eagerly. The order in which children are added to sl_General must
		/// not change, because AutoComplete_TextChanged maps child indices 1, 7, 9, 11 and 13 to
		/// the five autocomplete fields.
		/// </summary>
		public TrainingRecordAddEdit(DataManager dataManager, int MultiUserId, string Name, TrainingRecordHistory tt_Parent, TrainingRecord tr = null) : base(false)
		{
			DataManager = dataManager;

			BackgroundColor = Color.White;
			Padding = 0;

			Title = Name;

            if (DataManager.Options.ShowNavBarMenu)
            {
				NavigationPage.SetHasBackButton(this, false);
			}

			t_Parent = tt_Parent;
			tr_TrainingRecordId = tr;
			i_CurrentMultiUserId = MultiUserId;

			// Each flag is true when any configuration entry with that key has the value "1".
			LockDownDescription = DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 101 && a.Value == "1");
			LockDownOutcome = DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 1410 && a.Value == "1");
			LockDownSupplier = DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 1411 && a.Value == "1");
			LockDownDepartment = DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 1412 && a.Value == "1");
			LockDownLocation = DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 1413 && a.Value == "1");

			// If several entries have this key, Last picks the final one. Its value is split on
			// '|' with empty parts dropped, and it is used only when at least two parts remain.
			// For example, "Pass|disabled" or "Pass|Disabled" makes the Outcome default to "Pass"
			// and disables the field, while a single part such as "Pass" is ignored.
			if (DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 1414))
			{
				var l = DataManager.MultiUser.GenericConfigMultiLevel.Last(g => g.Generic_Configuration_Key_Id == 1414).Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToArray();
				if (l.Length > 1)
				{
					OutcomeHardcoded = l.First();
					OutcomeDisabled = l.Last().ToLower() == "disabled";
				}
			}

			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
			NavigationPage.SetHasBackButton(this, true);

			ism = DependencyService.Get<ISettingsManager>();

			g_Main = new Grid()
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				Padding = 5,
				BackgroundColor = Color.Transparent
			};

			// Row 0 sizes to the headers, row 1 takes the remaining height for the active tab, and
			// row 2 is a fixed 50 for Save.
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

			sl_FilterList = new StackLayout()
			{
				Margin = new Thickness(15, 20, 15, 5),
				Orientation = StackOrientation.Horizontal,
				Spacing = 15
			};

			g_Main.Children.Add(sl_FilterList);

			// set main options 
			List<string> li_Headers = new List<string>()
			{
				{ "GENERAL" },
				{ "DOCUMENTS" },
				{ "COMMENTS" }
			};

			// GENERAL starts highlighted because it is the tab placed in row 1 below.
			foreach (var label in li_Headers)
			{
				FontLabel fr_Head = new FontLabel()
				{
					Text = label,
					TextColor = label == "GENERAL" ? DataManager.Options.Primary : DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyLight,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
				};

				sl_FilterList.Children.Add(fr_Head);
				fr_Head.GestureRecognizers.Add(tap_Headers);
			}

			// attach tap gest
			tap_Headers.Tapped += Tap_Headers_Tapped;

			// Set SAVE button
			btn_Save = new Button
			{
				Text = "Save".GetTranslationText(DataManager),
				BackgroundColor = DataManager.Options.ButtonBackground,
				TextColor = DataManager.Options.ButtonText,
				FontSize = 15,
				FontFamily = DataManager.Options.TextFamily,
				CornerRadius = 0
			};

			g_Main.Children.Add(btn_Save, 0, 2);

			// Save only starts InsertTrainingRecord. The button is disabled there once validation
			// passes, so taps during a save are ignored.
			btn_Save.Clicked += (sender, e) => InsertTrainingRecord();
          
			// GENERAL

			StackLayout sl_General = new StackLayout()
			{
				BackgroundColor = Color.Transparent,
				Padding = 15,
				Orientation = StackOrientation.Vertical,
				Spacing = 5
			};

			sl_General.Children.Add(new FontLabel
			{
				TextColor = DataManager.Options.DarkText,
				FontFamily = dataManager.Options.TextFamily,
				FormattedText = new FormattedString
				{
					Spans = {
						new Span
						{
							Text = "Description ",
							FontSize = 13
						},
						new Span
						{
							Text = "(e.g. 'GALTAFEN')",
							FontSize = 10,
							TextColor = dataManager.Options.DarkGrey
						}
					}
				},
				Margin = new Thickness(5, 10, 5, 2)
			});

			// In edit mode the stored value is passed to the control and also set as Text, so the
			// field shows it at once.
			if(tr_TrainingRecordId != null)
            {
				e_Description = new AutoCompletePickerAmended(DataManager.Options, true, tr.Description);
				e_Description.Text = tr.Description;
			} else
            { 
				e_Description = new AutoCompletePickerAmended(DataManager.Options, true);
			}

			e_Description.TextChanged += AutoComplete_TextChanged;
			e_Description.ItemSelected += AutoComplete_ItemSelected;
		
			sl_General.Children.Add(e_Description);

			sl_General.Children.Add(new FontLabel
			{
				TextColor = DataManager.Options.DarkText,
				FontFamily = dataManager.Options.TextFamily,
				FormattedText = new FormattedString
				{
					Spans = {
						new Span
						{
							Text = "Start Date",
							FontSize = 13
						}
					}
				},
				Margin = new Thickness(5, 15, 5, 2)
			});

			// Dates are capped at today and start as today. In edit mode they are overwritten with
			// the date part of the stored values.
			dp_StartDate = new DatePickerExtended
			{
				Format = "dd/MM/yyyy",
				Date = DateTime.Now.Date,
				HeightRequest = 42,
				MaximumDate = DateTime.Now.Date,
				FontSize = 14,
				BackgroundColor = Color.Transparent,
				TextColor = DataManager.Options.DarkGrey
			};

			if(tr_TrainingRecordId != null)
			{
				dp_StartDate.Date = tr_TrainingRecordId.StartDate.Date;
			}

			// Focusing either picker counts as the user having chosen the dates.
			dp_StartDate.Focused += Dp_Date_Focused;

			sl_General.Children.Add(dp_StartDate);

			sl_General.Children.Add(new FontLabel
			{
				TextColor = DataManager.Options.DarkText,
				FontFamily = dataManager.Options.TextFamily,
				FormattedText = new FormattedString
				{
					Spans = {
						new Span
						{
							Text = "End Date ",
							FontSize = 13
						},
						new Span
						{
							Text = "(Not the renewal date)",
							FontSize = 10,
							TextColor = dataManager.Options.DarkGrey
						}
					}
				},
				Margin = new Thickness(5, 15, 5, 2)
			});

			dp_EndDate = new DatePickerExtended
			{
				Format = "dd/MM/yyyy",
				Date = DateTime.Now.Date,
				HeightRequest = 42,
				MaximumDate = DateTime.Now.Date,
				FontSize = 14,
				BackgroundColor = Color.Transparent,
				TextColor = DataManager.Options.DarkGrey
			};

			sl_General.Children.Add(dp_EndDate);

			if(tr_TrainingRecordId != null)
			{
				dp_EndDate.Date = tr_TrainingRecordId.EndDate.Date;
			}

			dp_EndDate.Focused += Dp_Date_Focused;

			sl_General.Children.Add(new FontLabel
			{
				TextColor = DataManager.Options.DarkText,
				FontFamily = dataManager.Options.TextFamily,
				FormattedText = new FormattedString
				{
					Spans = {
						new Span
						{
							Text = "Outcome ",
							FontSize = 13
						},
						new Span
						{
							Text = "(e.g. 'Pass')",
							FontSize = 10,
							TextColor = dataManager.Options.DarkGrey
						}
					}
				},
				Margin = new Thickness(5, 15, 5, 2)
			});

            // A stored Outcome takes precedence over the configured default, so the default
            // applies only to new records.
            if(tr_TrainingRecordId != null)
            {
				e_Outcome = new AutoCompletePickerAmended(DataManager.Options, true, tr.Outcome);
				e_Outcome.Text = tr.Outcome;
			} else if(OutcomeHardcoded.Length > 0)
            {
				e_Outcome = new AutoCompletePickerAmended(DataManager.Options, true, OutcomeHardcoded);
				e_Outcome.Text = OutcomeHardcoded;
			} else
            {
				e_Outcome = new AutoCompletePickerAmended(DataManager.Options, true);
			}			

            // The disabled flag applies in both modes, so an edited record's Outcome is also
            // read-only when configured.
            e_Outcome.IsEnabled = !OutcomeDisabled;

			e_Outcome.TextChanged += AutoComplete_TextChanged;
			e_Outcome.ItemSelected += AutoComplete_ItemSelected;

			sl_General.Children.Add(e_Outcome);

			Grid g_Supplier = new Grid();

			g_Supplier.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			g_Supplier.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

			g_Supplier.Children.Add(new FontLabel
			{
				TextColor = DataManager.Options.DarkText,
				FontFamily = dataManager.Options.TextFamily,
				FormattedText = new FormattedString
				{
					Spans = {
						new Span
						{
							Text = "Supplier ",
							FontSize = 13
						},
						new Span
						{
							Text = "(e.g. 'BRAVATEC Training')",
							FontSize = 10,
							TextColor = dataManager.Options.DarkGrey
						}
					}
				},
				Margin = new Thickness(5, 15, 5, 2)
			});

			// The "Optional" hint is shown only when the field is not locked down.
			if (!LockDownSupplier)
			{
				g_Supplier.Children.Add(new FontLabel
				{
					TextColor = dataManager.Options.DarkGrey,
					FontFamily = dataManager.Options.TextFamily,
					HorizontalOptions = LayoutOptions.End,
					Text = "Optional",
					FontSize = 10,
					VerticalOptions = LayoutOptions.End,
					Margin = new Thickness(0, 0, 0, 5)
				}, 1, 0);
			}

			sl_General.Children.Add(g_Supplier);

			if(tr_TrainingRecordId != null)
            {
				e_Supplier = new AutoCompletePickerAmended(DataManager.Options, true, tr.Supplier);
				e_Supplier.Text = tr.Supplier;
			} else
            {
				e_Supplier = new AutoCompletePickerAmended(DataManager.Options, true);
			}

			e_Supplier.TextChanged += AutoComplete_TextChanged;
			e_Supplier.ItemSelected += AutoComplete_ItemSelected;

			sl_General.Children.Add(e_Supplier);

			Grid g_Department = new Grid();

			g_Department.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			g_Department.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

			g_Department.Children.Add(new FontLabel
			{
				TextColor = DataManager.Options.DarkText,
				FontFamily = dataManager.Options.TextFamily,
				FormattedText = new FormattedString
				{
					Spans = {
						new Span
						{
							Text = "Department ",
							FontSize = 13
						},
						new Span
						{
							Text = "(e.g. 'Accounts')",
							FontSize = 10,
							TextColor = dataManager.Options.DarkGrey
						}
					}
				},
				Margin = new Thickness(5, 15, 5, 2)
			});

			if (!LockDownDepartment)
			{
				g_Department.Children.Add(new FontLabel
				{
					TextColor = dataManager.Options.DarkGrey,
					FontFamily = dataManager.Options.TextFamily,
					HorizontalOptions = LayoutOptions.End,
					Text = "Optional",
					FontSize = 10,
					VerticalOptions = LayoutOptions.End,
					Margin = new Thickness(0, 0, 0, 5)
				}, 1, 0);
			}

			sl_General.Children.Add(g_Department);

			if(tr_TrainingRecordId != null)
            {
				e_Department = new AutoCompletePickerAmended(DataManager.Options, true, tr.Department);
				e_Department.Text = tr.Department;
			} else
            {
				e_Department = new AutoCompletePickerAmended(DataManager.Options, true);
			}

			e_Department.TextChanged += AutoComplete_TextChanged;
			e_Department.ItemSelected += AutoComplete_ItemSelected;

			sl_General.Children.Add(e_Department);

			Grid g_Location = new Grid();

			g_Location.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			g_Location.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

			g_Location.Children.Add(new FontLabel
			{
				TextColor = DataManager.Options.DarkText,
				FontFamily = dataManager.Options.TextFamily,
				FormattedText = new FormattedString
				{
					Spans = {
						new Span
						{
							Text = "Location ",
							FontSize = 13
						},
						new Span
						{
							Text = "(e.g. 'Liverpool')",
							FontSize = 10,
							TextColor = dataManager.Options.DarkGrey
						}
					}
				},
				Margin = new Thickness(5, 15, 5, 2)
			});

			if (!LockDownLocation)
			{
				g_Location.Children.Add(new FontLabel
				{
					TextColor = dataManager.Options.DarkGrey,
					FontFamily = dataManager.Options.TextFamily,
					HorizontalOptions = LayoutOptions.End,
					Text = "Optional",
					FontSize = 10,
					VerticalOptions = LayoutOptions.End,
					Margin = new Thickness(0, 0, 0, 5)
				}, 1, 0);
			}

			sl_General.Children.Add(g_Location);

			if(tr_TrainingRecordId != null)
            {
				e_Location = new AutoCompletePickerAmended(DataManager.Options, true, tr.Location);
				e_Location.Text = tr.Location;
			} else
            {
				e_Location = new AutoCompletePickerAmended(DataManager.Options, true);
			}

			e_Location.TextChanged += AutoComplete_TextChanged;
			e_Location.ItemSelected += AutoComplete_ItemSelected;

			sl_General.Children.Add(e_Location);

			sv_General.Content = sl_General;
			// General is the first tab shown in row 1; Tap_Headers_Tapped later removes and
			// re-adds it.
			g_Main.Children.Add(sv_General, 0, 1);

			#region COMMENTS

			g_Comments = new Grid();
			g_Comments.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Comments.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			g_Comments.Children.Add(new FontLabel
			{
				TextColor = DataManager.Options.DarkText,
				FontFamily = DataManager.Options.TextFamily,
				Margin = new Thickness(15, 15, 15, 5),
				Text = "Your comment",
				FontSize = 15
			});

			e_Comments = new Editor
			{
				HeightRequest = 70,
				Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
			};

			if(tr_TrainingRecordId != null)
            {
				e_Comments.Text = tr.Comments;
			}

			e_Comments.BackgroundColor = Color.White;

			var f_Comments = new Frame
			{
				HasShadow = false,
				BackgroundColor = Color.Transparent,
				Padding = new Thickness(2),
				Content = e_Comments,
				BorderColor = Color.LightGray,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(15),
			};

			g_Comments.Children.Add(f_Comments, 0, 1);

			#endregion

			//IMAGES LAYOUT
			sl_Docs = new StackLayout()
			{
				BackgroundColor = Color.Transparent,
				Padding = 15,
				Orientation = StackOrientation.Horizontal,
				Spacing = 5
			};

			// sv_Documents and btn_Attach are only built here. They are not placed in g_Main until
			// the Documents header is tapped.
			sv_Documents.Content = sl_Docs;

			btn_Attach = new Button
            {
                Text = "Attach Document".GetTranslationText(DataManager),
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = 15,
                FontFamily = DataManager.Options.TextFamily,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 45,
                Margin = new Thickness(5, 10, 5, 0)
            };

			btn_Attach.Clicked += Btn_Attach_Clicked;

			Content = g_Main;

			// Runs asynchronously. GetExistingValuesCompleted stores the result in
			// l_AllExistingValues.
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_TrainingRecord_Existing_Value", new List<Param>()
			{
				new Param("MultiUserId", i_CurrentMultiUserId)
			}, GetExistingValuesCompleted);

			// populate files area if we're in edit mode
			if(tr_TrainingRecordId != null)
            {
				// Edit mode only. The record id is sent as a one-item id list, and each returned
				// document is drawn with its DocumentId as UploadId, so tapping the tile can fetch
				// its link.
				List<int> li_IdList = new List<int>() { (int)tr_TrainingRecordId.TrainingRecordId };

				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Documents", new List<Param>
                { 
                    new Param("MultiUserId", i_CurrentMultiUserId),
                    new Param("DocumentType"),
                    new Param("IdList", "idlist", li_IdList.Select(s => (object)s).ToArray())
                }, res =>
				{
					List<Documents> l_Documents = DataManager.DataAccess.GetList<Documents>(res);

					if(l_Documents != null && l_Documents.Count > 0)
                    {
						foreach(Documents a in l_Documents)
                        {
							FileUpload f = new FileUpload
							{
								FileName = a.FileName,
								UploadId = a.DocumentId
							};

							// Drawn with FromFiles false and not added to fileUploads, so saving
							// neither uploads it again nor counts it as an attachment.
							AddToStack(f, false);
						}
                    } 
				});
            }
		}

		/// <summary>
		/// Hides the parent's loading overlay, if it is still shown, one second after this page
		/// appears. The timer callback returns false, so it runs only once.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			Device.StartTimer(TimeSpan.FromSeconds(1), () =>
			{
				if (t_Parent.OverlayController != null && t_Parent.OverlayController.IsOverlayVisible())
				{
					t_Parent.OverlayController.HideOverlay();
				}

				return false;
			});
		}

		void AutoComplete_ItemSelected(object sender, AutoCompleteItemSelectedEventArgs e)
		{
			AutoCompletePickerAmended c_Completed = (AutoCompletePickerAmended)sender;

		}

		/// <summary>
		/// Rebuilds the suggestion list for whichever autocomplete changed. The field is found by
		/// its index in sl_General, which follows the constructor's label-then-control order. Index
		/// 1 is Description (type 1, the default), 7 is Outcome (type 2), 9 is Supplier (3), 11 is
		/// Department (4) and 13 is Location (5).
		/// </summary>
		void AutoComplete_TextChanged(object sender, AutoCompleteTextChangedEventArgs e)
		{
			AutoCompletePickerAmended c_Completed = (AutoCompletePickerAmended)sender;

			StackLayout sv_Segment = (StackLayout)c_Completed.Parent;
			int TypeId = 1;

            switch (sv_Segment.Children.IndexOf(c_Completed))
            {
				case 7:
					TypeId = 2;
					break;
				case 9:
					TypeId = 3;
					break;
				case 11:
					TypeId = 4;
					break;
				case 13:
					TypeId = 5;
					break;
			}

			// Matches case-insensitive substrings against values of the same type. For example,
			// typing "as" in Outcome matches both "Pass" and "Class".
			var values = l_AllExistingValues.Where(w => w.Type_Id == TypeId && w.Value.ToLower().Contains(e.NewTextValue.ToLower())).ToList();

			recipientDictionary = new Dictionary<int, string>();
			string HardCodePass = "Pass";

			// For Outcome, "Pass" is placed first whenever it matches. The loop then takes the six
			// shortest matches and skips a second "Pass". The list therefore has six entries if
			// "Pass" was among those six, or seven if it only matched further down.
			if (TypeId == 2 && values.Any(a => a.Value == HardCodePass))
			{
				recipientDictionary.Add(recipientDictionary.Count, HardCodePass);
			}

			foreach (var value in values.OrderBy(o => o.Value.Length).Take(6))
			{
				if (value.Value == HardCodePass && TypeId == 2)
				{
					if (recipientDictionary.Any(a => a.Value == HardCodePass))
						continue;
				}

				// Each key is the dictionary's current count, which gives 0, 1, 2 and so on in
				// insertion order.
				recipientDictionary.Add(recipientDictionary.Count, value.Value);
			}

			// Assigns the new dictionary to the same field chosen by index above.
			switch (sv_Segment.Children.IndexOf(c_Completed))
			{
				case 1:
					e_Description.ItemSource = recipientDictionary;
					break;
				case 7:
					e_Outcome.ItemSource = recipientDictionary;
					break;
				case 9:
					e_Supplier.ItemSource = recipientDictionary;
					break;
				case 11:
					e_Department.ItemSource = recipientDictionary;
					break;
				case 13:
					e_Location.ItemSource = recipientDictionary;
					break;
			}
		}

		/// <summary>
		/// Callback for Get_TrainingRecord_Existing_Value. If reading the result throws, the
		/// exception is discarded and the list keeps its previous contents.
		/// </summary>
		void GetExistingValuesCompleted(IAsyncResult result)
		{
			try
			{
				l_AllExistingValues = DataManager.DataAccess.GetList<ExistingValues>(result);
			} catch(Exception e)
            {
				e.ToString();
            }
		}

		void Dp_Date_Focused(object sender, FocusEventArgs e)
        {
			DatePickerFocused = true;
        }

		/// <summary>
		/// Offers camera, gallery or file pickers, and does nothing while documents are uploading.
		/// For Files, storage permission is checked first and requested if missing. If it is still
		/// not granted, a prompt can open the app settings. The Android or iOS picker is called
		/// next, and other platforms get no picker.
		/// </summary>
		async void Btn_Attach_Clicked(object sender, EventArgs e)
        {
			if (isUploading)
			{
				return;
			}

			var source = "Attach Document";

			var action = await DisplayActionSheet(source, "Cancel", null, "Camera", "Gallery", "Files");

			if (action == "Gallery")
			{
				await AttachFromGallery();
			}
			else if (action == "Camera")
			{
				await AttachFromCamera();
			}
			else if (action == "Files")
			{
				var requiredPermission = Permission.Storage;

				if (await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
				{
					if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(requiredPermission))
					{
						await DisplayAlert("Notice", "This app requires access to your storage. Please allow this permission in your settings.", "OK");
					}

					await CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);

					if (await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							if (await DisplayAlert("Required Permission Not Approved", "In order to upload a document, you must first grant us the neccessary permissions", "OK", "Back"))
							{
								CrossPermissions.Current.OpenAppSettings();
							}
						});
					}
				}

				if (Device.RuntimePlatform == "Android")
				{
					await AttachFileAndroid();
				}
				else if (Device.RuntimePlatform == "iOS")
				{
					await AttachFileIOS();
				}
			}
		}

        #region basic methods

        /// <summary>
        /// Highlights the tapped header and swaps the matching view into row 1 of g_Main. Removing
        /// a view that is not present has no effect, so each case simply removes the other tabs'
        /// views. Documents places both the scroll view and the Attach button in row 1, and the
        /// scroll view's top margin keeps it below the button. InsertTrainingRecord also calls this
        /// directly, with a header label as sender, to jump to a tab.
        /// </summary>
        void Tap_Headers_Tapped(object sender, EventArgs e)
        {
			FontLabel f_Lab = (FontLabel)sender;
			StackLayout sv_Nav = (StackLayout)f_Lab.Parent;

            foreach (FontLabel item in sv_Nav.Children.Where(w => w is FontLabel))
            {
				if(item == f_Lab)
                {
					item.TextColor = DataManager.Options.Primary;
                } else
                {
					item.TextColor = DataManager.Options.Secondary;
				}
            }

			switch (f_Lab.Text)
			{
				case "GENERAL":
					g_Main.Children.Remove(g_Comments);
					g_Main.Children.Remove(btn_Attach);
					g_Main.Children.Remove(sv_Documents);
					g_Main.Children.Add(sv_General, 0, 1);
					break;
				case "COMMENTS":
					g_Main.Children.Remove(sv_General);
					g_Main.Children.Remove(btn_Attach);
					g_Main.Children.Remove(sv_Documents);
					g_Main.Children.Add(g_Comments, 0, 1);
					break;
				case "DOCUMENTS":
					g_Main.Children.Remove(sv_General);
					g_Main.Children.Remove(g_Comments);
					g_Main.Children.Add(sv_Documents, 0, 1);
					g_Main.Children.Add(btn_Attach, 0, 1);
					break;
			}
        }
        #endregion

        /// <summary>
        /// Validates the form in a fixed order and stops at the first failure. Description must be
        /// present, then in the list if locked. Outcome must be present, then "Pass" or in the list
        /// if locked. New records then get a date confirmation, and Supplier, Department and
        /// Location are checked against the list only when locked and non-blank. Missing comments
        /// or attachments only ask for confirmation, and Back opens the relevant tab. After that
        /// Save is disabled, the overlay is shown and Create_TrainingRecord is called; its callback
        /// continues the save.
        /// </summary>
        async void InsertTrainingRecord()
		{

			// Null or empty text is rejected; text made only of spaces is not.
			if (e_Description.Text == null || e_Description.Text?.Length == 0)
			{
				await DisplayAlert("Warning", "Please give a Description", "OK");
				return;
			}

			if (LockDownDescription && !l_AllExistingValues.Any(a => a.Type_Id == 1 && a.Value == e_Description.Text))
			{
				await DisplayAlert("Warning", "A Description must be picked from the list", "OK");
				return;
			}

			if (e_Outcome.Text == null || e_Outcome.Text?.Length == 0)
			{
				await DisplayAlert("Warning", "Please give an Outcome", "OK");
				return;
			}
			else
			{
				// "Pass" is accepted for a locked Outcome even when the loaded values do not
				// contain it.
				if (LockDownOutcome && e_Outcome.Text != "Pass" && !l_AllExistingValues.Any(a => a.Type_Id == 2 && a.Value == e_Outcome.Text))
				{
					await DisplayAlert("Warning", "An Outcome must be picked from the list", "OK");
					return;
				}
			}

			// Only new records get this prompt, and only when neither date picker was ever
			// focused. An edited record's dates count as already chosen.
			if (tr_TrainingRecordId == null && !DatePickerFocused)
			{
				bool proceed = await DisplayAlert("Warning", "Both Start Date and End Date are set to today's date. Do you wish to proceed?", "Proceed", "Back");

				if (!proceed)
					return;
			}

			if (LockDownSupplier && !string.IsNullOrWhiteSpace(e_Supplier.Text) && !l_AllExistingValues.Any(a => a.Type_Id == 3 && a.Value == e_Supplier?.Text))
			{
				await DisplayAlert("Warning", "A Supplier must be picked from the list", "OK");
				return;
			}

			if (LockDownDepartment && !string.IsNullOrWhiteSpace(e_Department.Text) && !l_AllExistingValues.Any(a => a.Type_Id == 4 && a.Value == e_Department?.Text))
			{
				await DisplayAlert("Warning", "A Department must be picked from the list", "OK");
				return;
			}

			if (LockDownLocation && !string.IsNullOrWhiteSpace(e_Location.Text) && !l_AllExistingValues.Any(a => a.Type_Id == 5 && a.Value == e_Location?.Text))
			{
				await DisplayAlert("Warning", "A Location must be picked from the list", "OK");
				return;
			}

			if (string.IsNullOrWhiteSpace(e_Comments.Text))
			{
				var proceed = await DisplayAlert("Warning", "No comments were added. Do you wish to proceed?", "Proceed", "Back");

				if (!proceed)
				{
					// The last header is COMMENTS, so Back takes the user to the comments tab.
					Tap_Headers_Tapped(sl_FilterList.Children.Last(), null);
					return;
				}
			}

			if(fileUploads == null || fileUploads.Count == 0)
            {
				var proceed = await DisplayAlert("Warning", "No documents have been uploaded. Do you wish to proceed?", "Proceed", "Back");

				if (!proceed)
				{
					// Children[1] is the DOCUMENTS header.
					Tap_Headers_Tapped(sl_FilterList.Children[1], null);
					return;
				}
			}

			//Disable the button
			btn_Save.IsEnabled = false;

			if (OverlayController != null && !OverlayController.IsOverlayVisible())
			{
				OverlayController.ShowOverlay();
				OverlayController.ChangeOverlayText("Adding Training Record");
			}

			// tri stays null for a new record, so the procedure receives a null TrainingRecordId.
			// For an edit it carries the existing id, and CreateId and CreateDate are resent
			// unchanged, while AmendId and AmendDate are the current user and time.
			int? tri;
			tri = null;

			if (tr_TrainingRecordId != null)
			{ 
					tri = (int)tr_TrainingRecordId.TrainingRecordId;
			}		

			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_TrainingRecord", new System.Collections.Generic.List<Param>(){
				new Param("MultiUserId", i_CurrentMultiUserId),
				new Param("Description", e_Description.Text),
				new Param("StartDate", "datetime", dp_StartDate.Date , "Input"),
				new Param("EndDate","datetime",dp_EndDate.Date, "Input"),
                new Param("Outcome", e_Outcome.Text),
                new Param("Supplier", e_Supplier.Text),
                new Param("Department", e_Department.Text),
                new Param("Location", e_Location.Text),
                new Param("Active", 1),
				new Param("CreateId", tri.HasValue ? tr_TrainingRecordId.CreateId : DataManager.MultiUser.MultiUserId),
                new Param("CreateDate", "datetime", tri.HasValue ? (object)tr_TrainingRecordId.CreateDate.Value : DateTime.Now, "Input"),
                new Param("AmendId", "int", DataManager.MultiUser.MultiUserId, "Input"),
                new Param("AmendDate", "datetime", (object)DateTime.Now, "Input"),
				new Param("Comments", e_Comments.Text),
				new Param("TrainingRecordId", tri)

			}, ar =>
			{
              
                try
				{
					// Column1 of the first row holds the saved id as text. A parse failure leaves
					// returnId at 0, which is handled as a failure, as are an empty result and any
					// exception.
					List<TrainignRecordResult> test = DataManager.DataAccess.GetList<TrainignRecordResult>(ar);

					if (test.Count > 0)
					{
						Int32.TryParse(test[0].Column1, out returnId);

						if (returnId > 0)
                        {
							// attempt to upload 

							if (fileUploads != null && fileUploads.Count > 0)
							{
								// The overlay text is changed on the main thread because this
								// callback may run on another thread. The upload chain then starts
								// from InsertNextDocument.
								Device.BeginInvokeOnMainThread(() =>
								{
									OverlayController.ChangeOverlayText("Linking attached document(s)");
								});

								InsertNextDocument();

							} else
							{
								SuccessAndNavigateBack();
							}
						} else
						{
							FailedRecord();
						}
					} else
					{
						FailedRecord();
					}

				}
				catch (Exception e)
				{
					e.ToString();
					FailedRecord();
				}
			});
		}

		/// <summary>
		/// Hides the overlay, reports a generic error and re-enables Save so the user can try
		/// again. It runs on the main thread because procedure callbacks call it.
		/// </summary>
		void FailedRecord()
        {
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (OverlayController != null && OverlayController.IsOverlayVisible())
				{
					OverlayController.HideOverlay();
				}

				await DisplayAlert("Oops...".GetTranslationText(DataManager), "An error occurred".GetTranslationText(DataManager), "OK");

				btn_Save.IsEnabled = true;
			});
		}

		/// <summary>
		/// Picks any file through the file picker plugin; a cancelled pick returns null and adds
		/// nothing. The whole file is copied into the upload list and drawn with the document icon,
		/// because FromFiles is true.
		/// </summary>
		async Task AttachFileIOS()
		{
			try
			{
				var d = new CrossFilePicker();

				FileData fd = await CrossFilePicker.Current.PickFile();

				if (fd == null)
					return;

				fileUploads.Add(new FileUpload()
				{
					BytesToUpload = fd.DataArray.ToList(),
					FileName = fd.FileName.GetFilenameFromPath(),
					FileExtention = fd.FileName.FileExtention()
				});

				AddToStack(fileUploads.Last(), true);
			}
			catch (Exception e)
			{
				e.ToString();
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Oops!", "Files not accessible at present.", "OK");
				});
			}
		}

		void UploadFailed()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				DisplayAlert("Upload Failed", "An error occurred while trying to upload the required file. Please check your connection and try again.", "OK");
			});
		}

		/// <summary>
		/// Lists files from ism.GetExternalStorage and keeps only pdf, xls, xlsx, doc, docx, png,
		/// jpg and jpeg. The match is exact, so "PDF" is skipped. The extension is the text after
		/// the last dot; a path with no dot gives LastIndexOf -1, so the whole path becomes the
		/// extension and falls to default.
		/// </summary>
		async Task AttachFileAndroid()
		{
			try
			{
				List<string> filelist = ism.GetExternalStorage();

				List<string> withoutStart = new List<string>();

				foreach (var item in filelist)
				{
					var ItemTried = item.Substring(item.LastIndexOf(".") + 1);

					switch (ItemTried)
					{
						case "pdf":
							break;
						case "xls":
							break;
						case "xlsx":
							break;
						case "doc":
							break;
						case "docx":
							break;
						case "png":
							break;
						case "jpg":
							break;
						case "jpeg":
							break;

						default:
							continue;

					}

					// Removes the Download folder prefix, so
					// "/storage/emulated/0/Download/plan.pdf" is offered as "plan.pdf" and later
					// opened relative to that folder.
					withoutStart.Add(item.Replace("/storage/emulated/0/Download/", ""));

				}

				// Any non-null selection is looked up by name as a file in the Download folder.
				var selection = await DisplayActionSheet("Pick an Item", "Back", null, withoutStart.ToArray());

				if (selection != null)
				{
					var directory = await PCLStorage.FileSystem.Current.GetFolderFromPathAsync("/storage/emulated/0/Download/");

					try
					{
						var myfile = await directory.GetFileAsync(selection);

						// The value from ism.SaveFiles becomes BytesToUpload. The extension is
						// again everything after the last dot, so "plan.pdf" gives "pdf".
						var file = ism.SaveFiles(myfile.Name);


						var ext = myfile.Name.Substring(myfile.Name.LastIndexOf(".", StringComparison.Ordinal) + 1);

						var FileUp = new FileUpload()
						{
							FileExtention = ext,
							BytesToUpload = file.ToArray().ToList(),
							CurrentChunk = 0,
							FileName = myfile.Name.GetFilenameFromPath()
						};

						fileUploads.Add(FileUp);
						AddToStack(FileUp, true);
					}
					catch (Exception e)
					{
						// Failures on the chosen file are discarded, so nothing is added. The
						// outer catch covers failures while listing or opening storage.
						e.ToString();
					}
				}
			}
			catch
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Oops", "Can't access files on this firmware", "OK");
				});
			}
		}

		/// <summary>
		/// Picks a gallery photo at Medium size and 50 quality and passes it to
		/// AttachImageSelection. The permission needed is Photos on iOS and Storage elsewhere, and
		/// it is checked and requested the same way as in the Files branch. Any exception shows a
		/// permission notice.
		/// </summary>
		async Task AttachFromGallery()
		{
			try
			{
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsPickPhotoSupported)
				{
					await DisplayAlert("Notice".GetTranslationText(DataManager), "Cannot access device gallery".GetTranslationText(DataManager) + "!", "Close".GetTranslationText(DataManager));
					return;
				}

				var requiredPermission = Device.RuntimePlatform == Device.iOS ? Permission.Photos : Permission.Storage;

				if (await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
				{
					if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(requiredPermission))
					{
						await DisplayAlert("Notice".GetTranslationText(DataManager), "This app requires access to your photo library".GetTranslationText(DataManager) + ". " + "Please allow this permission in your settings".GetTranslationText(DataManager), "OK");
					}

					await CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);

					if (await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							if (await DisplayAlert("Required Permission Not Proven".GetTranslationText(DataManager), "In order to attach an image to this message, you must first grant us the necessary permissions".GetTranslationText(DataManager), "OK", "Back".GetTranslationText(DataManager)))
							{
								CrossPermissions.Current.OpenAppSettings();
							}
						});
					}
				}

				var mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
				{
					PhotoSize = PhotoSize.Medium,
					CompressionQuality = 50
				});

				AttachImageSelection(mediaFile);

			}
			catch (Exception e)
			{
				e.ToString();
				// Permissions denied
				await DisplayAlert("Notice".GetTranslationText(DataManager),
				   "This app requires access to your photo library".GetTranslationText(DataManager) + ". " + "Please allow this permission in your settings".GetTranslationText(DataManager), "OK", "Cancel".GetTranslationText(DataManager));
			}
		}

		/// <summary>
		/// Takes a rear-camera photo at 50 quality, saved to the album under a "trainingrecord"
		/// directory, and passes it to AttachImageSelection. Camera and Photos permissions are
		/// requested together, but only the Camera result decides whether to offer the settings
		/// prompt.
		/// </summary>
		async Task AttachFromCamera()
		{
			try
			{
				await CrossMedia.Current.Initialize();

				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					await DisplayAlert("Notice".GetTranslationText(DataManager), "Cannot access device camera".GetTranslationText(DataManager), "Close".GetTranslationText(DataManager));
					return;
				}

				var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

				if (permissionStatus != PermissionStatus.Granted)
				{
					if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
					{
						await DisplayAlert("Notice".GetTranslationText(DataManager), "This app requires access to your camera".GetTranslationText(DataManager) + ". " + "Please allow this permission in your settings".GetTranslationText(DataManager), "OK");
					}

					var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Photos);

					permissionStatus = results[Permission.Camera];
				}

				if (permissionStatus != PermissionStatus.Granted)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						if (await DisplayAlert("Notice".GetTranslationText(DataManager), "This app requires access to your camera".GetTranslationText(DataManager) + ". " + "Please allow this permission in your settings".GetTranslationText(DataManager), "OK", "Cancel".GetTranslationText(DataManager)))
						{
							CrossPermissions.Current.OpenAppSettings();
						}
					});
				}

				var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
				{
					Directory = "trainingrecord",
					SaveToAlbum = true,
					DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
					CompressionQuality = 50,
					AllowCropping = false
				});

				AttachImageSelection(mediaFile);
			}
			catch (Exception e)
			{
				e.ToString();
				await DisplayAlert("Notice".GetTranslationText(DataManager),
					"This app requires access to your camera".GetTranslationText(DataManager) + ". " + "Please allow this permission in your settings".GetTranslationText(DataManager), "OK", "Cancel".GetTranslationText(DataManager));
			}
		}

		/// <summary>
		/// Turns a picked or taken photo into an upload; a null file means the user cancelled. The
		/// stream is copied into memory so the bytes outlive the disposed media file. The preview
		/// is drawn from those bytes because FromFiles defaults to false.
		/// </summary>
		void AttachImageSelection(MediaFile mediaFile)
		{
			if (mediaFile == null)
			{
				// Upload cancelled
				return;
			}

			if (fileUploads == null)
			{
				fileUploads = new List<FileUpload>();
			}

			using (var memoryStream = new MemoryStream())
			{
				mediaFile.GetStream().CopyTo(memoryStream);

				var fileUpload = new FileUpload
				{
					FileExtention = mediaFile.Path.FileExtention("jpg"),
					BytesToUpload = memoryStream.ToArray().ToList(),
					CurrentChunk = 0,
					FileName = mediaFile.Path.GetFilenameFromPath()
				};

				fileUploads.Add(fileUpload);
				isUploading = false;

				AddToStack(fileUpload);

				mediaFile.Dispose();
			}
		}

		/// <summary>
		/// Adds one tile to the Documents strip on the main thread, since procedure callbacks also
		/// call it. Uploads that hold bytes, unless FromFiles is set, show their own image. All
		/// others show the document icon with the file name beneath, and get a ClassId of
		/// UploadId_FileName that a tap uses to fetch a link.
		/// </summary>
		void AddToStack(FileUpload upload, bool FromFiles = false)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				Grid imageContainer = new Grid()
				{
					HeightRequest = 120,
					WidthRequest = 120
				};

				imageContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

				CachedImageExtended c_Image = new CachedImageExtended()
				{
					DownsampleToViewSize = true,
					HeightRequest = 120,
					WidthRequest = 120,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Start,
					Aspect = Aspect.AspectFill
				};

				// A camera photo, which has bytes and FromFiles false, shows as a 120 square
				// thumbnail. A file picked from storage, or an existing document, shows the
				// 90-high icon with its name.
				if (upload.BytesToUpload.Count > 0 && !FromFiles)
				{
					c_Image.Source = ImageSource.FromStream(() => new MemoryStream(upload.BytesToUpload.ToArray()));
				}
				else
				{
					c_Image.HeightRequest = 90;
					c_Image.Aspect = Aspect.AspectFit;

					c_Image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BookDoc.png");
					c_Image.ClassId = upload.UploadId + "_" + upload.FileName;

					imageContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

					imageContainer.Children.Add(new FontLabel()
					{
						Text = upload.FileName,
						FontSize = 10,
						TextColor = Color.Black,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.Start,
						MaxLines = 2
					}, 0, 1);
				}

				TapGestureRecognizer grFlyOutPageLoaded = new TapGestureRecognizer();

				c_Image.GestureRecognizers.Add(grFlyOutPageLoaded);

				grFlyOutPageLoaded.Tapped += (sender, e2) =>
				{
					CachedImageExtended test = (CachedImageExtended)sender;

					// Image thumbnails have no ClassId, so tapping them opens nothing.
					if (test.ClassId == null)
						return;

					// Requests a link for the blob named by ClassId in the documents container and
					// opens it. On iOS, spaces are encoded as %20 first. Errors are ignored, so a
					// failed lookup opens nothing.
					DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>()
				   {
					  new Param("Session", DataManager.SessionId),
					  new Param("ContainerName", "documents"),
					  new Param("FileName", test.ClassId)
				   }, resDoc =>
					{
						try
						{
							var blobResult = DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(resDoc);

							var URI = blobResult.Value;

							if (!string.IsNullOrWhiteSpace(URI))
							{
								if (Device.RuntimePlatform == Device.iOS)
								{
									URI = URI.Replace(" ", "%20");
								}

								Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(URI);
							}
						}
						catch
						{

						}
					});
				};

				BoxView b_Box = new BoxView()
				{
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Start,
					HeightRequest = 20,
					WidthRequest = 20
				};

				Grid g_Details = new Grid()
				{
					Margin = 5,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Start,
					HeightRequest = 20,
					WidthRequest = 20,
				};

				g_Details.Children.Add(new CachedImageExtended()
				{
					Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Cross.png"),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
				});

				g_Details.Children.Add(new BoxView()
				{
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand
				});

				TapGestureRecognizer grCross = new TapGestureRecognizer();

				// Removal is refused while uploading, or when the tile or the upload is already
				// gone, so a double tap cannot remove twice. After confirmation, the tile and its
				// upload are removed together.
				grCross.Tapped += (sender, e) =>
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						if (sl_Docs == null || !sl_Docs.Children.Contains(imageContainer) || fileUploads.Contains(upload) == false || isUploading == true)
						{
							return;
						}

						var remove = await DisplayAlert("Notice".GetTranslationText(DataManager), "Are you sure you want to remove this image".GetTranslationText(DataManager) + "?", "Yes".GetTranslationText(DataManager), "Cancel".GetTranslationText(DataManager));

						if (!remove)
						{
							return;
						}

						sl_Docs.Children.Remove(imageContainer);
						fileUploads.Remove(upload);
					});
				};

				g_Details.GestureRecognizers.Add(grCross);

				imageContainer.Children.Add(c_Image);
				imageContainer.Children.Add(b_Box);

				// The remove cross is added only when the upload still holds bytes.
				if (upload.BytesToUpload.Count > 0)
				{
					imageContainer.Children.Add(g_Details);
				}

				sl_Docs.Children.Add(imageContainer);
			});
		}

		/// <summary>
		/// Called when the current file has no bytes left. It asks the service to finish the blob
		/// named UploadId_FileName.Extension, for example "42_plan.pdf", then continues in
		/// CompleteAttachingDocs.
		/// </summary>
		void CompleteUpload()
		{
			DataManager.DataAccess.GetData("CompleteUploadToAzureStorage", new List<Param>
				{
					new Param("Session", DataManager.SessionId),
					new Param("FileName", _currentFileUpload.UploadId + "_" + _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention),
					new Param("Container", "documents")
				}, CompleteAttachingDocs);
		}
		/// <summary>
		/// Decides what follows a finished file. With a result, which comes after CompleteUpload,
		/// it reads the result and starts the next file if any upload still holds bytes. Without a
		/// result, which happens when InsertNextDocument finds nothing left or InsertDocument
		/// returned no id, it goes straight to success.
		/// </summary>
		void CompleteAttachingDocs(IAsyncResult result = null)
		{
			if (result != null)
			{
				DataManager.DataAccess.GetObject<JObject>(result);
				if (fileUploads.Any(f => f.BytesToUpload != null && f.BytesToUpload.Count != 0))
				{
					InsertNextDocument();
					return;
				}
			}

			SuccessAndNavigateBack();
		}

		/// <summary>
		/// Final step of a save, run on the main thread. It hides the overlay and, for an edit,
		/// removes the old record matched by id from the parent's list. It then adds a record
		/// rebuilt from the form values, with id returnId for a new record, ProductId 0 and Active
		/// 1. Last it redraws the parent list, confirms and pops this page.
		/// </summary>
		void SuccessAndNavigateBack()
        {
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (OverlayController != null && OverlayController.IsOverlayVisible())
				{
					OverlayController.HideOverlay();
				}

				if(tr_TrainingRecordId != null)
                {
					t_Parent.l_TrainingRecords.Remove(t_Parent.l_TrainingRecords.FirstOrDefault(f => f.TrainingRecordId == tr_TrainingRecordId.TrainingRecordId));
				}

				t_Parent.l_TrainingRecords.Add(new TrainingRecord
				{
					Active = 1,
					Description = e_Description.Text,
					Department = e_Department.Text,
					Location = e_Location.Text,
					Comments = e_Comments.Text,
					CreateDate = tr_TrainingRecordId != null ? tr_TrainingRecordId.CreateDate : DateTime.Now,
					CreateId = tr_TrainingRecordId != null ? tr_TrainingRecordId.CreateId : DataManager.MultiUser.MultiUserId,
					AmendDate = DateTime.Now,
					AmendId = DataManager.MultiUser.MultiUserId,
					EndDate = dp_EndDate.Date,
					MultiUserId = i_CurrentMultiUserId,
					Outcome = e_Outcome.Text,
					ProductId = 0,
					StartDate = dp_StartDate.Date,
					Supplier = e_Supplier.Text,
					TrainingRecordId = tr_TrainingRecordId != null ? tr_TrainingRecordId.TrainingRecordId : returnId
				});

				t_Parent.DrawListView(t_Parent.l_TrainingRecords);

				await DisplayAlert("Success".GetTranslationText(DataManager), "Record saved successfully".GetTranslationText(DataManager), "OK");
				await Navigation.PopAsync();
			});						
		}

		/// <summary>
		/// Sends the next chunk of the current file. Up to ChunkSize bytes are taken from the front
		/// and removed from the list, so the list shrinks to empty. CurrentChunk is incremented
		/// before sending, so chunks are numbered from 1. For a 2500-byte file and a ChunkSize of
		/// 1000, chunks 1, 2 and 3 carry 1000, 1000 and 500 bytes; the fourth call finds the list
		/// empty and calls CompleteUpload.
		/// </summary>
		void UploadNextChunk()
		{
			// A null current file, or one with no bytes left, also ends the file, so a zero-byte
			// file goes straight to completion.
			if (_currentFileUpload == null || _currentFileUpload.BytesToUpload == null || _currentFileUpload.BytesToUpload.Count == 0)
			{
				CompleteUpload();
				return;
			}

			var bytesToSend = _currentFileUpload.BytesToUpload.Take(_currentFileUpload.ChunkSize).ToArray();

			_currentFileUpload.BytesToUpload.RemoveRange(0, bytesToSend.Length);

			_currentFileUpload.CurrentChunk++;

			DataManager.DataAccess.GetData("UploadChunkToAzureStorage", new List<Param>
			{
				new Param("Session", DataManager.SessionId),
				new Param("FileName", _currentFileUpload.UploadId + "_" + _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention),
				new Param("Container", "documents"),
				new Param("ChunkNo", _currentFileUpload.CurrentChunk),
				new Param("BytesBase64String", Convert.ToBase64String(bytesToSend))
			}, UploadFilePartCompleted);
		}

		/// <summary>
		/// Only the exact reply "Success" sends the next chunk. Any other text is shown to the user
		/// as the failure detail, and an empty reply shows a generic error. Both of these clear
		/// isUploading and hide the overlay, and the chain stops there. Exceptions go to
		/// DataManager.GenericFaultHandling.
		/// </summary>
		void UploadFilePartCompleted(IAsyncResult result)
		{
			try
			{
				var sr = DataManager.DataAccess.GetObject<StringResult>(result);

				if (!string.IsNullOrWhiteSpace(sr.Value))
				{
					if (sr.Value == "Success")
					{
						UploadNextChunk();
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							isUploading = false;

							OverlayController?.HideOverlay();

							DisplayAlert("Upload Failed".GetTranslationText(DataManager), "Failed to upload documents to this message, details below".GetTranslationText(DataManager) + ":\n\n" + sr.Value, "OK");
						});
					}
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						isUploading = false;

						OverlayController?.HideOverlay();

						DisplayAlert("Upload Failed".GetTranslationText(DataManager), "An unknown error occured while uploading documents to this message, sorry about that".GetTranslationText(DataManager), "OK");
					});
				}
			}
			catch (Exception e)
			{
				DataManager.GenericFaultHandling(e);
			}
		}

		/// <summary>
		/// Starts the next file: the first upload that still holds bytes, so files already emptied
		/// by UploadNextChunk are skipped. It registers the document against the saved record
		/// through InsertDocument, with ItemId returnId and the name FileName.Extension. It also
		/// sets isUploading, which blocks attaching and removing.
		/// </summary>
		void InsertNextDocument()
		{
			_currentFileUpload = fileUploads.FirstOrDefault(d => d.BytesToUpload != null && d.BytesToUpload.Count > 0);

			if (_currentFileUpload == null)
			{
				CompleteAttachingDocs();
				return;
			}

			isUploading = true;

			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertDocument", new List<Param>
			{
				new Param("MultiUserId", i_CurrentMultiUserId),
				new Param("DocumentType", "TrainingRecord"),
				new Param("FileName", _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention),
				new Param("CreateId", DataManager.MultiUser.MultiUserId),
				new Param("ItemId", returnId),
				new Param("Active", 1)
			}, InsertDocumentCompleted);
		}
		/// <summary>
		/// Stores the new document id as UploadId, which prefixes the storage file name, then
		/// begins chunking. An empty result goes to CompleteAttachingDocs with no result, which
		/// ends the save as a success.
		/// </summary>
		void InsertDocumentCompleted(IAsyncResult result)
		{
			try
			{
				var list = DataManager.DataAccess.GetList<NewIdObj>(result);

				if (list == null || list.Count == 0)
				{
					CompleteAttachingDocs();
					return;
				}

				_currentFileUpload.UploadId = list[0].NewId;

				UploadNextChunk();
			}
			catch (Exception e)
			{
				DataManager.GenericFaultHandling(e);
			}
		}

	}
}
