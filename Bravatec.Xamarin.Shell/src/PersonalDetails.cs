/*
 * A modal page that asks the user to complete missing account details (at present only the email
 * address), plus a few small controls and a JSON model used alongside it. The constructor builds a
 * 40-unit header with a back arrow and a scrolling body. The body holds an explanation, an email
 * field shown only when the supplied Details has no email, and a Save button. Save asks for
 * confirmation and, if the text is a valid email, sends it to a stored procedure; a non-null reply
 * updates the cached user and closes the page. Closing pops the modal and runs the optional
 * callback.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PersonalDetails : MenuContainerPage
    {
        #region Fields & Properties
        private DataManager DataManager;
        private Grid _mainGrid;
        private StackLayout _layout;
        private DescriptionEntry _emailEntry;
        private Details _details;
        private Button _save;
        private Delegate<object> _forcedCallback;
        /// <summary>
        /// The page counts as forced exactly when a callback was passed in; Hide runs that callback
        /// after popping.
        /// </summary>
        private bool Forced { get { return _forcedCallback != null; } }

        #endregion

        #region Constructor

        public PersonalDetails(DataManager dataManager, Details details = null, Delegate<object> forcedCallback = null): base(false)
        {
            DataManager = dataManager;
            _forcedCallback = forcedCallback;
            // A null details argument is treated as an empty record, so the email field will be
            // shown.
            _details = details ?? new Details();
            Title = "Personal details";
            BackgroundColor = dataManager.Options.PageBackground;
            if(dataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = dataManager.Options.BackgroundImage;
            }

            // Row 0 is a fixed 40-unit header; row 1 takes the remaining height for the scrolling
            // body.
            _mainGrid = new Grid
            {
                BackgroundColor = dataManager.Options.PageBackground,
                RowDefinitions = { new RowDefinition { Height = 40 }, new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
                RowSpacing = 0
            };
            // The header bar, the centered title and the back arrow all share cell (0,0); later
            // children draw over earlier ones.
            _mainGrid.Children.Add(new BoxView {BackgroundColor = DataManager.Options.NavBarBackground}, 0, 0);
            _mainGrid.Children.Add(new Label { Text = this.Title, TextColor = DataManager.Options.NavBarText, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center }, 0, 0);

            // One tap recognizer is shared by the arrow image and a transparent 40x40 box laid
            // over it, so a tap on either closes the page.
            TapGestureRecognizer tailGesture = new TapGestureRecognizer
            {
                Command = new Command(obj => Hide())
            };
            
            _mainGrid.Children.Add(new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BackArrow.png"), HorizontalOptions = LayoutOptions.Start, HeightRequest = 40, WidthRequest = 40, BackgroundColor = Color.Transparent, Aspect = Aspect.AspectFit, GestureRecognizers = { tailGesture } }, 0, 0);
            _mainGrid.Children.Add(new BoxView { HeightRequest = 40, WidthRequest = 40, HorizontalOptions = LayoutOptions.Start, BackgroundColor = Color.Transparent, GestureRecognizers = { tailGesture } }, 0, 0);

            _layout = new StackLayout { Padding = 10 };

            Label descriptionLabel = new Label { Text = "Your account does not appear to be complete. Please provide us with the information below to access all of the features of our app!", TextColor = dataManager.Options.DarkText };
            descriptionLabel.Margin = new Thickness(0, 5);

            _layout.Children.Add(descriptionLabel);

            // The email field is created only when no email is known. Otherwise _emailEntry stays
            // null, and Save checks for that.
            if (string.IsNullOrWhiteSpace(_details.Email))
            {
                _emailEntry = new DescriptionEntry(this.DataManager) { Entry = new Entry { TextColor = dataManager.Options.DarkText }, Description = "Email", Required = true };
                _layout.Children.Add(_emailEntry);
            }
            

            _save = new Button
            {
                Text = HelperMethods.GetTranslationText("Save", this.DataManager),
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                BorderRadius = 0,
                HeightRequest = 40
            };
            _save.Clicked += SaveClicked;
            _layout.Children.Add(_save);

            _mainGrid.Children.Add(new ScrollView { Content = _layout }, 0, 1);

            Content = _mainGrid;
        }
        #endregion

        #region Private

        private void SaveClicked(object sender, EventArgs e)
        {
            // The confirmation dialog is awaited on the main thread; choosing Cancel returns
            // without saving.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if(!await DisplayAlert("Notice", "Are you sure you want to save these details?", "Yes", "Cancel"))
                {
                    return;
                }
                Save();
            });
        }

        private void Save()
        {
            // With no email field, or with text that fails IsValidEmail, nothing is saved and the
            // page stays open without any message.
            if (_emailEntry != null && _emailEntry.Entry.Text.IsValidEmail())
            {
                SaveEmail();
            }
        }

        /// <summary>
        /// Saves the updated e-mail address to the database.
        /// </summary>
        private void SaveEmail()
        {
            // The procedure call is asynchronous. The lambda receives its result, and all
            // page-state changes happen there.
            DataManager.DataAccess.CallProcedure(
                DataManager.SessionId,
                "Set_MultiUsers_Notification_Email_Address",
                new List<Param>
                {
                    new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId),
                    new Param("Email_Address", _emailEntry.Entry.Text.AsEmail())
                },
                ar =>
                {
                    try
                    {
                        JToken token = DataManager.DataAccess.GetObject<JObject>(ar);

                        // A null parsed reply leaves both the cached user and the page untouched.
                        if (token == null)
                        {
                            return;
                        }

                        // The cached user's notification email changes only after the server
                        // returns an object, using the same AsEmail form that was sent as the
                        // parameter.
                        DataManager.MultiUser.NotificationEmail = _emailEntry.Entry.Text.AsEmail();
                        Hide();
                    }
                    catch (Exception e)
                    {
                        // Failures while parsing or updating go to the shared fault handler
                        // instead of escaping the callback.
                        DataManager.GenericFaultHandling(e);
                    }
                    
                }
            );
        }
        
        

        private void Hide()
        {
            
            // Marshalled to the main thread because Hide is also reached from the data-access
            // callback. PopModalAsync is not awaited, so the callback runs as soon as the pop has
            // started.
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopModalAsync();
                if (Forced)
                {
                    _forcedCallback();
                }
            });
        }
        #endregion
    }

    #region Expandable Editor

    /// <summary>
    /// An editor that re-measures itself on every text change, so its height can follow its content
    /// as lines are added or removed.
    /// </summary>
    public class ExpandableEditor : Editor
    {
        public ExpandableEditor()
        {
            TextChanged += (sender, e) => InvalidateMeasure();
        }
    }

    #endregion

    #region Cached Image Extended

    public class CachedImageExtended : FFImageLoading.Forms.CachedImage
    {
        /// <summary>
        /// The new keyword hides any inherited LongPress member. OnLongPress is the only thing in
        /// this class that raises the event.
        /// </summary>
        public new event EventHandler LongPress;
        public void OnLongPress(object sender, EventArgs e)
        {
            LongPress?.Invoke(sender, e);
        }

        private bool _invalidateOnSourceChange;
        public bool InvalidateOnSourceChange
        {
            get { return _invalidateOnSourceChange; }
            set { _invalidateOnSourceChange = value; }
        }

        public CachedImageExtended() : base()
        {
            // When InvalidateOnSourceChange is on, a change to Source forces a re-measure so the
            // layout can adapt to the new image's size.
            PropertyChanged += (sender, e) =>
            {
                if (InvalidateOnSourceChange && e.PropertyName == SourceProperty.PropertyName)
                {
                    InvalidateMeasure();
                }
            };
        }
    }

    #endregion

    #region Json Models

    public class Details
    {
        /// <summary>
        /// Newtonsoft maps the JSON key "Email_Address" onto this private field; the Email property
        /// only wraps it.
        /// </summary>
        [JsonProperty(PropertyName = "Email_Address")]
        private string _email;
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
    }
    #endregion

    #region Description Entry

    /// <summary>
    /// A caption label in row 0 of a two-row grid, with a replaceable Entry in row 1.
    /// </summary>
    public class DescriptionEntry : ContentView
    {
        private Grid _container;
        private Entry _entry;
        bool _required;
        private string _description = "";
        Label _descriptionLabel;
        private DataManager _dataManager;

        public string Description
        {
            get
            {
                // Example: "Email" returns "Email:", and "Email:" is returned as is. "Email: "
                // trims to end in a colon, so it comes back untrimmed. Null or whitespace returns
                // "".
                if (!string.IsNullOrWhiteSpace(_description))
                {
                    return !_description.Trim().EndsWith(":") ? _description.Trim() + ":" : _description;
                }
                return "";
            }
            set
            {
                _description = value;
                // Setting the text queues a label refresh on the main thread.
                UpdateDescriptionInView();
            }
        }
        public Entry Entry
        {
            get { return _entry; }
            set
            {
                // Replacing the Entry first removes the previous one from row 1, so only one entry
                // occupies that cell.
                if (_container != null && _entry != null && _container.Children.Contains(_entry))
                {
                    _container.Children.Remove(_entry);
                }
                _entry = value;
                _container.Children.Add(_entry, 0, 1);
            }
        }
        public bool Required
        {
            get { return _required; }
            // Changing Required alone does not refresh the label. The asterisk appears only when a
            // later refresh reads it, such as the one queued by setting Description.
            set { _required = value; }
        }

        public DescriptionEntry(DataManager dataManager)
        {
            _dataManager = dataManager;
            _container = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)} },
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } },
                ColumnSpacing = 0
            };
            _descriptionLabel = new Label { TextColor = _dataManager.Options.DarkText };
            _container.Children.Add(_descriptionLabel, 0, 0);
            Content = _container;
        }

        private void UpdateDescriptionInView()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Example: Description "Email" with Required true shows "* Email:". A blank
                // description clears the label.
                _descriptionLabel.Text = string.IsNullOrWhiteSpace(Description) ? "" : (Required ? "* " : "") + Description;
            });
        }
    }

    #endregion
}
