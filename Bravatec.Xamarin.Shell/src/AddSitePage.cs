/*
 * Shows a form for a company name, the first line of an address and a postcode, and on submit
 * sends them to the "Create_Multi" stored procedure through DataAccess under a fixed parent id.
 * The click handler validates the fields on the main thread, disables the submit button and checks
 * connectivity before the call. CreateMultiCompleted then runs as the async callback and either
 * parses the returned id into _newSiteMultiId or shows an error and re-enables the button.
 * CreateVirtualMultiUserComplete and InsertIntoHierarchyComplete follow the same callback pattern
 * for a "MultiUser" call and its result. The button's enabled state is the shared flag that stops
 * a second submission while a call is pending.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class AddSitePage : ContentPage
    {

        /// <summary>
        /// Fixed ids sent with the create calls: the first is the parent of the new company and the
        /// MultiId in the "MultiUser" call, and the second is sent as both creator and amender.
        /// </summary>
        private static int CompanyMultiId = 79778;
        private static int ZalsaRenMultiUserId = 1041719;

        private DataAccess dataAccess;
        private RegistrationPage registrationPage;
        private Entry companyName;
        /// <summary>
        /// Set only by CreateMultiCompleted when the server reply parses as an Int32, and stays 0
        /// otherwise.
        /// </summary>
        private int _newSiteMultiId;
        /// <summary>
        /// Filled by CreateVirtualMultiUserComplete from the server reply and passed on to the
        /// "MultiUser" procedure.
        /// </summary>
        private int? _newSiteMultiUserId;

        private string _sessionId;
        private Button _submitButton;
        private Options _options;

        /// <summary>
        /// Resolved from DependencyService on every submit that passes validation, so it is null
        /// until the first one.
        /// </summary>
        ISettingsManager settingsManager;

        /// <summary>
        /// SessionId is captured by the click handler for the first call and also kept in
        /// _sessionId for the chained "MultiUser" call.
        /// </summary>
        public AddSitePage(string SessionId, RegistrationPage registrationPage,Options options)
        {
            this.registrationPage = registrationPage;
            dataAccess = new DataAccess();
            _sessionId = SessionId;
            _options = options;
            
            BackgroundColor = options.PageBackground;

            StackLayout containerLayout = new StackLayout
            {
                Padding = new Thickness(10, 20, 10, 20),
                Spacing = 10,
                BackgroundColor = _options.PageBackground
            };

            companyName = new Entry
            {
                Placeholder = "Company Name",
                BackgroundColor = Color.FromHex("f2f2f2"),
                TextColor = Color.FromRgb(64, 64, 64),
                PlaceholderColor = Color.FromRgb(125, 125, 125)
            };

            Entry FirstLine = new Entry
            {
                Placeholder = "1st line of Address",
                BackgroundColor = Color.FromHex("f2f2f2"),
                TextColor = Color.FromRgb(64, 64, 64),
                PlaceholderColor = Color.FromRgb(125, 125, 125)
            };

            Entry postCode = new Entry
            {
                Placeholder = "Post Code/ZIP Code",
                BackgroundColor = Color.FromHex("f2f2f2"),
                TextColor = Color.FromRgb(64, 64, 64),
                PlaceholderColor = Color.FromRgb(125, 125, 125)
            };

            _submitButton = new Button
            {
                Text = "Add Company",
                Margin = new Thickness(15,10,15,10),
                BackgroundColor = Color.White,
                BorderColor = Color.FromRgb(22, 152, 199),
                CornerRadius = 0,
                BorderWidth = 1,
                TextColor = Color.FromRgb(22,152,199)
            };

            // The checks run in the order name, address, postcode, so only the first blank field
            // is reported, and whitespace-only text counts as blank.
            _submitButton.Clicked += (object sender, EventArgs e) => 
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (string.IsNullOrWhiteSpace(companyName.Text))
                    {
                        DisplayAlert("Notice", "You must specify a name while adding a company.", "Close");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(FirstLine.Text))
                    {
                        DisplayAlert("Notice", "You must specify the first line of your company's address while adding a company.", "Close");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(postCode.Text))
                    {
                        DisplayAlert("Notice", "You must specify a postcode while adding a company.", "Close");
                        return;
                    }

                    // Disabled before the connectivity check and the call so repeated taps cannot
                    // send duplicate creates, and each failure path below turns it back on.
                    _submitButton.IsEnabled = false;

                    settingsManager = DependencyService.Get<ISettingsManager>();
                    // A missing platform service is treated the same as having no connection.
                    if (settingsManager == null || settingsManager.InternetConnectionStatus() == "no connection")
                    {
                        _submitButton.IsEnabled = true;
                        DisplayAlert("Notice", "You must have internet connection to add a new company. Please try again later.", "Close");
                        return;
                    }

                    // Values are trimmed, Town is always sent empty and MultiId is sent null, and
                    // the id that comes back is read by CreateMultiCompleted.
                    dataAccess.CallProcedure(
                                SessionId,
                                "Create_Multi",
                                new List<Param>
                                {
                                    new Param("CompanyName", companyName.Text.Trim()),
                                    new Param("Address1", FirstLine.Text.Trim()),
                                    new Param("Town", ""),
                                    new Param("Postcode", postCode.Text.Trim()),
                                    new Param("MultiId", null),
                                    new Param("Parent_MultiId", CompanyMultiId ),
                                    new Param("CreateId",ZalsaRenMultiUserId),
                                    new Param("AmendId",ZalsaRenMultiUserId)
                                },
                                new AsyncCallback(CreateMultiCompleted)
                            );

                });
            };

            containerLayout.Children.Add(companyName);
            containerLayout.Children.Add(FirstLine);
            containerLayout.Children.Add(postCode);
            containerLayout.Children.Add(_submitButton);

            Content = containerLayout;
        }

        /// <summary>
        /// Three paths lead to the same error alert and a re-enabled button: a null or blank
        /// result, a value that does not parse as Int32, and any exception from GetObject. All UI
        /// work is pushed to the main thread.
        /// </summary>
        private void CreateMultiCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sResult = dataAccess.GetObject<StringResult>(result);
                if (sResult != null && !string.IsNullOrWhiteSpace(sResult.Value))
                {
                    // Strips a single-row JSON wrapper, so `[{"Column1":"123"}]` becomes `123`. A
                    // reply with more rows or another column name keeps extra text and fails the
                    // TryParse below.
                    string rString = sResult.Value.Replace("[{\"Column1\":\"", "").Replace("\"}]", "");

                    // On success the id is stored in _newSiteMultiId and this method does nothing
                    // more, so the button stays disabled.
                    if (string.IsNullOrWhiteSpace(rString) || !Int32.TryParse(rString, out _newSiteMultiId))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Notice", "There was an error while adding this company. Please try again later.", "Close");
                            _submitButton.IsEnabled = true;
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Notice", "There was an error while adding this company. Please try again later.", "Close");
                        _submitButton.IsEnabled = true;
                    });
                }
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Notice", "There was an error while adding this company. Please try again later.", "Close");
                    _submitButton.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// Int32.Parse throws on text that is not a whole number, and a null result throws on
        /// .Value. Both cases land in the catch, which shows the error and re-enables the button.
        /// </summary>
        private void CreateVirtualMultiUserComplete(IAsyncResult result)
        {
            try
            {
                StringResult sResult = dataAccess.GetObject<StringResult>(result);
                string rString = sResult.Value.Replace("[{\"Column1\":\"", "").Replace("\"}]", "");

                _newSiteMultiUserId = Int32.Parse(rString);

                if (_newSiteMultiUserId == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _submitButton.IsEnabled = true;
                    });
                    return;
                }

                // Chains the next call with the stored session id and sends the ids as typed "int"
                // input parameters. Its result goes to InsertIntoHierarchyComplete.
                dataAccess.CallProcedure(
                            _sessionId,
                            "MultiUser",
                            new List<Param>
                            {
                                new Param("MultiId","int",CompanyMultiId,"Input"),
                                new Param("MultiUserId","int",_newSiteMultiUserId,"Input"),
                                new Param("Ancestor","int",882070,"Input"),
                                new Param("CreateId","int",ZalsaRenMultiUserId,"Input")
                            },
                            new AsyncCallback(InsertIntoHierarchyComplete)
                        );
            }
            catch
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Notice", "There was an error while adding this company. Please try again later.", "Close");
                    _submitButton.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// Only a null list counts as failure. A non-null list, even an empty one, ends without any
        /// message and leaves the button disabled. An exception from GetList shows an alert titled
        /// "Error" instead.
        /// </summary>
        private void InsertIntoHierarchyComplete(IAsyncResult result)
        {
            try
            {
                var returnData = dataAccess.GetList<object>(result, true, null);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (returnData == null)
                    {
                        DisplayAlert("Notice", "Error while setting company hierarchy position. Please try again later.", "Close");
                        _submitButton.IsEnabled = true;
                        return;
                    }

                    return;
                });
            }
            catch
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Error", "There was an error while adding this company. Please try again later.", "Close");
                    _submitButton.IsEnabled = true;
                });
            }
        }
    }

    /// <summary>
    /// Plain shape for a site row with a nullable parent id, and AddSitePage itself never builds
    /// one.
    /// </summary>
    public class SiteData
    {
        public int MultiId { get; set; }
        public string CompanyName { get; set; }
        public string Address1 { get; set; }
        public string Postcode { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime AmendDate { get; set; }
        public int? Parent_MultiId { get; set; }
    }
}
