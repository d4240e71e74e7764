/*
 * Builds the fourteen tabs of the incident add/edit page and fills two of them. BuildTabs empties
 * t_Tabs and then handles each section in the same way. It creates the section's StackLayout only
 * if the field is still null, wraps it in a new ScrollView and adds it as a tab. The tab is marked
 * selected only when it matches SelectedTab, and then the section's Build method fills the layout.
 * BuildDocumentsTab and BuildOtherTab create fresh controls and store them in fields that other
 * members of the page use. The Documents tab also wires the upload button and the document list's
 * tap handler.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : Bravatec.Xamarin.Forms.CorePage
    {
        /// <summary>
        /// SelectedTab decides which single tab is passed true as the selected flag. For example,
        /// BuildTabs(Tabs.Documents) gives true only to "Documents" and false to the other
        /// thirteen.
        /// </summary>
        private void BuildTabs(Tabs SelectedTab)
        {
            // The tab strip is cleared first, so each call rebuilds the full set. The order of the
            // AddTab calls below is the order in which the tabs appear.
            t_Tabs.ClearTabs();

            #region General
            // Section layouts are created once and then kept in their fields. A later call reuses
            // the same StackLayout object inside a new ScrollView, and its Build method runs again
            // against it.
            if (sl_General == null)
            {
                // General is the only section layout created without IsVisible = false. The other
                // thirteen all start hidden.
                sl_General = new StackLayout()
                {
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            // The ScrollView is created on every call and gives the padded layout vertical
            // scrolling. Only the layout itself lasts between calls.
            t_Tabs.AddTab("General", new ScrollView
            {
                Content = sl_General,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.General);
            // Each Build method runs after its layout has been added to the tab, so the controls
            // are added to a layout that is already placed in the page.
            BuildGeneralTab();
            #endregion
            #region Description
            if (sl_Description == null)
            {
                // This layout and those after it start hidden. Only the General layout is created
                // visible.
                sl_Description = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            // Same pattern as General: a new ScrollView around the kept layout, selected only when
            // SelectedTab is Tabs.Description.
            t_Tabs.AddTab("Description", new ScrollView
            {
                Content = sl_Description,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.Description);
            BuildDescriptionTab();
            #endregion
            #region Details
            if (sl_Details == null)
            {
                sl_Details = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Details", new ScrollView
            {
                Content = sl_Details,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.Details);
            BuildDetailsTab();
            #endregion
            #region Visit Details
            if (sl_VisitDetails == null)
            {
                sl_VisitDetails = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Visit Details", new ScrollView
            {
                Content = sl_VisitDetails,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.VisitDetails);
            BuildVisitDetailsTab();
            #endregion
            #region InjuredParty
            if (sl_InjuredParty == null)
            {
                sl_InjuredParty = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Injured Party", new ScrollView
            {
                Content = sl_InjuredParty,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.InjuredParty);
            BuildInjuredPartyTab();
            #endregion
            #region OffendingParty
            if (sl_OffendingParty == null)
            {
                sl_OffendingParty = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Offending Party", new ScrollView
            {
                Content = sl_OffendingParty,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.OffendingParty);
            BuildOffendingPartyTab();
            #endregion
            #region Injuries
            if (sl_Injuries == null)
            {
                sl_Injuries = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Injuries", new ScrollView
            {
                Content = sl_Injuries,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.Injuries);
            BuildInjuriesTab();
            #endregion
            #region Witnesses
            if (sl_Witnesses == null)
            {
                sl_Witnesses = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Witnesses", new ScrollView
            {
                Content = sl_Witnesses,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.Witnesses);
            BuildWitnessesTab();
            #endregion
            #region Complaint Details
            if (sl_ComplaintDetails == null)
            {
                sl_ComplaintDetails = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Complaint Details", new ScrollView
            {
                Content = sl_ComplaintDetails,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.ComplaintDetails);
            // The Complaint Details tab is filled by BuildComplaintsTab, whose name differs from
            // the tab and field names.
            BuildComplaintsTab();
            #endregion
            #region Guest
            if (sl_Guest == null)
            {
                sl_Guest = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Guest", new ScrollView
            {
                Content = sl_Guest,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.Guest);
            BuildGuestTab();
            #endregion
            #region Pub
            if (sl_Pub == null)
            {
                sl_Pub = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Pub", new ScrollView
            {
                Content = sl_Pub,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.Pub);
            BuildPubTab();
            #endregion
            #region FollowUp
            if (sl_FollowUp == null)
            {
                sl_FollowUp = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Follow-Up", new ScrollView
            {
                Content = sl_FollowUp,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.FollowUp);
            BuildFollowUpTab();
            #endregion
            #region Documents
            // Documents follows the same lazy-create pattern. Its builder below adds its controls
            // to sl_Documents in this order: button, spacer, upload frame, image stack, document
            // list.
            if (sl_Documents == null)
            {
                sl_Documents = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Documents", new ScrollView
            {
                Content = sl_Documents,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.Documents);
            BuildDocumentsTab();
            #endregion
            #region Other
            if (sl_Other == null)
            {
                sl_Other = new StackLayout()
                {
                    IsVisible = false,
                    BackgroundColor = Color.White,
                    Orientation = StackOrientation.Vertical,
                    Padding = 15,
                    Spacing = 5,
                };
            }
            t_Tabs.AddTab("Other", new ScrollView
            {
                Content = sl_Other,
                Orientation = ScrollOrientation.Vertical,
                Padding = 0,
            }, SelectedTab == Tabs.Other);
            BuildOtherTab();
            #endregion
        }

        /// <summary>
        /// The Documents tab: the upload button, the uploading notice, the incident's images (sl_DocImages) and its other documents (lv_DocList), filled by DrawDocs
        /// </summary>
        private void BuildDocumentsTab()
        {
            // A new upload button is created on each build and stored in btn_Upload. Its font,
            // colours and border radius come from DataManager.Options.
            btn_Upload = new Bravatec.Xamarin.Forms.BackgroundButton()
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                Text = "Upload Image",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = DataManager.Options.MainButtonBorders
            };
            // Taps go to btn_Upload_Clicked. The handler is attached to the new button instance,
            // not to any earlier one.
            btn_Upload.Clicked += btn_Upload_Clicked;
            sl_Documents.Children.Add(btn_Upload);

            // Puts a gap between the upload button and the content below it.
            AddSpacer(sl_Documents);

            // The indicator starts hidden and not running. Nothing in this method turns it on, so
            // it stays inert until IsVisible and IsRunning are set on ai_Uploading.
            ai_Uploading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = false,
                IsRunning = false,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center
            };
            // The frame groups the indicator with an "Uploading..." label so both can be shown or
            // hidden together through f_Uploading. It also starts hidden.
            f_Uploading = new Frame
            {
                IsVisible = false,
                HasShadow = false,
                Padding = 10,
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Children =
                    {
                        ai_Uploading,
                        new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Uploading...", FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center }
                    }
                }
            };
            sl_Documents.Children.Add(f_Uploading);

            // An empty vertical stack kept in sl_DocImages. It sits between the upload notice and
            // the document list, and this method adds nothing to it.
            sl_DocImages = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 5
            };
            sl_Documents.Children.Add(sl_DocImages);

            // HasUnevenRows lets each row take the height of its label rather than a fixed row
            // height. The separator colour comes from the options.
            lv_DocList = new ListView
            {
                HasUnevenRows = true,
                SeparatorColor = DataManager.Options.LightGrey,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Bindings use string paths, so the row label reads TitleText and TextColour
                    // from each item. If an item has no property with that name, the value is
                    // simply not set and no compile error is raised.
                    Label lbl_FileName = new Label { FontSize = 14, Margin = new Thickness(5, 10), VerticalOptions = LayoutOptions.Center };
                    lbl_FileName.SetBinding(Label.TextProperty, "TitleText");
                    lbl_FileName.SetBinding(Label.TextColorProperty, "TextColour");

                    StackLayout sl_Row = new StackLayout { Children = { lbl_FileName } };
                    // The row background is bound to BackgroundColour on the item, so each
                    // document row can carry its own colour.
                    sl_Row.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");

                    return new ViewCell { View = sl_Row };
                })
            };
            // A tap opens the tapped document. Selection is reset first so the row does not stay
            // highlighted and can be tapped again.
            lv_DocList.ItemTapped += (sender, e) =>
            {
                // The as cast yields null for any item that is not a ListViewItemDocument. Such
                // items are ignored below.
                ListViewItemDocument o_Doc = e.Item as ListViewItemDocument;
                // Setting SelectedItem to null clears the highlight. Without it, tapping the same
                // row again would not change the selection.
                lv_DocList.SelectedItem = null;

                if (o_Doc != null)
                {
                    // The tap is logged under activity code 34, with the document's DocumentId
                    // added to the message text, before the link is opened.
                    DataManager.RecordActivity(34, "Incidents - Add Edit - Document Selected - DocumentId:" + o_Doc.DocumentId.ToString());
                    // The item's AzureUrl is first passed through GetUrl, and the resulting link
                    // is opened on a new page.
                    Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(Bravatec.Xamarin.Forms.HelperMethods.GetUrl(o_Doc.AzureUrl));
                }
            };
            // The list is added last, so it appears below the image stack in the tab.
            sl_Documents.Children.Add(lv_DocList);
        }

        /// <summary>
        /// The Other tab: any other information about the incident (Incidents.OtherComments)
        /// </summary>
        private void BuildOtherTab()
        {
            // The Other tab holds one prompt label and one free-text editor.
            sl_Other.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Any other information:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // The editor is recreated on each build and stored in txt_OtherInformation. The
            // keyboard capitalises sentences, and the colours come from c_PickerText and
            // c_PickerBackground so it matches the page's picker style.
            txt_OtherInformation = new Bravatec.Xamarin.Forms.EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                FontSize = 16,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
            };
            // Adding the editor after the label places it directly under the prompt in sl_Other.
            sl_Other.Children.Add(txt_OtherInformation);
        }
    }
}
