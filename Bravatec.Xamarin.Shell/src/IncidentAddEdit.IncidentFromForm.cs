/*
 * Builds a Bravatec.Xamarin.Forms.Incidents object from the values entered on the IncidentAddEdit
 * page. GetIncidentViewFromForm first copies the general fields onto a new incident. When
 * b_LoungersIncident is set, it then switches on the TypeOfIncident it has just computed and
 * overwrites fields from the controls of the matching type-specific tab, passing the incident to
 * tab helpers such as FollowUpTabFromForm along the way. For Food Poisoning/Allergy it also
 * updates three page-level lists of IncidentExtras: l_IncidentExtraFields holds the working set,
 * l_OriginalReturnedExtraFields the loaded values, and l_AmendedAndNewFields collects new extras
 * and changed ones. Those lists outlive each call, so the method updates them in place rather than
 * rebuilding them.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// IncidentAddEdit page
    /// </summary>
    public partial class IncidentAddEdit : CorePage
    {
        #region Data

        /// <summary>
        /// Reads the controls in a fixed order and returns a new incident. Later assignments
        /// overwrite earlier ones, so for a lounger incident the type-specific values replace the
        /// general ones. Nothing is persisted here, but in the food poisoning case the extras lists
        /// are changed as a side effect.
        /// </summary>
        private Bravatec.Xamarin.Forms.Incidents GetIncidentViewFromForm()
        {
            // A fresh object is built on every call, so any field that no branch assigns keeps
            // whatever the Incidents constructor gives it.
            var i = new Bravatec.Xamarin.Forms.Incidents();

            // An incident that was loaded keeps its id. A new one gets 0, which is also the
            // IncidentId given to any extras created further down for it.
            if (i_Incident != null)
            {
                i.IncidentId = i_Incident.IncidentId;
            }
            else
            {
                i.IncidentId = 0; // Default
            }
            // Plain text boxes are copied as they are, including empty text. None of them is
            // trimmed or validated.
            i.IncidentDescription = txt_AccidentDescription.Text;
            i.InjuredPartyAddress = txt_IPAddress.Text;
            i.InjuredPartyJobTitle = txt_IPJobTitle.Text;
            i.InjuredPartyName = txt_IPName.Text;
            i.OffendingPartyAddress = txt_OPAddress.Text;
            i.OffendingPartyJobTitle = txt_OPJobTitle.Text;
            i.OffendingPartyName = txt_OPName.Text;
            i.TreatmentDetails = txt_TreatmentDetails.Text;
            // A picker with no selection (SelectedIndex -1) leaves TreatmentGiven unassigned. The
            // placeholder entry maps to null here, rather than to the empty string that the other
            // pickers below use.
            if (cbo_TreatmentGiven.SelectedIndex >= 0)
            {
                // Items holds strings, so != compares the text, not the references.
                if (cbo_TreatmentGiven.Items[cbo_TreatmentGiven.SelectedIndex] != "-- Please Select --")
                {
                    i.TreatmentGiven = cbo_TreatmentGiven.Items[cbo_TreatmentGiven.SelectedIndex];
                }
                else
                {
                    i.TreatmentGiven = null;
                }
            }

            // Blank text short-circuits before TryParse. Text that is not a whole number, such as
            // "forty" or "4.5", also gives null. int.TryParse accepts surrounding spaces, so " 42
            // " gives 42.
            int opAge;

            if (!string.IsNullOrWhiteSpace(txt_OPAge.Text)
                && int.TryParse(txt_OPAge.Text, out opAge))
            {
                i.OffendingPartyAge = opAge;

            }
            else
            {
                i.OffendingPartyAge = null;
            }


            // All of these Yes/No radio groups use one rule: index 1 is stored as 1 (Yes), index 2
            // as 0 (No), and any other index, including -1 for no choice, as null.
            if (rb_Witnesses.SelectedIndex == 1)
            {
                i.Witnesses = 1; //Yes
            }
            else if (rb_Witnesses.SelectedIndex == 2)
            {
                i.Witnesses = 0; //No
            }
            else
            {
                i.Witnesses = null;
            }

            if (rb_IPUnconscious.SelectedIndex == 1)
            {
                i.Unconscious = 1;
            }
            else if (rb_IPUnconscious.SelectedIndex == 2)
            {
                i.Unconscious = 0;
            }
            else
            {
                i.Unconscious = null;
            }

            // Same three-way rule as the witnesses group. The lounger Accident/Incident branch
            // reads this group again with a two-way rule.
            if (rb_IPResuscitation.SelectedIndex == 1)
            {
                i.Rescuscitation = 1;
            }
            else if (rb_IPResuscitation.SelectedIndex == 2)
            {
                i.Rescuscitation = 0;
            }
            else
            {
                i.Rescuscitation = null;
            }

            // Hospital stay over 24 hours uses the same mapping. It is also re-read later for
            // lounger accidents.
            if (rb_IPHospital24.SelectedIndex == 1)
            {
                i.HospitalOver24H = 1;
            }
            else if (rb_IPHospital24.SelectedIndex == 2)
            {
                i.HospitalOver24H = 0;
            }
            else
            {
                i.HospitalOver24H = null;
            }

            // The offending party's off-work flag is kept apart from the injured party's, which
            // comes from rb_IPOffWork further down.
            if (rb_OPOffWork.SelectedIndex == 1)
            {
                i.OffendingPartyOffWork = 1;
            }
            else if (rb_OPOffWork.SelectedIndex == 2)
            {
                i.OffendingPartyOffWork = 0;
            }
            else
            {
                i.OffendingPartyOffWork = null;
            }

            // Gender is stored as text: index 1 gives "Male", index 2 gives "Female", and anything
            // else gives null.
            if (rb_OPSex.SelectedIndex == 1)
            {
                i.OffendingPartyGender = "Male";
            }
            else if (rb_OPSex.SelectedIndex == 2)
            {
                i.OffendingPartyGender = "Female";
            }
            else
            {
                i.OffendingPartyGender = null;
            }

            // The relationship, location, type, injury and incident-kind pickers follow one
            // pattern. No selection leaves the field unassigned, the placeholder gives "", "Other
            // (please specify)" takes the companion text box, and any other item is stored as its
            // own text.
            if (cbo_OPRelationship.SelectedIndex >= 0)
            {
                if (cbo_OPRelationship.Items[cbo_OPRelationship.SelectedIndex] != "-- Please Select --")
                {
                    // If Other is chosen with an empty text box, that empty text is stored, which
                    // looks the same as the placeholder result.
                    if (cbo_OPRelationship.Items[cbo_OPRelationship.SelectedIndex] == "Other (please specify)")
                    {
                        i.OffendingPartyRelationship = txt_OPRelationshipOther.Text;
                    }
                    else
                    {
                        i.OffendingPartyRelationship = cbo_OPRelationship.Items[cbo_OPRelationship.SelectedIndex];
                    }
                }
                else
                {
                    i.OffendingPartyRelationship = "";
                }
            }

            // Location is read here for every incident. The lounger Accident/Incident branch reads
            // cbo_Location again and overwrites this value.
            if (cbo_Location.SelectedIndex >= 0)
            {
                if (cbo_Location.Items[cbo_Location.SelectedIndex] != "-- Please Select --")
                {
                    if (cbo_Location.Items[cbo_Location.SelectedIndex] == "Other (please specify)")
                    {
                        i.IncidentLocation = txt_LocationOther.Text;
                    }
                    else
                    {
                        i.IncidentLocation = cbo_Location.Items[cbo_Location.SelectedIndex];
                    }
                }
                else
                {
                    i.IncidentLocation = "";
                }
            }

            // The selected text is read once into a local and then compared against three special
            // values.
            if (cbo_IncidentType.SelectedIndex >= 0)
            {
                string item_incident_type = cbo_IncidentType.Items[cbo_IncidentType.SelectedIndex];
                if (item_incident_type != "-- Please Select --")
                {
                    if (item_incident_type == "Other (please specify)")
                    {
                        i.IncidentType = txt_IncidentTypeOther.Text;
                    }
                    else if (item_incident_type == "Fell from height (specify height)")
                    {
                        // The item and the free text are joined. With "3 metres" typed, the result
                        // is "Fell from height (specify height) - 3 metres". The same text box
                        // also serves the Other case.
                        i.IncidentType = item_incident_type + " - " + txt_IncidentTypeOther.Text;
                    }
                    else
                    {
                        i.IncidentType = item_incident_type;
                    }
                }
                else
                {
                    // The placeholder sets IncidentType to "" rather than leaving it unassigned.
                    i.IncidentType = "";
                }
            }


            string bodyPart = acb_BodyPartInjured.Items[acb_BodyPartInjured.SelectedIndex];
            // Here the placeholder leaves BodyPartInjured unassigned, instead of setting it to ""
            // as the other pickers do.
            if (bodyPart != "-- Please Select --")
            {
                if (bodyPart == "Other (please specify)")
                {
                    i.BodyPartInjured = txt_BodyPartInjuredOther.Text;
                }
                else
                {
                    i.BodyPartInjured = bodyPart;
                }
            }

            // IncidentDate comes from the date picker alone. The time of day is held separately as
            // text in IncidentTime below.
            i.IncidentDate = dtp_IncidentDate.Date;
            // Site incidents take the site's SiteMultiUserId; all others take the current user's
            // MultiUserId. s_Site must therefore be set whenever isSiteIncidents is true.
            i.MultiUserId = this.isSiteIncidents ? this.s_Site.SiteMultiUserId : this.DataManager.MultiUser.MultiUserId;
            // Comments, telephone and witness details are copied as free text, whatever the
            // witnesses radio says.
            i.OtherComments = txt_OtherInformation.Text;
            i.Telephone = txt_Telephone.Text;
            i.WitnessDetails = txt_WitnessDetails.Text;

            // Same rule as the offending party's age: blank or non-numeric text gives null.
            int ipAge;

            if (!string.IsNullOrWhiteSpace(txt_IPAge.Text)
                && int.TryParse(txt_IPAge.Text, out ipAge))
            {
                i.InjuredPartyAge = ipAge;

            }
            else
            {
                i.InjuredPartyAge = null;
            }

            // Same Yes/No/null mapping as the offending party's off-work group.
            if (rb_IPOffWork.SelectedIndex == 1)
            {
                i.InjuredPartyOffWork = 1;
            }
            else if (rb_IPOffWork.SelectedIndex == 2)
            {
                i.InjuredPartyOffWork = 0;
            }
            else
            {
                i.InjuredPartyOffWork = null;
            }

            // Same text mapping as the offending party's gender.
            if (rb_IPSex.SelectedIndex == 1)
            {
                i.InjuredPartyGender = "Male";
            }
            else if (rb_IPSex.SelectedIndex == 2)
            {
                i.InjuredPartyGender = "Female";
            }
            else
            {
                i.InjuredPartyGender = null;
            }

            // IncidentTime is built as a zero-padded "HH:mm" string. 9 hours and 5 minutes become
            // "09:05"; 14 hours and 30 minutes become "14:30". It starts from "" because every
            // step after this appends with +=.
            i.IncidentTime = "";
            if (cbo_IncidentTime.Time.Hours < 10)
            {
                i.IncidentTime += "0";
            }
            i.IncidentTime += cbo_IncidentTime.Time.Hours.ToString() + ":";
            // Minutes get the same single-zero pad, so 7 becomes "07" and 45 stays "45".
            if (cbo_IncidentTime.Time.Minutes < 10)
            {
                i.IncidentTime += "0";
            }
            i.IncidentTime += cbo_IncidentTime.Time.Minutes.ToString();

            // Injury follows the same picker pattern as location.
            if (cbo_InjuryOccurred.SelectedIndex >= 0)
            {
                if (cbo_InjuryOccurred.Items[cbo_InjuryOccurred.SelectedIndex] != "-- Please Select --")
                {
                    if (cbo_InjuryOccurred.Items[cbo_InjuryOccurred.SelectedIndex] == "Other (please specify)")
                    {
                        i.Injury = txt_InjuryOccurredOther.Text;
                    }
                    else
                    {
                        i.Injury = cbo_InjuryOccurred.Items[cbo_InjuryOccurred.SelectedIndex];
                    }
                }
                else
                {
                    i.Injury = "";
                }
            }

            // Injured party relationship. The lounger Accident/Incident branch reuses this
            // picker's text as InjuredPartyTitle.
            if (cbo_IPRelationship.SelectedIndex >= 0)
            {
                if (cbo_IPRelationship.Items[cbo_IPRelationship.SelectedIndex] != "-- Please Select --")
                {
                    if (cbo_IPRelationship.Items[cbo_IPRelationship.SelectedIndex] == "Other (please specify)")
                    {
                        i.InjuredPartyRelationship = txt_IPRelationshipOther.Text;
                    }
                    else
                    {
                        i.InjuredPartyRelationship = cbo_IPRelationship.Items[cbo_IPRelationship.SelectedIndex];
                    }
                }
                else
                {
                    i.InjuredPartyRelationship = "";
                }
            }

            // TypeOfIncident must be set before the switch below, which dispatches on it. A typed
            // Other value, or the "" from the placeholder, matches no case and so leaves only the
            // general mapping.
            if (cbo_TypeOfIncident.SelectedIndex >= 0)
            {
                if (cbo_TypeOfIncident.Items[cbo_TypeOfIncident.SelectedIndex] != "-- Please Select --")
                {
                    if (cbo_TypeOfIncident.Items[cbo_TypeOfIncident.SelectedIndex] == "Other (please specify)")
                    {
                        i.TypeOfIncident = txt_TypeOfIncidentOther.Text;
                    }
                    else
                    {
                        i.TypeOfIncident = cbo_TypeOfIncident.Items[cbo_TypeOfIncident.SelectedIndex];
                    }
                }
                else
                {
                    i.TypeOfIncident = "";
                }
            }

            // For lounger incidents, the type-specific tab's controls override the general fields
            // set above. Other incidents return the general mapping unchanged.
            if (b_LoungersIncident)
            {
                // Matching is exact and case-sensitive on the stored text, so each case label must
                // equal the picker item character for character.
                switch (i.TypeOfIncident)
                {
                    // Accident/Incident re-reads the incident type, location, kind of accident and
                    // injury details from the accident controls.
                    case "Accident/Incident":
                        {
                            // Unlike the general block, "Other (please specify)" is not replaced
                            // by free text here. The item text itself is stored in IncidentType.
                            string d = cbo_IncidentType.Items[cbo_IncidentType.SelectedIndex];

                            if (d != "-- Please Select --")
                            {
                                i.IncidentType = d;
                            }
                            else
                            {
                                i.IncidentType = "";
                            }

                            // Location checks Other before the placeholder. Because the two
                            // strings differ, the order of the checks does not change the result.
                            d = cbo_Location.Items[cbo_Location.SelectedIndex];


                            if (d == "Other (please specify)")
                            {
                                i.IncidentLocation = txt_LocationOther.Text;
                            }
                            else
                            {
                                if (d != "-- Please Select --")
                                {
                                    i.IncidentLocation = d;
                                }
                                else
                                {
                                    i.IncidentLocation = "";
                                }
                            }

                            // Two items send the value to the free-text box: "Other (please
                            // specify)" and "Another kind of accident/near miss".
                            d = cbo_KindOfAccident.Items[cbo_KindOfAccident.SelectedIndex];

                            if (d != "-- Please Select --")
                            {
                                if (d == "Other (please specify)" || d == "Another kind of accident/near miss")
                                {
                                    i.KindOfAccident = txt_KindOfAccidentOther.Text;
                                }
                                else if (d == "Fell from a height")
                                {
                                    // With "2 metres" in the height box, the stored value is "Fell
                                    // from a height - 2 metres". An empty box still leaves the
                                    // trailing " - ".
                                    i.KindOfAccident = d + " - " + txt_KindOfAccidentHeight.Text;
                                }
                                else
                                {
                                    i.KindOfAccident = d;
                                }
                            }
                            else
                            {
                                i.KindOfAccident = "";
                            }

                            // Reassigns the same text the general block used, so the description
                            // does not change in this case.
                            i.IncidentDescription = txt_AccidentDescription.Text;

                            // Injury sustained uses the three-way Yes/No/null rule.
                            if (rb_InjurySustained.SelectedIndex == 1)
                            {
                                i.Injured = 1;
                            }
                            else if (rb_InjurySustained.SelectedIndex == 2)
                            {
                                i.Injured = 0;
                            }
                            else
                            {
                                i.Injured = null;
                            }

                            // InjuredPartyTitle takes the relationship picker's text; the
                            // placeholder gives "".
                            d = cbo_IPRelationship.Items[cbo_IPRelationship.SelectedIndex];

                            if (d != "-- Please Select --")
                            {
                                i.InjuredPartyTitle = d;
                            }
                            else
                            {
                                i.InjuredPartyTitle = "";
                            }

                            // These copies repeat the general mapping and leave the values as they
                            // were.
                            i.InjuredPartyAddress = txt_IPAddress.Text;
                            i.InjuredPartyJobTitle = txt_IPJobTitle.Text;
                            i.InjuredPartyName = txt_IPName.Text;

                            i.TreatmentDetails = txt_TreatmentDetails.Text;
                            // Unlike the general block, these three groups collapse to two states
                            // here. Index 1 gives 1, and any other index, including no choice,
                            // gives 0 rather than null.
                            if (rb_IPResuscitation.SelectedIndex == 1)
                            {
                                i.Rescuscitation = 1;
                            }
                            else
                            {
                                i.Rescuscitation = 0;
                            }

                            if (rb_IPUnconscious.SelectedIndex == 1)
                            {
                                i.Unconscious = 1;
                            }
                            else
                            {
                                i.Unconscious = 0;
                            }

                            if (rb_IPHospital24.SelectedIndex == 1)
                            {
                                i.HospitalOver24H = 1;
                            }
                            else
                            {
                                i.HospitalOver24H = 0;
                            }

                            // The follow-up tab is read last, after every field above, so whatever
                            // it assigns is final for this case.
                            FollowUpTabFromForm(i);
                        }
                        break;

                    // Closure of Premises reuses IncidentLocation for the closed area and
                    // IncidentType for the reason.
                    case "Closure of Premises":
                        {
                            // Closed area: Other takes txt_ClosurePremisesOther, the placeholder
                            // gives "", and any other item gives its own text.
                            string d = cbo_ClosurePremises.Items[cbo_ClosurePremises.SelectedIndex];

                            if (d == "Other (please specify)")
                            {
                                i.IncidentLocation = txt_ClosurePremisesOther.Text;
                            }
                            else
                            {
                                if (d != "-- Please Select --")
                                {
                                    i.IncidentLocation = d;
                                }
                                else
                                {
                                    i.IncidentLocation = "";
                                }
                            }

                            // The reason picker has no Other option. Its text, or "" for the
                            // placeholder, goes straight to IncidentType.
                            d = cbo_ClosureReason.Items[cbo_ClosureReason.SelectedIndex];

                            if (d != "-- Please Select --")
                            {
                                i.IncidentType = d;
                            }
                            else
                            {
                                i.IncidentType = "";
                            }

                            // ClosureDuration is free text and is stored without parsing.
                            i.ClosureDuration = txt_ExpectedClosure.Text;

                            i.IncidentDescription = txt_IncidentDetail.Text;
                            i.FuturePrevention = txt_PreventAgain.Text;
                            i.Improvements = txt_PremisesOpen.Text;
                        }
                        break;

                    // Enforcement Officer Visit stores the visit type in IncidentType and the
                    // officer's details in the EO fields.
                    case "Enforcement Officer Visit":
                        {
                            // Visit type: Other takes txt_VisitOther, the placeholder gives "",
                            // and any other item gives its own text.
                            string d = cbo_Visit.Items[cbo_Visit.SelectedIndex];

                            if (d == "Other (please specify)")
                            {
                                i.IncidentType = txt_VisitOther.Text;
                            }
                            else
                            {
                                if (d != "-- Please Select --")
                                {
                                    i.IncidentType = d;
                                }
                                else
                                {
                                    i.IncidentType = "";
                                }
                            }

                            // The officer's contact details and issues are copied as entered.
                            // IncidentDescription is replaced by the visit description.
                            i.EOName = txt_VisitorName.Text;
                            i.EOTelephone = txt_VisitorTelephone.Text;
                            i.EOEmail = txt_VisitorEmail.Text;
                            i.EOIssuesRaised = txt_VisitorIssues.Text;
                            i.IncidentDescription = txt_VisitorDesc.Text;

                            // Report issued and rating given both use the three-way Yes/No/null
                            // rule.
                            if (rb_Issues.SelectedIndex == 1)
                            {
                                i.EOReportIssued = 1;
                            }
                            else if (rb_Issues.SelectedIndex == 2)
                            {
                                i.EOReportIssued = 0;
                            }
                            else
                            {
                                i.EOReportIssued = null;
                            }

                            if (rb_HygieneScore.SelectedIndex == 1)
                            {
                                i.EORatingGiven = 1;
                            }
                            else if (rb_HygieneScore.SelectedIndex == 2)
                            {
                                i.EORatingGiven = 0;
                            }
                            else
                            {
                                i.EORatingGiven = null;
                            }

                            // Only indexes above 0 are read. Leaving the picker on its first item
                            // therefore leaves EORatingScore unassigned.
                            if (cbo_HygieneRating.SelectedIndex > 0)
                            {
                                string t = cbo_HygieneRating.Items[cbo_HygieneRating.SelectedIndex];
                                if (t != "-- Please Select --")
                                {
                                    i.EORatingScore = t;
                                }
                                else
                                {
                                    i.EORatingScore = "";
                                }
                            }
                        }
                      break;

                    // Fire or Dangerous Occurrence shares the closure location picker with Closure
                    // of Premises. Each picker here is read only when its index is above 0.
                    case "Fire or Dangerous Occurrence":
                        {
                            if (cbo_ClosurePremises.SelectedIndex > 0)
                            {
                                string d = cbo_ClosurePremises.Items[cbo_ClosurePremises.SelectedIndex];

                                if (d == "Other (please specify)")
                                {
                                    i.IncidentLocation = txt_ClosurePremisesOther.Text;
                                }
                                else
                                {
                                    if (d != "-- Please Select --")
                                    {
                                        i.IncidentLocation = d;
                                    }
                                    else
                                    {
                                        i.IncidentLocation = "";
                                    }
                                }
                            }

                            // Occurrence type: Other takes txt_IncidentOccurrenceOther, the
                            // placeholder gives "", and any other item gives its own text.
                            if (cbo_IncidentOccurrence.SelectedIndex > 0)
                            {
                                    string d = cbo_IncidentOccurrence.Items[cbo_IncidentOccurrence.SelectedIndex];
    
                                    if (d == "Other (please specify)")
                                    {
                                            i.IncidentType = txt_IncidentOccurrenceOther.Text;
                                    }
                                    else if (d != "-- Please Select --")
                                    {
                                            i.IncidentType = d;
                                    }
                                    else
                                    {
                                            i.IncidentType = "";
                                    }
                            }

                            // FireCause follows the same three-way picker rule as the occurrence
                            // type.
                            if (cbo_FireCause.SelectedIndex > 0)
                            {
                                string d = cbo_FireCause.Items[cbo_FireCause.SelectedIndex];

                                if (d == "Other (please specify)")
                                {
                                    i.FireCause = txt_IncidentFireCauseOther.Text;
                                }
                                else if (d != "-- Please Select --")
                                {
                                    i.FireCause = d;
                                }
                                else
                                {
                                    i.FireCause = "";
                                }
                            }

                            // Fire brigade attendance and pub closure use the Yes/No/null rule.
                            if (rb_FireBrigade.SelectedIndex == 1)
                            {
                                i.FireBrigade = 1;
                            }
                            else if (rb_FireBrigade.SelectedIndex == 2)
                            {
                                i.FireBrigade = 0;
                            }
                            else
                            {
                                i.FireBrigade = null;
                            }

                            if (rb_PubClosed.SelectedIndex == 1)
                            {
                                i.PubClosure = 1;
                            }
                            else if (rb_PubClosed.SelectedIndex == 2)
                            {
                                i.PubClosure = 0;
                            }
                            else
                            {
                                i.PubClosure = null;
                            }

                            // Duration and description come from the fire tab's own boxes,
                            // replacing the general description.
                            i.ClosureDuration = txt_FireExpectedClosure.Text;
                            i.IncidentDescription = txt_FireDescription.Text;

                            // As in Accident/Incident, the follow-up tab is read after the fire
                            // fields.
                            FollowUpTabFromForm(i);
                        }
                        break;

                    // Food or Drink Quality Complaint reads the product tab first. The assignments
                    // after each helper call take precedence over anything that helper sets on the
                    // same fields.
                    case "Food or Drink Quality Complaint":
                        FoodProductTabFromForm(i);

                        // The quality issue and the description come from this tab's own boxes and
                        // replace the general description.
                        i.ProductQualityIssue = txt_FoodPoisoningDescription.Text;
                        i.IncidentDescription = txt_ForeignBodyComplaint.Text;

                        // Whether the product reached the guest uses the Yes/No/null rule.
                        if (rb_ReachGuest.SelectedIndex == 1)
                        {
                            i.ProductReachGuest = 1;
                        }
                        else if (rb_ReachGuest.SelectedIndex == 2)
                        {
                            i.ProductReachGuest = 0;
                        }
                        else
                        {
                            i.ProductReachGuest = null;
                        }

                        // Guest details are read last for this case.
                        GuestTabFromForm(i);
                        break;

                    // Food Poisoning/Allergy sets the core fields, then the product and details
                    // tabs, then guest and hospital data. Part of that data is stored as
                    // IncidentExtras rows rather than on the incident.
                    case "Food Poisoning/Allergy":
                        // Index 0 is skipped, so IncidentType keeps its general value unless a
                        // later item is chosen.
                        if(cbo_ComplaintType.SelectedIndex > 0)
                        {
                            string d = cbo_ComplaintType.Items[cbo_ComplaintType.SelectedIndex];

                            if (d != "-- Please Select --")
                            {
                                i.IncidentType = d;
                            }
                            else
                            {
                                i.IncidentType = "";
                            }
                        }

                        // The complaints description box is shared with Foreign Body Complaint and
                        // Supplier Issue.
                        i.IncidentDescription = txt_ComplaintsDescription.Text;
                        i.FoodSubstance = txt_IncidentFoodDrinkDescription.Text;

                        // The product and details helpers run after IncidentDescription and
                        // FoodSubstance are set, so any value they assign to those fields replaces
                        // these.
                        FoodProductTabFromForm(i);

                        // LoungersFoodPoisoningDetailsFromForm receives the same incident, after
                        // the product tab has been read.
                        LoungersFoodPoisoningDetailsFromForm(i);

                        if (rb_ReachGuest.SelectedIndex == 1)
                        {
                            i.ProductReachGuest = 1;
                        }
                        else if (rb_ReachGuest.SelectedIndex == 2)
                        {
                            i.ProductReachGuest = 0;
                        }
                        else
                        {
                            i.ProductReachGuest = null;
                        }


                        if (rb_Goodwill.SelectedIndex == 1)
                        {
                            i.GoodwillGesture = 1;
                        }
                        else if (rb_Goodwill.SelectedIndex == 2)
                        {
                            i.GoodwillGesture = 0;
                        }
                        else
                        {
                            i.GoodwillGesture = null;
                        }

                        // Only indexes above 0 are read. The chosen text becomes
                        // InjuredPartyTitle, and the placeholder gives "".
                        if (rb_GuestTitle.SelectedIndex > 0)
                        {
                            string d = rb_GuestTitle.Items[rb_GuestTitle.SelectedIndex];

                            if (d != "-- Please Select --")
                            {
                                i.InjuredPartyTitle = d;
                            }
                            else
                            {
                                i.InjuredPartyTitle = "";
                            }
                        }

                        // Guest name and address are copied unconditionally. Telephone and email
                        // below are set only when not blank, so whitespace-only input leaves them
                        // unassigned.
                        i.InjuredPartyName = txt_GuestName.Text;
                        i.InjuredPartyAddress = txt_GuestAddress.Text;

                        if (!string.IsNullOrWhiteSpace(txt_GuestTelephone.Text))
                        {
                            i.InjuredPartyTelephone = txt_GuestTelephone.Text;
                        }

                        if (!string.IsNullOrWhiteSpace(txt_GuestEmail.Text))
                        {
                            i.InjuredPartyEmail = txt_GuestEmail.Text;
                        }

                        // GuestContacted is a nullable byte. new byte?(1) is just 1 wrapped as
                        // byte?, the same value the implicit conversion gives in the foreign body
                        // case.
                        if (rb_GuestContacted.SelectedIndex == 1)
                        {
                            i.GuestContacted = new byte?(1);
                        }
                        else if (rb_GuestContacted.SelectedIndex == 2)
                        {
                            i.GuestContacted = new byte?(0);
                        }
                        else
                        {
                            i.GuestContacted = null;
                        }

                        // The party and ill counts are set only when the text parses as an int.
                        // Blank or invalid text leaves the field unassigned instead of setting it
                        // to null.
                        int partyAdults;
                        if (txt_GuestPartyAdult.Text.Length > 0 && int.TryParse(txt_GuestPartyAdult.Text, out partyAdults))
                        {
                            i.PartyAdults = partyAdults;
                        }

                        int partyChildren;
                        if (txt_GuestPartyChild.Text.Length > 0 && int.TryParse(txt_GuestPartyChild.Text, out partyChildren))
                        {
                            i.PartyChildren = partyChildren;
                        }

                        int illAdults;
                        if (txt_GuestIllAdult.Text.Length > 0 && int.TryParse(txt_GuestIllAdult.Text, out illAdults))
                        {
                            i.IllAdults = illAdults;
                        }

                        int illChildren;
                        if (txt_GuestIllChild.Text.Length > 0 && int.TryParse(txt_GuestIllChild.Text, out illChildren))
                        {
                            i.IllChildren = illChildren;
                        }

                        // This extras pattern repeats for each reference below. The code looks for
                        // exactly one entry with this IncidentId and Reference in
                        // l_IncidentExtraFields. If found, it updates that entry in place;
                        // otherwise it creates one, but only when the user gave an answer.
                        if (l_IncidentExtraFields.Count(c =>
                            c.IncidentId == i.IncidentId &&
                            c.Reference == "AreTheyRelatedorWorkTogether") == 1)
                        {
                            // found a single value
                            IncidentExtras ie = l_IncidentExtraFields.Single(s =>
                            s.IncidentId == i.IncidentId &&
                            s.Reference == "AreTheyRelatedorWorkTogether");

                            // Related-or-work-together is stored as the text "Yes" or "No", or as
                            // null when neither is chosen.
                            if (rb_Related.SelectedIndex == 1)
                            {
                                ie.Value = "Yes";
                            }
                            else if (rb_Related.SelectedIndex == 2)
                            {
                                ie.Value = "No";
                            }
                            else
                            {
                                ie.Value = null;
                            }

                            // The amend stamps are refreshed on every call, even when the value
                            // has not changed.
                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            // Only rows with a positive Id are compared with their entry in
                            // l_OriginalReturnedExtraFields, and Single expects exactly one
                            // original with that Id. Rows with Id 0 were added to
                            // l_AmendedAndNewFields when they were created, so this branch does
                            // not add them again.
                            if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
                            {
                                // Check whether field already exists in amended list
                                if (l_AmendedAndNewFields.Count(c =>
                                c.IncidentId == i.IncidentId &&
                                c.Reference == "AreTheyRelatedorWorkTogether") == 1)
                                {
                                    // found a single value - remove it
                                    l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s =>
                                    s.IncidentId == i.IncidentId && s.Reference == "AreTheyRelatedorWorkTogether"));
                                }
                                // Removing any earlier copy first keeps at most one amended entry
                                // per reference, however many times this method runs.
                                l_AmendedAndNewFields.Add(ie);
                            }
                        }
                        else if(rb_Related.SelectedIndex > 0)
                        {
                            // No single entry exists and the user chose an answer. A new extra
                            // gets both create and amend stamps and is added to both lists, so the
                            // next call finds it and takes the update path.
                            IncidentExtras ie = new IncidentExtras();
                            ie.IncidentId = i.IncidentId;
                            ie.Reference = "AreTheyRelatedorWorkTogether";

                            if (rb_Related.SelectedIndex == 1)
                            {
                                ie.Value = "Yes";
                            }
                            else if (rb_Related.SelectedIndex == 2)
                            {
                                ie.Value = "No";
                            }
                            else
                            {
                                ie.Value = null;
                            }
 
                            // CreateId and AmendId both take the current user's MultiUserId, even
                            // for site incidents.
                            ie.CreateId = this.DataManager.MultiUser.MultiUserId;
                            ie.CreateDate = DateTime.Now;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            // Adding the row to l_IncidentExtraFields lets the Count check above
                            // find it next time. Adding it to l_AmendedAndNewFields marks it as
                            // new.
                            l_IncidentExtraFields.Add(ie);
                            l_AmendedAndNewFields.Add(ie);
                        }

                        // Symptoms is free text and is stored on the incident itself, not as an
                        // extra.
                        i.Symptoms = txt_GuestSymptoms.Text;

                        // OnSiteTime follows the extras pattern. A null tmp_GuestOnsiteTime stands
                        // for no answer.
                        if (l_IncidentExtraFields.Count(c =>
                            c.IncidentId == i.IncidentId &&
                            c.Reference == "OnSiteTime") == 1)
                        {
                            // found a single value
                            IncidentExtras ie = l_IncidentExtraFields.Single(s =>
                            s.IncidentId == i.IncidentId && s.Reference == "OnSiteTime");

                            if (tmp_GuestOnsiteTime != null)
                            {
                                // The stored value is the ToString() text of the Time property, so
                                // its format depends on that property's type.
                                ie.Value = tmp_GuestOnsiteTime.Time.ToString();
                            }
                            else
                            {
                                ie.Value = null;
                            }

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            // A changed time replaces any earlier amended copy, just as for the
                            // related flag.
                            if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
                            {
                                // Check whether field already exists in amended list
                                if (l_AmendedAndNewFields.Count(c =>
                                c.IncidentId == i.IncidentId &&
                                c.Reference == "OnSiteTime") == 1)
                                {
                                    // found a single value - remove it
                                    l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s =>
                                    s.IncidentId == i.IncidentId && s.Reference == "OnSiteTime"));
                                }
                                l_AmendedAndNewFields.Add(ie);
                            }
                        }
                        else if (tmp_GuestOnsiteTime != null)
                        {
                            IncidentExtras ie = new IncidentExtras();
                            ie.IncidentId = i.IncidentId;
                            ie.Reference = "OnSiteTime";

                            ie.Value = tmp_GuestOnsiteTime.Time.ToString();

                            ie.CreateId = this.DataManager.MultiUser.MultiUserId;
                            ie.CreateDate = DateTime.Now;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            l_IncidentExtraFields.Add(ie);
                            l_AmendedAndNewFields.Add(ie);
                        }

                        // OnSiteDuration: blank or whitespace text is stored as null on an
                        // existing row, and creates no new row.
                        if (l_IncidentExtraFields.Count(c =>
                            c.IncidentId == i.IncidentId &&
                            c.Reference == "OnSiteDuration") == 1)
                        {
                            // found a single value
                            IncidentExtras ie = l_IncidentExtraFields.Single(s =>
                            s.IncidentId == i.IncidentId && s.Reference == "OnSiteDuration");

                            ie.Value = String.IsNullOrWhiteSpace(txt_GuestDuration.Text) ? null : txt_GuestDuration.Text;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
                            {
                                // Check whether field already exists in amended list
                                if (l_AmendedAndNewFields.Count(c =>
                                c.IncidentId == i.IncidentId &&
                                c.Reference == "OnSiteDuration") == 1)
                                {
                                    // found a single value - remove it
                                    l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s =>
                                    s.IncidentId == i.IncidentId && s.Reference == "OnSiteDuration"));
                                }
                                l_AmendedAndNewFields.Add(ie);
                            }
                        }
                        else if (!String.IsNullOrWhiteSpace(txt_GuestDuration.Text))
                        {
                            // A new duration row is made only for non-blank text, so an unanswered
                            // box adds nothing to either list.
                            IncidentExtras ie = new IncidentExtras();
                            ie.IncidentId = i.IncidentId;
                            ie.Reference = "OnSiteDuration";

                            ie.Value = txt_GuestDuration.Text;

                            ie.CreateId = this.DataManager.MultiUser.MultiUserId;
                            ie.CreateDate = DateTime.Now;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            l_IncidentExtraFields.Add(ie);
                            l_AmendedAndNewFields.Add(ie);
                        }

                        // GP is set from rb_GuestContacted, the same group that set GuestContacted
                        // above, so both fields hold the same 1/0/null value.
                        if (rb_GuestContacted.SelectedIndex == 1)
                        {
                            i.GP = 1;
                        }
                        else if (rb_GuestContacted.SelectedIndex == 2)
                        {
                            i.GP = 0;
                        }
                        else
                        {
                            i.GP = null;
                        }

                        // GPOutCome follows the text-box form of the pattern. Whitespace becomes
                        // null on an existing row, and a new row needs non-blank text.
                        if (l_IncidentExtraFields.Count(c =>
                            c.IncidentId == i.IncidentId &&
                            c.Reference == "GPOutCome") == 1)
                        {
                            // found a single value
                            IncidentExtras ie = l_IncidentExtraFields.Single(s =>
                            s.IncidentId == i.IncidentId && s.Reference == "GPOutCome");

                            ie.Value = String.IsNullOrWhiteSpace(txt_GPOutcomes.Text) ? null : txt_GPOutcomes.Text;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
                            {
                                // Check whether field already exists in amended list
                                if (l_AmendedAndNewFields.Count(c =>
                                c.IncidentId == i.IncidentId &&
                                c.Reference == "GPOutCome") == 1)
                                {
                                    // found a single value - remove it
                                    l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s =>
                                    s.IncidentId == i.IncidentId && s.Reference == "GPOutCome"));
                                }
                                l_AmendedAndNewFields.Add(ie);
                            }
                        }
                        else if (!String.IsNullOrWhiteSpace(txt_GPOutcomes.Text))
                        {
                            IncidentExtras ie = new IncidentExtras();
                            ie.IncidentId = i.IncidentId;
                            ie.Reference = "GPOutCome";

                            ie.Value = txt_GPOutcomes.Text;

                            ie.CreateId = this.DataManager.MultiUser.MultiUserId;
                            ie.CreateDate = DateTime.Now;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            l_IncidentExtraFields.Add(ie);
                            l_AmendedAndNewFields.Add(ie);
                        }


                        // Samples, team illness and environmental health involvement all use the
                        // three-way Yes/No/null rule.
                        if (rb_Samples.SelectedIndex == 1)
                        {
                            i.GPSample = 1;
                        }
                        else if (rb_Samples.SelectedIndex == 2)
                        {
                            i.GPSample = 0;
                        }
                        else
                        {
                            i.GPSample = null;
                        }

                        if (rb_Illness.SelectedIndex == 1)
                        {
                            i.PubTeamIllness = 1;
                        }
                        else if (rb_Illness.SelectedIndex == 2)
                        {
                            i.PubTeamIllness = 0;
                        }
                        else
                        {
                            i.PubTeamIllness = null;
                        }

                        // The description boxes are copied as they are, whatever the matching
                        // radio choice.
                        i.PubTeamIllnessDesc = txt_Illness.Text;

                        // MealsSold is assigned only when the text parses. "12" sets 12, while
                        // "twelve" leaves the field unassigned.
                        int mealsSold;
                        if (txt_SimilarMeals.Text.Length > 0 && int.TryParse(txt_SimilarMeals.Text, out mealsSold))
                        {
                            i.MealsSold = mealsSold;
                        }

                        if (rb_EHO.SelectedIndex == 1)
                        {
                            i.EHInvolvement = 1;
                        }
                        else if (rb_EHO.SelectedIndex == 2)
                        {
                            i.EHInvolvement = 0;
                        }
                        else
                        {
                            i.EHInvolvement = null;
                        }

                        i.EHInvolvementDesc = txt_EHO.Text;

                        // IsAnyoneInHospital uses the radio form of the pattern. An existing row
                        // gets "Yes", "No" or null, and a new row is made only when an index above
                        // 0 is chosen.
                        if (l_IncidentExtraFields.Count(c =>
                            c.IncidentId == i.IncidentId &&
                            c.Reference == "IsAnyoneInHospital") == 1)
                        {
                            // found a single value
                            IncidentExtras ie = l_IncidentExtraFields.Single(s =>
                                s.IncidentId == i.IncidentId && s.Reference == "IsAnyoneInHospital");

                            // The answer is stored as the text "Yes" or "No", not as the 1/0 used
                            // on incident fields.
                            if (rb_Hospitalised.SelectedIndex == 1)
                            {
                                ie.Value = "Yes";
                            }
                            else if (rb_Hospitalised.SelectedIndex == 2)
                            {
                                ie.Value = "No";
                            }
                            else
                            {
                                ie.Value = null;
                            }

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
                            {
                                // Check whether field already exists in amended list
                                if (l_AmendedAndNewFields.Count(c =>
                                c.IncidentId == i.IncidentId &&
                                c.Reference == "IsAnyoneInHospital") == 1)
                                {
                                    // found a single value - remove it
                                    l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s =>
                                    s.IncidentId == i.IncidentId && s.Reference == "IsAnyoneInHospital"));
                                }
                                l_AmendedAndNewFields.Add(ie);
                            }
                        }
                        else if (rb_Hospitalised.SelectedIndex > 0)
                        {
                            // Same creation steps as for the related flag. The null branch inside
                            // is reached only for an index above 2.
                            IncidentExtras ie = new IncidentExtras();
                            ie.IncidentId = i.IncidentId;
                            ie.Reference = "IsAnyoneInHospital";

                            if (rb_Hospitalised.SelectedIndex == 1)
                            {
                                ie.Value = "Yes";
                            }
                            else if (rb_Hospitalised.SelectedIndex == 2)
                            {
                                ie.Value = "No";
                            }
                            else
                            {
                                ie.Value = null;
                            }

                            ie.CreateId = this.DataManager.MultiUser.MultiUserId;
                            ie.CreateDate = DateTime.Now;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            l_IncidentExtraFields.Add(ie);
                            l_AmendedAndNewFields.Add(ie);
                        }


                        // WhoIsInHospital holds the free-text answer that goes with the hospital
                        // question, using the text-box form of the pattern.
                        if (l_IncidentExtraFields.Count(c =>
                            c.IncidentId == i.IncidentId &&
                            c.Reference == "WhoIsInHospital") == 1)
                        {
                            // found a single value
                            IncidentExtras ie = l_IncidentExtraFields.Single(s =>
                                s.IncidentId == i.IncidentId && s.Reference == "WhoIsInHospital");

                            ie.Value = String.IsNullOrWhiteSpace(txt_Hospitalised.Text) ? null : txt_Hospitalised.Text;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
                            {
                                // Check whether field already exists in amended list
                                if (l_AmendedAndNewFields.Count(c =>
                                c.IncidentId == i.IncidentId &&
                                c.Reference == "WhoIsInHospital") == 1)
                                {
                                    // found a single value - remove it
                                    l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s =>
                                    s.IncidentId == i.IncidentId && s.Reference == "WhoIsInHospital"));
                                }
                                l_AmendedAndNewFields.Add(ie);
                            }
                        }
                        else if (!String.IsNullOrWhiteSpace(txt_Hospitalised.Text))
                        {
                            IncidentExtras ie = new IncidentExtras();
                            ie.IncidentId = i.IncidentId;
                            ie.Reference = "WhoIsInHospital";

                            ie.Value = txt_Hospitalised.Text;

                            ie.CreateId = this.DataManager.MultiUser.MultiUserId;
                            ie.CreateDate = DateTime.Now;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            l_IncidentExtraFields.Add(ie);
                            l_AmendedAndNewFields.Add(ie);
                        }

                        // IsAnyoneUnderMedicalTreatment follows the same radio form as
                        // IsAnyoneInHospital.
                        if (l_IncidentExtraFields.Count(c =>
                            c.IncidentId == i.IncidentId &&
                            c.Reference == "IsAnyoneUnderMedicalTreatment") == 1)
                        {
                            // found a single value
                            IncidentExtras ie = l_IncidentExtraFields.Single(s =>
                                s.IncidentId == i.IncidentId && s.Reference == "IsAnyoneUnderMedicalTreatment");

                            if (rb_MedicalTreatment.SelectedIndex == 1)
                            {
                                ie.Value = "Yes";
                            }
                            else if (rb_MedicalTreatment.SelectedIndex == 2)
                            {
                                ie.Value = "No";
                            }
                            else
                            {
                                ie.Value = null;
                            }

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
                            {
                                // Check whether field already exists in amended list
                                if (l_AmendedAndNewFields.Count(c =>
                                c.IncidentId == i.IncidentId &&
                                c.Reference == "IsAnyoneUnderMedicalTreatment") == 1)
                                {
                                    // found a single value - remove it
                                    l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s =>
                                    s.IncidentId == i.IncidentId && s.Reference == "IsAnyoneUnderMedicalTreatment"));
                                }
                                l_AmendedAndNewFields.Add(ie);
                            }
                        }
                        else if (rb_MedicalTreatment.SelectedIndex > 0)
                        {
                            IncidentExtras ie = new IncidentExtras();
                            ie.IncidentId = i.IncidentId;
                            ie.Reference = "IsAnyoneUnderMedicalTreatment";

                            if (rb_MedicalTreatment.SelectedIndex == 1)
                            {
                                ie.Value = "Yes";
                            }
                            else if (rb_MedicalTreatment.SelectedIndex == 2)
                            {
                                ie.Value = "No";
                            }
                            else
                            {
                                ie.Value = null;
                            }
                            ie.CreateId = this.DataManager.MultiUser.MultiUserId;
                            ie.CreateDate = DateTime.Now;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            l_IncidentExtraFields.Add(ie);
                            l_AmendedAndNewFields.Add(ie);
                        }


                        // WhoIsUnderMedicalTreatment follows the text-box form of the pattern.
                        if (l_IncidentExtraFields.Count(c =>
                            c.IncidentId == i.IncidentId &&
                            c.Reference == "WhoIsUnderMedicalTreatment") == 1)
                        {
                            // found a single value
                            IncidentExtras ie = l_IncidentExtraFields.Single(s =>
                                s.IncidentId == i.IncidentId && s.Reference == "WhoIsUnderMedicalTreatment");

                            ie.Value = String.IsNullOrWhiteSpace(txt_MedicalTreatment.Text) ? null : txt_MedicalTreatment.Text;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
                            {
                                // Check whether field already exists in amended list
                                if (l_AmendedAndNewFields.Count(c =>
                                c.IncidentId == i.IncidentId &&
                                c.Reference == "WhoIsUnderMedicalTreatment") == 1)
                                {
                                    // found a single value - remove it
                                    l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s =>
                                    s.IncidentId == i.IncidentId && s.Reference == "WhoIsUnderMedicalTreatment"));
                                }
                                l_AmendedAndNewFields.Add(ie);
                            }
                        }
                        else if (!String.IsNullOrWhiteSpace(txt_MedicalTreatment.Text))
                        {
                            IncidentExtras ie = new IncidentExtras();
                            ie.IncidentId = i.IncidentId;
                            ie.Reference = "WhoIsUnderMedicalTreatment";

                            ie.Value = txt_MedicalTreatment.Text;
                            ie.CreateId = this.DataManager.MultiUser.MultiUserId;
                            ie.CreateDate = DateTime.Now;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            l_IncidentExtraFields.Add(ie);
                            l_AmendedAndNewFields.Add(ie);
                        }

                        // Previous-day sales are kept as raw text in an extra, unlike MealsSold,
                        // which is parsed to an int.
                        if (l_IncidentExtraFields.Count(c =>
                            c.IncidentId == i.IncidentId &&
                            c.Reference == "SimilarPreviousDaySales") == 1)
                        {
                            // found a single value
                            IncidentExtras ie = l_IncidentExtraFields.Single(s =>
                                s.IncidentId == i.IncidentId && s.Reference == "SimilarPreviousDaySales");

                            ie.Value = String.IsNullOrWhiteSpace(txt_MealsSoldPrevious.Text) ? null : txt_MealsSoldPrevious.Text;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
                            {
                                // Check whether field already exists in amended list
                                if (l_AmendedAndNewFields.Count(c =>
                                c.IncidentId == i.IncidentId &&
                                c.Reference == "SimilarPreviousDaySales") == 1)
                                {
                                    // found a single value - remove it
                                    l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s =>
                                    s.IncidentId == i.IncidentId && s.Reference == "SimilarPreviousDaySales"));
                                }
                                l_AmendedAndNewFields.Add(ie);
                            }
                        }
                        else if (!String.IsNullOrWhiteSpace(txt_MealsSoldPrevious.Text))
                        {
                            IncidentExtras ie = new IncidentExtras();
                            ie.IncidentId = i.IncidentId;
                            ie.Reference = "SimilarPreviousDaySales";

                            ie.Value = txt_MealsSoldPrevious.Text;

                            ie.CreateId = this.DataManager.MultiUser.MultiUserId;
                            ie.CreateDate = DateTime.Now;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            l_IncidentExtraFields.Add(ie);
                            l_AmendedAndNewFields.Add(ie);
                        }

                        // Following-day sales use the same text-box form as previous-day sales.
                        if (l_IncidentExtraFields.Count(c =>
                            c.IncidentId == i.IncidentId &&
                            c.Reference == "SimilarFollowingDaySales") == 1)
                        {
                            // found a single value
                            IncidentExtras ie = l_IncidentExtraFields.Single(s =>
                                s.IncidentId == i.IncidentId && s.Reference == "SimilarFollowingDaySales");

                            ie.Value = String.IsNullOrWhiteSpace(txt_MealsSoldFollowing.Text) ? null : txt_MealsSoldFollowing.Text;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
                            {
                                // Check whether field already exists in amended list
                                if (l_AmendedAndNewFields.Count(c =>
                                c.IncidentId == i.IncidentId &&
                                c.Reference == "SimilarFollowingDaySales") == 1)
                                {
                                    // found a single value - remove it
                                    l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s =>
                                    s.IncidentId == i.IncidentId && s.Reference == "SimilarFollowingDaySales"));
                                }
                                l_AmendedAndNewFields.Add(ie);
                            }
                        }
                        else if (!String.IsNullOrWhiteSpace(txt_MealsSoldFollowing.Text))
                        {
                            IncidentExtras ie = new IncidentExtras();
                            ie.IncidentId = i.IncidentId;
                            ie.Reference = "SimilarFollowingDaySales";

                            ie.Value = txt_MealsSoldFollowing.Text;

                            ie.CreateId = this.DataManager.MultiUser.MultiUserId;
                            ie.CreateDate = DateTime.Now;

                            ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                            ie.AmendDate = DateTime.Now;

                            l_IncidentExtraFields.Add(ie);
                            l_AmendedAndNewFields.Add(ie);
                        }

                        // The follow-up helper for this case runs after every extra has been
                        // recorded.
                        LoungersFoodPoisoningFollowUpFromForm(i);
                      break;

                    // Foreign Body Complaint stores the foreign body in FoodSubstance; Other takes
                    // txt_ForeignBodyOther.
                    case "Foreign Body Complaint":
                         i.IncidentDescription = txt_ComplaintsDescription.Text;

                         // Only indexes above 0 are read. Index 0 leaves FoodSubstance unassigned.
                         if (cbo_ForeignBodyType.SelectedIndex > 0)
                         {
                            string item_foreign_body = cbo_ForeignBodyType.Items[cbo_ForeignBodyType.SelectedIndex];
                            if (item_foreign_body != "-- Please Select --")
                            {
                                if (item_foreign_body == "Other (please specify)")
                                {
                                    i.FoodSubstance = txt_ForeignBodyOther.Text;
                                }
                                else
                                {
                                    i.FoodSubstance= item_foreign_body;
                                }
                            }
                            else
                            {
                                i.FoodSubstance = "";
                            }
                         }

                         // The product tab is read after FoodSubstance is set.
                         FoodProductTabFromForm(i);

                         if (rb_ReachGuest.SelectedIndex == 1)
                         {
                             i.ProductReachGuest = 1;
                         }
                         else if (rb_ReachGuest.SelectedIndex == 2)
                         {
                             i.ProductReachGuest = 0;
                         }
                         else
                         {
                             i.ProductReachGuest = null;
                         }

                         // GuestTabFromForm runs before the goodwill and contacted flags, so those
                         // two assignments take precedence over any that it makes.
                         GuestTabFromForm(i);

                         if (rb_Goodwill.SelectedIndex == 1)
                         {
                             i.GoodwillGesture = 1;
                         }
                         else if (rb_Goodwill.SelectedIndex == 2)
                         {
                             i.GoodwillGesture = 0;
                         }
                         else
                         {
                             i.GoodwillGesture = null;
                         }

                         if (rb_GuestContacted.SelectedIndex == 1)
                         {
                             i.GuestContacted = 1;
                         }
                         else if (rb_GuestContacted.SelectedIndex == 2)
                         {
                             i.GuestContacted = 0;
                         }
                         else
                         {
                             i.GuestContacted = null;
                         }
                       break;

                    // Both labels share one branch, so either stored type gets the security
                    // handling.
                    case "Security":
                    case "Security/Violence":
                        // The security type has no Other option, and index 0 is skipped.
                        if (cbo_IncidentSecurityType.SelectedIndex > 0)
                        {
                            string d = cbo_IncidentSecurityType.Items[cbo_IncidentSecurityType.SelectedIndex];

                            if (d != "-- Please Select --")
                            {
                                i.IncidentType = d;
                            }
                            else
                            {
                                i.IncidentType = "";
                            }
                        }

                        // Police involvement uses the Yes/No/null rule. The crime reference is
                        // copied whatever the choice.
                        if (rb_Police.SelectedIndex == 1)
                        {
                            i.Police = 1;
                        }
                        else if (rb_Police.SelectedIndex == 2)
                        {
                            i.Police = 0;
                        }
                        else
                        {
                            i.Police = null;
                        }

                        i.CrimeReference = txt_CrimeRef.Text;
                        i.IncidentDescription = txt_SecurityDescription.Text;

                        // Injury sustained is read from the same rb_InjurySustained group used in
                        // Accident/Incident.
                        if (rb_InjurySustained.SelectedIndex == 1)
                        {
                            i.Injured = 1;
                        }
                        else if (rb_InjurySustained.SelectedIndex == 2)
                        {
                            i.Injured = 0;
                        }
                        else
                        {
                            i.Injured = null;
                        }

                        // Follow-up is read last, as in the Accident/Incident and Fire cases.
                        FollowUpTabFromForm(i);

                      break;

                    // Supplier Issue reuses incident fields: the supplier goes to
                    // ProductDistributor, the invoice number to GuestComplaintRefNo, and the
                    // supplier option to KindOfAccident.
                    case "Supplier Issue":
                        if (cbo_Supplier.SelectedIndex > 0)
                        {
                            string d = cbo_Supplier.Items[cbo_Supplier.SelectedIndex];

                            if (d != "-- Please Select --")
                            {
                                i.ProductDistributor = d;
                            }
                            else
                            {
                                i.ProductDistributor = "";
                            }
                        }

                        // The invoice number is stored in GuestComplaintRefNo.
                        i.GuestComplaintRefNo = txt_InvoiceNo.Text;

                        // Nature of issue is the only picker in this case with an Other option.
                        if (cbo_NatureIssues.SelectedIndex > 0)
                        {
                            string d = cbo_NatureIssues.Items[cbo_NatureIssues.SelectedIndex];

                            if (d != "-- Please Select --")
                            {
                                if (d == "Other (please specify)")
                                {
                                    i.IncidentType = txt_NatureIssuesOther.Text;
                                }
                                else
                                {
                                    i.IncidentType = d;
                                }
                            }
                            else
                            {
                                i.IncidentType = "";
                            }
                        }

                        i.IncidentDescription = txt_ComplaintsDescription.Text;

                        // As with the other pickers here, index 0 is skipped.
                        if (cbo_SupplierOptions.SelectedIndex > 0)
                        {
                            string d = cbo_SupplierOptions.Items[cbo_SupplierOptions.SelectedIndex];

                            if (d != "-- Please Select --")
                            {
                                i.KindOfAccident = d;
                            }
                            else
                            {
                                i.KindOfAccident = "";
                            }
                        }

                        break;
                }
            }
            // A TypeOfIncident that matches no case, and any incident that is not a lounger
            // incident, returns the general mapping built before the switch.
            return i;
        }

        #endregion
    }
}
