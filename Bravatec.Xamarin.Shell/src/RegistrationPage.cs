/*
 * Builds a registration form for first name, surname, email and date of birth under a branded
 * header, and sends it to the "Create_Multiusers" procedure through the DataManager's DataAccess.
 * On construction it first asks whether the user is an employee and pops itself on Yes. The email
 * becomes the username, and the date of birth formatted as ddMMyyyy becomes the password. The
 * RegisterPressed flag is shared by the Register handler and the async callback so only one
 * request is in flight: a success alert then pops the page, and a failure clears the flag.
 */
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class RegistrationPage : ContentPage
    {
        /// <summary>
        /// Set before the call and cleared only on failure. After a success the page is popped, so
        /// the flag stays set.
        /// </summary>
        private bool RegisterPressed = false;
        private readonly Options options;

        /// <summary>
        /// EmployeeCheck is not awaited, so the form below is built while its prompt is still open.
        /// </summary>
        public RegistrationPage(DataManager dm, Options o_options)
        {
            options = o_options;

            EmployeeCheck();

            // Three rows: the header sized to its content, the scrolling form taking the remaining
            // space, and a fixed 55-unit row matching the Register button's HeightRequest.
            Grid parentGrid = new Grid { RowSpacing = 0 };
            parentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            parentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            parentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });

            Thickness labelMargin = new Thickness(0, 20, 0, 5);

            CachedImage header = new CachedImage
            {
                Source = options.LandingHeaderBanner,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = options.LandingLogoHeight,
                Aspect = Aspect.Fill,
                Margin = 0
            };
            // Added with no row or column, so the banner goes to row 0, column 0. The logo added
            // later to the same cell draws on top of it.
            parentGrid.Children.Add(header);

            SvgCachedImage topImageView = new SvgCachedImage
            {
                Source = options.LandingHeaderLogo,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = options.LandingLogoHeight,
                Aspect = Aspect.AspectFit,
                Margin = options.LandingLogoMargin
            };


            var stack = new StackLayout { Padding = new Thickness(20), Spacing = 5 };

            var heading = new Label
            {
                Text = "To register, please fill out the details below:",
                TextColor = options.DarkText,
                FontSize = options.LargeTextSize,
                HorizontalTextAlignment = TextAlignment.Start,
            };

            var fNameLabel = new Label
            {
                Margin = labelMargin,
                Text = "First Name",
                TextColor = options.DarkText,
                FontSize = options.LargeTextSize,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };

            // MaxLength caps both name fields at 50 characters, while the email entry has no cap.
            Entry e_FirstName = new Entry
            {
                HeightRequest = 40,
                MaxLength = 50,
                BackgroundColor = options.InputBackgroundColor
            };

            var surnameLabel = new Label
            {
                Margin = labelMargin,
                Text = "Surname",
                TextColor = options.DarkText,
                FontSize = options.LargeTextSize,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };

            Entry e_Surname = new Entry
            {
                HeightRequest = 40,
                MaxLength = 50,
                BackgroundColor = options.InputBackgroundColor
            };

            var emailHeaderStack = new StackLayout
            {
                Margin = labelMargin,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Children =
                        {
                            new Label
                            {
                                Text = "Email",
                                TextColor = options.DarkText,
                                FontSize = options.LargeTextSize,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.End,
                                FontAttributes = FontAttributes.Bold,
                            },
                            new Label
                            {
                                Text = "This will be your username",
                                TextColor = options.DarkText,
                                FontSize = options.SmallTextSize,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.End,
                                Margin = new Thickness(0,0,0,2),
                                FontAttributes = FontAttributes.Italic,
                            }
                        }
            };

            Entry e_Email = new Entry
            {
                HeightRequest = 40,
                BackgroundColor = options.InputBackgroundColor
            };
            // Warns as soon as the field loses focus but blocks nothing, because the Register
            // handler checks the email again.
            e_Email.Unfocused += (object sender, FocusEventArgs e) =>
            {
                if (!(e_Email.Text as string).IsValidEmail())
                {
                    DisplayAlert("Invalid", "The Email is not valid. Please enter a valid email to continue.", "Ok");
                }
            };

            var dobHeaderStack = new StackLayout
            {
                Margin = labelMargin,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Children =
                        {
                            new Label
                            {
                                Text = "Date of Birth",
                                TextColor = options.DarkText,
                                FontSize = options.LargeTextSize,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.End,
                                FontAttributes = FontAttributes.Bold,
                            },
                            new Label
                            {
                                Text = "This will be your password",
                                TextColor = options.DarkText,
                                FontSize = options.SmallTextSize,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.End,
                                Margin = new Thickness(0,0,0,2),
                                FontAttributes = FontAttributes.Italic,
                            }
                        }
            };

            // The latest selectable date is 16 years before the day the page is built and the
            // earliest is 150 years before, so the user must be at least 16 at that point.
            DatePicker dp_DoB = new DatePicker
            {
                HeightRequest = 40,
                Format = "dd / MM / yyyy",
                MaximumDate = DateTime.Today.AddYears(-16),
                MinimumDate = DateTime.Today.AddYears(-150),
                BackgroundColor = options.InputBackgroundColor
            };

            stack.Children.Add(heading);

            stack.Children.Add(fNameLabel);
            stack.Children.Add(e_FirstName);

            stack.Children.Add(surnameLabel);
            stack.Children.Add(e_Surname);

            stack.Children.Add(emailHeaderStack);
            stack.Children.Add(e_Email);

            stack.Children.Add(dobHeaderStack);
            stack.Children.Add(dp_DoB);

            // Only the form fields scroll; the header and the Register button stay fixed in their
            // own rows.
            var scrollView = new ScrollView { Content = stack };

            Button submitButton = new Button
            {
                Text = "Register",
                TextColor = options.ButtonText,
                BackgroundColor = options.ButtonBackground,
                VerticalOptions = LayoutOptions.EndAndExpand,
                CornerRadius = 0,
                HeightRequest = 55,
                FontSize = options.LargeTextSize,                
            };
            // Uses Pressed rather than Clicked, and the flag check drops any press while a request
            // is pending.
            submitButton.Pressed += (object sender, EventArgs e) =>
            {
                if (RegisterPressed) return;
                // Only the three text fields are checked, because the date picker always holds a
                // date. Whitespace-only names fail the check.
                if ((e_Email.Text as string).IsValidEmail() && !string.IsNullOrWhiteSpace(e_FirstName.Text) && !string.IsNullOrWhiteSpace(e_Surname.Text))
                {
                    RegisterPressed = true;
                    // The password is the picked date as "ddMMyyyy": two-digit day, two-digit
                    // month and four-digit year, eight characters in all. StartDate is the current
                    // local time, CreateId is the application id from options, MultiId is fixed,
                    // and MultiUserId is null.
                    dm.DataAccess.CallProcedure(
                        dm.SessionId,
                        "Create_Multiusers",
                        new List<Param>
                        {
                            new Param("Firstname", e_FirstName.Text.Trim()),
                            new Param("Surname", e_Surname.Text.Trim()),
                            new Param("UserName", e_Email.Text.Trim()),
                            new Param("Password", dp_DoB.Date.ToString("ddMMyyyy")),
                            new Param("Active", 1),
                            new Param("StartDate","DateTime",DateTime.Now,"Input"),
                            new Param("CreateId","int",this.options.ApplicationId,"Input"),
                            new Param("MultiId","int",125867,"Input"),
                            new Param("MultiUserId","int",null,"Input")
                        },
                        new AsyncCallback(result =>
                        {
                            // Success means GetObject returned without throwing, and the returned
                            // value is never inspected. The alert reads the email and date from
                            // the controls when the callback runs, so edits made after pressing
                            // Register appear in it.
                            try
                            {
                                var r = dm.DataAccess.GetObject<StringResult>(result);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.DisplayAlert("Success!", "You have successfully created an account. Please log in with Username: " + (e_Email.Text as string).Trim() + " and Password: " + dp_DoB.Date.ToString("ddMMyyyy"), "OK");

                                    // PopAsync is not awaited, so the alert and the pop start
                                    // together.
                                    this.Navigation.PopAsync();
                                });
                            }
                            catch
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.DisplayAlert("Sorry", "There was an error registering.", "OK");
                                    // Runs on the main thread with the alert and lets the user
                                    // press Register again.
                                    RegisterPressed = false;
                                });
                            }
                        })
                    );
                }
                else
                {
                    // One combined warning covers every failed check, and RegisterPressed is left
                    // unset.
                    this.DisplayAlert("Warning", "Please make sure all fields are completed and that your email is valid.", "Ok");
                }
            };

            parentGrid.Children.Add(topImageView, 0, 0);
            parentGrid.Children.Add(scrollView, 0, 1);
            parentGrid.Children.Add(submitButton, 0, 2);

            Content = parentGrid;
        }

        /// <summary>
        /// The question is asked through Application.Current.MainPage, not this page. On Yes, a
        /// second alert on this page is awaited and then the page is popped from the navigation
        /// stack; on No, the form stays.
        /// </summary>
        private async void EmployeeCheck()
        {
            if (await Application.Current.MainPage.DisplayAlert("Employee?", "Are you an employee of " + options.BrandingName + "?", "Yes", "No"))
            {
                await DisplayAlert("Account Exists", "You already have an account if you don't know your login please speak to your manager.", "Ok");
                await Navigation.PopAsync();
            }
        }
    }
}
