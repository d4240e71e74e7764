/*
 * Builds the Description tab of the incident add/edit page by clearing sl_Description and filling
 * it with pickers, hidden "Other" entries and multi-line editors. The b_LoungersIncident flag
 * picks one of two location lists and decides whether the kind-of-accident picker, its "other" and
 * height entries, and the injury question are created at all; when it is false those fields are
 * not assigned by this method. Selection handlers show or hide the extra entries by comparing the
 * selected item's text with fixed strings, so an item label and its comparison string must match
 * exactly. The grouped sl_DescType panel is filled completely and then added to sl_Description,
 * followed by the description editors.
 */
using System;

using Bravatec.Xamarin.Forms;

using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        /// <summary>
        /// Each call builds a fresh set of controls and assigns them to the page fields. Handlers
        /// attached by an earlier call stay with the discarded controls, so the new controls carry
        /// only the handlers attached below.
        /// </summary>
        private void BuildDescriptionTab()
        {
            // Clearing first keeps a repeat call from stacking a second copy of the tab under the
            // first.
            sl_Description.Children.Clear();

            // Groups the incident type, location and kind-of-accident inputs into one panel that
            // is added to sl_Description only after it is fully populated.
            sl_DescType = new StackLayout
            {
                Padding = 0
            };

            sl_DescType.Children.Add(new FontLabel
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Incident type:",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText
            });

            // Only the placeholder item is added to this picker here. Its selection changes go to
            // cbo_IncidentType_SelectionChanged.
            cbo_IncidentType = new PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText
            };

            sl_DescType.Children.Add(cbo_IncidentType);

            // The tap command only acts while the picker is disabled: it switches to the "General"
            // tab and tells the user to pick the type of incident there. When the picker is
            // enabled, the command does nothing.
            cbo_IncidentType.GestureRecognizers.Add(new TapGestureRecognizer
            {
                // intercept attempt to click on a disabled control
                Command = new Command((object x) =>
                {
                    if (cbo_IncidentType.IsEnabled == false)
                    {
                        t_Tabs.SelectTab("General");
                        DisplayAlert("Required Field", "Please select 'Type of Incident'", "OK");
                    }
                })
            });

            // Starts hidden, and nothing in this method makes it visible.
            txt_IncidentTypeOther = new Entry
            {
                HeightRequest = 45,
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_DescType.Children.Add(txt_IncidentTypeOther);

            // Index 0 is a placeholder, so a SelectedIndex of 0 means no type has been chosen yet.
            cbo_IncidentType.Items.Add("-- Please Select --");
            cbo_IncidentType.SelectedIndex = 0;
            // The handler is attached after SelectedIndex is set to 0, so that initial assignment
            // does not run it.
            cbo_IncidentType.SelectedIndexChanged += cbo_IncidentType_SelectionChanged;

            AddSpacer(sl_DescType);

            sl_DescType.Children.Add(new FontLabel
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Location of incident:",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText
            });

            cbo_Location = new PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText
            };

            // Both branches put the placeholder at index 0 and "Other (please specify)" last. With
            // b_LoungersIncident true the list has 1 + 15 + 1 = 17 items, so "Other" sits at index
            // 16. Otherwise it has 1 + 13 + 1 = 15 items, with "Other" at index 14.
            cbo_Location.Items.Add("-- Please Select --");
            if (b_LoungersIncident == true)
            {
                cbo_Location.Items.Add("Kitchen");
                cbo_Location.Items.Add("Toilets");
                cbo_Location.Items.Add("Front of House");
                cbo_Location.Items.Add("Back of House");
                cbo_Location.Items.Add("Behind the Bar");
                cbo_Location.Items.Add("Cellar");
                cbo_Location.Items.Add("Garden/Outside");
                cbo_Location.Items.Add("Yard");
                cbo_Location.Items.Add("Car Park");
                cbo_Location.Items.Add("Internal Play");
                cbo_Location.Items.Add("External Play");
                cbo_Location.Items.Add("Internal Steps");
                cbo_Location.Items.Add("External Stairs");
                cbo_Location.Items.Add("Hotel");
                cbo_Location.Items.Add("Locker Room/Staff Room");
            }
            else
            {
                cbo_Location.Items.Add("Dance Floor");
                cbo_Location.Items.Add("Bar Area");
                cbo_Location.Items.Add("Toilets");
                cbo_Location.Items.Add("Kitchen");
                cbo_Location.Items.Add("Smoking/Beer Garden Area");
                cbo_Location.Items.Add("Dining Area");
                cbo_Location.Items.Add("Cellar");
                cbo_Location.Items.Add("Store Rooms");
                cbo_Location.Items.Add("Office/Admin Area");
                cbo_Location.Items.Add("Outside Premises");
                cbo_Location.Items.Add("Car Park");
                cbo_Location.Items.Add("Outside (not car park)");
                cbo_Location.Items.Add("Managers Accommodation");
            }
            cbo_Location.Items.Add("Other (please specify)");

            sl_DescType.Children.Add(cbo_Location);

            txt_LocationOther = new Entry
            {
                HeightRequest = 45,
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_DescType.Children.Add(txt_LocationOther);

            // The initial selection is set before the handler below is attached, so
            // txt_LocationOther stays hidden at start.
            cbo_Location.SelectedIndex = 0;
            // Matching on the item text rather than on an index lets one handler serve both
            // location lists, even though "Other" sits at a different index in each.
            cbo_Location.SelectedIndexChanged += (sender, e) => { txt_LocationOther.IsVisible = (cbo_Location.Items[cbo_Location.SelectedIndex] == "Other (please specify)"); };


            // The kind-of-accident inputs exist only for Loungers incidents. In the other mode
            // cbo_KindOfAccident and its two entries are left unassigned by this method.
            if (b_LoungersIncident == true)
            {
                AddSpacer(sl_DescType);

                sl_DescType.Children.Add(new FontLabel
                {
                    FontFamily = DataManager.Options.TextFamily,
                    Text = "Kind of Accident:",
                    FontSize = 14,
                    TextColor = DataManager.Options.DarkText
                });

                cbo_KindOfAccident = new PickerExtended
                {
                    HeightRequest = 45,
                    IsEnabled = true,
                    BackgroundColor = c_PickerBackground,
                    TextColor = c_PickerText,
                    PlaceholderTextColor = c_PickerText
                };

                // There are 26 items in all: the placeholder at index 0, "Fell from a height" at
                // index 11 and "Other (please specify)" last at index 25.
                cbo_KindOfAccident.Items.Add("-- Please Select --");
                cbo_KindOfAccident.Items.Add("Burns");
                cbo_KindOfAccident.Items.Add("Cuts");
                cbo_KindOfAccident.Items.Add("Entrapment");
                cbo_KindOfAccident.Items.Add("Acute Illness");
                cbo_KindOfAccident.Items.Add("Contact with moving machinery or material being machined");
                cbo_KindOfAccident.Items.Add("Hit by a moving, flying or falling object");
                cbo_KindOfAccident.Items.Add("Hit by a moving vehicle");
                cbo_KindOfAccident.Items.Add("Hit by something fixed or stationary");
                cbo_KindOfAccident.Items.Add("Injured whilst handling lifting or carrying");
                cbo_KindOfAccident.Items.Add("Slipped, tripped or fell on the same level");
                cbo_KindOfAccident.Items.Add("Fell from a height");
                cbo_KindOfAccident.Items.Add("Near miss/Hazard");
                cbo_KindOfAccident.Items.Add("Trapped by something collapsing");
                cbo_KindOfAccident.Items.Add("Drowned or Asphyxiated");
                cbo_KindOfAccident.Items.Add("Exposed to, or in contact with, a harmful substance");
                cbo_KindOfAccident.Items.Add("Exposed to Fire");
                cbo_KindOfAccident.Items.Add("Exposed to an explosion");
                cbo_KindOfAccident.Items.Add("Contact With Electricity or an Electrical discharge");
                cbo_KindOfAccident.Items.Add("Injured by an animal");
                cbo_KindOfAccident.Items.Add("Physically assaulted by a person");
                cbo_KindOfAccident.Items.Add("Another kind of accident/near miss");
                cbo_KindOfAccident.Items.Add("Violence between customers");
                cbo_KindOfAccident.Items.Add("Violence against staff");
                cbo_KindOfAccident.Items.Add("Existing health condition");
                cbo_KindOfAccident.Items.Add("Other (please specify)");

                sl_DescType.Children.Add(cbo_KindOfAccident);

                // This is set before the visibility handler is attached in the injury block, so
                // the "other" and height entries both start hidden.
                cbo_KindOfAccident.SelectedIndex = 0;

                txt_KindOfAccidentOther = new Entry
                {
                    HeightRequest = 45,
                    IsVisible = false,
                    Placeholder = "Other",
                    FontSize = 16,
                    BackgroundColor = c_PickerBackground,
                    TextColor = c_PickerText,
                    Keyboard = Keyboard.Create(KeyboardFlags.None)
                };

                sl_DescType.Children.Add(txt_KindOfAccidentOther);

                // Asks for the fall height in metres and is shown only while "Fell from a height"
                // is selected.
                txt_KindOfAccidentHeight = new Entry
                {
                    HeightRequest = 45,
                    IsVisible = false,
                    Placeholder = "Height in metres",
                    FontSize = 16,
                    BackgroundColor = c_PickerBackground,
                    TextColor = c_PickerText,
                    Keyboard = Keyboard.Create(KeyboardFlags.None)
                };

                sl_DescType.Children.Add(txt_KindOfAccidentHeight);
            }


            // Adds a closing spacer inside the group so it is separated from the description
            // section that follows.
            AddSpacer(sl_DescType);

            sl_Description.Children.Add(sl_DescType);

            // Unlike the other labels in this tab, this one is kept in a field, so it can be
            // reached after the tab is built.
            lbl_IncidentDescription = new FontLabel()
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Incident description:",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText
            };
            sl_Description.Children.Add(lbl_IncidentDescription);

            // Three editors are stacked under one label. Only this accident editor starts visible;
            // the fire and security editors below start hidden, and nothing in this method
            // switches between them.
            txt_AccidentDescription = new EditorAutoHeight()
            {
                FontSize = 16,
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.Suggestions)
            };
            sl_Description.Children.Add(txt_AccidentDescription);

            txt_FireDescription = new EditorAutoHeight()
            {
                IsVisible = false,
                FontSize = 16,
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.Suggestions)
            };
            sl_Description.Children.Add(txt_FireDescription);

            txt_SecurityDescription = new EditorAutoHeight()
            {
                IsVisible = false,
                FontSize = 16,
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.Suggestions)
            };
            sl_Description.Children.Add(txt_SecurityDescription);

            // The injury question is built only for Loungers incidents, the same condition under
            // which cbo_KindOfAccident was created.
            if (b_LoungersIncident)
            {
                AddSpacer(sl_Description);

                lbl_InjurySustained = new FontLabel()
                {
                    FontFamily = DataManager.Options.TextFamily,
                    IsVisible = true,
                    Text = "Was an injury sustained?",
                    FontSize = 14,
                    TextColor = DataManager.Options.DarkText
                };

                sl_Description.Children.Add(lbl_InjurySustained);

                rb_InjurySustained = new PickerExtended
                {
                    HeightRequest = 45,
                    IsEnabled = true,
                    BackgroundColor = c_PickerBackground,
                    TextColor = c_PickerText,
                    PlaceholderTextColor = c_PickerText
                };

                // Index 0 is the placeholder, so "Yes" is index 1 and "No" is index 2.
                rb_InjurySustained.Items.Add("-- Please Select --");
                rb_InjurySustained.Items.Add("Yes");
                rb_InjurySustained.Items.Add("No");

                sl_Description.Children.Add(rb_InjurySustained);

                rb_InjurySustained.SelectedIndex = 0;

                // This handler is attached inside the Loungers branch, where cbo_KindOfAccident
                // and both entries have already been created. The two checks run independently,
                // but the two strings differ, so at most one entry is visible at a time. For
                // example, index 11 shows the height entry and hides the "other" entry, while any
                // other item except "Other (please specify)" hides both.
                cbo_KindOfAccident.SelectedIndexChanged += (sender, e) =>
                {
                    txt_KindOfAccidentOther.IsVisible = (cbo_KindOfAccident.Items[cbo_KindOfAccident.SelectedIndex] == "Other (please specify)");
                    txt_KindOfAccidentHeight.IsVisible = (cbo_KindOfAccident.Items[cbo_KindOfAccident.SelectedIndex] == "Fell from a height");
                };
            }

        }

    }
}
