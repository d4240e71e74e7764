/*
 * Clears the sl_General stack layout and refills it, top to bottom, as the General tab of the
 * incident add/edit page. The tab holds a header line saying who entered the incident and when,
 * the incident number, and the site details. Below those it adds inputs for telephone, incident
 * date, incident time and incident type. Whether i_Incident is null decides between the add and
 * amend wording, and b_LoungersIncident chooses which list of incident types the picker offers.
 * The input controls are kept in fields, not locals, so they outlive this method.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        #region General
        private void BuildGeneralTab()
        {
            // Clearing first means a second call rebuilds the tab instead of appending a duplicate
            // copy of every control.
            this.sl_General.Children.Clear();

            //Header
            string strEnteredBy = "Entered";
            // The header is built in pieces. When amending, " by" uses the stored EnteredBy, and
            // the part is dropped if that is blank. When adding, it uses the current user's first
            // name and surname.
            if (this.i_Incident != null && !String.IsNullOrWhiteSpace(this.i_Incident.EnteredBy))
            {
                //Amend
                strEnteredBy = strEnteredBy + " by " + this.i_Incident.EnteredBy;
            }
            else if (this.i_Incident == null)
            {
                //Add
                strEnteredBy = strEnteredBy + " by " + this.DataManager.MultiUser.Firstname + " " + this.DataManager.MultiUser.Surname;
            }

            // Only an existing incident can contribute a position, so a new incident never shows
            // one.
            if (this.i_Incident != null && !String.IsNullOrWhiteSpace(this.i_Incident.EnteredByPosition))
            {
                strEnteredBy = strEnteredBy + " (" + this.i_Incident.EnteredByPosition + ")";
            }

            // CreateDate is nullable, so an amended incident with no CreateDate gets no " on"
            // part. For example, a blank EnteredBy, EnteredByPosition "Supervisor" and a null
            // CreateDate give just "Entered (Supervisor)".
            if (this.i_Incident != null && this.i_Incident.CreateDate != null)
            {
                // Header dates use dashes, day-month-year, unlike the slash format of the date
                // picker below.
                strEnteredBy = strEnteredBy + " on " + this.i_Incident.CreateDate.Value.ToString("dd-MM-yyyy");
            }
            else if (this.i_Incident == null)
            {
                //Add
                strEnteredBy = strEnteredBy + " on " + DateTime.Now.ToString("dd-MM-yyyy");
            }

            this.sl_General.Children.Add
            (
                new FontLabel
                {
                    FontFamily = this.DataManager.Options.TextFamily,
                    Text = strEnteredBy,
                    FontSize = 14,
                    TextColor = DataManager.Options.DarkerGrey
                }
            );

            //Incident No (hidden by default)
            this.lbl_IncidentNo = new FontLabel
            {
                FontFamily = this.DataManager.Options.TextFamily,
                IsVisible = false,
                FontSize = 14,
                TextColor = DataManager.Options.DarkText
            };
            // The label is added even while hidden, so it keeps its place under the header. It
            // becomes visible only when an existing incident supplies a number.
            this.sl_General.Children.Add(this.lbl_IncidentNo);

            // For a new incident there is no IncidentId yet, so the label stays hidden and empty.
            if (this.i_Incident != null)
            {
                //Update Incident No
                this.lbl_IncidentNo.FormattedText = new FormattedString {
                    Spans = {
                        new Span { Text = "Incident No: ", ForegroundColor = DataManager.Options.DarkerGrey },
                        new Span { Text = this.i_Incident.IncidentId.ToString() }
                    }
                };
                this.lbl_IncidentNo.IsVisible = true;
            }

            //Site Details
            if (this.s_Site != null)
            {
                //No
                if (!String.IsNullOrWhiteSpace(this.s_Site.SiteNo))
                {
                    // Each site line is added only when its value is not blank, and the whole site
                    // block is skipped when s_Site is null. Missing fields leave no empty "Site
                    // No:" or "Premises:" rows.
                    this.sl_General.Children.Add
                    (
                        new Label
                        {
                            FormattedText = new FormattedString {
                                Spans = {
                                    new Span { Text = "Site No: ", ForegroundColor = DataManager.Options.DarkerGrey },
                                    new Span { Text = this.s_Site.SiteNo }
                                }
                            },
                            FontSize = 14,
                            TextColor = DataManager.Options.DarkText
                        }
                    );
                }

                //Name
                if (!String.IsNullOrWhiteSpace(this.s_Site.SiteName))
                {
                    this.sl_General.Children.Add
                    (
                        new Label
                        {
                            FormattedText = new FormattedString {
                                Spans = {
                                    new Span { Text = "Premises: ", ForegroundColor = DataManager.Options.DarkerGrey },
                                    new Span { Text = this.s_Site.SiteName }
                                }
                            },
                            FontSize = 14,
                            TextColor = DataManager.Options.DarkText
                        }
                    );
                }

                //Address
                if (!String.IsNullOrWhiteSpace(this.s_Site.Address))
                {
                    // The heading span ends in a line break, so the address starts on its own
                    // line. Each ", " becomes a line break, so "1 High St, Town, AB1 2CD" shows as
                    // three lines.
                    this.sl_General.Children.Add
                    (
                        new Label
                        {
                            FormattedText = new FormattedString {
                                Spans = {
                                    new Span { Text = "Address: \r\n", ForegroundColor = DataManager.Options.DarkerGrey },
                                    new Span { Text = this.s_Site.Address.Replace(", ", "\r\n") }
                                }
                            },
                            FontSize = 14,
                            TextColor = DataManager.Options.DarkText
                        }
                    );
                }
            }


            //Telephone
            AddDivider(this.sl_General);
            this.sl_General.Children.Add
            (
                new FontLabel
                {
                    FontFamily = this.DataManager.Options.TextFamily,
                    Text = "Telephone:",
                    FontSize = 14,
                    TextColor = DataManager.Options.DarkText
                }
            );
            // The telephone entry starts empty here. Only iOS tablets get the telephone keypad,
            // and every other platform and idiom gets the numeric keyboard.
            this.txt_Telephone = new Entry
            {
                FontSize = 16,
                HeightRequest = 45,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = (Device.RuntimePlatform == "iOS" && Device.Idiom == TargetIdiom.Tablet) ? Keyboard.Telephone : Keyboard.Numeric
            };
            this.sl_General.Children.Add(this.txt_Telephone);


            //Incident Date & Time
            AddSpacer(this.sl_General);
            this.sl_General.Children.Add
            (
                new FontLabel
                {
                    FontFamily = this.DataManager.Options.TextFamily,
                    Text = "Incident Date:",
                    FontSize = 14,
                    TextColor = DataManager.Options.DarkText
                }
            );
            // The date defaults to today, and MaximumDate stops any later day from being picked,
            // so incident dates cannot be in the future.
            this.dtp_IncidentDate = new DatePickerExtended
            {
                HeightRequest = 45,
                Format = "dd/MM/yyyy",
                Date = DateTime.Now.Date,
                MaximumDate = DateTime.Now.Date,
                TextColor = this.c_PickerText,
                BackgroundColor = this.c_PickerBackground
            };
            this.sl_General.Children.Add(this.dtp_IncidentDate);

            AddSpacer(this.sl_General);
            this.sl_General.Children.Add
            (
                new FontLabel
                {
                    FontFamily = this.DataManager.Options.TextFamily,
                    Text = "Incident Time:",
                    FontSize = 14,
                    TextColor = DataManager.Options.DarkText
                }
            );
            // The time defaults to the current time of day when the tab is built. Unlike the date,
            // no limit stops a later time being chosen for today.
            this.cbo_IncidentTime = new TimePickerExtended
            {
                HeightRequest = 45,
                Time = DateTime.Now.TimeOfDay,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                PlaceholderTextColor = this.c_PickerText
            };
            this.sl_General.Children.Add(this.cbo_IncidentTime);

            //Type of Incident
            AddSpacer(this.sl_General);
            this.sl_General.Children.Add
            (
                new FontLabel
                {
                    FontFamily = this.DataManager.Options.TextFamily,
                    Text = "Type of Incident:",
                    FontSize = 14,
                    TextColor = DataManager.Options.DarkText
                }
            );
            this.cbo_TypeOfIncident = new PickerExtended
            {
                HeightRequest = 45,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                PlaceholderTextColor = this.c_PickerText
            };
            // Index 0 is a prompt rather than a real type, so real incident types start at index 1
            // in both lists.
            this.cbo_TypeOfIncident.Items.Add("-- Please Select --");
            // Both lists hold eight types, so the picker always has nine items. Only the first
            // list has an "Other (please specify)" entry, at index 8; the second list has no such
            // entry.
            if (this.b_LoungersIncident == false)
            {
                this.cbo_TypeOfIncident.Items.Add("Health & Safety Accident/Incident");
                this.cbo_TypeOfIncident.Items.Add("Crime/Violence");
                this.cbo_TypeOfIncident.Items.Add("Property Damage");
                this.cbo_TypeOfIncident.Items.Add("Food Related");
                this.cbo_TypeOfIncident.Items.Add("Fire");
                this.cbo_TypeOfIncident.Items.Add("Medical Condition");
                this.cbo_TypeOfIncident.Items.Add("Enforcement Visit");
                this.cbo_TypeOfIncident.Items.Add("Other (please specify)");
            }
            else
            {
                this.cbo_TypeOfIncident.Items.Add("Supplier Issue");
                this.cbo_TypeOfIncident.Items.Add("Accident/Incident");
                this.cbo_TypeOfIncident.Items.Add("Closure of Premises");
                this.cbo_TypeOfIncident.Items.Add("Enforcement Officer Visit");
                this.cbo_TypeOfIncident.Items.Add("Fire or Dangerous Occurrence");
                this.cbo_TypeOfIncident.Items.Add("Food Poisoning/Allergy");
                this.cbo_TypeOfIncident.Items.Add("Foreign Body Complaint");
                this.cbo_TypeOfIncident.Items.Add("Security/Violence");
            }
            this.sl_General.Children.Add(this.cbo_TypeOfIncident);
            // A free-text entry for a typed-in incident type. It starts hidden, and nothing in
            // this method makes it visible.
            this.txt_TypeOfIncidentOther = new Entry
            {
                IsVisible = false,
                HeightRequest = 45,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = this.c_PickerBackground,
                TextColor = this.c_PickerText,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.sl_General.Children.Add(this.txt_TypeOfIncidentOther);



            // The handler is attached before SelectedIndex is set. Moving from the picker's
            // initial unselected state to 0 raises SelectedIndexChanged, so the handler runs once
            // here with the prompt selected.
            this.cbo_TypeOfIncident.SelectedIndexChanged += cbo_TypeOfIncident_SelectionChanged;
            this.cbo_TypeOfIncident.SelectedIndex = 0;
        }
        #endregion
    }
}
