/*
 * Builds the complaints form of the incident page in code. BuildComplaintsTab empties
 * sl_ComplaintDetails and refills it from top to bottom with labels, pickers, entries, auto-height
 * editors and date pickers. Related questions are grouped into nested StackLayouts (supplier
 * issue, foreign body, food complaint) so each group can be shown or hidden as one unit. Every
 * picker gets a "-- Please Select --" item at index 0 and is set to it, so index 0 means no answer
 * yet. Two pickers reveal a free-text "Other" entry when their "Other (please specify)" item is
 * chosen.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        #region Functions

        #region Build Tabs

        /// <summary>
        /// The order of the Children.Add calls is the on-screen order, so moving a block of lines
        /// moves that question on the form. Controls whose values matter later are assigned to
        /// fields rather than locals, so they stay reachable after this method returns.
        /// </summary>
        private void BuildComplaintsTab()
        {
            // Clearing first means a second call rebuilds the tab instead of appending another
            // copy. The fields are then pointed at the new controls, and the handlers attached to
            // the old pickers go with those old controls.
            sl_ComplaintDetails.Children.Clear();

            // Food/Drink Supplier Info
            sl_SupplierIssue = new StackLayout
            {
                IsVisible = false,
                Padding = 0
            };

            // Labels follow one pattern: the font family and dark text colour come from
            // DataManager.Options, at size 14. Labels created inline like this one are not kept in
            // a field, so they cannot be changed after the build.
            sl_SupplierIssue.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Supplier:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            cbo_Supplier = new Bravatec.Xamarin.Forms.PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
            sl_SupplierIssue.Children.Add(cbo_Supplier);

            // Item order fixes the indices: 0 placeholder, 1 Food, 2 Drink, 3 Other. Any code that
            // reads SelectedIndex depends on this order.
            cbo_Supplier.Items.Add("-- Please Select --");
            cbo_Supplier.Items.Add("Food");
            cbo_Supplier.Items.Add("Drink");
            cbo_Supplier.Items.Add("Other");

            // Selecting index 0 only after the items exist makes the picker show the placeholder
            // instead of an empty value.
            cbo_Supplier.SelectedIndex = 0;
            // AddSpacer takes the layout it should add spacing to, here the supplier group.
            AddSpacer(sl_SupplierIssue);

            sl_SupplierIssue.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Invoice No:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            txt_InvoiceNo = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText };
            sl_SupplierIssue.Children.Add(txt_InvoiceNo);
            AddSpacer(sl_SupplierIssue);

            sl_SupplierIssue.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Nature of Issue:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // The picker is created here but added to the layout only after its eleven items are
            // filled in.
            cbo_NatureIssues = new Bravatec.Xamarin.Forms.PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };

            // "Other (please specify)" ends up at index 10, behind the placeholder and nine fixed
            // issues.
            cbo_NatureIssues.Items.Add("-- Please Select --");
            cbo_NatureIssues.Items.Add("Item missing from order");
            cbo_NatureIssues.Items.Add("Wrong product sent");
            cbo_NatureIssues.Items.Add("Delivery left in wrong place");
            cbo_NatureIssues.Items.Add("Delivery too late");
            cbo_NatureIssues.Items.Add("Delivery failed to arrive");
            cbo_NatureIssues.Items.Add("Quality Issue");
            cbo_NatureIssues.Items.Add("Product arrived damaged");
            cbo_NatureIssues.Items.Add("Foreign body in product");
            cbo_NatureIssues.Items.Add("Issue with driver");
            cbo_NatureIssues.Items.Add("Other (please specify)");

            sl_SupplierIssue.Children.Add(cbo_NatureIssues);

            // KeyboardFlags.None turns off automatic capitalisation, spellcheck and suggestions
            // for this field. The entry starts hidden and is shown only through the handler below.
            txt_NatureIssuesOther = new Entry { HeightRequest = 45, IsVisible = false, Placeholder = "Other", FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_SupplierIssue.Children.Add(txt_NatureIssuesOther);

            // The index is set before the handler is attached, so this assignment does not fire
            // it. The "Other" entry keeps its initial hidden state.
            cbo_NatureIssues.SelectedIndex = 0;

            cbo_NatureIssues.SelectedIndexChanged += (sender, e) =>
            {
                // The item is matched by its text, not its index, so this string and the item
                // added above must stay identical. For example, picking index 10 shows the entry,
                // and any other pick hides it again. Hiding the entry leaves any text already
                // typed in it.
                if (cbo_NatureIssues.Items[cbo_NatureIssues.SelectedIndex] == "Other (please specify)")
                {
                    txt_NatureIssuesOther.IsVisible = true;
                }
                else
                {
                    txt_NatureIssuesOther.IsVisible = false;
                }
            };

            // The supplier group is inserted at this point, so it sits above the complaint type
            // question when it is made visible.
            sl_ComplaintDetails.Children.Add(sl_SupplierIssue);

            // This label is kept in a field, unlike the inline labels, so other members can reach
            // it together with its picker.
            lbl_TypeOfComplaint = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Type of Complaint:", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_ComplaintDetails.Children.Add(lbl_TypeOfComplaint);

            cbo_ComplaintType = new Bravatec.Xamarin.Forms.PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText, };

            // The indices are 0 placeholder, 1 Food poisoning and 2 Allergy.
            cbo_ComplaintType.Items.Add("-- Please Select --");
            cbo_ComplaintType.Items.Add("Food poisoning");
            cbo_ComplaintType.Items.Add("Allergy");
            cbo_ComplaintType.SelectedIndex = 0;
            sl_ComplaintDetails.Children.Add(cbo_ComplaintType);

            AddSpacer(sl_SupplierIssue);
            lbl_ComplaintDesc = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Incident description:", FontSize = 14, TextColor = DataManager.Options.DarkText };

            sl_ComplaintDetails.Children.Add(lbl_ComplaintDesc);

            // EditorAutoHeight is used for multi-line answers. CapitalizeSentence capitalises the
            // first letter of each sentence as the user types.
            txt_ComplaintsDescription = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = Color.Red, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };

            sl_ComplaintDetails.Children.Add(txt_ComplaintsDescription);
            AddSpacer(sl_SupplierIssue);

            // Foreign body
            sl_ForeignBody = new StackLayout
            {
                Padding = 0
            };

            // sl_ForeignBody sets no IsVisible, so it starts visible, unlike the supplier and food
            // groups.
            sl_ForeignBody.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Foreign Body Type:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            cbo_ForeignBodyType = new Bravatec.Xamarin.Forms.PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };

            // Seven items, with "Other (please specify)" at index 6.
            cbo_ForeignBodyType.Items.Add("-- Please Select --");
            cbo_ForeignBodyType.Items.Add("Hair");
            cbo_ForeignBodyType.Items.Add("Plastic");
            cbo_ForeignBodyType.Items.Add("Metal");
            cbo_ForeignBodyType.Items.Add("Bone");
            cbo_ForeignBodyType.Items.Add("Insect");
            cbo_ForeignBodyType.Items.Add("Other (please specify)");

            sl_ForeignBody.Children.Add(cbo_ForeignBodyType);
            // As with the nature-of-issue picker, the initial index is set before the handler
            // below is attached, so it does not trigger it.
            cbo_ForeignBodyType.SelectedIndex = 0;

            txt_ForeignBodyOther = new Entry { HeightRequest = 45, IsVisible = false, Placeholder = "Other", FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_ForeignBody.Children.Add(txt_ForeignBodyOther);

            cbo_ForeignBodyType.SelectedIndexChanged += (sender, e) =>
            {
                // The same text-matching rule applies: this string must match the last item added
                // above, or the "Other" entry will never appear.
                if (cbo_ForeignBodyType.Items[cbo_ForeignBodyType.SelectedIndex] == "Other (please specify)") { txt_ForeignBodyOther.IsVisible = true; }
                else { txt_ForeignBodyOther.IsVisible = false; }
            };

            AddSpacer(sl_ForeignBody);

            sl_ForeignBody.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Product Name:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            txt_FoodDrinkName = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_ForeignBody.Children.Add(txt_FoodDrinkName);

            AddSpacer(sl_ForeignBody);

            sl_ForeignBody.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Product Code:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            txt_FoodDrinkCode = new Entry { HeightRequest = 45, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, FontSize = 16, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };

            sl_ForeignBody.Children.Add(txt_FoodDrinkCode);

            AddSpacer(sl_ForeignBody);

            sl_ComplaintDetails.Children.Add(sl_ForeignBody);

            // The supplier list is added straight to sl_ComplaintDetails, not to sl_SupplierIssue,
            // so its visibility is not tied to the supplier group. It appears after the foreign
            // body block.
            lbl_SupplierOptions = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Options:", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_ComplaintDetails.Children.Add(lbl_SupplierOptions);
            cbo_SupplierOptions = new Bravatec.Xamarin.Forms.PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };

            // Fifteen items: the placeholder at 0, then fourteen supplier names at indices 1 to
            // 14, so stored indices depend on this order.
            cbo_SupplierOptions.Items.Add("-- Please Select --");
            cbo_SupplierOptions.Items.Add("Reynolds");
            cbo_SupplierOptions.Items.Add("Elite");
            cbo_SupplierOptions.Items.Add("Russell Hume");
            cbo_SupplierOptions.Items.Add("Olleco");
            cbo_SupplierOptions.Items.Add("Direct Seafoods");
            cbo_SupplierOptions.Items.Add("H&B");
            cbo_SupplierOptions.Items.Add("Bablakes");
            cbo_SupplierOptions.Items.Add("Boutinot");
            cbo_SupplierOptions.Items.Add("Clifton Coffee");
            cbo_SupplierOptions.Items.Add("OJ Fresh");
            cbo_SupplierOptions.Items.Add("Think Drinks");
            cbo_SupplierOptions.Items.Add("Yates");
            cbo_SupplierOptions.Items.Add("Nisbets");
            cbo_SupplierOptions.Items.Add("United");

            sl_ComplaintDetails.Children.Add(cbo_SupplierOptions);
            cbo_SupplierOptions.SelectedIndex = 0;

            // The food complaint group starts hidden and holds the follow-up questions: food
            // consumed, others in the party, anything in common, when eaten, supplier, and
            // in-house preparation.
            sl_FoodComplaint = new StackLayout
            {
                IsVisible = false,
                Padding = 0
            };

            lbl_ComplaintFoodDrinkDesc = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Description of food and/or drink consumed:", FontSize = 14, TextColor = DataManager.Options.DarkText };

            sl_FoodComplaint.Children.Add(lbl_ComplaintFoodDrinkDesc);
            txt_IncidentFoodDrinkDescription = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };

            sl_FoodComplaint.Children.Add(txt_IncidentFoodDrinkDescription);

            AddSpacer(sl_FoodComplaint);

            lbl_ComplaintOthersAffected = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Details of all others in same party (not affected):", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_FoodComplaint.Children.Add(lbl_ComplaintOthersAffected);
            txt_ComplaintOthersAffected = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };

            sl_FoodComplaint.Children.Add(txt_ComplaintOthersAffected);

            AddSpacer(sl_FoodComplaint);

            sl_FoodComplaint.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Is there anything common in what the affected guests ate before eating at the house? If so, provide details:", FontSize = 14, TextColor = DataManager.Options.DarkText });
            // This is a Yes/No picker with indices 0 placeholder, 1 Yes and 2 No. No handler ties
            // the editor below to this answer, so the details editor is shown whatever is picked.
            rb_AnythingInCommon = new Bravatec.Xamarin.Forms.PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };

            rb_AnythingInCommon.Items.Add("-- Please Select --");
            rb_AnythingInCommon.Items.Add("Yes");
            rb_AnythingInCommon.Items.Add("No");
            sl_FoodComplaint.Children.Add(rb_AnythingInCommon);
            rb_AnythingInCommon.SelectedIndex = 0;

            txt_AnythingInCommon = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_FoodComplaint.Children.Add(txt_AnythingInCommon);

            AddSpacer(sl_FoodComplaint);

            lbl_WhenEaten = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "When was it eaten?", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_FoodComplaint.Children.Add(lbl_WhenEaten);
            // "When was it eaten?" is a free-text entry, not a date picker, so it accepts any
            // wording and its value is not checked here.
            txt_EatenWhen = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };

            sl_FoodComplaint.Children.Add(txt_EatenWhen);

            AddSpacer(sl_FoodComplaint);

            lbl_SupplierDistributor = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Who is the supplier/distributor of the suspect food?", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_FoodComplaint.Children.Add(lbl_SupplierDistributor);
            txt_SupplierDistributor = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };

            sl_FoodComplaint.Children.Add(txt_SupplierDistributor);

            AddSpacer(sl_FoodComplaint);

            lbl_FoodMadeInHouse = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "If food was made in-house, who made it and when?", FontSize = 14, TextColor = DataManager.Options.DarkText };

            sl_FoodComplaint.Children.Add(lbl_FoodMadeInHouse);
            txt_FoodMadeInHouse = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };

            sl_FoodComplaint.Children.Add(txt_FoodMadeInHouse);

            // The food group is inserted after the supplier options picker. It is followed
            // directly by a spacer on the outer layout, not inside the group.
            sl_ComplaintDetails.Children.Add(sl_FoodComplaint);
            AddSpacer(sl_ComplaintDetails);

            // One label covers two controls: a text entry for a batch code and a date picker for a
            // use-by date.
            lbl_BatchCode = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Provide batch code or use-by date:", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_ComplaintDetails.Children.Add(lbl_BatchCode);
            txt_BatchCodeUseBy = new Entry { HeightRequest = 45, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };

            sl_ComplaintDetails.Children.Add(txt_BatchCodeUseBy);

            // Date and MaximumDate are both DateTime.Now.Date, which is midnight today in local
            // time. The picker opens on today and cannot go later. With Format dd/MM/yyyy, day 5
            // of month 3 shows as 05/03 followed by the four-digit year.
            dtp_BatchCodeUseBy = new DatePickerExtended { HeightRequest = 45, Format = "dd/MM/yyyy", Date = DateTime.Now.Date, MaximumDate = DateTime.Now.Date, BackgroundColor = c_PickerBackground, TextColor = c_PickerText };
            sl_ComplaintDetails.Children.Add(dtp_BatchCodeUseBy);

            AddSpacer(sl_ComplaintDetails);

            lbl_DeliveryDate = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Delivery date:", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_ComplaintDetails.Children.Add(lbl_DeliveryDate);

            // The delivery date has the same limits: it defaults to today, and no future date can
            // be picked.
            dtp_FoodDrinkDelivery = new DatePickerExtended { HeightRequest = 45, Format = "dd/MM/yyyy", Date = DateTime.Now.Date, MaximumDate = DateTime.Now.Date, BackgroundColor = c_PickerBackground, TextColor = c_PickerText };
            sl_ComplaintDetails.Children.Add(dtp_FoodDrinkDelivery);

            AddSpacer(sl_ComplaintDetails);

            lbl_Quantity = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Quantity affected:", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_ComplaintDetails.Children.Add(lbl_Quantity);
            // Quantity is a plain Entry with a sentence-capitalising keyboard, not a numeric one.
            // It holds text such as "3 boxes" rather than a number.
            txt_FoodDrinkQuantity = new Entry { HeightRequest = 45, FontSize = 16, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence), BackgroundColor = c_PickerBackground, TextColor = c_PickerText };
            sl_ComplaintDetails.Children.Add(txt_FoodDrinkQuantity);

            AddSpacer(sl_ComplaintDetails);

            lbl_FoodPrepCeased = new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Has any food preparation ceased since learning of the incident?", FontSize = 14, TextColor = DataManager.Options.DarkText };
            sl_ComplaintDetails.Children.Add(lbl_FoodPrepCeased);
            // The last control on the tab is another Yes/No picker (0 placeholder, 1 Yes, 2 No).
            // Its index is set to 0 after the picker is added, so it opens unanswered.
            rb_FoodprepCeased = new Bravatec.Xamarin.Forms.PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };

            rb_FoodprepCeased.Items.Add("-- Please Select --");
            rb_FoodprepCeased.Items.Add("Yes");
            rb_FoodprepCeased.Items.Add("No");
            sl_ComplaintDetails.Children.Add(rb_FoodprepCeased);
            rb_FoodprepCeased.SelectedIndex = 0;
        }
        #endregion

        #endregion
    }
}
