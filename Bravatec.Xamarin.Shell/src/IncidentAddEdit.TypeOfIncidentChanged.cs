/*
 * Reacts to the chosen incident type by reshaping the page, and moves guest and document data
 * toward the incident record. When the type picker changes, the handler rebuilds the tab strip in
 * the b_LoungersIncident layout by removing and re-adding named tabs. It then calls the TurnOn
 * helpers to show type-specific fields, refills the sub-type picker from a fixed list per type,
 * and makes every section layout visible. SaveNextIncidentDocument drains l_NewUploadedDocIds one
 * id per server call, and starts the next call only after the previous one reports a new row id.
 * GuestTabFromForm copies the Guest tab's controls into an Incidents object, turning radio indices
 * into nullable flags.
 */
using Bravatec.Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Calendars.Abstractions;
using Plugin.DownloadManager;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.SimpleAudioPlayer;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using SlideOverKit;
using System;
using System.Collections.Generic;
using System.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        /// <summary>
        /// Links uploaded documents to i_Incident one at a time. It sends the id at the head of
        /// l_NewUploadedDocIds to InsertIncidentDocument, and the callback calls this method again
        /// only on success. An empty list ends the chain. For ids [7, 9]: 7 is sent and removed,
        /// leaving [9]; on success the callback sends 9, the list empties, and the next call does
        /// nothing. A failed insert leaves the remaining ids unsent.
        /// </summary>
        void SaveNextIncidentDocument()
        {
            if (l_NewUploadedDocIds.Count > 0)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertIncidentDocument", new List<Param>() { new Param("IncidentId", i_Incident.IncidentId), new Param("DocumentId", l_NewUploadedDocIds[0]) },
                    (result) =>
                    {
                        // The procedure's result is read as NewIdObj rows, which carry the id of
                        // the inserted link row.
                        var objs = DataManager.DataAccess.GetList<NewIdObj>(result);

                        // Success means exactly one row with a positive NewId; zero rows, several
                        // rows, or a NewId of 0 or less all count as failure.
                        if (objs.Count == 1 && objs[0].NewId > 0)
                        {
                            this.SaveNextIncidentDocument();
                        }
                        else
                        {
                            // The alert is posted through BeginInvokeOnMainThread because the
                            // callback may run off the UI thread. No further call is made, so the
                            // chain stops at the failed id.
                            Device.BeginInvokeOnMainThread(() => this.DisplayAlert("Error", "Error saving uploaded image to incident", "OK"));
                        }
                    });
                // The head id is removed right after the call is issued. The recursive call in the
                // callback reads index 0 again, so this removal is what moves it on to the next
                // id.
                l_NewUploadedDocIds.RemoveAt(0);
            }
        }

        /// <summary>
        /// Handles a change of the main incident type and does nothing while no item is selected
        /// (SelectedIndex -1). The tab layout is rebuilt only when b_LoungersIncident is set; other
        /// incidents just lose the tabs that belong to that layout. The sub-type picker and the
        /// section visibility are refreshed in both cases.
        /// </summary>
        void cbo_TypeOfIncident_SelectionChanged(object sender, EventArgs e)
        {
            if (cbo_TypeOfIncident.SelectedIndex != -1)
            {
                string selected_type = cbo_TypeOfIncident.Items[cbo_TypeOfIncident.SelectedIndex];

                // Each Loungers branch names all thirteen optional tabs, removing the ones its
                // type does not use and re-adding the rest. The result therefore does not depend
                // on which type was shown before. A type not matched below leaves the tabs
                // unchanged, and General is never removed.
                if (b_LoungersIncident)
                {
                    // Of the optional tabs, Supplier Issue keeps only Complaint Details and
                    // Documents.
                    if (selected_type == "Supplier Issue")
                    {
                        t_Tabs.RemoveTab("Description");
                        t_Tabs.RemoveTab("Injured Party");
                        t_Tabs.RemoveTab("Offending Party");
                        t_Tabs.RemoveTab("Injuries");
                        t_Tabs.RemoveTab("Witnesses");
                        t_Tabs.RemoveTab("Other");
                        t_Tabs.RemoveTab("Guest");
                        t_Tabs.RemoveTab("Pub");
                        t_Tabs.RemoveTab("Follow-Up");
                        t_Tabs.RemoveTab("Details");
                        t_Tabs.RemoveTab("Visit Details");

                        t_Tabs.ReAddTab("Complaint Details");
                        t_Tabs.ReAddTab("Documents");

                        TurnOnComplaintDetails("Supplier");
                    }
                    else if (selected_type == "Accident/Incident")
                    {
                        t_Tabs.RemoveTab("Details");
                        t_Tabs.RemoveTab("Visit Details");
                        t_Tabs.RemoveTab("Complaint Details");
                        t_Tabs.RemoveTab("Guest");
                        t_Tabs.RemoveTab("Pub");
                        t_Tabs.RemoveTab("Follow-Up");


                        // The Description tab serves several types, and exactly one of its three
                        // editors is shown: the accident one here.
                        t_Tabs.ReAddTab("Description");
                        txt_AccidentDescription.IsVisible = true;
                        txt_SecurityDescription.IsVisible = false;
                        txt_FireDescription.IsVisible = false;
                        t_Tabs.ReAddTab("Injured Party");
                        t_Tabs.ReAddTab("Offending Party");
                        t_Tabs.ReAddTab("Injuries");
                        t_Tabs.ReAddTab("Witnesses");
                        t_Tabs.ReAddTab("Other");
                        t_Tabs.ReAddTab("Documents");

                        // The helper is passed the same type that decided which description editor
                        // was made visible just above.
                        TurnOnDescriptionFields("Accident");
                    }
                    else if (selected_type == "Food Poisoning/Allergy")
                    {
                        // Food poisoning uses the complaint-style tabs: Complaint Details, Guest,
                        // Pub, Follow-Up and Documents.
                        t_Tabs.RemoveTab("Description");
                        t_Tabs.RemoveTab("Details");
                        t_Tabs.RemoveTab("Visit Details");
                        t_Tabs.RemoveTab("Injured Party");
                        t_Tabs.RemoveTab("Offending Party");
                        t_Tabs.RemoveTab("Injuries");
                        t_Tabs.RemoveTab("Witnesses");
                        t_Tabs.RemoveTab("Other");

                        t_Tabs.ReAddTab("Complaint Details");
                        t_Tabs.ReAddTab("Guest");
                        t_Tabs.ReAddTab("Pub");
                        t_Tabs.ReAddTab("Follow-Up");
                        t_Tabs.ReAddTab("Documents");

                        TurnOnComplaintDetails("Food Poisoning");
                        // Follow-Up shows the food sample and EHO/NSF fields and hides SkyGuard.
                        TurnOnFollowUpExtraFields(true, false);
                    }
                    else if (selected_type == "Closure of Premises")
                    {
                        t_Tabs.RemoveTab("Description");

                        // Closure keeps only Details, with the closure editor shown among the
                        // three Details editors. It also removes Documents, and is the only branch
                        // that does.
                        t_Tabs.ReAddTab("Details");
                        txt_ClosureDescription.IsVisible = true;
                        txt_FoodPoisoningDescription.IsVisible = false;
                        txt_ForeignBodyComplaint.IsVisible = false;

                        t_Tabs.RemoveTab("Visit Details");
                        t_Tabs.RemoveTab("Injured Party");
                        t_Tabs.RemoveTab("Offending Party");
                        t_Tabs.RemoveTab("Injuries");
                        t_Tabs.RemoveTab("Witnesses");
                        t_Tabs.RemoveTab("Other");
                        t_Tabs.RemoveTab("Complaint Details");
                        t_Tabs.RemoveTab("Guest");
                        t_Tabs.RemoveTab("Pub");
                        t_Tabs.RemoveTab("Follow-Up");
                        t_Tabs.RemoveTab("Documents");

                        TurnOnDetailsFields("Closure");
                    }
                    else if (selected_type == "Enforcement Officer Visit")
                    {
                        t_Tabs.RemoveTab("Description");

                        // Enforcement keeps Visit Details and Documents. No TurnOn helper is
                        // called, so fields inside tabs keep the visibility set by the previous
                        // type.
                        t_Tabs.ReAddTab("Visit Details");
                        t_Tabs.RemoveTab("Details");
                        t_Tabs.RemoveTab("Injured Party");
                        t_Tabs.RemoveTab("Offending Party");
                        t_Tabs.RemoveTab("Injuries");
                        t_Tabs.RemoveTab("Witnesses");
                        t_Tabs.RemoveTab("Other");
                        t_Tabs.RemoveTab("Complaint Details");
                        t_Tabs.RemoveTab("Guest");
                        t_Tabs.RemoveTab("Pub");
                        t_Tabs.RemoveTab("Follow-Up");

                        t_Tabs.ReAddTab("Documents");
                    }
                    else if (selected_type == "Fire or Dangerous Occurrence")
                    {
                        // Fire shows Description with the fire editor, plus Details, Follow-Up and
                        // Documents.
                        t_Tabs.ReAddTab("Description");
                        txt_AccidentDescription.IsVisible = false;
                        txt_SecurityDescription.IsVisible = false;
                        txt_FireDescription.IsVisible = true;

                        t_Tabs.ReAddTab("Details");
                        t_Tabs.RemoveTab("Visit Details");
                        t_Tabs.RemoveTab("Injured Party");
                        t_Tabs.RemoveTab("Offending Party");
                        t_Tabs.RemoveTab("Injuries");
                        t_Tabs.RemoveTab("Witnesses");
                        t_Tabs.RemoveTab("Other");
                        t_Tabs.RemoveTab("Complaint Details");
                        t_Tabs.RemoveTab("Guest");
                        t_Tabs.RemoveTab("Pub");
                        t_Tabs.ReAddTab("Follow-Up");

                        t_Tabs.ReAddTab("Documents");

                        TurnOnDescriptionFields("Fire");
                        TurnOnDetailsFields("Fire");
                        // Both Follow-Up extras are hidden for fire, so only its standard fields
                        // remain.
                        TurnOnFollowUpExtraFields(false, false);
                    }
                    else if (selected_type == "Foreign Body Complaint")
                    {
                        // Foreign body keeps Complaint Details and Guest but, unlike food
                        // poisoning, drops Pub and Follow-Up.
                        t_Tabs.RemoveTab("Description");
                        t_Tabs.RemoveTab("Details");
                        t_Tabs.RemoveTab("Visit Details");
                        t_Tabs.RemoveTab("Injured Party");
                        t_Tabs.RemoveTab("Offending Party");
                        t_Tabs.RemoveTab("Injuries");
                        t_Tabs.RemoveTab("Witnesses");
                        t_Tabs.RemoveTab("Other");

                        t_Tabs.ReAddTab("Complaint Details");
                        t_Tabs.ReAddTab("Guest");
                        t_Tabs.RemoveTab("Pub");
                        t_Tabs.RemoveTab("Follow-Up");

                        t_Tabs.ReAddTab("Documents");

                        TurnOnComplaintDetails("Foreign Body");
                    }
                    else if (selected_type == "Security/Violence")
                    {
                        // Security uses the same tabs as fire, with the security description
                        // editor shown instead.
                        t_Tabs.ReAddTab("Description");
                        txt_AccidentDescription.IsVisible = false;
                        txt_FireDescription.IsVisible = false;
                        txt_SecurityDescription.IsVisible = true;

                        t_Tabs.ReAddTab("Details");
                        t_Tabs.RemoveTab("Visit Details");
                        t_Tabs.RemoveTab("Injured Party");
                        t_Tabs.RemoveTab("Offending Party");
                        t_Tabs.RemoveTab("Injuries");
                        t_Tabs.RemoveTab("Witnesses");
                        t_Tabs.RemoveTab("Other");
                        t_Tabs.RemoveTab("Complaint Details");
                        t_Tabs.RemoveTab("Guest");
                        t_Tabs.RemoveTab("Pub");

                        t_Tabs.ReAddTab("Follow-Up");
                        t_Tabs.ReAddTab("Documents");

                        TurnOnDescriptionFields("Security");
                        // Only the SkyGuard pair is shown on Follow-Up for security.
                        TurnOnFollowUpExtraFields(false, true);
                        TurnOnDetailsFields("Security");
                    }

                    // General is selected after every Loungers change, including an unmatched
                    // type. This also moves the view off any tab the branch just removed.
                    t_Tabs.SelectTab("General");
                }
                else
                {
                    // Outside the Loungers layout these six tabs are removed on every type change.
                    // The incident tabs are not re-added here.
                    t_Tabs.RemoveTab("Complaint Details");
                    t_Tabs.RemoveTab("Guest");
                    t_Tabs.RemoveTab("Pub");
                    t_Tabs.RemoveTab("Follow-Up");
                    t_Tabs.RemoveTab("Details");
                    t_Tabs.RemoveTab("Visit Details");
                }

                // The sub-type picker is refreshed whatever the layout. The strings are compared
                // exactly, so they must match the picker items character for character.
                if (selected_type == "Other (please specify)")
                {
                    if (txt_TypeOfIncidentOther != null)
                    {
                        // Choosing Other shows the free-text box and reduces the sub-type picker
                        // to one enabled entry, selected at index 0.
                        txt_TypeOfIncidentOther.IsVisible = true;

                        if (cbo_IncidentType != null)
                        {
                            cbo_IncidentType.Items.Clear();
                            cbo_IncidentType.Items.Add("Other (please specify)");
                            cbo_IncidentType.SelectedIndex = 0;
                            cbo_IncidentType.IsEnabled = true;
                        }
                    }
                }
                else if (selected_type == "-- Please Select --")
                {
                    // On the placeholder, the sub-type picker holds only the placeholder and is
                    // disabled. The visibility of txt_TypeOfIncidentOther is left as it was.
                    if (cbo_IncidentType != null)
                    {
                        cbo_IncidentType.Items.Clear();
                        cbo_IncidentType.Items.Add("-- Please Select --");
                        cbo_IncidentType.SelectedIndex = 0;
                        cbo_IncidentType.IsEnabled = false;
                    }
                }
                else
                {
                    // The sub-type refill sits inside this null check, so the picker is not
                    // refilled while txt_TypeOfIncidentOther is still unassigned.
                    if (txt_TypeOfIncidentOther != null)
                    {
                        txt_TypeOfIncidentOther.IsVisible = false;

                        if (cbo_IncidentType != null)
                        {
                            cbo_IncidentType.IsEnabled = true;
                            cbo_IncidentType.Items.Clear();
                            // Starts empty, so a type with no case below, such as Supplier Issue,
                            // leaves the picker with no items.
                            string[] s_Subs = new string[] { };
                            switch (selected_type)
                            {
                                case "Health & Safety Accident/Incident":
                                    {
                                        s_Subs = new string[] { "-- Please Select --", "Burn/Scald", "Chemical contact", "Cut", "Slip", "Trip", "Fall", "Electric shock", "Impact against stationary object", "Impact by moving/falling object", "Manual handling", "Other (please specify)" };
                                    }
                                    break;
                                case "Accident/Incident":
                                    {
                                        s_Subs = new string[] { "-- Please Select --", "Accident/Incident", "Near Miss" };
                                    }
                                    break;
                                case "Pest Control":
                                    {
                                        s_Subs = new string[] { "-- Please Select --", "Routine Visit", "Other (please specify)" };
                                    }
                                    break;
                                case "Crime/Violence":
                                    {
                                        s_Subs = new string[] { "-- Please Select --", "Violent assault", "Verbal assault", "Drugs related", "Drunk/disorderly", "Forged bank notes", "Vandalism", "Public Disorder", "Sexual Assault", "Spiked Drinks", "Theft of personal property", "Theft of company property", "Underage drinking", "Unsettled invoice", "Other (please specify)" };
                                    }
                                    break;
                                case "Property Damage":
                                    {
                                        s_Subs = new string[] { "-- Please Select --", "Burst/Overflow", "Flood", "Damage to customers property", "Damage to customer vehicle", "Other damage to company property", "Other (please specify)" };
                                    }
                                    break;
                                case "Food Related":
                                    {
                                        s_Subs = new string[] { "-- Please Select --", "Alleged food poisoning", "Alleged foreign body", "Food quality issue", "Food allergy", "Other (please specify)" };
                                    }
                                    break;
                                case "Fire":
                                    {
                                        s_Subs = new string[] { "-- Please Select --", "Grill fire", "Deep fat fryer", "Electrical fire", "Arson", "Solid fuel/chimney fire", "Other (please specify)" };
                                    }
                                    break;
                                case "Medical Condition":
                                    {
                                        s_Subs = new string[] { "-- Please Select --", "Medical Condition", "Other (please specify)" };
                                    }
                                    break;
                                case "Enforcement Visit":
                                    {
                                        s_Subs = new string[] { "-- Please Select --", "EHO", "Fire officer", "Police", "Licensing officer", "Other (please specify)" };
                                    }
                                    break;
                            }
                            foreach (string s_Sub in s_Subs)
                            {
                                cbo_IncidentType.Items.Add(s_Sub);
                            }
                            // Every list starts with the placeholder, so index 0 resets the
                            // sub-type to "-- Please Select --" after each type change.
                            cbo_IncidentType.SelectedIndex = 0;
                        }
                    }
                }

                // All section layouts are made visible after every selection; which sections the
                // user can reach is decided by the tab changes above. The null checks skip layouts
                // that are not assigned yet.
                if (sl_ComplaintDetails != null)
                {
                    sl_ComplaintDetails.IsVisible = true;
                }

                if (sl_VisitDetails != null)
                {
                    sl_VisitDetails.IsVisible = true;
                }

                if (sl_Description != null)
                {
                    sl_Description.IsVisible = true;
                }

                if (sl_Details != null)
                {
                    sl_Details.IsVisible = true;
                }

                if (sl_Pub != null)
                {
                    sl_Pub.IsVisible = true;
                }

                if (sl_FollowUp != null)
                { 
                    sl_FollowUp.IsVisible = true;
                }

                if (sl_Documents != null)
                {
                    sl_Documents.IsVisible = true;
                }

                if (sl_Other != null)
                {
                    sl_Other.IsVisible = true;
                }

                if (sl_OffendingParty != null)
                {
                    sl_OffendingParty.IsVisible = true;
                }

                if (sl_Injuries != null)
                {
                    sl_Injuries.IsVisible = true;
                }

                if (sl_InjuredParty != null)
                {
                    sl_InjuredParty.IsVisible = true;
                }

                if (sl_Witnesses != null)
                {
                    sl_Witnesses.IsVisible = true;
                }

                if (sl_Guest != null)
                {
                    sl_Guest.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Shows or hides the optional Follow-Up controls. b_FoodVisible drives the sample,
        /// analysis, results, EHO and NSF controls with their labels and text boxes, and
        /// b_SecurityVisible drives the SkyGuard label and radio. Callers pass (true, false) for
        /// food poisoning, (false, false) for fire and (false, true) for security. Null controls
        /// are skipped.
        /// </summary>
        void TurnOnFollowUpExtraFields(bool b_FoodVisible, bool b_SecurityVisible)
        {
            if (rb_Samples != null)
            {
                rb_Samples.IsVisible = b_FoodVisible;
            }

            if (rb_SampleAnalysis != null)
            {
                rb_SampleAnalysis.IsVisible = b_FoodVisible;
            }

            if (rb_Results != null)
            {
                rb_Results.IsVisible = b_FoodVisible;
            }

            if (rb_EHOLoungers != null)
            {
                rb_EHOLoungers.IsVisible = b_FoodVisible;
            }

            if (rb_NSF != null)
            {
                rb_NSF.IsVisible = b_FoodVisible;
            }

            if (lbl_Samples != null)
            {
                lbl_Samples.IsVisible = b_FoodVisible;
            }

            if (lbl_SamplesAnalysis != null)
            {
                lbl_SamplesAnalysis.IsVisible = b_FoodVisible;
            }

            if (lbl_Results != null)
            {
                lbl_Results.IsVisible = b_FoodVisible;
            }

            if (lbl_EHOLoungers != null)
            {
                lbl_EHOLoungers.IsVisible = b_FoodVisible;
            }

            if (lbl_NSF != null)
            {
                lbl_NSF.IsVisible = b_FoodVisible;
            }

            if (txt_Samples != null)
            {
                txt_Samples.IsVisible = b_FoodVisible;
            }

            if (txt_EHOLoungers != null)
            {
                txt_EHOLoungers.IsVisible = b_FoodVisible;
            }

            if (txt_Results != null)
            {
                txt_Results.IsVisible = b_FoodVisible;
            }

            if (lbl_SkyGuard != null)
            {
                lbl_SkyGuard.IsVisible = b_SecurityVisible;
            }

            if (rb_SkyGuard != null)
            {
                rb_SkyGuard.IsVisible = b_SecurityVisible;
            }
        }

        /// <summary>
        /// Copies the Guest tab into i. The guest's title, name, address, telephone and email go
        /// into the InjuredParty properties of Incidents.
        /// </summary>
        void GuestTabFromForm(Incidents i)
        {
            // Radio index 1 stores 1, index 2 stores 0, and any other index, including 0 or -1,
            // stores null to leave the answer unset. For example, picking the option at index 2
            // saves GuestContacted = 0.
            if (this.rb_GuestContacted.SelectedIndex == 1)
            {
                i.GuestContacted = 1;
            }
            else if (this.rb_GuestContacted.SelectedIndex == 2)
            {
                i.GuestContacted = 0;
            }
            else
            {
                i.GuestContacted = null;
            }

            // Same mapping as GuestContacted: 1 gives 1, 2 gives 0, and anything else gives null.
            if (this.rb_Goodwill.SelectedIndex == 1)
            {
                i.GoodwillGesture = 1;
            }
            else if (this.rb_Goodwill.SelectedIndex == 2)
            {
                i.GoodwillGesture = 0;
            }
            else
            {
                i.GoodwillGesture = null;
            }

            // The title is read by index, so rb_GuestTitle needs a selection; an index of -1 would
            // be out of range for Items.
            string s_Title = this.rb_GuestTitle.Items[this.rb_GuestTitle.SelectedIndex];

            // The placeholder is saved as an empty string rather than null.
            if (s_Title != "-- Please Select --")
            {
                i.InjuredPartyTitle = s_Title;
            }
            else
            {
                i.InjuredPartyTitle = "";
            }

            // Name and address are copied as they are, so a blank box overwrites any earlier value
            // on i.
            i.InjuredPartyName = this.txt_GuestName.Text;
            i.InjuredPartyAddress = this.txt_GuestAddress.Text;


            // Telephone and email are assigned only when they are not blank. A blank box leaves
            // whatever value i already holds.
            if (!String.IsNullOrWhiteSpace(this.txt_GuestTelephone.Text))
            {
                i.InjuredPartyTelephone = this.txt_GuestTelephone.Text;
            }

            if (!String.IsNullOrWhiteSpace(this.txt_GuestEmail.Text))
            {
                i.InjuredPartyEmail = this.txt_GuestEmail.Text;
            }
        }

    }
}
