/*
 * Builds a full-screen result page in one of two layouts, chosen by the Quiz flag. The quiz layout
 * shows a heading, a points number that counts up on a timer, a sound played after a delay and a
 * HOME button that rebuilds the navigation stack around a fresh QuizHome. The other layout shows a
 * completion message and an OK button that pops back through the navigation stack. All of the UI
 * is built in the constructor, and the overlay helper is only used by the HOME handler.
 */
using System;
using Xamarin.Forms;
using Plugin.SimpleAudioPlayer;
using System.Linq;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class Congratulations : ContentPage
    {
        /// <summary>
        /// Set only when the user's MultiId matches one fixed value; it switches the non-quiz page
        /// to a shorter message and a single-page pop.
        /// </summary>
        bool b_Bespoke = false;

        /// <summary>
        /// Returning true cancels the default back action, so the hardware back button cannot leave
        /// this page; the buttons are the only way out.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        ILoadingOverlayControl _overlayController;
        /// <summary>
        /// Resolved lazily through DependencyService on first use. If the lookup yields null, the
        /// ?? retries it on every later access, which is why callers still check for null.
        /// </summary>
        public ILoadingOverlayControl OverlayController => _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
        public Congratulations(DataManager dm, string s_Note, bool Quiz = false, int MaxTotal = 0, Generic_Configuration gc_Team = null)
        {
            if (dm.MultiUser.MultiId == 34147)
            {
                b_Bespoke = true;
            }

            // The navigation bar is kept only on iOS and hidden on every other platform.
            NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);
            Grid g_Main = new Grid
            {
                BackgroundColor = dm.Options.PageBackground
            };
            if (Quiz)
            {
                NavigationPage.SetHasBackButton(this, false);
                this.BackgroundColor = dm.Options.QuizPrimaryBGColor;
                // Quiz rows: heading (1*), score block (2*) and a fixed 80-unit row for the HOME
                // button.
                g_Main.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
                g_Main.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(2, GridUnitType.Star)
                });
                g_Main.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(80, GridUnitType.Absolute)
                });
                if (dm.Options.BackgroundImage != null || dm.Options.QuizBG != null)
                {
                    Image img_Background = new Image
                    {
                        Source = dm.Options.QuizQuestionBG != null ? dm.Options.QuizQuestionBG : dm.Options.BackgroundImage,
                        Aspect = Aspect.AspectFill,
                        
                        HorizontalOptions = LayoutOptions.Fill,
                    };
                    // Added before the other children so it is drawn behind them, spanning column
                    // 0 and every row defined above (rows 0 to 3).
                    g_Main.Children.Add(img_Background, 0, 1, 0, g_Main.RowDefinitions.Count);
                }
                // The heading reads "Bad Luck" only when s_Note is exactly "0". Any other text,
                // numeric or not, gives "Congratulations!".
                g_Main.Children.Add(new Label
                {
                    Text = s_Note == "0" ? "Bad Luck" : "Congratulations!",
                    FontSize = 32,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = dm.Options.QuizPrimaryText,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dm.Options.QuizFontFamilyBold,
                    Margin = new Thickness(10, 0)
                },0,0);
                StackLayout sl_Congrats = new StackLayout
                {
                    Spacing = 20,
                    Children =
                    {
                        new Label
                        {
                            Text = "You have scored...",
                            FontSize = 28,
                            TextColor = dm.Options.QuizPrimaryText,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            FontFamily = dm.Options.QuizFontFamily,
                            Margin = new Thickness(10, 0)
                        }
                    }
                };
                // Starts at "0" and is rewritten by the counting timer below, so its initial text
                // is only what shows before the first tick.
                Label l_PointsCount = new Label
                {
                    Text = "0",
                    FontSize = 100,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = dm.Options.QuizPrimaryText,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dm.Options.QuizFontFamilyBold,
                    Margin = new Thickness(10, 0)
                };
                sl_Congrats.Children.Add(l_PointsCount);
                Label l_PointsText = new Label
                {
                    Text = "points",
                    FontSize = 36,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = dm.Options.QuizPrimaryText,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dm.Options.QuizFontFamilyBold,
                    Margin = new Thickness(10, 0)
                };
                sl_Congrats.Children.Add(l_PointsText);
                // The extra line appears only when a team configuration is passed in.
                if (gc_Team != null)
                {
                    sl_Congrats.Children.Add(new Label
                    {
                        Text = "for your team",
                        FontSize = 28,
                        TextColor = dm.Options.QuizPrimaryText,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        FontFamily = dm.Options.QuizFontFamily,
                        Margin = new Thickness(10, 0)
                    });
                }
                g_Main.Children.Add(sl_Congrats, 0, 1);
                Button b_Home = new Button
                {
                    BackgroundColor = dm.Options.QuizSecondaryColor,
                    TextColor = dm.Options.QuizButtonText,
                    Text = "HOME",
                    CornerRadius = 5,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(25, 0, 25, 0)
                };
                g_Main.Children.Add(b_Home, 0, 2);
                // Shows the loading overlay (if one exists and is not already visible), pushes a
                // new QuizHome and then strips the quiz flow from the back stack before hiding the
                // overlay.
                b_Home.Clicked += async (object sender, EventArgs e) =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible() == false)
                    {
                        OverlayController.ShowOverlay();
                        OverlayController.ChangeOverlayText("Retrieving latest data...");
                    }

                    await Application.Current.MainPage.Navigation.PushAsync(new QuizHome(dm));
                    // A ToList snapshot is iterated, so pages can be removed from the live stack
                    // during the loop without changing the collection being enumerated.
                    var relevantPages = Application.Current.MainPage.Navigation.NavigationStack.ToList();
                    foreach (var page in relevantPages)
                    {
                        if (page is QuizSurveyQuestion || page is QuizRoundIntro || page is QuizIntroVideo || page is QuizChoices || page is QuizHome || page is Congratulations)
                        {
                            // The last entry in the snapshot is the QuizHome just pushed, so it
                            // survives. Earlier QuizHome pages and this page are removed, leaving
                            // the new home page directly above whatever preceded the quiz.
                            if (page != relevantPages.Last())
                            {
                                Application.Current.MainPage.Navigation.RemovePage(page);
                            }                            
                        }
                    }

                    if (OverlayController != null)
                    {
                        OverlayController.HideOverlay();
                    }
                };
                // Deferred onto the main thread so the timers start after construction and the
                // label updates happen on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    int Points = 0;
                    int Counter = 0;
                    // When s_Note is not an integer, neither the count-up nor the sound runs, and
                    // the labels stay at "0 points".
                    if (int.TryParse(s_Note, out Points))
                    {
                        double d_TimerInterval = 0;
                        // Scores above 20 share about 1500 ms across the count. The division is
                        // integer division, and the Ceiling only sees its already-truncated
                        // result. For example, 50 points gives 1500/50 = 30 ms, and 400 points
                        // gives 3 ms. Smaller scores tick every 75 ms, so the counting takes
                        // longer for them.
                        if (Points > 20)
                        {
                            d_TimerInterval = (double)Math.Ceiling(Convert.ToDecimal(1500 / Points));
                        }
                        else
                        {
                            d_TimerInterval = 75;
                        }
                        // Each tick shows Counter and then advances it, and the timer keeps
                        // running while Counter <= Points. For Points = 3, the ticks show 0, 1, 2
                        // and 3, and then stop. For a negative score, it shows 0 once and stops.
                        Device.StartTimer(TimeSpan.FromMilliseconds(d_TimerInterval), () =>
                        {
                            l_PointsCount.Text = Counter.ToString();
                            // The singular "point" is used only when the displayed value is 1.
                            l_PointsText.Text = Counter == 1 ? "point" : "points";
                            Counter++;
                            return Counter <= Points;
                        });
                        

                        ISimpleAudioPlayer playerCongrats = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                        // Fires once, 1.2 seconds after start, because the callback returns false.
                        Device.StartTimer(TimeSpan.FromSeconds(1.2), () =>
                        {
                            if (s_Note == "0")
                            {
                                playerCongrats.Load("boo.mp3");
                            }
                            else
                            {
                                // The sound depends on the score as a percentage of MaxTotal. For
                                // example, 12 of 25 is 48%, which plays applause, and 8 of 25 is
                                // 32%, which plays the other clip. With the default MaxTotal of 0,
                                // the double division gives positive infinity for a positive
                                // score, so applause plays.
                                if ((Convert.ToDouble(s_Note) / MaxTotal) * 100 > 40)
                                {
                                    playerCongrats.Load("applause.mp3");
                                }
                                else
                                {
                                    playerCongrats.Load("FakeApplause.wav");
                                }
                            }

                            playerCongrats.Play();                            
                            return false;
                        });
                    }
                });
            }
            else
            {
                // Non-quiz rows: a 5-unit top spacer, then image (3*), title, message and button
                // rows (1* each).
                g_Main.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(5, GridUnitType.Absolute)
                });
                g_Main.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(3, GridUnitType.Star)
                });
                g_Main.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
                g_Main.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
                g_Main.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });

                // The image is loaded from an embedded resource in this assembly.
                g_Main.Children.Add(new CachedImageExtended
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.congrats.png"),
                    Aspect = Aspect.AspectFit,
                }, 0, 1);

                g_Main.Children.Add(new Label
                {
                    Text = "Congratulations!",
                    FontSize = dm.Options.LargeTextSize + 6,
                    TextColor = dm.Options.DarkText,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dm.Options.TextFamily,
                    Margin = new Thickness(10, 0)
                }, 0, 2);
                Label lbl_Message = new Label
                {
                    Text = "Congratulations for completing the " + s_Note + "\n\nYou can now progress to the next stage.",
                    FontSize = dm.Options.LargeTextSize,
                    TextColor = dm.Options.DarkText,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = dm.Options.TextFamily,
                    HorizontalTextAlignment = TextAlignment.Center,

                };
                // Replaces the default message with a shorter one for the matched MultiId.
                if (b_Bespoke)
                {
                    lbl_Message.Text = "You have completed the " + s_Note;
                }
                g_Main.Children.Add(lbl_Message, 0, 3);
                BackgroundButton ok = new BackgroundButton
                {
                    BackgroundColor = dm.Options.ButtonBackground,
                    TextColor = dm.Options.ButtonText,
                    FontFamily = dm.Options.TextFamily,
                    FontSize = dm.Options.SmallTextSize,
                    Text = "OK",
                    BorderRadius = dm.Options.MainButtonBorders,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 100
                };
                g_Main.Children.Add(ok, 0, 4);
                // For the matched MultiId, OK returns only to the previous page. Otherwise, it
                // unwinds the whole stack to its root page.
                ok.Clicked += async (object sender, EventArgs e) =>
                {
                    if (b_Bespoke)
                    {
                        await Navigation.PopAsync();
                    }                        
                    else
                    {
                        await Navigation.PopToRootAsync();
                    }                         
                };
            }
            Content = g_Main;
        }
    }
}
