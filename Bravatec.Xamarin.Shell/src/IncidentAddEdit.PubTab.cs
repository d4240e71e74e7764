/*
 * Fills the pub tab's stack layout, sl_Pub, with a fixed sequence of incident questions, each
 * shown as a FontLabel followed by its input controls. Four questions pair a PickerExtended
 * offering a placeholder, Yes and No with an EditorAutoHeight for free-text detail. Three ask for
 * meal counts through Entry fields that show the numeric keyboard. The inputs are kept in the
 * page's rb_ and txt_ fields, while labels are added anonymously and not kept. Screen order is the
 * order of the Children.Add calls, with AddSpacer separating the groups.
 */
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public partial class IncidentAddEdit : CorePage
	{
        /// <summary>
        /// Every call appends a new set of controls to sl_Pub and overwrites the field references,
        /// so running it a second time would show each question twice.
        /// </summary>
        private void BuildPubTab()
        {
            // Labels take their font and dark text colour from DataManager.Options, while the
            // inputs below use the page's c_PickerBackground and c_PickerText colours.
            sl_Pub.Children.Add(new FontLabel
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Has there been any illness (diarrhoea or vomiting) amongst the pub team in the past week?",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
            });

            rb_Illness = new Bravatec.Xamarin.Forms.PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText, 
            };
            // Item order fixes the meaning of SelectedIndex: 0 is the placeholder, 1 is Yes and 2
            // is No, so an index of 0 means the question has not been answered.
            rb_Illness.Items.Add("-- Please Select --");
            rb_Illness.Items.Add("Yes");
            rb_Illness.Items.Add("No");
            sl_Pub.Children.Add(rb_Illness);
            // The index is set only after the three items exist; the Picker limits SelectedIndex
            // to Items.Count - 1, so setting 0 on an empty list would leave -1 (nothing selected).
            rb_Illness.SelectedIndex = 0;

            // The detail editor sits directly under its picker and is always visible, because
            // nothing here ties it to the Yes or No choice. KeyboardFlags.None turns off
            // auto-capitalisation, spellcheck and suggestions.
            txt_Illness = new Bravatec.Xamarin.Forms.EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                FontSize = 16,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
            };
            sl_Pub.Children.Add(txt_Illness);

            AddSpacer(sl_Pub);

            sl_Pub.Children.Add(new FontLabel
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Number of similar meals sold the same day as the guest's visit:",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
            });
            // Keyboard.Numeric only changes the on-screen keyboard. Text stays a string that may
            // be empty or hold non-digits, so it still has to be parsed before use as a number.
            txt_SimilarMeals = new Entry
            {
                HeightRequest = 45,
                FontSize = 16,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Numeric,
            };
            sl_Pub.Children.Add(txt_SimilarMeals);

            AddSpacer(sl_Pub);

            sl_Pub.Children.Add(new FontLabel
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Has there been any environmental health involvement?",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
            });

            // The environmental health question repeats the illness pattern exactly: a
            // placeholder, Yes, No picker, then a free-text editor.
            rb_EHO = new Bravatec.Xamarin.Forms.PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText, 
            };
            rb_EHO.Items.Add("-- Please Select --");
            rb_EHO.Items.Add("Yes");
            rb_EHO.Items.Add("No");
            sl_Pub.Children.Add(rb_EHO);
            // Resets to the placeholder after the items are added, for the same reason as the
            // illness picker.
            rb_EHO.SelectedIndex = 0;

            txt_EHO = new Bravatec.Xamarin.Forms.EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                FontSize = 16,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
            };
            sl_Pub.Children.Add(txt_EHO);

            AddSpacer(sl_Pub);

            sl_Pub.Children.Add(new FontLabel
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Is anyone in hospital? If so, which one?",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
            });

            rb_Hospitalised = new Bravatec.Xamarin.Forms.PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText, 
            };
            rb_Hospitalised.Items.Add("-- Please Select --");
            rb_Hospitalised.Items.Add("Yes");
            rb_Hospitalised.Items.Add("No");
            sl_Pub.Children.Add(rb_Hospitalised);
            rb_Hospitalised.SelectedIndex = 0;

            // The question asks which hospital, so this editor is where that name is entered when
            // the picker is set to Yes.
            txt_Hospitalised = new Bravatec.Xamarin.Forms.EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                FontSize = 16,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
            };
             
            sl_Pub.Children.Add(txt_Hospitalised);

            AddSpacer(sl_Pub);

            sl_Pub.Children.Add(new FontLabel
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Is anyone under medical treatment? Where?",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
            });

            // The medical treatment picker follows the same item order, so index 1 means Yes here
            // as well.
            rb_MedicalTreatment = new Bravatec.Xamarin.Forms.PickerExtended
            {
                HeightRequest = 45,
                IsEnabled = true,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                PlaceholderTextColor = c_PickerText, 
            }; 
            rb_MedicalTreatment.Items.Add("-- Please Select --");
            rb_MedicalTreatment.Items.Add("Yes");
            rb_MedicalTreatment.Items.Add("No");
            sl_Pub.Children.Add(rb_MedicalTreatment);
            rb_MedicalTreatment.SelectedIndex = 0;
             
            txt_MedicalTreatment = new Bravatec.Xamarin.Forms.EditorAutoHeight
            {
                Placeholder = "Type here...",
                PlaceholderColor = c_PickerText,
                FontSize = 16,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
            };
            
            sl_Pub.Children.Add(txt_MedicalTreatment);

            AddSpacer(sl_Pub);


            // Together with the same-day and following-day counts, this gives sales figures for
            // three days around the guest's visit.
            sl_Pub.Children.Add(new FontLabel
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Number of similar meals sold the previous day:",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
            });
            txt_MealsSoldPrevious = new Entry
            {
                HeightRequest = 45,
                FontSize = 16,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Numeric,
            };
            sl_Pub.Children.Add(txt_MealsSoldPrevious);

            AddSpacer(sl_Pub);

            sl_Pub.Children.Add(new FontLabel
            {
                FontFamily = DataManager.Options.TextFamily,
                Text = "Number of similar meals sold the following day:",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
            });
            txt_MealsSoldFollowing = new Entry
            {
                HeightRequest = 45,
                FontSize = 16,
                BackgroundColor = c_PickerBackground,
                TextColor = c_PickerText,
                Keyboard = Keyboard.Numeric,
            };
            // The following-day count is the last control on the tab, so no spacer is added after
            // it.
            sl_Pub.Children.Add(txt_MealsSoldFollowing);

        }
	}
}
