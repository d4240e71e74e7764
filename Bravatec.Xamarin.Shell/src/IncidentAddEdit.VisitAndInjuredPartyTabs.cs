/*
 * Builds two tabs of the incident form in code: visit details and injured party. Each builder
 * empties its StackLayout and then adds label and input pairs in display order, with AddSpacer
 * between groups, and assigns the inputs to page fields so the rest of the partial class can read
 * them. Every picker starts with a "-- Please Select --" item at index 0 and is preset to it. Some
 * controls start hidden: a handler on the visit-type picker shows the "Other" entry and the four
 * hygiene controls, and the relationship picker is wired to cbo_IPRelationship_SelectionChanged.
 */
using Bravatec.Xamarin.Forms;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.SimpleAudioPlayer;
using Plugin.SimpleAudioPlayer.Abstractions;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {

        /// <summary>
        /// Clearing the layout first means a second call replaces the tab instead of appending a
        /// copy. Each call creates new control instances and reassigns the fields, so anything
        /// typed into the previous controls is dropped along with their handlers.
        /// </summary>
        void BuildVisitDetailsTab()
        {

            // VISIT DETAILS

            sl_VisitDetails.Children.Clear();

            sl_VisitDetails.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Type of Visit:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Item order matters: index 0 is the placeholder, so a real visit type is selected
            // only when SelectedIndex is 1 or more.
            cbo_Visit = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            cbo_Visit.Items.Add("-- Please Select --");
            cbo_Visit.Items.Add("Health & Safety inspection");
            cbo_Visit.Items.Add("Accident investigation");
            cbo_Visit.Items.Add("Food Hygiene inspection");
            cbo_Visit.Items.Add("Food complaint investigation");
            cbo_Visit.Items.Add("Fire safety inspection");
            cbo_Visit.Items.Add("Employee accommodation inspection");
            cbo_Visit.Items.Add("Noise/odour nuisance");
            cbo_Visit.Items.Add("Litter/waste");
            cbo_Visit.Items.Add("Police - Crime, disorder, drugs");
            cbo_Visit.Items.Add("Licensing officer");
            cbo_Visit.Items.Add("Underage sales");
            cbo_Visit.Items.Add("Trading Standards/Weights & Measures");
            cbo_Visit.Items.Add("Sampling");
            cbo_Visit.Items.Add("Other (please specify)");
            sl_VisitDetails.Children.Add(cbo_Visit);
            // The "Other" entry is created hidden here but added only after the handler is
            // attached, which places it directly under the picker in the layout.
            txt_VisitOther = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), Placeholder = "Other", IsVisible = false };
            // SelectedIndex is set before the handler is subscribed, so the change from the
            // default index does not fire it. If the two lines were swapped, on the first build
            // the handler would touch lbl_HygieneScore and the other hygiene fields before they
            // are assigned further down this method.
            cbo_Visit.SelectedIndex = 0;
            cbo_Visit.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                // Visibility is decided by comparing the selected item's text, not its index. A
                // change to the wording of "Other (please specify)" or "Food Hygiene inspection"
                // in the list above must be copied here, or the dependent controls will never
                // appear. All four hygiene controls share the same test, so they always show and
                // hide together.
                txt_VisitOther.IsVisible = (cbo_Visit.Items[cbo_Visit.SelectedIndex] == "Other (please specify)");
                lbl_HygieneScore.IsVisible = (cbo_Visit.Items[cbo_Visit.SelectedIndex] == "Food Hygiene inspection");
                rb_HygieneScore.IsVisible = (cbo_Visit.Items[cbo_Visit.SelectedIndex] == "Food Hygiene inspection");
                lbl_HygieneRating.IsVisible = (cbo_Visit.Items[cbo_Visit.SelectedIndex] == "Food Hygiene inspection");
                cbo_HygieneRating.IsVisible = (cbo_Visit.Items[cbo_Visit.SelectedIndex] == "Food Hygiene inspection");
            };
            sl_VisitDetails.Children.Add(txt_VisitOther);
            AddSpacer(sl_VisitDetails);

            sl_VisitDetails.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Name:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            txt_VisitorName = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_VisitDetails.Children.Add(txt_VisitorName);
            AddSpacer(sl_VisitDetails);

            sl_VisitDetails.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Telephone:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            txt_VisitorTelephone = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_VisitDetails.Children.Add(txt_VisitorTelephone);
            AddSpacer(sl_VisitDetails);

            sl_VisitDetails.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Email:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            txt_VisitorEmail = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_VisitDetails.Children.Add(txt_VisitorEmail);
            AddSpacer(sl_VisitDetails);

            sl_VisitDetails.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Describe what happened:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            txt_VisitorDesc = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_VisitDetails.Children.Add(txt_VisitorDesc);
            AddSpacer(sl_VisitDetails);

            sl_VisitDetails.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Issues raised:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            txt_VisitorIssues = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_VisitDetails.Children.Add(txt_VisitorIssues);
            AddSpacer(sl_VisitDetails);

            // The embedded \r\n splits the label over two lines. The second line tells the user to
            // attach the report under the Documents tab.
            sl_VisitDetails.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Report Issued:\r\n(If yes, please scan & attach a copy in Documents tab)", FontSize = 14, TextColor = DataManager.Options.DarkText });
            rb_Issues = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_Issues.Items.Add("-- Please Select --");
            rb_Issues.Items.Add("Yes");
            rb_Issues.Items.Add("No");
            sl_VisitDetails.Children.Add(rb_Issues);
            rb_Issues.SelectedIndex = 0;
            AddSpacer(sl_VisitDetails);

            // The hygiene label and pickers start hidden and are shown only by the visit-type
            // handler above. The spacers between them are added unconditionally, so the gaps stay
            // in the layout even while the controls are hidden.
            lbl_HygieneScore = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Was a food hygiene rating score given:", FontSize = 14, TextColor = DataManager.Options.DarkText, IsVisible = false };
            sl_VisitDetails.Children.Add(lbl_HygieneScore);
            rb_HygieneScore = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, IsVisible = false };
            rb_HygieneScore.Items.Add("-- Please Select --");
            rb_HygieneScore.Items.Add("Yes");
            rb_HygieneScore.Items.Add("No");
            sl_VisitDetails.Children.Add(rb_HygieneScore);
            rb_HygieneScore.SelectedIndex = 0;
            AddSpacer(sl_VisitDetails);

            lbl_HygieneRating = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "What was the food hygiene rating score given?", FontSize = 14, TextColor = DataManager.Options.DarkText, IsVisible = false };
            sl_VisitDetails.Children.Add(lbl_HygieneRating);
            // Ratings are listed from 5 down to 0, so a selected index i from 1 to 6 stands for
            // rating 6 - i. For example, index 3 gives "3 - Generally Satisfactory", and index 6
            // gives 0.
            cbo_HygieneRating = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, IsVisible = false };
            cbo_HygieneRating.Items.Add("-- Please Select --");
            cbo_HygieneRating.Items.Add("5 - Very Good");
            cbo_HygieneRating.Items.Add("4 - Good");
            cbo_HygieneRating.Items.Add("3 - Generally Satisfactory");
            cbo_HygieneRating.Items.Add("2 - Improvement Necessary");
            cbo_HygieneRating.Items.Add("1 - Major Improvement Necessary");
            cbo_HygieneRating.Items.Add("0 - Urgent Improvement Necessary");
            sl_VisitDetails.Children.Add(cbo_HygieneRating);
            // No spacer follows the last control on this tab.
            cbo_HygieneRating.SelectedIndex = 0;

        }

        /// <summary>
        /// Rebuilds the injured-party tab in the same way as the visit tab: the layout is cleared,
        /// then the fields are recreated and reassigned, so earlier input is discarded.
        /// </summary>
        void BuildInjuredPartyTab()
        {

            sl_InjuredParty.Children.Clear();

            sl_InjuredParty.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Full Name of Injured Party:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            txt_IPName = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_InjuredParty.Children.Add(txt_IPName);
            AddSpacer(sl_InjuredParty);

            // A plain Label with a FormattedString is used here so the bracketed hint can be drawn
            // at size 12 inside one label. Unlike the FontLabel controls, it does not set
            // FontFamily, so it uses the default font.
            var lbl_Address = new Label { FormattedText = new FormattedString { Spans = { new Span { Text = "Address " }, new Span { Text = "(inc postcode and telephone)", FontSize = 12 }, new Span { Text = ":" } } }, FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_InjuredParty.Children.Add(lbl_Address);
            txt_IPAddress = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_InjuredParty.Children.Add(txt_IPAddress);
            AddSpacer(sl_InjuredParty);

            // This label and the next two are kept in page fields, unlike the throwaway labels
            // above, so other code in the class can reach them by name.
            lbl_Sex = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Sex:", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_InjuredParty.Children.Add(lbl_Sex);
            rb_IPSex = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_IPSex.Items.Add("-- Please Select --");
            rb_IPSex.Items.Add("Male");
            rb_IPSex.Items.Add("Female");
            sl_InjuredParty.Children.Add(rb_IPSex);
            rb_IPSex.SelectedIndex = 0;
            AddSpacer(sl_InjuredParty);

            lbl_Age = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Age:", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_InjuredParty.Children.Add(lbl_Age);
            // Keyboard.Numeric only changes the on-screen keyboard. The Text is still a free
            // string and is not checked here.
            txt_IPAge = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric };
            sl_InjuredParty.Children.Add(txt_IPAge);
            AddSpacer(sl_InjuredParty);

            lbl_InjParty = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Was the injured party:", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_InjuredParty.Children.Add(lbl_InjParty);
            cbo_IPRelationship = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            cbo_IPRelationship.Items.Add("-- Please Select --");
            cbo_IPRelationship.Items.Add("Employee");
            cbo_IPRelationship.Items.Add("Guest");
            cbo_IPRelationship.Items.Add("Contractor/Security");
            cbo_IPRelationship.Items.Add("Other (please specify)");
            sl_InjuredParty.Children.Add(cbo_IPRelationship);
            // Created hidden and added straight after the picker, so it appears beneath it when
            // made visible.
            txt_IPRelationshipOther = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), Placeholder = "Other", IsVisible = false };
            sl_InjuredParty.Children.Add(txt_IPRelationshipOther);
            // As with the visit picker, the index is preset before the handler is attached, so
            // cbo_IPRelationship_SelectionChanged is not run while the tab is being built.
            cbo_IPRelationship.SelectedIndex = 0;
            cbo_IPRelationship.SelectedIndexChanged += cbo_IPRelationship_SelectionChanged;
            AddSpacer(sl_InjuredParty);

            // The job-title label and entry start hidden, and nothing in this method makes them
            // visible. The spacer added after them stays in the layout either way.
            tb_IPJobTitleLabel = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Job title:", FontSize = 14, TextColor = DataManager.Options.DarkText, IsVisible = false };
            sl_InjuredParty.Children.Add(tb_IPJobTitleLabel);
            txt_IPJobTitle = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None), IsVisible = false };
            sl_InjuredParty.Children.Add(txt_IPJobTitle);
            AddSpacer(sl_InjuredParty);

            // The off-work question starts hidden, like the job title. Its picker follows the same
            // placeholder-first Yes/No pattern as the other yes/no pickers.
            tb_IPOffWorkLabel = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Unable to perform work for three days or more following the incident?:", FontSize = 14, TextColor = DataManager.Options.DarkText, IsVisible = false };
            sl_InjuredParty.Children.Add(tb_IPOffWorkLabel);
            rb_IPOffWork = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, IsVisible = false };
            rb_IPOffWork.Items.Add("-- Please Select --");
            rb_IPOffWork.Items.Add("Yes");
            rb_IPOffWork.Items.Add("No");
            sl_InjuredParty.Children.Add(rb_IPOffWork);
            // The tab ends on this picker with no trailing spacer, matching the visit tab.
            rb_IPOffWork.SelectedIndex = 0;

        }

    }

}
