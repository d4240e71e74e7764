/*
 * Shows a page where admin users edit numeric configuration values and save them back one record
 * at a time. It works in two modes. With no changeable list, the constructor finds parent records
 * with key 250, then makes two chained procedure calls to load descriptions and values for those
 * parents. With a list, it builds rows directly from records whose Value holds
 * "number;description". When an entry loses focus, the handler writes its normalized text into the
 * matching record and queues it in l_ConfigToUpdate. Save sends the queue head, and each success
 * callback removes that head and sends the next until the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class PointManager : MenuContainerPage
	{
		/// <summary>
		/// Key-251 records from the first call; each one drives a row, provided a value record
		/// shares its Parent_Id.
		/// </summary>
		List<Generic_Configuration> l_OnTheSpotDescriptions = new List<Generic_Configuration>();
		/// <summary>
		/// Key-252 records holding the editable numbers; rows match them by Parent_Id, and the
		/// focus handler finds them again by Id.
		/// </summary>
		List<Generic_Configuration> l_OnTheSpotValues = new List<Generic_Configuration>();
        DataManager dataManager;
        readonly Options Options;
		readonly ActivityIndicator ai_Loader;
		readonly ScrollView sv_Page = new ScrollView();
		readonly StackLayout sl_Gift = new StackLayout { Padding = 0, Margin = 0 };
		/// <summary>
		/// Records waiting to be saved, sent from index 0; an Id is queued at most once, because
		/// later edits update the queued instance instead of adding it again.
		/// </summary>
		readonly List<Generic_Configuration> l_ConfigToUpdate = new List<Generic_Configuration>();
        readonly Button btn_Save;
		/// <summary>
		/// Null selects the Miles mode and non-null the Prizes mode; both the constructor and the
		/// focus handler branch on it.
		/// </summary>
		List<Generic_Configuration> l_ChangeableProperties;
		/// <summary>
		/// Noun used in the save alerts; it becomes "Prizes" when a changeable list is given.
		/// </summary>
		string s_DefaultMiles = "Miles";

		/// <summary>
		/// Builds a three-row grid: the message and divider in row 0, the scrolling rows with the
		/// loader over them in row 1, and a 55-unit save button in row 2.
		/// </summary>
		public PointManager(DataManager dm, Options options, PointsHub ph_Home, List<Generic_Configuration> ChangeableProperties = null) : base(false)
		{
			dataManager = dm;
			Options = options;
			l_ChangeableProperties = ChangeableProperties;
            BackgroundColor = Color.White;
			ai_Loader = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsRunning = true, IsVisible = true, Color = dm.Options.ActivityIndicatorColor };

			Grid grid_Main = new Grid();
			grid_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grid_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			grid_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });

			string s_Message = "Admin users can change the value of Miles for the below gifts, when and where appropriate";
			if (l_ChangeableProperties != null)
			{
				s_DefaultMiles = "Prizes";
				s_Message = "Admin users can change the value of Prizes for the below, when and where appropriate";
			}

			grid_Main.Children.Add(new Label { Text = s_Message, FontFamily = options.TextFamily, FontSize = 18, TextColor = options.DarkerGrey, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Margin = 10 });
			// Added without a row, so it shares row 0 with the message and is pinned to that row's
			// bottom edge.
			grid_Main.Children.Add(new BoxView { HeightRequest = 2, BackgroundColor = options.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, Margin = new Thickness(15, 0) });

			// Starts disabled so nothing can be saved before rows exist; both build paths enable
			// it once rows are added.
			btn_Save = new Button { FontFamily = Options.TextFamily, TextColor = Color.Black, BackgroundColor = Color.Yellow, Margin = 0, BorderWidth = 0, BorderRadius = 0, Text = "SAVE", IsEnabled = false };

			sv_Page.Content = sl_Gift;
            grid_Main.Children.Add(sv_Page, 0, 1);
			// Placed in the same cell as the scroll view, so it covers the list until it is
			// hidden.
			grid_Main.Children.Add(ai_Loader, 0, 1);
            grid_Main.Children.Add(btn_Save, 0, 2);
			btn_Save.Clicked += Btn_Save_Clicked;
			Content = grid_Main;

			if (l_ChangeableProperties == null)
			{
				// The Ids of these parent records form the Parent_Id_List sent in both procedure
				// calls below.
				List<Generic_Configuration> l_OnTheSpot = dataManager.MultiUser.GenericConfigMultiLevel.Where(w => w.Generic_Configuration_Key_Id == 250).ToList();
				dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param> { new Param("Id", null), new Param("Generic_Configuration_Table_Id", 17), new Param("Generic_Configuration_Key_Id", 251), new Param("Parent_Id_List", "idlist", l_OnTheSpot.Select(s => (object)s.Id).ToArray(), "Input") }, ar =>
						{
							l_OnTheSpotDescriptions = dataManager.DataAccess.GetList<Generic_Configuration>(ar, true, null);
							// Nested inside the first callback so the descriptions are loaded
							// before the values are fetched and rows are built.
							dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param> { new Param("Id", null), new Param("Generic_Configuration_Table_Id", 17), new Param("Generic_Configuration_Key_Id", 252), new Param("Parent_Id_List", "idlist", l_OnTheSpot.Select(s => (object)s.Id).ToArray(), "Input") }, ar2 =>
							{
								l_OnTheSpotValues = dataManager.DataAccess.GetList<Generic_Configuration>(ar2, true, null);
								// Controls are created and the loader is hidden on the main
								// thread, since the callback's thread is not known.
								Device.BeginInvokeOnMainThread(() =>
								{
									foreach (Generic_Configuration gc in l_OnTheSpotDescriptions)
									{
										// gc_Description is the parent record, shown bold as the
										// title, and gc's own text is shown beneath it.
										Generic_Configuration gc_Description = l_OnTheSpot.FirstOrDefault(f => f.Id == gc.Parent_Id);
										Generic_Configuration gc_Value = l_OnTheSpotValues.FirstOrDefault(f => f.Parent_Id == gc.Parent_Id);
										if (gc_Value != null)
										{
											Grid grid_Config = new Grid { ClassId = gc_Value.Id.ToString(), BackgroundColor = Color.White, Margin = new Thickness(5, 0, 5, 10) };
											StackLayout sl_Text = new StackLayout { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 5, 100, 5) };
											sl_Text.Children.Add(new Label { Text = gc_Description.Value, FontAttributes = FontAttributes.Bold, FontFamily = options.TextFamily, FontSize = 15, TextColor = options.DarkerGrey });
											sl_Text.Children.Add(new Label { Text = gc.Value, FontFamily = options.TextFamily, FontSize = 15, TextColor = options.DarkGrey });
											grid_Config.Children.Add(sl_Text);

											int i_Value = 0;
											// A value that does not parse as a positive integer
											// leaves the entry read-only: "0" or "abc" gives 0 and
											// disables it, while "15" stays editable.
											Int32.TryParse(gc_Value.Value, out i_Value);
											Entry e_Value = new Entry { HeightRequest = 40, Text = gc_Value.Value, FontFamily = options.TextFamily, TextColor = options.DarkerGrey, FontSize = 15, WidthRequest = 80, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, ClassId = gc_Value.Id.ToString(), BackgroundColor = options.LightGrey, HorizontalTextAlignment = TextAlignment.Center, Keyboard = Keyboard.Numeric, IsEnabled = i_Value > 0 };
											grid_Config.Children.Add(e_Value);
											e_Value.Unfocused += E_Value_Unfocused;

											grid_Config.Children.Add(new BoxView { HeightRequest = 2, BackgroundColor = options.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End });
											sl_Gift.Children.Add(grid_Config);
										}
									}
									ai_Loader.IsVisible = false;
									ai_Loader.IsRunning = false;
									btn_Save.IsEnabled = true;
								});
							});
						});
				// Returns so the prize-mode build below runs only when a changeable list was
				// passed.
				return;
			}

			Device.BeginInvokeOnMainThread(() =>
			{
				foreach (Generic_Configuration gc in l_ChangeableProperties)
				{
					// Splits at the first ';', so "500;Gold" gives value "500" and description
					// "Gold"; a Value with no ';' makes IndexOf return -1 and Substring throw.
					string value = gc.Value.Substring(0, gc.Value.IndexOf(";"));
                    string description = gc.Value.Substring(gc.Value.IndexOf(";") + 1);

                    Grid grid_Config = new Grid { ClassId = gc.Id.ToString(), BackgroundColor = Color.White, Margin = new Thickness(5, 0, 5, 10) };
                    StackLayout sl_Text = new StackLayout { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 5, 100, 5) };
                    sl_Text.Children.Add(new Label { Text = description, FontAttributes = FontAttributes.Bold, FontFamily = options.TextFamily, FontSize = 15, TextColor = options.DarkerGrey });
                    grid_Config.Children.Add(sl_Text);

                    // AutomationId keeps the description so the focus handler can rebuild the
                    // "value;description" text.
                    Entry e_Value = new Entry { HeightRequest = 40, AutomationId = description, Text = value, FontFamily = options.TextFamily, TextColor = options.DarkerGrey, FontSize = 15, WidthRequest = 80, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, ClassId = gc.Id.ToString(), BackgroundColor = options.LightGrey, HorizontalTextAlignment = TextAlignment.Center, Keyboard = Keyboard.Numeric };
                    grid_Config.Children.Add(e_Value);
                    e_Value.Unfocused += E_Value_Unfocused;

                    grid_Config.Children.Add(new BoxView { HeightRequest = 2, BackgroundColor = options.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End });
					sl_Gift.Children.Add(grid_Config);
				}
				ai_Loader.IsVisible = false;
				ai_Loader.IsRunning = false;
				btn_Save.IsEnabled = true;
			});
		}

		/// <summary>
		/// Normalizes the text before storing it: blank becomes "0", then any text parsing to 0
		/// becomes "1". For example, "abc" fails to parse, gives 0 and is replaced by "1", while
		/// "-5" is kept.
		/// </summary>
		void E_Value_Unfocused(object sender, EventArgs e)
		{
			Entry e_Sender = (Entry)sender;

			if (string.IsNullOrWhiteSpace(e_Sender.Text))
				e_Sender.Text = "0";

			int i_Value = 0;
			Int32.TryParse(e_Sender.Text, out i_Value);
			if (i_Value == 0)
				e_Sender.Text = "1";

			if (l_ChangeableProperties == null)
			{
				// ClassId holds the record Id as text, which is how the entry is tied back to its
				// value record.
				var gc_ToUpdate = l_OnTheSpotValues.FirstOrDefault(f1 => f1.Id.ToString() == e_Sender.ClassId);
				// The first edit writes into the source record and queues it; a later edit of the
				// same Id overwrites the queued record's Value instead.
				if (l_ConfigToUpdate.Count(cw => cw.Id == gc_ToUpdate.Id) == 0)
				{
					gc_ToUpdate.Value = e_Sender.Text;
					l_ConfigToUpdate.Add(gc_ToUpdate);
				}
				else
					l_ConfigToUpdate.FirstOrDefault(f => f.Id == gc_ToUpdate.Id).Value = e_Sender.Text;
			}
			else
			{
				var gc_ToUpdatePrize = l_ChangeableProperties.FirstOrDefault(f1 => f1.Id.ToString() == e_Sender.ClassId);
				if (l_ConfigToUpdate.Count(cw => cw.Id == gc_ToUpdatePrize.Id) == 0)
				{
					// Restores the stored "number;description" form using the description kept in
					// AutomationId.
					gc_ToUpdatePrize.Value = e_Sender.Text + ";" + e_Sender.AutomationId;
					l_ConfigToUpdate.Add(gc_ToUpdatePrize);
				}
				else
					l_ConfigToUpdate.FirstOrDefault(f => f.Id == gc_ToUpdatePrize.Id).Value = e_Sender.Text + ";" + e_Sender.AutomationId;
			}
		}

        void Btn_Save_Clicked(object sender, EventArgs e)
		{
            // With nothing queued, only a warning is shown and no call is made.
            if (l_ConfigToUpdate.Count > 0)
            {
                btn_Save.IsEnabled = false;
                ai_Loader.IsVisible = true;
                ai_Loader.IsRunning = true;
                // Only the queue head is sent here; UpdateGenericConfigValues sends the rest one
                // after another.
                Generic_Configuration gc = l_ConfigToUpdate.First();
                UpdateGenericConfigValues(gc);
            }
            else
                DisplayAlert("Warning", "There are no " + s_DefaultMiles + " to be updated", "OK");
		}

		/// <summary>
		/// Sends one record with the current multi-user Id as Amend_Id. The callback removes index
		/// 0, which is the record just sent, and recurses on the new head until the queue is empty.
		/// </summary>
		void UpdateGenericConfigValues(Generic_Configuration gc_Call)
		{
			dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Update_Generic_Configuration", new List<Param> { new Param("Id", gc_Call.Id), new Param("Parent_Id", gc_Call.Parent_Id), new Param("Generic_Configuration_Table_Id", gc_Call.Generic_Configuration_Table_Id), new Param("Generic_Configuration_Key_Id", gc_Call.Generic_Configuration_Key_Id), new Param("Value", gc_Call.Value), new Param("Amend_Id", dataManager.MultiUser.MultiUserId) }, result =>
			{
				try
				{
					// The parsed ids are not used; any exception from parsing or from starting the
					// next call lands in the catch below.
					dataManager.DataAccess.GetList<NewIdObj>(result, true, null);
					// On failure the record stays at the head, so pressing Save again resends it,
					// while records already saved are no longer queued.
					l_ConfigToUpdate.RemoveAt(0);
					if (l_ConfigToUpdate.Count > 0)
						UpdateGenericConfigValues(l_ConfigToUpdate.First());

					else
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							ai_Loader.IsVisible = false;
							ai_Loader.IsRunning = false;
							await DisplayAlert("Success", s_DefaultMiles + " have been updated successfully", "OK");
							// Leaves the page only after the success alert has been dismissed.
							await Navigation.PopAsync();
						});
					}
				}
				catch (Exception)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						ai_Loader.IsVisible = false;
						ai_Loader.IsRunning = false;
                        // Re-enables Save so the user can correct values and retry with the
                        // remaining queue.
                        btn_Save.IsEnabled = true;
						DisplayAlert("Oops!", "Something went wrong. Please check the values you have entered and try again", "OK");
					});
				}
			});
		}
	}
}
