/*
 * Builds the input controls for two tabs of the incident form: the offending party's details and
 * the injuries sustained. Each method empties its stack layout, then appends label-and-input
 * pairs, with AddSpacer between groups, and stores each input in a field of the partial class so
 * other parts of the page can read or toggle it. Every picker gets a "-- Please Select --" entry
 * at index 0 and is set to that index, so a fresh form starts with no real choice made. Some
 * inputs start hidden and are shown later through selection handlers that are wired up after the
 * initial index is set.
 */
using System;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Svg.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Media;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        #region [ Tabs ]

        void BuildOffendingPartyTab()
        {
            // Clearing first means a repeat call rebuilds the tab instead of appending a second
            // copy of every control; the fields below are then reassigned to the new controls.
            sl_OffendingParty.Children.Clear();

            sl_OffendingParty.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Full Name of Offending Party:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // KeyboardFlags.None gives a plain keyboard with no auto-capitalisation, spellcheck or
            // suggestions, which is also used for the other free-text entries here.
            sl_OffendingParty.Children.Add(txt_OPName = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) });

            AddSpacer(sl_OffendingParty);
            // A plain Label with a FormattedString is used here so the bracketed hint can be shown
            // at size 12 inside a size-14 caption; the spans without their own size take the
            // label's 14. Unlike the FontLabel captions, no font family is set.
            sl_OffendingParty.Children.Add(new Label
            {
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Address " },
                        new Span { Text = "(inc postcode and telephone)", FontSize = 12 },
                        new Span { Text = ":" },
                    }
                },
                FontSize = 14,
                TextColor = DataManager.Options.DarkText
            });
            sl_OffendingParty.Children.Add(txt_OPAddress = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) });

            AddSpacer(sl_OffendingParty);

            sl_OffendingParty.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Sex:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Index 0 is the placeholder, so "Male" is index 1 and "Female" is index 2; adding an
            // item ahead of these shifts their indexes.
            rb_OPSex = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_OPSex.Items.Add("-- Please Select --");
            rb_OPSex.Items.Add("Male");
            rb_OPSex.Items.Add("Female");
            sl_OffendingParty.Children.Add(rb_OPSex);
            // The index is set only after the picker has been added to the layout and filled with
            // its items, so index 0 exists when it is selected.
            rb_OPSex.SelectedIndex = 0;


            AddSpacer(sl_OffendingParty);

            sl_OffendingParty.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Age:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            sl_OffendingParty.Children.Add(txt_OPAge = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric });

            AddSpacer(sl_OffendingParty);

            sl_OffendingParty.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Was the offending party:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Items run from 0 to 4: placeholder, Employee, Guest, Contractor/Security, then
            // "Other (please specify)" at index 4.
            cbo_OPRelationship = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            cbo_OPRelationship.Items.Add("-- Please Select --");
            cbo_OPRelationship.Items.Add("Employee");
            cbo_OPRelationship.Items.Add("Guest");
            cbo_OPRelationship.Items.Add("Contractor/Security");
            cbo_OPRelationship.Items.Add("Other (please specify)");
            sl_OffendingParty.Children.Add(cbo_OPRelationship);
            // The free-text "Other" entry is added straight after the picker so it appears
            // directly beneath it, and it starts hidden.
            sl_OffendingParty.Children.Add(txt_OPRelationshipOther = new Entry { HeightRequest = 45, IsVisible = false, Placeholder = "Other", FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) });
            cbo_OPRelationship.SelectedIndex = 0;
            // The handler is attached after SelectedIndex is set to 0, so the initial selection
            // does not run it; only later user changes do.
            cbo_OPRelationship.SelectedIndexChanged += cbo_OPRelationship_SelectionChanged;

            AddSpacer(sl_OffendingParty);

            // The job-title label is kept in a field, unlike most captions, so it can be shown or
            // hidden together with its entry; both start hidden.
            sl_OffendingParty.Children.Add(tb_OPJobTitleLabel = new FontLabel { FontFamily = DataManager.Options.TextFamily, IsVisible = false, Text = "Job title:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            sl_OffendingParty.Children.Add(txt_OPJobTitle = new Entry { HeightRequest = 45, IsVisible = false, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) });

            AddSpacer(sl_OffendingParty);

            // Like the job title, this label and its Yes/No picker are stored in fields and start
            // hidden, so they stay out of view until other code makes them visible.
            sl_OffendingParty.Children.Add(tb_OPOffWorkLabel = new FontLabel { FontFamily = DataManager.Options.TextFamily, IsVisible = false, Text = "Unable to perform work for three days or more following the incident?:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            rb_OPOffWork = new PickerExtended { HeightRequest = 45, IsVisible = false, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_OPOffWork.Items.Add("-- Please Select --");
            rb_OPOffWork.Items.Add("Yes");
            rb_OPOffWork.Items.Add("No");
            sl_OffendingParty.Children.Add(rb_OPOffWork);
            rb_OPOffWork.SelectedIndex = 0;


        }

        void BuildInjuriesTab()
        {
            sl_Injuries.Children.Clear();

            sl_Injuries.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "What injury occurred:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // With the placeholder at 0, the list runs to "Other (please specify)" at index 17, so
            // inserting an injury type moves the index of every entry after it.
            cbo_InjuryOccurred = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            cbo_InjuryOccurred.Items.Add("-- Please Select --");
            cbo_InjuryOccurred.Items.Add("Abrasion/bruise");
            cbo_InjuryOccurred.Items.Add("Allergic reaction/Dermatitis");
            cbo_InjuryOccurred.Items.Add("Amputation");
            cbo_InjuryOccurred.Items.Add("Burn/scald");
            cbo_InjuryOccurred.Items.Add("Concussion");
            cbo_InjuryOccurred.Items.Add("Sprain/strain");
            cbo_InjuryOccurred.Items.Add("Dislocation");
            cbo_InjuryOccurred.Items.Add("Electric shock");
            cbo_InjuryOccurred.Items.Add("Eye injury");
            cbo_InjuryOccurred.Items.Add("Fracture");
            cbo_InjuryOccurred.Items.Add("Suffocation");
            cbo_InjuryOccurred.Items.Add("Insect sting/animal bite");
            cbo_InjuryOccurred.Items.Add("Cut/puncture/laceration");
            cbo_InjuryOccurred.Items.Add("Not specified");
            cbo_InjuryOccurred.Items.Add("Medical condition");
            cbo_InjuryOccurred.Items.Add("None");
            cbo_InjuryOccurred.Items.Add("Other (please specify)");
            sl_Injuries.Children.Add(cbo_InjuryOccurred);
            // This hidden "Other" entry sits just below the injury picker, mirroring the
            // relationship picker's layout.
            sl_Injuries.Children.Add(txt_InjuryOccurredOther = new Entry { HeightRequest = 45, IsVisible = false, Placeholder = "Other", FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) });
            cbo_InjuryOccurred.SelectedIndex = 0;
            // As with the relationship picker, subscribing after the initial index is set keeps
            // the handler from firing during construction.
            cbo_InjuryOccurred.SelectedIndexChanged += cbo_InjuryOccurred_SelectionChanged;

            AddSpacer(sl_Injuries);

            sl_Injuries.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Body part injured:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // The body-part list has 27 items: the placeholder at 0, "None" at 1, and "Other
            // (please specify)" at index 26.
            acb_BodyPartInjured = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            acb_BodyPartInjured.Items.Add("-- Please Select --");
            acb_BodyPartInjured.Items.Add("None");
            acb_BodyPartInjured.Items.Add("Abdomen");
            acb_BodyPartInjured.Items.Add("Back");
            acb_BodyPartInjured.Items.Add("Chest");
            acb_BodyPartInjured.Items.Add("Face");
            acb_BodyPartInjured.Items.Add("Head");
            acb_BodyPartInjured.Items.Add("Groin");
            acb_BodyPartInjured.Items.Add("Torso");
            acb_BodyPartInjured.Items.Add("Multiple");
            acb_BodyPartInjured.Items.Add("Left Ankle");
            acb_BodyPartInjured.Items.Add("Right Ankle");
            acb_BodyPartInjured.Items.Add("Left Arm");
            acb_BodyPartInjured.Items.Add("Right Arm");
            acb_BodyPartInjured.Items.Add("Left Ear");
            acb_BodyPartInjured.Items.Add("Right Ear");
            acb_BodyPartInjured.Items.Add("Left Eye");
            acb_BodyPartInjured.Items.Add("Right Eye");
            acb_BodyPartInjured.Items.Add("Left Foot");
            acb_BodyPartInjured.Items.Add("Right Foot");
            acb_BodyPartInjured.Items.Add("Left Hand");
            acb_BodyPartInjured.Items.Add("Right Hand");
            acb_BodyPartInjured.Items.Add("Left Wrist");
            acb_BodyPartInjured.Items.Add("Right Wrist");
            acb_BodyPartInjured.Items.Add("Left Leg");
            acb_BodyPartInjured.Items.Add("Right Leg");
            acb_BodyPartInjured.Items.Add("Other (please specify)");
            
            sl_Injuries.Children.Add(acb_BodyPartInjured);
            sl_Injuries.Children.Add(txt_BodyPartInjuredOther = new Entry { HeightRequest = 45, IsVisible = false, Placeholder = "Other", FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) });
            acb_BodyPartInjured.SelectedIndex = 0;
            // This handler is an inline lambda, unlike the injury and relationship pickers, and it
            // compares item text rather than an index, so reordering or inserting body parts does
            // not affect it.
            acb_BodyPartInjured.SelectedIndexChanged += (sender, e) =>
            {
                // The comparison needs the exact text added as the last item; renaming "Other
                // (please specify)" in the list without changing it here would keep the entry
                // hidden. For example, choosing "Left Ankle" (index 10) hides the entry, and
                // choosing index 26 shows it.
                txt_BodyPartInjuredOther.IsVisible = acb_BodyPartInjured.Items[acb_BodyPartInjured.SelectedIndex] == "Other (please specify)";
            };


            AddSpacer(sl_Injuries);

            sl_Injuries.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Treatment given:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // This picker has no "Other" entry or handler; free-text treatment notes go in the
            // details entry that follows.
            cbo_TreatmentGiven = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            cbo_TreatmentGiven.Items.Add("-- Please Select --");
            cbo_TreatmentGiven.Items.Add("None");
            cbo_TreatmentGiven.Items.Add("First aid on site");
            cbo_TreatmentGiven.Items.Add("Sent to hospital for treatment");
            cbo_TreatmentGiven.Items.Add("NHS walk-in centre");
            cbo_TreatmentGiven.Items.Add("GP");
            sl_Injuries.Children.Add(cbo_TreatmentGiven);
            cbo_TreatmentGiven.SelectedIndex = 0;

            AddSpacer(sl_Injuries);

            sl_Injuries.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Treatment details:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Treatment details use a single-line Entry, not the auto-height editor used for the
            // address.
            sl_Injuries.Children.Add(txt_TreatmentDetails = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) });

            AddSpacer(sl_Injuries);

            sl_Injuries.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Did the injured party become unconscious:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // The three Yes/No pickers that follow share one layout: 0 is the placeholder, 1 is
            // "Yes" and 2 is "No", and each starts at 0.
            rb_IPUnconscious = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_IPUnconscious.Items.Add("-- Please Select --");
            rb_IPUnconscious.Items.Add("Yes");
            rb_IPUnconscious.Items.Add("No");
            sl_Injuries.Children.Add(rb_IPUnconscious);
            rb_IPUnconscious.SelectedIndex = 0;

            AddSpacer(sl_Injuries);

            sl_Injuries.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Did the injured party need resuscitation:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            rb_IPResuscitation = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_IPResuscitation.Items.Add("-- Please Select --");
            rb_IPResuscitation.Items.Add("Yes");
            rb_IPResuscitation.Items.Add("No");
            sl_Injuries.Children.Add(rb_IPResuscitation);
            rb_IPResuscitation.SelectedIndex = 0;
            
            AddSpacer(sl_Injuries);

            sl_Injuries.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Did the injured party remain in hospital for more than 24hrs:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            rb_IPHospital24 = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_IPHospital24.Items.Add("-- Please Select --");
            rb_IPHospital24.Items.Add("Yes");
            rb_IPHospital24.Items.Add("No");
            sl_Injuries.Children.Add(rb_IPHospital24);
            // Setting the last picker's index ends the build; this method adds no handlers to the
            // Yes/No pickers, so changing them does not show or hide any other control.
            rb_IPHospital24.SelectedIndex = 0;
        }

        #endregion
    }
}
