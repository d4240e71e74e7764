/*
 * Builds the details tab of the incident add/edit page by creating controls one after another and
 * appending them to the existing sl_Details stack. The stack gets a premises picker and then three
 * sections, for closure, fire/damage and crime/security, each a StackLayout that starts hidden.
 * Three more hidden description editors go into sl_Description instead. Every picker starts on a
 * "-- Please Select --" item at index 0. Where a list ends in "Other (please specify)", a hidden
 * Entry follows it and a SelectedIndexChanged handler shows that entry only while that item is
 * chosen. The controls are kept in page fields, and this method makes none of the three sections
 * visible itself.
 */
using System;
using System.Linq;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Essentials;

using Bravatec.Xamarin.Forms;

using PCLStorage;

using ExifLib;

using Plugin.Calendars;
using Plugin.Calendars.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page for adding or editing an incident/accident
    /// </summary>
    public partial class IncidentAddEdit : CorePage
    {
        #region StackLayout Setups

        /// <summary>
        /// The details tab.
        /// </summary>
        private void BuildDetailsTab()
        {
            // Add the Info
            this.lbl_WherePremises = new FontLabel
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Where in the premises:",
                FontSize = 14,
                TextColor = this.DataManager.Options.DarkText
            };
            // Unlike the section labels, this label is kept in a field, so it stays reachable
            // after the build. It is added before its picker because a StackLayout draws its
            // children in the order they are added.
            this.sl_Details.Children.Add(this.lbl_WherePremises);

            // The premises picker is added straight to sl_Details, so it is always on the tab,
            // while the closure, fire and crime sections below start hidden.
            this.cbo_ClosurePremises = new PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                PlaceholderTextColor = this.c_PickerText
            };
            // Setup the options
            this.cbo_ClosurePremises.Items.Add("-- Please Select --");
            // Index 0 is the placeholder, so real choices start at index 1. With 13 items in all,
            // Kitchen is at 1 and "Other (please specify)" ends up at 12. The handler below
            // matches on text, not on position, so inserting an item here does not break it.
            this.cbo_ClosurePremises.Items.Add("Kitchen");
            this.cbo_ClosurePremises.Items.Add("Toilets");
            this.cbo_ClosurePremises.Items.Add("Front of House");
            this.cbo_ClosurePremises.Items.Add("Back of House");
            this.cbo_ClosurePremises.Items.Add("Cellar");
            this.cbo_ClosurePremises.Items.Add("Garden");
            this.cbo_ClosurePremises.Items.Add("Yard");
            this.cbo_ClosurePremises.Items.Add("Internal Play");
            this.cbo_ClosurePremises.Items.Add("External Play");
            this.cbo_ClosurePremises.Items.Add("Hotel");
            this.cbo_ClosurePremises.Items.Add("Accommodation");
            // This text must match the literal in the SelectedIndexChanged handler exactly. C#
            // string == is an ordinal comparison, so a change of case or spacing in either place
            // keeps the Other entry hidden for good.
            this.cbo_ClosurePremises.Items.Add("Other (please specify)");
            // The picker is added before its Other entry, so the entry is drawn directly beneath
            // it.
            this.sl_Details.Children.Add(this.cbo_ClosurePremises);

            // Add the entry box
            this.txt_ClosurePremisesOther = new Entry
            {
                HeightRequest = 45,
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // The entry starts with IsVisible false. Only the SelectedIndexChanged handler
            // attached below ever changes that in this method.
            this.sl_Details.Children.Add(this.txt_ClosurePremisesOther);
            // The placeholder is selected before the handler is attached, so the handler runs only
            // for later changes made by the user or other code.
            this.cbo_ClosurePremises.SelectedIndex = 0;
            this.cbo_ClosurePremises.SelectedIndexChanged += (sender, e) =>
            {
                // Visibility is recomputed from the selected text on every change. Choosing Other
                // (index 12) shows the entry, and moving to any other item hides it again, but
                // text already typed into it is not cleared. The handler indexes Items with
                // SelectedIndex, so it expects a selection between 0 and 12.
                this.txt_ClosurePremisesOther.IsVisible = this.cbo_ClosurePremises.Items[this.cbo_ClosurePremises.SelectedIndex] == "Other (please specify)";
            };

            // This is the stacklayout that holds the closure details
            this.sl_Closure = new StackLayout
            {
                IsVisible = false,
                Padding = 0
            };
            // Add the Spacer
            this.AddSpacer(this.sl_Closure);
            // Add the Info
            this.sl_Closure.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "Reason for closure:",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // The closure reason list has seven entries and no Other option. So unlike the
            // premises picker it gets no companion Entry and no change handler, and its value is
            // read only from whatever index is selected.
            this.cbo_ClosureReason = new PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                PlaceholderTextColor = this.c_PickerText
            };
            this.cbo_ClosureReason.Items.Add("-- Please Select --");
            this.cbo_ClosureReason.Items.Add("EHO");
            this.cbo_ClosureReason.Items.Add("Flood");
            this.cbo_ClosureReason.Items.Add("Police");
            this.cbo_ClosureReason.Items.Add("Licensing");
            this.cbo_ClosureReason.Items.Add("Utilities");
            this.cbo_ClosureReason.Items.Add("Voluntarily");
            // The placeholder is selected before the picker is added to the layout, so the picker
            // already shows "-- Please Select --" when sl_Closure is first made visible.
            this.cbo_ClosureReason.SelectedIndex = 0;
            this.sl_Closure.Children.Add(this.cbo_ClosureReason);

            // Add the Spacer
            this.AddSpacer(this.sl_Closure);
            // Add the Info
            this.sl_Closure.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "Expected duration:",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // Expected duration is free text in a plain Entry, so any wording such as days or a
            // date can be typed. KeyboardFlags.None asks for a keyboard with none of the
            // capitalisation, spellcheck or suggestion flags set.
            this.txt_ExpectedClosure = new Entry
            {
                HeightRequest = 45,
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.sl_Closure.Children.Add(this.txt_ExpectedClosure);

            // Add the Info
            this.AddSpacer(this.sl_Closure);
            // Each section label follows an AddSpacer call on the same layout, which keeps the gap
            // before each question consistent within sl_Closure.
            this.sl_Closure.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "Describe in detail what happened incuding what caused the incident:",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // The incident detail editor is a child of sl_Closure, so it is seen only while the
            // closure section is shown. This sets it apart from the three description editors
            // created next.
            this.txt_IncidentDetail = new EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = this.c_PickerText,
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
            };
            // The detail editor must be added here, between the duration entry and the description
            // editors' block. Its place in sl_Closure is fixed by when Children.Add runs, not by
            // where the field is declared.
            this.sl_Closure.Children.Add(this.txt_IncidentDetail);

            // Add description for each type of incident
            this.txt_ClosureDescription = new EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = this.c_PickerText,
                IsVisible = false,
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence),
            };
            // These editors go into sl_Description, not sl_Details, and all three start hidden.
            // sl_Description must already exist when this method runs, because nothing here
            // creates it. They use KeyboardFlags.CapitalizeSentence, whereas the closure editors
            // use None.
            this.sl_Description.Children.Add(this.txt_ClosureDescription);

            this.txt_FoodPoisoningDescription = new EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = this.c_PickerText,
                IsVisible = false,
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence),
            };
            // The food poisoning editor follows the closure description in sl_Description. If more
            // than one were made visible at once, they would stack in this order.
            this.sl_Description.Children.Add(this.txt_FoodPoisoningDescription);
            this.txt_ForeignBodyComplaint = new EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = this.c_PickerText,
                IsVisible = false,
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence),
            };
            // This is the last of the three description editors. The spacer added next goes into
            // sl_Closure, not sl_Description, so building resumes on the closure section.
            this.sl_Description.Children.Add(this.txt_ForeignBodyComplaint);
            // Add the Spacer
            this.AddSpacer(this.sl_Closure);
            // Add the Info
            this.sl_Closure.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "What was done/needs to be done to get the premises open again?",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // The editor for the steps needed to reopen the premises uses the same styling as the
            // other closure editors and keeps KeyboardFlags.None.
            this.txt_PremisesOpen = new EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = this.c_PickerText,
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.sl_Closure.Children.Add(this.txt_PremisesOpen);

            // Add the Spacer
            this.AddSpacer(this.sl_Closure);
            // Add the Info
            this.sl_Closure.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "What was done/needs to be done to prevent the incident from happening again?",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            this.txt_PreventAgain = new EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = this.c_PickerText,
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // The prevent-again editor is the last child of sl_Closure. The section is attached to
            // sl_Details only after all its children exist, so it lands below the premises picker
            // and its Other entry.
            this.sl_Closure.Children.Add(this.txt_PreventAgain);
            // Add it to the details tab
            this.sl_Details.Children.Add(this.sl_Closure);

            // This is the stacklayout that holds the fire/damage details
            this.sl_Fire = new StackLayout
            {
                IsVisible = false,
                Padding = 0
            };
            // Add the Spacer
            this.AddSpacer(this.sl_Fire);
            // Add the Info
            this.sl_Fire.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "Type of Occurrence:",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // The occurrence picker heads the hidden fire/damage section. Its change handler is
            // the only code in this method that reveals a nested section, sl_FireCause.
            this.cbo_IncidentOccurrence = new PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                PlaceholderTextColor = this.c_PickerText
            };
            this.cbo_IncidentOccurrence.Items.Add("-- Please Select --");
            this.cbo_IncidentOccurrence.Items.Add("Fire");
            this.cbo_IncidentOccurrence.Items.Add("Damage to Property");
            this.cbo_IncidentOccurrence.Items.Add("Collapse of building/structure");
            this.cbo_IncidentOccurrence.Items.Add("Explosion");
            this.cbo_IncidentOccurrence.Items.Add("Collapse of scaffolding");
            this.cbo_IncidentOccurrence.Items.Add("Release of substances/gas");
            // With the placeholder at 0, Fire is at 1 and "Other (please specify)" is at 7.
            this.cbo_IncidentOccurrence.Items.Add("Other (please specify)");
            this.cbo_IncidentOccurrence.SelectedIndex = 0;
            this.sl_Fire.Children.Add(this.cbo_IncidentOccurrence);

            // Add the entry box
            this.txt_IncidentOccurrenceOther = new Entry
            {
                HeightRequest = 45,
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // The lambda reads the sl_FireCause field when it runs, not when it is attached, so it
            // sees the layout created further down. SelectedIndex was already set to 0 above, so
            // no change event fires before that layout is assigned.
            this.cbo_IncidentOccurrence.SelectedIndexChanged += (sender, e) =>
            {
                this.txt_IncidentOccurrenceOther.IsVisible = this.cbo_IncidentOccurrence.Items[this.cbo_IncidentOccurrence.SelectedIndex] == "Other (please specify)";
                // Any change of selection reveals the cause section, even a change back to the
                // placeholder, and this handler never hides it again. For example, choosing Fire
                // (1) and then "-- Please Select --" (0) hides the Other entry but leaves
                // sl_FireCause visible.
                this.sl_FireCause.IsVisible = true;
            };
            // The Other entry is placed between the occurrence picker and the cause section, so
            // when shown it appears directly under the picker.
            this.sl_Fire.Children.Add(this.txt_IncidentOccurrenceOther);

            // This is the stacklayout that gets shown once the type of occurrence changes
            this.sl_FireCause = new StackLayout
            {
                IsVisible = false,
                Padding = 0
            };
            // Add the Spacer
            this.AddSpacer(this.sl_FireCause);
            // Add the Info
            this.sl_FireCause.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "What is the likely cause?",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // The cause list has nine items: Arson at 1, Not Known at 7 and "Other (please
            // specify)" at 8. That last item drives the companion entry below.
            this.cbo_FireCause = new PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                PlaceholderTextColor = this.c_PickerText
            };
            this.cbo_FireCause.Items.Add("-- Please Select --");
            this.cbo_FireCause.Items.Add("Arson");
            this.cbo_FireCause.Items.Add("Electrical");
            this.cbo_FireCause.Items.Add("Kitchen Equipment");
            this.cbo_FireCause.Items.Add("Chimney/Hot Ashes");
            this.cbo_FireCause.Items.Add("Cigarettes/Matches");
            this.cbo_FireCause.Items.Add("Candles");
            this.cbo_FireCause.Items.Add("Not Known");
            this.cbo_FireCause.Items.Add("Other (please specify)");
            this.cbo_FireCause.SelectedIndex = 0;
            this.sl_FireCause.Children.Add(this.cbo_FireCause);

            // Add the entry box
            this.txt_IncidentFireCauseOther = new Entry
            {
                HeightRequest = 45,
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.cbo_FireCause.SelectedIndexChanged += (sender, e) =>
            {
                // The same text-match rule applies as for premises. Only the exact "Other (please
                // specify)" string shows the cause entry, and any other pick hides it without
                // clearing its text.
                this.txt_IncidentFireCauseOther.IsVisible = this.cbo_FireCause.Items[this.cbo_FireCause.SelectedIndex] == "Other (please specify)";
            };
            this.sl_FireCause.Children.Add(this.txt_IncidentFireCauseOther);
            // Add the Spacer
            this.AddSpacer(this.sl_FireCause);
            // Add the Info
            this.sl_FireCause.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "Did the fire brigade attend?",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // This is a Yes/No answer held in a three-item picker. Index 1 means Yes, 2 means No,
            // and 0 means no answer has been given yet.
            this.rb_FireBrigade = new PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                PlaceholderTextColor = this.c_PickerText
            };
            this.rb_FireBrigade.Items.Add("-- Please Select --");
            this.rb_FireBrigade.Items.Add("Yes");
            this.rb_FireBrigade.Items.Add("No");
            this.rb_FireBrigade.SelectedIndex = 0;
            this.sl_FireCause.Children.Add(this.rb_FireBrigade);

            // Add the Spacer
            this.AddSpacer(this.sl_FireCause);
            // Add the Info
            this.sl_FireCause.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "Was the pub closed?",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // The pub-closed question follows the same three-item Yes/No layout, with no change
            // handler attached.
            this.rb_PubClosed = new PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                PlaceholderTextColor = this.c_PickerText
            };
            this.rb_PubClosed.Items.Add("-- Please Select --");
            this.rb_PubClosed.Items.Add("Yes");
            this.rb_PubClosed.Items.Add("No");
            this.rb_PubClosed.SelectedIndex = 0;
            this.sl_FireCause.Children.Add(this.rb_PubClosed);

            // Add the Spacer
            this.AddSpacer(this.sl_FireCause);
            // Add the Info
            this.sl_FireCause.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "If Yes, how long?",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // The entry is labelled "If Yes, how long?" but nothing here links its visibility to
            // rb_PubClosed. It stays shown inside sl_FireCause whatever answer is picked.
            this.txt_FireExpectedClosure = new Entry
            {
                HeightRequest = 45,
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.sl_FireCause.Children.Add(this.txt_FireExpectedClosure);
            // Add it to the fire layout
            this.sl_Fire.Children.Add(this.sl_FireCause);
            // Add it to the details tab
            this.sl_Details.Children.Add(this.sl_Fire);

            // This is the stacklayout that holds the crime/security details
            this.sl_Crime = new StackLayout
            {
                IsVisible = false,
                Padding = 0
            };
            // Unlike the closure and fire sections, the crime section starts with its label and no
            // leading spacer.
            this.sl_Crime.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "Incident Type:",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            this.cbo_IncidentSecurityType = new PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                PlaceholderTextColor = this.c_PickerText
            };
            this.cbo_IncidentSecurityType.Items.Add("-- Please Select --");
            this.cbo_IncidentSecurityType.Items.Add("Criminal Damage");
            this.cbo_IncidentSecurityType.Items.Add("Hoax");
            this.cbo_IncidentSecurityType.Items.Add("Indecency/Harassment");
            this.cbo_IncidentSecurityType.Items.Add("Attempted Burglary");
            this.cbo_IncidentSecurityType.Items.Add("Fraud");
            this.cbo_IncidentSecurityType.Items.Add("Theft/Loss");
            this.cbo_IncidentSecurityType.Items.Add("Drugs");
            this.cbo_IncidentSecurityType.Items.Add("Armed Robbery");
            this.cbo_IncidentSecurityType.Items.Add("Violence/Verbal Abuse");
            this.cbo_IncidentSecurityType.Items.Add("Accommodation");
            // The security type list has eleven items and no Other option, so no companion entry
            // or handler is needed. Accommodation, at index 10, also appears in the premises list,
            // but the two pickers are separate.
            this.cbo_IncidentSecurityType.SelectedIndex = 0;
            this.sl_Crime.Children.Add(this.cbo_IncidentSecurityType);

            // Add the Spacer
            this.AddSpacer(this.sl_Crime);
            // Add the Info
            this.sl_Crime.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "Did the police attend?",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // The police answer uses the same Yes/No layout: 0 for unanswered, 1 for Yes, 2 for
            // No.
            this.rb_Police = new PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                PlaceholderTextColor = this.c_PickerText
            };
            this.rb_Police.Items.Add("-- Please Select --");
            this.rb_Police.Items.Add("Yes");
            this.rb_Police.Items.Add("No");
            this.rb_Police.SelectedIndex = 0;
            this.sl_Crime.Children.Add(this.rb_Police);

            // Add the Spacer
            this.AddSpacer(this.sl_Crime);
            // Add the Info
            this.sl_Crime.Children.Add
            (
                new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "Crime reference number:",
                    FontSize = 14,
                    TextColor = this.DataManager.Options.DarkText
                }
            );
            // The crime reference is free text, and this method applies no format or length rule
            // to it.
            this.txt_CrimeRef = new Entry
            {
                HeightRequest = 45,
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.sl_Crime.Children.Add(this.txt_CrimeRef);

            // Add it to the details tab
            this.sl_Details.Children.Add(this.sl_Crime);
        }
        #endregion //StackLayout Setups
    }
}
