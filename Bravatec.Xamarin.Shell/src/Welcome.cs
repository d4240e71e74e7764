/*
 * Terms-and-conditions page showing the current term's text, with a Continue button that agrees to
 * the term and a Cancel button that warns and then logs out. When the term has a linked resource
 * (ResourceId > 0), a "Read Me" link is added and Continue starts disabled. Tapping the link looks
 * up the resource, asks for its storage URL and opens it, and only then enables Continue. The back
 * button does not leave the page.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Menu;
using Bravatec.Xamarin.Shell;

namespace Bravatec.Xamarin.Shell
{
    public class Welcome : ContentPage
    {
        DataManager _dataManager;
        Login _loginPage;

        public Welcome(DataManager dataManager, TermEventArgs terms, MenuData md)
        {
            _dataManager = dataManager;
            Title = "Welcome";
            BackgroundColor = _dataManager.Options.PageBackground;
            if (_dataManager.Options.BackgroundImage != null) BackgroundImage = _dataManager.Options.BackgroundImage;

            // Two equal columns hold the buttons side by side in the auto-height bottom row. The
            // star row above takes the remaining height for the scrolling terms.
            Grid g = new Grid()
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition(){ Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition(){ Height = new GridLength(1, GridUnitType.Auto) }
                },
                Margin = 20
            };

            StackLayout termsStack = new StackLayout();
            termsStack.Children.Add(new Label()
            {
                Text = terms.CurrentTerm.Value.DecodeEncodedNonAsciiCharacters(),
                TextColor = _dataManager.Options.DarkText,
                FontSize = 15,
                FontFamily = _dataManager.Options.TextFamily
            });
            // Disabled only when a resource must be read first; with ResourceId 0 or less the user
            // can continue at once.
            Button continueButton = new Button()
            {
                Text = "Continue",
                TextColor = _dataManager.Options.ButtonText,
                BackgroundColor = _dataManager.Options.ButtonBackground,
                CornerRadius = 0,
                HeightRequest = 46,
                IsEnabled = terms.ResourceId > 0 ? false : true,
            };

            if(terms.ResourceId > 0)
            {
                var tgr = new TapGestureRecognizer();
                Label readMe = new Label()
                {
                    Text = "Read Me",
                    TextColor = _dataManager.Options.DarkText,
                    FontSize = 20,
                    FontFamily = _dataManager.Options.TextFamily,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                termsStack.Children.Add(readMe);
                readMe.GestureRecognizers.Add(tgr);
                tgr.Tapped += (sender, e) =>
                {
                    // Two chained requests: Get_Resources fetches the resource record for this
                    // user's MultiId, and then the storage URL for its file is requested.
                    _dataManager.DataAccess.CallProcedure(_dataManager.SessionId, "Get_Resources", new List<Forms.Param>()
                    {
                        new Param("ResourceId", terms.ResourceId),
                        new Param("MultiId", _dataManager.MultiUser.MultiId)
                    }, res =>
                    {
                        var results = _dataManager.DataAccess.GetDataSet<Resources>(res);
                        if (results != null && results.Count > 0)
                        {
                            // The file name joins the first record's id and file name, looked up
                            // in the "resources" container; for example, id 7 and "Terms.pdf" give
                            // "7_Terms.pdf".
                            _dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>()
                            {
                                new Param("Session", _dataManager.SessionId),
                                new Param("ContainerName", "resources"),
                                new Param("FileName", $"{results[0].ResourceId}_{ results[0].FileName}")
                            }, resDoc =>
                            {
                                try
                                {
                                    // A missing or unreadable result throws here and is swallowed
                                    // by the empty catch below, which leaves Continue disabled.
                                    var url = _dataManager.DataAccess.GetObject<StringResult>(resDoc).Value;
                                    if (!string.IsNullOrWhiteSpace(url))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            // Only spaces are percent-encoded before the link is
                                            // opened.
                                            url = url.Replace(" ", "%20");
                                            HelperMethods.OpenLinkInNewPage(url);
                                            // Continue unlocks only after the document has been
                                            // opened at least once. Tapping Read Me again repeats
                                            // both requests.
                                            continueButton.IsEnabled = true;
                                        });
                                    }
                                }
                                catch { }
                            });
                        }
                    });
                };
            }

            continueButton.Clicked += (sender, e) =>
            {
                // Agreeing goes through the terms' own Instance, with the user and term the page
                // was given.
                terms.Instance.AgreeTerms(terms.User, terms.CurrentTerm);
            };

            Button cancelButton = new Button()
            {
                Text = "Cancel",
                TextColor = _dataManager.Options.ButtonText,
                BackgroundColor = _dataManager.Options.ButtonBackground,
                CornerRadius = 0,
                HeightRequest = 46
            };
            cancelButton.Clicked += async (sender, e) =>
            {
                // The alert is awaited, so logout happens only after the user dismisses it. This
                // uses the captured constructor parameter dataManager, the same object held in
                // _dataManager.
                await Application.Current.MainPage.DisplayAlert("Not accepted", "Please accept our terms and conditions to continue!", "OK");
                dataManager.Logout((MenuData)md);
            };

            // Spans both columns of the first row.
            g.Children.Add(new ScrollView()
            {
                Content = termsStack
            }, 0, 2, 0, 1);
            g.Children.Add(continueButton, 0, 1);
            g.Children.Add(cancelButton, 1, 1);

            Content = g;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it does not navigate away from
            // the page.
            return true;
        }
    }
}
