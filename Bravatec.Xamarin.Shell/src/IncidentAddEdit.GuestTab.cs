/*
 * Builds the guest section of the incident form by appending, in order, a label followed by an
 * input control to the sl_Guest layout, with AddSpacer between most question groups. Each input is
 * stored in a field of this partial class, so code elsewhere in the page can read or fill the
 * answers through those fields. The order of the Children.Add calls is the order shown on screen.
 * sl_Guest must already exist before this runs. Calling it again would add a second set of
 * controls to the layout and repoint the fields at the new set.
 */
using System;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        #region Functions - Build

        #region BuildGuestTab

        /// <summary>
        /// Fills sl_Guest from top to bottom and returns nothing. Every picker starts on a "--
        /// Please Select --" entry at index 0, and the date and time pickers start at the moment of
        /// the call. Most label and control pairs end with AddSpacer. The exceptions are onsite
        /// time, which runs straight into duration, and the final sample picker.
        /// </summary>
        void BuildGuestTab()
        {
            //-- Does the product reach the guest? --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Did the product reach the guest?", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // The Yes/No pickers all follow one layout: index 0 is the placeholder, 1 is "Yes" and
            // 2 is "No". Code that reads SelectedIndex can tell an unanswered question (0) apart
            // from an answer.
            rb_ReachGuest = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_ReachGuest.Items.Add("-- Please Select --");
            rb_ReachGuest.Items.Add("Yes");
            rb_ReachGuest.Items.Add("No");
            sl_Guest.Children.Add(rb_ReachGuest);
            // SelectedIndex is set only after the three items are added, so index 0 refers to an
            // existing entry. The picker then opens showing the placeholder rather than a blank
            // value.
            rb_ReachGuest.SelectedIndex = 0;
            AddSpacer(sl_Guest);

            //-- Was a refund/gesture of goodwill given --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Was a refund/gesture of goodwill given?", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Same three-entry layout as the reach question: 0 placeholder, 1 "Yes", 2 "No".
            rb_Goodwill = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_Goodwill.Items.Add("-- Please Select --");
            rb_Goodwill.Items.Add("Yes");
            rb_Goodwill.Items.Add("No");
            sl_Guest.Children.Add(rb_Goodwill);
            rb_Goodwill.SelectedIndex = 0;
            AddSpacer(sl_Guest);

            //-- Guest's Title --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Title:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Title picker with five entries: 0 placeholder, then 1 "Mr", 2 "Mrs", 3 "Miss", 4
            // "Ms". Reordering these lines changes which index maps to which title.
            rb_GuestTitle = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_GuestTitle.Items.Add("-- Please Select --");
            rb_GuestTitle.Items.Add("Mr");
            rb_GuestTitle.Items.Add("Mrs");
            rb_GuestTitle.Items.Add("Miss");
            rb_GuestTitle.Items.Add("Ms");
            sl_Guest.Children.Add(rb_GuestTitle);
            // Starts on the placeholder, so a title the user never picks reads as index 0.
            rb_GuestTitle.SelectedIndex = 0;
            AddSpacer(sl_Guest);

            //-- Guest's full name --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Guest full name:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // KeyboardFlags.None gives a keyboard with capitalization, spellcheck and suggestions
            // all turned off, so the name is kept exactly as typed.
            txt_GuestName = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_Guest.Children.Add(txt_GuestName);
            AddSpacer(sl_Guest);

            //-- Guest's address and postcode --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Guest address and postcode:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Unlike the entries, this editor has no HeightRequest. Its height is left to
            // EditorAutoHeight, so a multi-line address can grow the control.
            txt_GuestAddress = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_Guest.Children.Add(txt_GuestAddress);
            AddSpacer(sl_Guest);

            //-- Guest telephone number --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Phone number:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Keyboard.Numeric only changes the on-screen keyboard. Text is still a string and can
            // be empty, so nothing here guarantees a valid number.
            txt_GuestTelephone = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric };
            sl_Guest.Children.Add(txt_GuestTelephone);
            AddSpacer(sl_Guest);

            //-- Guest email address --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Email:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Uses the same flag-free keyboard as the name field, so an email address is not
            // auto-capitalized or corrected.
            txt_GuestEmail = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_Guest.Children.Add(txt_GuestEmail);
            AddSpacer(sl_Guest);

            //-- Date of guest's visit --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Date of guest's visit:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Format is day first: the fifth of March shows as 05/03 followed by the four-digit
            // year. Date and MaximumDate both take today's date at build time, so a future visit
            // date cannot be chosen. If the page stays open past midnight, the limit stays at the
            // day the tab was built.
            dtp_GuestVisit = new DatePickerExtended { HeightRequest = 45, Format = "dd/MM/yyyy", Date = DateTime.Now.Date, MaximumDate = DateTime.Now.Date, BackgroundColor = c_PickerBackground, TextColor = c_PickerText };
            sl_Guest.Children.Add(dtp_GuestVisit);
            AddSpacer(sl_Guest);

            //-- Time of guest's visit --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Time of guest's visit:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Starts at the current time of day, taken when the tab is built. TimeOfDay also
            // carries seconds and fractions, which the picker keeps even though the user edits
            // only hours and minutes.
            tmp_GuestVisit = new TimePickerExtended { HeightRequest = 45, Time = DateTime.Now.TimeOfDay, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            sl_Guest.Children.Add(tmp_GuestVisit);
            AddSpacer(sl_Guest);

            //-- Does the guest wish to be contacted? --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Does the guest wish to be contacted?", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Contact preference uses the same layout: 0 placeholder, 1 "Yes", 2 "No".
            rb_GuestContacted = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_GuestContacted.Items.Add("-- Please Select --");
            rb_GuestContacted.Items.Add("Yes");
            rb_GuestContacted.Items.Add("No");
            sl_Guest.Children.Add(rb_GuestContacted);
            rb_GuestContacted.SelectedIndex = 0;
            AddSpacer(sl_Guest);

            //-- Number of guests fallen ill --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Number of guests fallen ill:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // The heading label is followed straight away by an "Adults:" sub-label. There is no
            // spacer between the adult and child pairs, so the two counts read as one group.
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Adults:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Adult count. A numeric keyboard is offered, but the value stays a string that may be
            // empty.
            txt_GuestIllAdult = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric };
            sl_Guest.Children.Add(txt_GuestIllAdult);
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Children:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Child count, built the same way as the adult entry.
            txt_GuestIllChild = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric };
            sl_Guest.Children.Add(txt_GuestIllChild);
            AddSpacer(sl_Guest);

            //-- Are they related, or work/live together? --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Are they related, or work/live together?", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Same three-entry layout: 0 placeholder, 1 "Yes", 2 "No".
            rb_Related = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_Related.Items.Add("-- Please Select --");
            rb_Related.Items.Add("Yes");
            rb_Related.Items.Add("No");
            sl_Guest.Children.Add(rb_Related);
            rb_Related.SelectedIndex = 0;
            AddSpacer(sl_Guest);

            //-- Number of guests in the party --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Number of guests in the party:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Repeats the heading, sub-label and two-entry pattern of the ill-guest counts, this
            // time for the whole party.
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Adults:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Party adult count. The numeric keyboard does not stop an empty value.
            txt_GuestPartyAdult = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric };
            sl_Guest.Children.Add(txt_GuestPartyAdult);
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Children:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Party child count, with no spacer before the child pair.
            txt_GuestPartyChild = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Numeric };
            sl_Guest.Children.Add(txt_GuestPartyChild);
            AddSpacer(sl_Guest);

            //-- Describe the symptoms suffered --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Describe the symptoms suffered:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Free-text symptoms. As with the address, the editor has no fixed height.
            txt_GuestSymptoms = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_Guest.Children.Add(txt_GuestSymptoms);
            AddSpacer(sl_Guest);

            //-- Onsite Time --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Onsite Time:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Defaults to the current time of day. No AddSpacer follows it, so the duration label
            // sits directly under this picker.
            tmp_GuestOnsiteTime = new TimePickerExtended { HeightRequest = 45, Time = DateTime.Now.TimeOfDay, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            sl_Guest.Children.Add(tmp_GuestOnsiteTime);

            //-- Estimated Duration of Symptoms --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Duration:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Duration uses the flag-free text keyboard, not Numeric, so it accepts any free text
            // rather than only a number.
            txt_GuestDuration = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_Guest.Children.Add(txt_GuestDuration);
            AddSpacer(sl_Guest);

            //-- Has the guest been to their GP? --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Has the guest been to their GP? If so, what were the outcomes?", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // The GP question has one label but two controls: this Yes/No picker (0 placeholder, 1
            // "Yes", 2 "No") and the outcomes editor below it.
            rb_GuestVisitGP = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_GuestVisitGP.Items.Add("-- Please Select --");
            rb_GuestVisitGP.Items.Add("Yes");
            rb_GuestVisitGP.Items.Add("No");
            sl_Guest.Children.Add(rb_GuestVisitGP);
            rb_GuestVisitGP.SelectedIndex = 0;
            // The outcomes editor is added whatever the picker shows. Nothing here hides it or
            // clears it when "No" is chosen.
            txt_GPOutcomes = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_Guest.Children.Add(txt_GPOutcomes);
            AddSpacer(sl_Guest);

            //-- Did the GP take a stool sample? --\\
            sl_Guest.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Did the GP take a stool sample?", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // Last control on the tab, using the same 0/1/2 layout. No spacer follows it, so
            // nothing trails below the sample question.
            rb_GPSample = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            rb_GPSample.Items.Add("-- Please Select --");
            rb_GPSample.Items.Add("Yes");
            rb_GPSample.Items.Add("No");
            sl_Guest.Children.Add(rb_GPSample);
            // Starts on the placeholder like the other pickers, so an untouched answer reads as
            // index 0.
            rb_GPSample.SelectedIndex = 0;

        }

        #endregion
        #endregion
    }
}
