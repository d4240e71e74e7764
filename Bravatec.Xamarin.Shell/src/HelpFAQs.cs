/*
 * Builds a help screen with three tabs (about, FAQs and contact) whose content comes from
 * configuration records fetched once, when the page is constructed. The constructor lays out a
 * two-row grid: a horizontal tab strip in the top row, and in the bottom row whichever content
 * view the selected tab puts there. That bottom row starts with the about scroller, with a loading
 * spinner over it. One stored-procedure call fills l_SupportConfig, and its callback then runs
 * DrawAboutUs, DrawContactUs and DrawFAQS on the main thread and stops the spinner. Tab taps are
 * ignored while the spinner is running, so views are only swapped once the spinner has been
 * stopped, which the shown code does only after the three draw methods have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Svg.Forms;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.DownloadManager;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    public class HelpFAQs : ContentPage
    {
        // ************************************************************
        // Build the help page
       
        // ************************************************************



        private DataManager DataManager;
        private Label lbl_NoCourses;
        private StackLayout sl_FilterList;
        private StackLayout sl_About;
        private StackLayout sl_FAQ;
        /// <summary>
        /// Its IsRunning flag gates the tab taps: it stays true from construction until the data
        /// callback has drawn every section.
        /// </summary>
        private ActivityIndicator ai_Loading;
        private Grid g_Contact;
        private ScrollView sv_AboutScroller;
        private ScrollView sv_FAQScroller;

        /// <summary>
        /// Starts empty and is replaced wholesale by the procedure callback; the three draw methods
        /// only read it, each filtering by its own key id.
        /// </summary>
        private List<Bravatec.Xamarin.Forms.Generic_Configuration> l_SupportConfig = new List<Bravatec.Xamarin.Forms.Generic_Configuration>();


        public HelpFAQs(DataManager dataManager)
        {
            DataManager = dataManager;
            this.Title = "Help";
            this.BackgroundColor = DataManager.Options.PageBackground;

            // The back button is shown only when running on iOS; other platforms get none from
            // this page.
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid g_Body = new Grid()
            {
                Padding = 0,
                RowSpacing = 0.0
            };

            // Row 0 sizes itself to the tab strip and row 1 takes all remaining height for the
            // selected section.
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // With no row or column given it lands in cell 0,0, behind the tab strip, which is
            // added later to the same cell and so draws on top.
            g_Body.Children.Add(new BoxView()
            {
                BackgroundColor = DataManager.Options.PageBackground
            });
            // **************************************************

            // Begin Filter row
            sl_FilterList = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15
            };

            var filterRow = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Padding = new Thickness(15, 10, 10, 10),
                Content = sl_FilterList
            };

            g_Body.Children.Add(filterRow);

            var filterList = new List<string>
            {
                "ABOUT",
                "FAQS",
                "CONTACT"
            };

            // Each tab label's ClassId is set to its filter name, and the tap handler's switch
            // reads it back to decide which section to show.
            foreach (string filter in filterList)
            {
                // ABOUT starts in the Primary colour because the about scroller is the section
                // placed in row 1 at construction.
                FontLabel fl_Filter = new FontLabel
                {
                    Text = filter.ToUpper(),
                    TextColor = filter == "ABOUT" ? DataManager.Options.Primary : DataManager.Options.Secondary,
                    FontFamily = DataManager.Options.TextFamilyLight,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    ClassId = filter
                };
                sl_FilterList.Children.Add(fl_Filter);

                fl_Filter.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // The field is read when the tap happens, not when the handler is built,
                        // so taps during loading do nothing even though ai_Loading is assigned
                        // further down the constructor.
                        if (!ai_Loading.IsRunning)
                        {
                            // Every label in the strip is reset to Secondary first, so exactly one
                            // tab, the tapped one, ends up Primary. The parent is sl_FilterList.
                            foreach (FontLabel fl in ((StackLayout)fl_Filter.Parent).Children.Where(w => w is FontLabel))
                            {
                                fl.TextColor = DataManager.Options.Secondary;
                            }

                            fl_Filter.TextColor = DataManager.Options.Primary;

                            // Each case puts its own view into row 1 and removes the other two.
                            // The Contains guard stops the same view being added twice when the
                            // active tab is tapped again, and Remove on a view that is not in the
                            // grid just returns false.
                            switch (fl_Filter.ClassId)
                            {
                                case "ABOUT":
                                    if (!g_Body.Children.Contains(sv_AboutScroller)) g_Body.Children.Add(sv_AboutScroller, 0, 1);
                                    g_Body.Children.Remove(g_Contact);
                                    g_Body.Children.Remove(sv_FAQScroller);
                                    break;
                                case "FAQS":
                                    if (!g_Body.Children.Contains(sv_FAQScroller)) g_Body.Children.Add(sv_FAQScroller, 0, 1);
                                    g_Body.Children.Remove(sv_AboutScroller);
                                    g_Body.Children.Remove(g_Contact);
                                    break;
                                case "CONTACT":
                                    g_Body.Children.Remove(sv_AboutScroller);
                                    if (!g_Body.Children.Contains(g_Contact)) g_Body.Children.Add(g_Contact, 0, 1);
                                    g_Body.Children.Remove(sv_FAQScroller);
                                    break;
                            }
                        }
                    })
                });
                if (!sl_FilterList.Children.Contains(fl_Filter)) sl_FilterList.Children.Add(fl_Filter);
            }

            // BEGIN ABOUT & FAQ PAGE
            // #############################################################################################################

            // ABOUT US

            sl_About = new StackLayout
            {
                Padding = 0,
                Spacing = 5
            };

            // Scroller for the about section; DrawAboutUs appends its blocks to sl_About inside
            // it.
            sv_AboutScroller = new ScrollView
            {
                Padding = 0,
                Content = sl_About,
                BackgroundColor = Color.White
            };


            // The about scroller is the only section placed in row 1 initially; the FAQ scroller
            // and the contact grid join the grid only when their tab is tapped.
            g_Body.Children.Add(sv_AboutScroller, 0, 1);
            // END ABOUT US


            // FAQ PAGE

            sl_FAQ = new StackLayout
            {
                Padding = 0,
                Spacing = 5
            };

            // Not added to g_Body here; the FAQS case of the tap handler inserts it into row 1 on
            // demand.
            sv_FAQScroller = new ScrollView
            {
                Padding = 0,
                Content = sl_FAQ,
                BackgroundColor = Color.White
            };


            // The header is a FontLabel rather than a Grid, so the Grid count in DrawFAQS does not
            // see it.
            sl_FAQ.Children.Add(new FontLabel
            {
                Text = "FAQs",
                TextColor = DataManager.Options.Secondary,
                FontFamily = DataManager.Options.TextFamilyBold,
                FontSize = 22,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 15, 10, 20)
            });

            // Five auto rows: header in row 0, two text lines in rows 1 and 2, the call line in
            // row 3 and the email line in row 4, as filled by DrawContactUs.
            g_Contact = new Grid
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = 10
            };

            g_Contact.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Contact.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Contact.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Contact.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Contact.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            g_Contact.Children.Add(new FontLabel
            {
                Text = "Contact",
                TextColor = DataManager.Options.Secondary,
                FontFamily = DataManager.Options.TextFamilyBold,
                FontSize = 22,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10)
            });

            // These key ids are the ones the draw methods filter on: 1434 in DrawAboutUs, 1435 in
            // DrawFAQS and 1436 in DrawContactUs.
            List<int> l_Key = new List<int> { 1434, 1435, 1436 };
            // Parent ids -1 and the application id are both requested so records under either
            // parent come back together. Each draw method prefers records whose parent is not -1
            // and uses the -1 records only when there are none.
            List<int> l_Key2 = new List<int> { -1 };
            l_Key2.Add(dataManager.Options.ApplicationId);
            // The result arrives asynchronously through the ar callback; nothing in the
            // constructor waits for it.
            DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Generic_Configuration", new List<Bravatec.Xamarin.Forms.Param>
                {
                   new Bravatec.Xamarin.Forms.Param("Id", null),
                   new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Table_Id", 79),
                   new Bravatec.Xamarin.Forms.Param("Key_Id_List", "idlist", l_Key.ToArray(), "Input"),
                   new Bravatec.Xamarin.Forms.Param("Parent_Id_List", "idlist", l_Key2.ToArray(), "Input"),
                }, ar =>
                {
                    // Replaces the empty list with the fetched records before any draw method
                    // reads it.
                    l_SupportConfig = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Generic_Configuration>(ar, true, null);
                    // The draw methods create and add views and the spinner is changed, so this
                    // work is marshalled to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        // Each draw method fills only its own container (sl_About, g_Contact or
                        // sl_FAQ), so their order does not affect the result.
                        DrawAboutUs();
                        DrawContactUs();
                        DrawFAQS();

                        // Hide Page Loading Icon
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                    });
                });


            // Created running and visible so that tab taps stay disabled until the callback stops
            // it.
            ai_Loading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Added to row 1 after the about scroller, so it draws over the about section until
            // the callback hides it.
            g_Body.Children.Add(ai_Loading, 0, 1);
            // #############################################################################################################
            this.Content = g_Body;
        }
        private void DrawAboutUs()
        {
            // Records under a parent other than -1 win. For example, with key 1434 records under
            // parents 7 and -1, only the parent 7 records are drawn; with only -1 records, those
            // are drawn instead.
            List<Bravatec.Xamarin.Forms.Generic_Configuration> l_AboutConfig = l_SupportConfig.Where(l => l.Generic_Configuration_Key_Id == 1434 && l.Parent_Id != -1).ToList();
            if (l_AboutConfig.Count == 0)
            {
                l_AboutConfig = l_SupportConfig.Where(l => l.Generic_Configuration_Key_Id == 1434 && l.Parent_Id == -1).ToList();
            }
            foreach (Bravatec.Xamarin.Forms.Generic_Configuration g in l_AboutConfig)
            {
                // Value is split on '|' into title, image source and body text, with empty pieces
                // dropped. So "Title||Body" gives two parts, and "Body" is then used as the image
                // source while no body label is drawn.
                var l_Split = g.Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
               Grid g_About = new Grid
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                g_About.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_About.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_About.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                // Title goes in row 0 because no row is given; a missing title leaves an empty
                // label that still takes its margin.
                g_About.Children.Add(new FontLabel
                {
                    Text = l_Split.Count > 0 ? l_Split[0] : "",
                    TextColor = DataManager.Options.Secondary,
                    FontFamily = DataManager.Options.TextFamilyBold,
                    FontSize = 22,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 20, 0, 10)
                });

                // A 220-high gradient from an embedded resource fills row 1 as the backdrop for
                // the optional picture.
                g_About.Children.Add(new FFImageLoading.Forms.CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.HelpGradient.png"),
                    Margin = new Thickness(0, 0, 0, 0),
                    HeightRequest = 220
                }, 0, 1);

                if (l_Split.Count > 1)
                {
                    // The string is assigned to Source through ImageSource's implicit conversion
                    // from string. It shares cell 0,1 with the gradient, is drawn over it and is
                    // aligned to the bottom.
                    g_About.Children.Add(new FFImageLoading.Forms.CachedImage
                    {
                        Aspect = Aspect.AspectFit,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.End,
                        Source = l_Split[1],
                        Margin = new Thickness(0, 0, 0, 0),
                        HeightRequest = 220,
                        WidthRequest = 400
                    }, 0, 1);
                }

                if (l_Split.Count > 2)
                {
                    // Body text goes in row 2, centred, and appears only when a third non-empty
                    // piece exists.
                    g_About.Children.Add(new FontLabel
                    {
                        Text = l_Split[2],
                        TextColor = DataManager.Options.DarkText,
                        FontFamily = DataManager.Options.TextFamilyLight,
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Margin = new Thickness(10, 20)

                    }, 0, 2);
                }


                // One block is appended per record, in the order the records appear in
                // l_SupportConfig.
                sl_About.Children.Add(g_About);
            }
        }
        private void DrawContactUs()
        {
            // Only one contact record is drawn: the last match in list order, with the same non -1
            // parent preference. The local name shadows the field, hence this.g_Contact below.
            Bravatec.Xamarin.Forms.Generic_Configuration g_Contact = l_SupportConfig.LastOrDefault(l => l.Generic_Configuration_Key_Id == 1436 && l.Parent_Id != -1);
            if (g_Contact == null)
            {
                g_Contact = l_SupportConfig.LastOrDefault(l => l.Generic_Configuration_Key_Id == 1436 && l.Parent_Id == -1);
            }
            // With no contact record under either parent, the contact grid keeps only its
            // "Contact" header.
            if (g_Contact == null)
            {
                return;
            }

            // Pieces 0 to 3 are used as first line, second line, phone number and email address;
            // any missing trailing piece gives empty text.
            var l_Split = g_Contact.Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();


            // First line goes in row 1.
            this.g_Contact.Children.Add(new FontLabel
            {
                Text = l_Split.Count > 0 ? l_Split[0] : "",
                TextColor = DataManager.Options.DarkGrey,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 5)

            }, 0, 1);

            this.g_Contact.Children.Add(new FontLabel
            {
                Text = l_Split.Count > 1 ? l_Split[1] : "",
                TextColor = DataManager.Options.DarkerGrey,
                FontFamily = DataManager.Options.TextFamilyBold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 5, 10, 15)

            }, 0, 2);
            // Divider shares row 2 with the second line and sits at the bottom of that cell,
            // separating it from the call row.
            this.g_Contact.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = DataManager.Options.LightGrey,
                Margin = new Thickness(0, 0)
            }, 0, 2);



            this.g_Contact.Children.Add(new FontLabel
            {
                Text = "Call",
                TextColor = DataManager.Options.DarkGrey,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10)

            }, 0, 3);


            // The 60 left margin pushes the number past the "Call" caption, which occupies the
            // same cell 0,3.
            FontLabel fl_Call = new FontLabel
            {
                Text = l_Split.Count > 2 ? l_Split[2] : "",
                TextColor = DataManager.Options.Primary,
                FontFamily = DataManager.Options.TextFamilyBold,
                FontSize = 17,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(60, 10, 0, 10)
            };
            this.g_Contact.Children.Add(fl_Call, 0, 3);
            fl_Call.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Text is read at tap time and prefixed with "tel:", so the platform opens its
                    // dialler with the shown number.
                    Device.OpenUri(new Uri("tel:" + fl_Call.Text));
                })
            });


            this.g_Contact.Children.Add(new FontLabel
            {
                Text = "Email",
                TextColor = DataManager.Options.DarkGrey,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10)

            }, 0, 4);
            // The email label shares cell 0,4 with the "Email" caption, using the same 60 left
            // margin as the phone number.
            FontLabel fl_Email = new FontLabel
            {
                Text = l_Split.Count > 3 ? l_Split[3] : "",
                TextColor = DataManager.Options.Primary,
                FontFamily = DataManager.Options.TextFamilyBold,
                FontSize = 17,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(60, 10, 0, 10)
            };

            this.g_Contact.Children.Add(fl_Email, 0, 4);
            fl_Email.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Same pattern as the call label, with a "mailto:" URI built from the shown
                    // address.
                    Device.OpenUri(new Uri("mailto:" + fl_Email.Text));
                })
            });
        }

        private void DrawFAQS()
        {
            // Same preference as the about section: records under a parent other than -1 first,
            // falling back to the -1 records only when there are none.
            List<Bravatec.Xamarin.Forms.Generic_Configuration> l_FAQs = l_SupportConfig.Where(l => l.Generic_Configuration_Key_Id == 1435 && l.Parent_Id != -1).ToList(); 
            if (l_FAQs.Count == 0)
            {
                l_FAQs = l_SupportConfig.Where(l => l.Generic_Configuration_Key_Id == 1435 && l.Parent_Id == -1).ToList();
            }
            foreach (Bravatec.Xamarin.Forms.Generic_Configuration g in l_FAQs)
            {
                // Piece 0 is the question and piece 1 is the answer; empty pieces are dropped, so
                // an empty question moves the answer into the question slot.
                var l_Split = g.Value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                Grid g_FAQ = new Grid();
                g_FAQ.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_FAQ.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                // This is true only on the first pass: until the first FAQ grid is appended,
                // sl_FAQ holds just the header label. It puts a single divider above the first
                // question, and none at all when there are no FAQs.
                if (sl_FAQ.Children.Count(c => c is Grid) == 0)
                {
                    this.sl_FAQ.Children.Add(new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = DataManager.Options.LightGrey
                    });
                }



                // Question goes in row 0. The 50 right margin leaves room for the arrow that
                // shares the cell.
                g_FAQ.Children.Add(new FontLabel
                {
                    Text = l_Split.Count > 0 ? l_Split[0] : "",
                    TextColor = DataManager.Options.DarkText,
                    FontFamily = DataManager.Options.TextFamilyBold,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20, 10, 50, 10)

                });


                // The arrow sits at the right end of the question row; its Rotation is toggled by
                // the tap handler below.
                g_FAQ.Children.Add(new CachedImageExtended()
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.arrows_right.png"),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 10, 0)
                });

                // The answer starts hidden in row 1 and is shown only after the row is tapped.
                g_FAQ.Children.Add(new FontLabel
                {
                    IsVisible = false,
                    Text = l_Split.Count > 1 ? l_Split[1] : "",
                    TextColor = DataManager.Options.DarkText,
                    FontFamily = DataManager.Options.TextFamilyLight,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20, 10, 10, 10)

                }, 0, 1);

                // The divider stays visible while the answer is hidden, so a closed item's row 1
                // shrinks to this one-unit line.
                g_FAQ.Children.Add(new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = DataManager.Options.LightGrey
                }, 0, 1);

                // The recogniser is on the whole grid, so tapping anywhere in an item toggles it.
                g_FAQ.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>

                    {
                        // The last FontLabel is the answer because it was added after the question
                        // label.
                        VisualElement fl_Details = (FontLabel)g_FAQ.Children.Last(l => l is FontLabel);
                        fl_Details.IsVisible = !fl_Details.IsVisible;

                        CachedImageExtended i_Icon = (CachedImageExtended)g_FAQ.Children.Last(l => l is CachedImageExtended);

                        // The arrow turns to 90 while open and back to 0 when closed; any non-zero
                        // rotation is treated as open and reset to 0.
                        if (i_Icon.Rotation == 0)
                        {
                            i_Icon.Rotation = 90;
                        }
                        else
                        {
                            i_Icon.Rotation = 0;
                        }
                    })
                });
                // Items are appended after the header and the top divider, in list order.
                sl_FAQ.Children.Add(g_FAQ);
            }
        }
    }
}
