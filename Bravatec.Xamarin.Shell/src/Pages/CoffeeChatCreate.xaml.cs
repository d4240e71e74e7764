/*
 * Builds the page for requesting a coffee chat, with fields for date, start and end time, topic,
 * location, recipients and notes. The constructor creates every control and wires each change
 * event to a handler. Each handler copies the value into a Selected* field and re-runs
 * CheckCanSubmit, which enables the submit button once every field is filled. Topics load
 * asynchronously when the page is built. Recipients are searched as the user types, with a 200 ms
 * timer that drops stale queries. Submitting shows an overlay, validates times and lengths, and
 * posts the request; a reply Id of -1 lets the user resend it with forceExecute set to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Core.Models.Api.CoffeeChat;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell.Pages
{
    public class CoffeeChatCreate : CorePage
    {
        /// <summary>
        /// Ten-row grid placed inside the scroll view; each row holds one form field, spinner or
        /// the notes block.
        /// </summary>
        private Grid Form;
        /// <summary>
        /// Holds the free-text topic entry and is shown only while the selected topic is
        /// TopicOtherId.
        /// </summary>
        private Grid TopicOther;
        /// <summary>
        /// The pickers start hidden and are opened through Focus when their row is tapped, while
        /// the matching *Value label shows the chosen value in the same cell.
        /// </summary>
        private DatePicker DatePicker;
        private TimePickerExtended StartTimePicker;
        private TimePickerExtended EndTimePicker;
        private Picker TopicPicker;
        private Entry LocationEntry;
        private Entry TopicOtherEntry;
        private Editor NotesEditor;
        private Bravatec.Xamarin.Forms.Controls.AutoCompletePicker RecipientPicker;
        private Label DateValue;
        private Label StartTimeValue;
        private Label EndTimeValue;
        private Label TopicValue;
        /// <summary>
        /// Receives one child grid per selected recipient, each with a name label and a remove
        /// icon.
        /// </summary>
        private Grid RecipientValues;
        private Button Submit;
        private DataManager DataManager;
        private readonly Api Api;
        private ActivityIndicator ActivityIndicator;
        /// <summary>
        /// Spinner in form row 4, running from construction until GetAvailableTopics finishes.
        /// </summary>
        private ActivityIndicator ai_Topic;
        /// <summary>
        /// Spinner in form row 7, started by GetValidRecipients and stopped by
        /// RemoveActivityLoader.
        /// </summary>
        private ActivityIndicator ai_Recipient;

        // Select api data
        private List<CoffeeChatTopic> Topics = new List<CoffeeChatTopic>();
        /// <summary>
        /// Latest search results, reduced to one entry per MultiUserId.
        /// </summary>
        private List<CoffeeChatValidRecipient> recipients;

        /// <summary>
        /// Response shape for the recipient search; only Users is read to build the suggestion
        /// list.
        /// </summary>
        private class ValidRecipientResult { public List<CoffeeChatValidRecipient> Users { get; set; } public int RecordCount { get; set; } }

        // Form data
        private DateTime? SelectedDate;
        /// <summary>
        /// Each Selected* value stays null until its control raises a change, and CheckCanSubmit
        /// requires all of them to be set.
        /// </summary>
        private TimeSpan? SelectedStartTime;
        private TimeSpan? SelectedEndTime;
        private string SelectedLocation;
        private long? SelectedTopic;
        /// <summary>
        /// Recipient ids in selection order; RecipientSelected keeps it free of duplicates.
        /// </summary>
        private List<int> SelectedRecipients = new List<int>();
        /// <summary>
        /// Topic id whose selection reveals the TopicOther entry, requires its text on submit and
        /// adds it to the length checks.
        /// </summary>
        private readonly int TopicOtherId = 13764;

        /// <summary>
        /// True when the page width is under 325; for example, 320 makes BuildInputLabel use font
        /// size 13 instead of 14.
        /// </summary>
        private bool smallScreen;
        /// <summary>
        /// Set by the first CheckCanSubmit call, which follows any field change; from then on the
        /// back button asks for confirmation.
        /// </summary>
        bool CheckedSubmit;
        // Display Loader
        public ILoadingOverlayControl OverlayController => _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
        /// <summary>
        /// The getter above resolves this from DependencyService and resolves again on later
        /// accesses while it is still null, so ShowOverlay and HideOverlay check it for null.
        /// </summary>
        private ILoadingOverlayControl _overlayController;
        /// <summary>
        /// Read once, when the page object is created, from the application's current main page.
        /// </summary>
        double screenWidth = Application.Current.MainPage.Width;
        /// <summary>
        /// Newest search text longer than two characters; each pending search timer compares its
        /// own query against it.
        /// </summary>
        string s_SearchTerm = "";
        DateTime dt_SearchTime = DateTime.Now;
        /// <summary>
        /// Set when a picked time had non-quarter minutes, so an alert is shown after the value is
        /// snapped.
        /// </summary>
        bool b_TimePickedIntervalChanged = false;

        /// <summary>
        /// Returns true to consume the back press once the form has been touched, and returns false
        /// otherwise so default navigation proceeds.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (CheckedSubmit)
            {
                // The confirmation is awaited inside a main-thread lambda because this override
                // must return its bool at once; choosing Yes pops the page.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("Warning", "Leave without creating a chat?", "Yes", "No"))
                        await Navigation.PopAsync();
                });
                return true;
            }
            else
            {
                return false;
            }
        }

        public CoffeeChatCreate(DataManager dataManager)
        {
            ShowHint = false;
			EnableBackButtonOverride = true;
			// The navigation bar is shown only on iOS.
			NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == "iOS");
            DataManager = dataManager;
            Api = new Api(DataManager);

            // Not awaited, so the constructor carries on; when the call returns,
            // GetAvailableTopics replaces TopicPicker.ItemsSource and stops ai_Topic.
            GetAvailableTopics();

            // Must be set before BuildInputLabel is first called below, because that method reads
            // it for the font size.
            smallScreen = screenWidth < 325;


            
            // Visible and running at start; GetAvailableTopics hides it whether or not the call
            // succeeds.
            ai_Topic = new ActivityIndicator
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true,
                IsRunning = true
            };

            // Starts hidden until a recipient search begins.
            ai_Recipient = new ActivityIndicator
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                IsRunning = false
            };


            // Date
            DatePicker = new DatePicker
            {
                TextColor = this.DataManager.Options.CoffeeChatDarkText,
                FontSize = 14,
                IsVisible = false,
                MaximumDate = DateTime.Now.AddYears(2),
                MinimumDate = DateTime.Today

            };
            // Start Time
            StartTimePicker = new TimePickerExtended
            {
                TextColor = this.DataManager.Options.CoffeeChatDarkText,
                FontSize = 14,
                IsVisible = false
            };
            // End Time
            EndTimePicker = new TimePickerExtended
            {
                TextColor = this.DataManager.Options.CoffeeChatDarkText,
                FontSize = 14,
                IsVisible = false
            };
            // Location
            LocationEntry = new BorderlessEntry
            {
                TextColor = this.DataManager.Options.CoffeeChatDarkText,
                FontSize = 14,
                IsVisible = false,
                MaxLength = 255,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White
            };
            // Bound to the Topics list and shows each topic's Label; TopicChanged indexes Topics
            // by SelectedIndex, so the two must stay the same list.
            TopicPicker = new Picker
            {
                TextColor = this.DataManager.Options.CoffeeChatDarkText,
                FontSize = 14,
                ItemsSource = Topics,
                ItemDisplayBinding = new Binding("Label"),
                IsVisible = false
            };
            // Notes
            NotesEditor = new Editor
            {
                TextColor = this.DataManager.Options.CoffeeChatDarkText,
                FontSize = 14,
                HeightRequest = 150,
                MaxLength = 255,
                BackgroundColor = Color.White
            };
            // Notes are required, so each edit re-checks whether the form can be submitted.
            NotesEditor.TextChanged += delegate
            {
                CheckCanSubmit();
            };

            TopicOtherEntry = new Entry
            {
                TextColor = this.DataManager.Options.CoffeeChatDarkText,
                FontSize = 14,
                Placeholder = "Other...",
                MaxLength = 255,
                BackgroundColor = Color.White
            };

            // Ten equal star rows, filled in order with date, start time, end time, topic, other
            // topic, location, recipient, suggestions, notes and the submit spinner.
            Form = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)}
                },
                RowSpacing = 1
            };

            RecipientPicker = new Bravatec.Xamarin.Forms.Controls.AutoCompletePicker
            {
                IsVisible = false
            };
            // Searches only when the text is longer than two characters; for example, "ab" does
            // nothing and "abc" starts a search. The term is stored before the call so that
            // earlier pending timers see their query is stale.
            RecipientPicker.TextChanged += delegate (object sender, Bravatec.Xamarin.Forms.Controls.AutoCompleteTextChangedEventArgs e)
            {
                if (e.NewTextValue.Length > 2)
                {
                    s_SearchTerm = e.NewTextValue;
                    GetValidRecipients(e.NewTextValue);
                }
                            
            };

            // Hands over the chosen id and text; the "No match found" placeholder carries id -1,
            // which RecipientSelected ignores.
            RecipientPicker.ItemSelected += delegate (object sender, Bravatec.Xamarin.Forms.Controls.AutoCompleteItemSelectedEventArgs e)
            {
                RecipientSelected(e.Id, e.Text);
            };



            // Events

            DatePicker.DateSelected += delegate { DateChanged(); };
            // The time pickers are watched through PropertyChanged filtered to "Time", so each new
            // time updates its label and Selected* field.
            StartTimePicker.PropertyChanged += delegate (object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Time") StartTimeChanged();
            };
            EndTimePicker.PropertyChanged += delegate (object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Time") EndTimeChanged();
            };
            TopicPicker.SelectedIndexChanged += delegate { TopicChanged(); };
            LocationEntry.TextChanged += delegate { LocationChanged(); };

            // These labels share grid column 2 with the hidden pickers and show the chosen values.
            DateValue = BuildInputLabel();
            StartTimeValue = BuildInputLabel();
            EndTimeValue = BuildInputLabel();
            TopicValue = BuildInputLabel();

            RecipientValues = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };

            // Each field row holds an icon, a bold key label, the picker and its value label, and
            // an arrow; tapping anywhere on the row focuses that element.
            Grid dateField = BuildFormElementGrid(NewFormIconImage("Bravatec.Xamarin.Shell.Images.date.png"), NewFormFieldLabel("Date:"), DatePicker, DateValue, NewArrowImage(), new Command(() => FocusFormElement(FormElement.Date)));

            Grid startTimeField = BuildFormElementGrid(NewFormIconImage("Bravatec.Xamarin.Shell.Images.time.png"), NewFormFieldLabel("Proposed Start Time:"), StartTimePicker, StartTimeValue, NewArrowImage(), new Command(() => FocusFormElement(FormElement.StartTime)));

            Grid endTimeField = BuildFormElementGrid(NewFormIconImage("Bravatec.Xamarin.Shell.Images.time.png"), NewFormFieldLabel("Proposed End Time:"), EndTimePicker, EndTimeValue, NewArrowImage(), new Command(() => FocusFormElement(FormElement.EndTime)));

            Grid topicField = BuildFormElementGrid(NewFormIconImage("Bravatec.Xamarin.Shell.Images.info.png"), NewFormFieldLabel("Topic:"), TopicPicker, TopicValue, NewArrowImage(), new Command(() => FocusFormElement(FormElement.Topic)));

            TopicOther = new Grid()
            {
                Children = { TopicOtherEntry },
                BackgroundColor = Color.White,
                Padding = new Thickness(50, 5, 10, 5),
                IsVisible = false
            };
            // Location and recipients pass a null picker, because the value view itself is the
            // input or the list of chosen recipients.
            Grid locationField = BuildFormElementGrid(NewFormIconImage("Bravatec.Xamarin.Shell.Images.location.png"), NewFormFieldLabel("Location:"), null, LocationEntry, NewArrowImage(), new Command(() => FocusFormElement(FormElement.Location)));
            // The recipient icon is drawn at 0.25 opacity.
            Grid recipientField = BuildFormElementGrid(NewFormIconImage("Bravatec.Xamarin.Shell.Images.QuizLeaderboard1.png", 0.25f), NewFormFieldLabel("Recipient:"), null, RecipientValues, NewArrowImage(), new Command(() => FocusFormElement(FormElement.Recipients)));

            // Star row for the label and auto row for the framed editor.
            Grid notesField = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Auto)}
                },
                BackgroundColor = Color.White,
                Padding = new Thickness(25),
                GestureRecognizers = { new TapGestureRecognizer()
                {
                    // Tapping the notes area hides the recipient suggestion list.
                    Command = new Command(() => { RecipientPicker.IsVisible = false; })
                }
                }
            };
            notesField.Children.Add(new Label { Text = "Notes:", TextColor = this.DataManager.Options.CoffeeChatLightText, FontSize = 14 }, 0, 0);
            notesField.Children.Add(new Frame { Content = NotesEditor, Padding = 0, BorderColor = Color.FromHex("E6E6E6"), HasShadow = false }, 0, 1);
            ActivityIndicator = new ActivityIndicator
            {
                Color = dataManager.Options.ActivityIndicatorColor,
                IsRunning = false,
                Margin = new Thickness(0, 20),
                HorizontalOptions = LayoutOptions.Center
            };
            Submit = new Button
            {
                Text = "Send Request",
                BackgroundColor = this.DataManager.Options.CoffeeChatButtonColour,
                TextColor = Color.FromHex("FFFFFF"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 14
            };

            // Stays disabled until CheckCanSubmit finds every field filled.
            Submit.IsEnabled = false;

            Submit.Clicked += Submit_Clicked;
            
            Form.Children.Add(dateField, 0, 0);
            Form.Children.Add(startTimeField, 0, 1);
            Form.Children.Add(endTimeField, 0, 2);
            Form.Children.Add(topicField, 0, 3);
            // TopicOther and the topic spinner share row 4, and the recipient picker and its
            // spinner share row 7.
            Form.Children.Add(new StackLayout() { Children = { TopicOther }, Spacing = 0 }, 0, 4);
            Form.Children.Add(ai_Topic, 0, 4);
            Form.Children.Add(locationField, 0, 5);
            Form.Children.Add(recipientField, 0, 6);
            Form.Children.Add(RecipientPicker, 0, 7);
            Form.Children.Add(ai_Recipient, 0, 7);
            Form.Children.Add(notesField, 0, 8);
            Form.Children.Add(ActivityIndicator, 0, 9);

            // An auto-height row for the scrolling form and a fixed 50-unit row, so the submit
            // button stays outside the scroll view.
            var pageActual = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition() {Height = new GridLength(50) }
                },
                Padding = new Thickness(0, 10, 0, 0),
                BackgroundColor = Color.FromHex("f2f2f2")
            };
            var pageScrollable = new ScrollView
            {
                Padding = 0,
                Margin = 0,
            };
            pageScrollable.Content = Form;
            pageActual.Children.Add(pageScrollable, 0, 0);
            pageActual.Children.Add(Submit, 0, 1);


            Title = "REQUEST A COFFEE CHAT";
            Content = pageActual;

            // On Android this snapping handler becomes a second PropertyChanged subscriber on both
            // pickers. Handlers run in subscription order, so StartTimeChanged or EndTimeChanged
            // first sees the raw time, then the snapped assignment raises "Time" again and records
            // the quarter-hour value.
            if (Device.RuntimePlatform == "Android")
            {
                StartTimePicker.PropertyChanged += StartTimePicker_PropertyChanged;
                EndTimePicker.PropertyChanged += StartTimePicker_PropertyChanged;
            }
        }

        /// <summary>
        /// Snaps the sender's time up to the next quarter hour. It ignores PropertyName, so any
        /// property change on either picker re-applies the snap, which leaves quarter values
        /// unchanged.
        /// </summary>
        private void StartTimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TimePickerExtended picker = (TimePickerExtended)sender;

            List<int> perQuarter = new List<int>() { 0, 15, 30, 45 };

            var time = picker.Time;

            // Round time up to the next quarter as only 15 min intervals are permitted
            if (!perQuarter.Contains(time.Minutes))
            {
                b_TimePickedIntervalChanged = true;
            }
            // Caps the time at 23:45 so rounding up never passes midnight; for example, 23:50
            // becomes 23:45, and the flag is still set because 50 is not a quarter.
            if (time > TimeSpan.FromMinutes(23 * 60 + 45))
                time = TimeSpan.FromMinutes(23 * 60 + 45);

            // Adds whole minutes until the minutes are 0, 15, 30 or 45; for example, 10:07 becomes
            // 10:15 and 10:52 becomes 11:00.
            while (!perQuarter.Contains(time.Minutes))
            {
                time = time + TimeSpan.FromMinutes(1);
            }

            picker.Time = time;

            if (b_TimePickedIntervalChanged)
            {
                // The alert is not awaited, and the flag is cleared straight away so the next pick
                // starts fresh.
                DisplayAlert("Time Change", "Chats set at 15 minute intervals", "OK");
                b_TimePickedIntervalChanged = false;
            }
        }

        /// <summary>
        /// Builds a 21x21 icon from an embedded resource, with optional opacity.
        /// </summary>
        private Image NewFormIconImage(string resourcePath, double iconOpacity = 1)
        {
            return new Image()
            {
                Source = ImageSource.FromResource(resourcePath),
                HeightRequest = 21,
                WidthRequest = 21,
                Opacity = iconOpacity
            };
        }

        private Label NewFormFieldLabel(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = this.DataManager.Options.CoffeeChatDarkText,
                Margin = new Thickness(0, 15),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center
            };
        }
        private Image NewArrowImage()
        {
            return new Image()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.arrows_right.png"),
                HeightRequest = 13
            };
        }

        /// <summary>
        /// The font size depends on smallScreen, so this must only be called after that field is
        /// set.
        /// </summary>
        private Label BuildInputLabel()
        {
            return new Label
            {
                TextColor = this.DataManager.Options.CoffeeChatDarkText,
                FontSize = smallScreen ? 13 : 14,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// Four columns: star-width icon, auto-width key, auto-width value and star-width arrow.
        /// The picker and its display view are added to the same cell, column 2, so the label
        /// appears where the hidden picker sits. The tap recognizer on the whole grid runs onClick.
        /// </summary>
        private Grid BuildFormElementGrid(Image icon, Label key, View valuePicker, View valueDisplay, Image arrow, Command onClick)
        {
            var grid = new Grid()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition() {Width = new GridLength(0.4, GridUnitType.Auto)},
                    new ColumnDefinition() {Width = new GridLength(0.6, GridUnitType.Auto)},
                    new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnSpacing = 6,
                Padding = new Thickness(15, 0),
                BackgroundColor = Color.FromHex("FFFFFF"),
                Margin = new Thickness(0),
            };
            grid.Children.Add(icon, 0, 0);
            grid.Children.Add(key, 1, 0);
            if (valuePicker != null)
                grid.Children.Add(valuePicker, 2, 0);
            grid.Children.Add(valueDisplay, 2, 0);
            grid.Children.Add(arrow, 3, 0);
            grid.GestureRecognizers.Add(new TapGestureRecognizer { Command = onClick });
            return grid;
        }

        /**
                 *  Get all available topics
                 */
        private async void GetAvailableTopics()
        {
            // Item1 is the success flag and Item2 the payload. Topics is replaced before success
            // is checked, but the picker is rebound only on success.
            var result = await Api.CallApiAsync<List<CoffeeChatTopic>>("/v1/coffeechat/topics", RequestMethod.GET);
            var success = result.Item1;
            this.Topics = result.Item2;

            if (!success)
            {
                SomethingWentWrong();
            }
            else
            {
                TopicPicker.ItemsSource = this.Topics;
            }
            // The topic spinner stops on both success and failure.
            ai_Topic.IsRunning = false;
            ai_Topic.IsVisible = false;
        }


        /// <summary>
        /// Identifies which form row was tapped, for FocusFormElement.
        /// </summary>
        enum FormElement { Date, StartTime, EndTime, Location, Topic, Recipients }

        private async void FocusFormElement(FormElement element)
        {

            // Every row tap hides the recipient suggestions first; only the Recipients case can
            // show them again.
            RecipientPicker.IsVisible = false;
            switch (element)
            {
                case FormElement.Date:
                    DatePicker.Focus();
                    // When the picker already holds today, setting tomorrow and then today again
                    // raises DateSelected, so DateChanged records today even if the user confirms
                    // the default. DateChanged keeps only the date part of the value.
                    if (DatePicker.Date == DateTime.Now.Date)
                    {
                        DatePicker.Date = DateTime.Now.AddDays(1);
                        DatePicker.Date = DateTime.Now;
                    }
                    break;
                case FormElement.StartTime:
                    StartTimePicker.Focus();
                    break;
                case FormElement.EndTime:
                    EndTimePicker.Focus();
                    break;
                case FormElement.Location:
                    LocationEntry.IsVisible = true;
                    LocationEntry.Focus();
                    break;
                case FormElement.Topic:
                    TopicPicker.Focus();
                    break;
                case FormElement.Recipients:
                    // Because the picker was just hidden, this shows the suggestions only while no
                    // recipient is selected; with one recipient chosen, tapping the row leaves
                    // them hidden until that recipient is removed.
                    RecipientPicker.IsVisible |= (SelectedRecipients == null || SelectedRecipients.Count == 0);
                    break;
            }
        }

        /// <summary>
        /// Runs after each field change and as the submit gate. It also marks the form as touched
        /// and sets ShowHint. Notes must contain non-whitespace text.
        /// </summary>
        bool CheckCanSubmit()
        {
            CheckedSubmit = true;
            ShowHint = true;
            if (SelectedDate != null
                && SelectedStartTime != null
                && SelectedEndTime != null
                && SelectedTopic != null
                && SelectedLocation != null
                && SelectedRecipients.Any()
                && !string.IsNullOrWhiteSpace(NotesEditor.Text))
            {
                Submit.IsEnabled = true;
                return true;
            }
            else
            {
                Submit.IsEnabled = false;
                return false;
            }
        }

        /// <summary>
        /// Checks notes, then location, then the Other text (only when TopicId is TopicOtherId)
        /// against 255 characters. The first one over the limit shows an alert and makes the method
        /// return false.
        /// </summary>
        bool CheckMaxCharacters(long TopicId)
        {
            if (LocationEntry?.Text != null && NotesEditor.Text.Length > 255)
            {
                this.DisplayAlert($"Character Limit", $"'Notes' has reached the character limit (255 characters)", "OK");
                return false;
            }

            if (LocationEntry?.Text != null && LocationEntry.Text.Length > 255)
            {
                this.DisplayAlert($"Character Limit", $"'Location' has reached the character limit (255 characters)", "OK");
                return false;
            }

            if (TopicId == TopicOtherId)
            {
                if (TopicOtherEntry?.Text != null && TopicOtherEntry.Text.Length > 255)
                {
                    this.DisplayAlert($"Character Limit", $"'Other' has reached the character limit (255 characters)", "OK");
                    return false;
                }
            }                

            return true;
        }

        void DateChanged()
        {
            // Shows the date day first, as dd/MM/yyyy, and stores midnight of that day so that
            // SubmitForm can add the time of day.
            DateValue.Text = DatePicker.Date.Date.ToString("dd/MM/yyyy");
            SelectedDate = DatePicker.Date.Date;
            CheckCanSubmit();
        }
        void StartTimeChanged()
        {
            // Pads hours and minutes to two digits; for example, 9:05 shows as "09:05".
            StartTimeValue.Text = StartTimePicker.Time.Hours.ToString("D2") + ":" + StartTimePicker.Time.Minutes.ToString("D2");
            SelectedStartTime = StartTimePicker.Time;
            CheckCanSubmit();
        }
        void EndTimeChanged()
        {
            EndTimeValue.Text = EndTimePicker.Time.Hours.ToString("D2") + ":" + EndTimePicker.Time.Minutes.ToString("D2");
            SelectedEndTime = EndTimePicker.Time;
            CheckCanSubmit();
        }
        void TopicChanged()
        {
            // Reads the label and id by picker index from Topics, which is the list bound as
            // ItemsSource.
            TopicValue.Text = Topics[TopicPicker.SelectedIndex].Label;
            SelectedTopic = Topics[TopicPicker.SelectedIndex].Id;
            // The free-text row is shown only while the selected topic is TopicOtherId.
            TopicOther.IsVisible = SelectedTopic == TopicOtherId;
            CheckCanSubmit();
        }
        void LocationChanged()
        {
            SelectedLocation = LocationEntry.Text;
            CheckCanSubmit();
        }

        /// <summary>
        /// Ignores ids that are already selected and the -1 placeholder, so a person can appear
        /// only once.
        /// </summary>
        void RecipientSelected(int id, string text)
        {
            if (SelectedRecipients.Any(e => e == id) || id == -1)
                return;

            var recipient = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition() {Width = new GridLength(12) }

                },
                BackgroundColor = Color.White
            };

            var value = BuildInputLabel();
            value.Text = text;
            var btnRemove = new Image { HeightRequest = 20, WidthRequest = 20, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.whiteOnGreyX.png") };
            recipient.Children.Add(value, 0, 0);
            recipient.Children.Add(btnRemove, 1, 0);

            RecipientValues.Children.Add(recipient);

            SelectedRecipients.Add(id);

            // The remove command captures this row and its id; tapping it takes the id out of the
            // list, removes the row and shows the suggestions again.
            btnRemove.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    SelectedRecipients.RemoveAll(e => e == id);
                    RecipientValues.Children.Remove(recipient);
                    RecipientPicker.IsVisible = true;
                })
            });

            // Hides and clears the picker after each selection, ready for the next search.
            RecipientPicker.IsVisible = false;
            RecipientPicker.Clear();
            CheckCanSubmit();
        }

        /// <summary>
        /// Shows the overlay only if it is not already visible, so a second call does not stack
        /// another one.
        /// </summary>
        void ShowOverlay()
        {
            if (OverlayController != null && !OverlayController.IsOverlayVisible())
            {
                OverlayController.ShowOverlay();
                OverlayController.ChangeOverlayText("Please wait...");
            }
        }
        void HideOverlay()
        {
            if (OverlayController != null)
            {
                OverlayController.HideOverlay();
            }
        }

        /// <summary>
        /// Stops and hides the recipient spinner.
        /// </summary>
        void RemoveActivityLoader()
        {
            ai_Recipient.IsRunning = false;
            ai_Recipient.IsVisible = false;
        }


        /// <summary>
        /// Each call starts a one-shot 200 ms timer holding its own query. When it fires, only a
        /// timer whose query still equals s_SearchTerm calls the API; stale ones clear the
        /// suggestions. For example, typing "abc" then "abcd" within 200 ms makes the "abc" timer
        /// clear and the "abcd" timer search.
        /// </summary>
        private void GetValidRecipients(string query)
        {
           

            ai_Recipient.IsRunning = true;
            ai_Recipient.IsVisible = true;

            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (query == s_SearchTerm)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Dictionary<int, string> items;
                        bool success;
                        ValidRecipientResult data;
                        // Whitespace-only text uses the unfiltered endpoint; for example, three
                        // spaces pass the length test in the TextChanged handler but land here.
                        // Any other query is appended to the path.
                        if (string.IsNullOrWhiteSpace(query))
                        {
                            var result = await Api.CallApiAsync<ValidRecipientResult>("/v1/coffeechat/validrecipients", RequestMethod.GET);
                            success = result.Item1;
                            data = result.Item2;
                        }
                        else
                        {
                            var result = await Api.CallApiAsync<ValidRecipientResult>("/v1/coffeechat/validrecipients/" + query, RequestMethod.GET);
                            success = result.Item1;
                            data = result.Item2;
                        }
                        if (!success)
                        {
                            SomethingWentWrong();
                            RemoveActivityLoader();
                            return;
                        }
                        
                        RemoveActivityLoader();
                        // get distinct people
                        recipients = data.Users.GroupBy(g => g.MultiUserId).Select(s =>s.First()).ToList();
                        items = new Dictionary<int, string>();
                        // At most 10 suggestions are offered, keyed by the id cast to int and
                        // shown as first name and surname.
                        foreach (var recipient in recipients.Take(10))
                        {
                            items.Add((int)recipient.MultiUserId, recipient.Firstname + " " + recipient.Surname);
                        }


                        //display no match found
                        if (recipients.Count == 0 && !ai_Recipient.IsRunning)
                        {
                            items.Add(-1, "No match found");
                        }

                        RecipientPicker.ItemSource = items;
                    });
                }
                else
                {
                    RecipientPicker.ItemSource = null;
                }
                // Returning false makes the timer fire only once.
                return false;
            });
        }

        /// <summary>
        /// Shows the overlay and then runs SubmitForm once on a one-shot 200 ms timer.
        /// </summary>
        void Submit_Clicked(object sender, EventArgs e)
        {
            ShowOverlay();
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                SubmitForm();
                return false;
            });
        }

        /// <summary>
        /// Every early return hides the overlay. ForceExecute is sent as the query value "True" or
        /// "False", the output of bool.ToString.
        /// </summary>
        async void SubmitForm(bool ForceExecute = false)
        {
            if (!CheckCanSubmit())
            {
                await DisplayAlert("Detail missing", "Some information was missing, please make sure the whole form is completed", "OK");
                HideOverlay();
                return;
            }

            // Double-check that the start time is in the future
            var startTime = SelectedDate.Value.Add(SelectedStartTime.Value);
            var endTime = SelectedDate.Value.Add(SelectedEndTime.Value);
            if (startTime < DateTime.Now)
            {
                await DisplayAlert("Invalid Date/Time", "Pick a valid time", "OK");
                HideOverlay();
                return;
            }
            // Equal or reversed times are rejected; for example, a 15:00 start with a 14:45 end
            // fails here.
            if (startTime >= endTime)
            {
                await DisplayAlert("Invalid Timeframe", "The start time must be before the end time", "OK");
                HideOverlay();
                return;
            }

            // SelectedTopic has a value at this point because CheckCanSubmit passed.
            if (!CheckMaxCharacters(SelectedTopic.Value))
            {
                HideOverlay();
                return;
            }


            var coffeeChatRequest = new CoffeeChatRequest
            {
                TopicId = SelectedTopic.Value,
                Location = SelectedLocation,
                StartTime = startTime,
                EndTime = endTime,
                RecipientIds = SelectedRecipients,
                Note = string.IsNullOrWhiteSpace(NotesEditor.Text) ? "" : NotesEditor.Text
            };

            // The Other topic needs non-blank free text, which is sent as TopicOther.
            if (coffeeChatRequest.TopicId == TopicOtherId)
            {
                if (string.IsNullOrWhiteSpace(TopicOtherEntry.Text))
                {
                    await DisplayAlert("Detail missing", "Please provide other topic name or select one of the defaults", "OK");
                    HideOverlay();
                    return;
                }

                coffeeChatRequest.TopicOther = TopicOtherEntry.Text;
            }

            // Runs the spinner at the bottom of the form while the request is posted.
            ActivityIndicator.IsRunning = true;
            var x = await Api.CallApiAsync<Bravatec.Core.Models.Api.CoffeeChat.CoffeeChat>("/v1/coffeechat?forceExecute=" + ForceExecute.ToString(), RequestMethod.POST, coffeeChatRequest);
            var success = x.Item1;
            var coffeeChat = x.Item2;
            if (!success)
            {
                await DisplayAlert("Something went wrong", "Coffee Chat creation failed", "OK");
                //Remove loading indicator
                HideOverlay();
                //Return
                return;
            }

            // A returned Id of -1 marks a clash with another booking. "Send Anyway" returns false
            // and re-runs SubmitForm with ForceExecute true, which repeats every check with the
            // overlay still up. "Change Date/Time" hides the overlay and leaves the form open for
            // editing.
            if (coffeeChat.Id == -1)
            {
                bool x2 = await DisplayAlert("Conflict Found", "Another coffee chat has been booked for this time.", "Change Date/Time", "Send Anyway");
                if (!x2)
                    SubmitForm(true);
                else
                {
                    HideOverlay();
                    ActivityIndicator.IsRunning = false;
                }
            }
            else
            {
                HideOverlay();
                ActivityIndicator.IsRunning = false;
                // After the chat is created, the page pops itself. If the user chose Yes, it
                // pushes the detail page and then the attachments page on top of it, passing the
                // detail page along. None of these navigation calls are awaited.
                var x3 = await DisplayAlert("Upload an Attachment?", "Do you wish to upload an attachment for this chat?", "Yes", "Not Now");
                Navigation.PopAsync();
                if (x3)
                {
                    var detailPage = new CoffeeChatDetail(this.DataManager, coffeeChat.Id);
                    Navigation.PushAsync(detailPage);
                    Navigation.PushAsync(new Attachments(this.DataManager, coffeeChat.Id, detailPage));
                }
            }

        }
        /// <summary>
        /// Posts the alert to the main thread, so it can be called from async continuations of the
        /// API calls.
        /// </summary>
        async void SomethingWentWrong()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert("Something went wrong", "An error occurred while trying to retrieve the requested data. Please check your connection and try again.", "OK");
            });
        }
    }
}
