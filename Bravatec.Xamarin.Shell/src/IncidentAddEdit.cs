/*
 * Copies a stored incident record into the add/edit form's controls so an existing incident can be
 * edited. A reset runs first, then the record is kept in i_Incident, and each field is pushed into
 * its text box, date or time picker, radio group or drop-down. Drop-downs select a value only when
 * it matches exactly one item, otherwise they fall back to "Other (please specify)" with the raw
 * text in a companion box. When b_LoungersIncident is set, a second block fills the type-specific
 * sections from the same record. Document loading, extra fields and the Save button come last.
 */
using Bravatec.Xamarin.Forms;
using System;
using Xamarin.Essentials;
using System.Linq;
using Xamarin.Forms;
using System.Net.Http;
using Plugin.Media;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Newtonsoft.Json;
using Bravatec.Xamarin.Shell.Controls;
using Newtonsoft.Json.Converters;
using PCLStorage;
using Plugin.Calendars;
using Plugin.Permissions;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        #region LoadIncident
        /// <summary>
        /// Fills every form control from Incident in one pass; it must run on the UI thread because
        /// it sets control properties directly. Each field is written only when it holds a usable
        /// value, so an empty or null field keeps whatever the reset left. Incident must not be
        /// null, because its members are read without a check. It does not validate the record: a
        /// malformed time string or a missing list item shows up as an exception or as an
        /// unselected control.
        /// </summary>
        private void LoadIncident(Incidents Incident)
        {
            //Brute force reset all controls
            ResetAddEditIncidentForm();

            // The same object is kept, not a copy, so the type rename further down is visible
            // through i_Incident and to anything that later reads it.
            i_Incident = Incident;

            // Unlike the other text fields, this uses IsNullOrEmpty, so a telephone made only of
            // spaces is still copied into the box.
            if (!string.IsNullOrEmpty(Incident.Telephone))
            {
                txt_Telephone.Text = Incident.Telephone;
            }

            // A missing date leaves the picker at the value set by the reset.
            if (Incident.IncidentDate.HasValue)
            {
                dtp_IncidentDate.Date = Incident.IncidentDate.Value;
            }

            // The time is stored as text. Only strings containing a colon are parsed, so a value
            // such as "1430" is ignored rather than rejected.
            if (!string.IsNullOrWhiteSpace(Incident.IncidentTime))
            {
                if (Incident.IncidentTime.Contains(":"))
                {
                    // Parsing assumes a fixed "HH:mm" layout: characters 0–1 are the hours and 3–4
                    // are the minutes, so "14:30" becomes 14 h 30 m. A string shorter than five
                    // characters makes Substring throw. Non-digits at those places make int.Parse
                    // throw a FormatException, and then the rest of the form is not filled.
                    cbo_IncidentTime.Time = new TimeSpan(int.Parse(Incident.IncidentTime.Substring(0, 2)), int.Parse(Incident.IncidentTime.Substring(3, 2)), 0);
                }
            }

            if (!string.IsNullOrWhiteSpace(Incident.InjuredPartyName))
            {
                txt_IPName.Text = Incident.InjuredPartyName;
            }

            if (!string.IsNullOrWhiteSpace(Incident.InjuredPartyAddress))
            {
                // This field goes through the ConvertUnicode extension, while the offending
                // party's address below uses an explicit Replace chain.
                txt_IPAddress.Text = Incident.InjuredPartyAddress.ConvertUnicode();
            }

            if (!string.IsNullOrWhiteSpace(Incident.InjuredPartyGender))
            {
                // Radio indices follow a fixed pattern across the form: 1 is the first choice
                // ("Male" or yes) and 2 is the second ("Female" or no). Any other stored text
                // leaves the group as the reset set it.
                if (Incident.InjuredPartyGender == "Male")
                {
                    rb_IPSex.SelectedIndex = 1;
                }
                else if (Incident.InjuredPartyGender == "Female")
                {
                    rb_IPSex.SelectedIndex = 2;
                }
            }

            // A nullable int's ToString gives plain digits, for example 34 becomes "34".
            if (Incident.InjuredPartyAge.HasValue)
            {
                txt_IPAge.Text = Incident.InjuredPartyAge.ToString();
            }

            // The three known relationships map to fixed picker positions 1–3, so the picker's
            // item order must keep those three at those indices.
            if (!string.IsNullOrWhiteSpace(Incident.InjuredPartyRelationship))
            {
                switch (Incident.InjuredPartyRelationship)
                {
                    case "Employee":
                        cbo_IPRelationship.SelectedIndex = 1;
                        break;
                    case "Guest":
                        cbo_IPRelationship.SelectedIndex = 2;
                        break;
                    case "Contractor/Security":
                        cbo_IPRelationship.SelectedIndex = 3;
                        break;
                    // Any unrecognised text, including a differently cased known value such as
                    // "guest", selects position 4 and is copied verbatim into the free-text box,
                    // so no stored value is lost.
                    default:
                        cbo_IPRelationship.SelectedIndex = 4;
                        txt_IPRelationshipOther.Text = Incident.InjuredPartyRelationship;
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(Incident.InjuredPartyJobTitle))
            {
                txt_IPJobTitle.Text = Incident.InjuredPartyJobTitle;
            }

            // The yes/no fields are stored as nullable integers: 1 selects index 1, 0 selects
            // index 2. Null or any other number, such as 2, leaves the group unchanged.
            if (Incident.InjuredPartyOffWork.HasValue)
            {
                if (Incident.InjuredPartyOffWork.Value == 1)
                {
                    rb_IPOffWork.SelectedIndex = 1;
                }
                else if (Incident.InjuredPartyOffWork.Value == 0)
                {
                    rb_IPOffWork.SelectedIndex = 2;
                }
            }

            if (!string.IsNullOrWhiteSpace(Incident.OffendingPartyName))
            {
                txt_OPName.Text = Incident.OffendingPartyName;
            }

            if (!string.IsNullOrWhiteSpace(Incident.OffendingPartyAddress))
            {
                txt_OPAddress.Text = Incident.OffendingPartyAddress.Replace("\\u000d\\u000a", "\r\n").Replace("\\u000d", "\r\n").Replace("\\u000a", "\r\n");
            }

            if (!string.IsNullOrWhiteSpace(Incident.OffendingPartyGender))
            {
                if (Incident.OffendingPartyGender == "Male")
                {
                    rb_OPSex.SelectedIndex = 1;
                }
                else if (Incident.OffendingPartyGender == "Female")
                {
                    rb_OPSex.SelectedIndex = 2;
                }
            }

            if (Incident.OffendingPartyAge.HasValue)
            {
                txt_OPAge.Text = Incident.OffendingPartyAge.ToString();
            }

            if (!string.IsNullOrWhiteSpace(Incident.OffendingPartyRelationship))
            {
                switch (Incident.OffendingPartyRelationship)
                {
                    case "Employee":
                        cbo_OPRelationship.SelectedIndex = 1;
                        break;
                    case "Guest":
                        cbo_OPRelationship.SelectedIndex = 2;
                        break;
                    case "Contractor/Security":
                        cbo_OPRelationship.SelectedIndex = 3;
                        break;
                    default:
                        cbo_OPRelationship.SelectedIndex = 4;
                        txt_OPRelationshipOther.Text = Incident.OffendingPartyRelationship;
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(Incident.OffendingPartyJobTitle))
            {
                txt_OPJobTitle.Text = Incident.OffendingPartyJobTitle;
            }

            if (Incident.OffendingPartyOffWork.HasValue)
            {
                if (Incident.OffendingPartyOffWork.Value == 1)
                {
                    rb_OPOffWork.SelectedIndex = 1;
                }
                else if (Incident.OffendingPartyOffWork.Value == 0)
                {
                    rb_OPOffWork.SelectedIndex = 2;
                }
            }

            // Free-text pickers from here on use a match-or-Other rule: a value present exactly
            // once is selected by index. Anything else selects "Other (please specify)", if that
            // item exists, and keeps the raw value in the companion text box.
            if (!string.IsNullOrWhiteSpace(Incident.TypeOfIncident))
            {
                if (Incident.TypeOfIncident == "Security")
                {
                    // This rewrites the caller's record, not just the display, so every later
                    // comparison on TypeOfIncident (including the lounge branch below) sees
                    // "Security/Violence" instead of "Security".
                    Incident.TypeOfIncident = "Security/Violence";
                }

                // The count must equal exactly one, so a value that appears twice in the list, or
                // not at all, falls through to the Other path.
                if (cbo_TypeOfIncident.Items.Count((a) => a == Incident.TypeOfIncident ) == 1)
                {
                    cbo_TypeOfIncident.SelectedIndex = cbo_TypeOfIncident.Items.IndexOf(Incident.TypeOfIncident);
                }
                else
                {
                    // If the list has no "Other (please specify)" item, IndexOf returns -1 and no
                    // entry is selected, but the text box still receives the value.
                    cbo_TypeOfIncident.SelectedIndex = cbo_TypeOfIncident.Items.IndexOf("Other (please specify)");
                    txt_TypeOfIncidentOther.Text = Incident.TypeOfIncident;
                }
            }

            if (!string.IsNullOrWhiteSpace(Incident.IncidentLocation))
            {
                if (cbo_Location.Items.Count((a) => a == Incident.IncidentLocation) == 1)
                {
                    cbo_Location.SelectedIndex = cbo_Location.Items.IndexOf(Incident.IncidentLocation);
                }
                else
                {
                    cbo_Location.SelectedIndex = cbo_Location.Items.IndexOf("Other (please specify)");
                    txt_LocationOther.Text = Incident.IncidentLocation;
                }
            }


            if (!string.IsNullOrWhiteSpace(Incident.IncidentType))
            {
                // Exact matches win before the prefix check, so a stored value identical to an
                // item such as "Fell from height (specify height)" selects it directly without
                // filling the text box.
                if (cbo_IncidentType.Items.Count((a) => a == Incident.IncidentType) == 1)
                {
                    cbo_IncidentType.SelectedIndex = cbo_IncidentType.Items.IndexOf(Incident.IncidentType);
                }
                else if (Incident.IncidentType.StartsWith("Fell from height"))
                {
                    // The Other item is selected only if it is present once; the height text below
                    // is written either way.
                    if (cbo_IncidentType.Items.Count((a) => a == "Fell from height (specify height)") == 1)
                    {
                        cbo_IncidentType.SelectedIndex = cbo_IncidentType.Items.IndexOf("Fell from height (specify height)");
                    }
                    // The height is taken from two characters after the first hyphen. For example,
                    // in "Fell from height - 3m" the hyphen is at index 17, so Substring(19) gives
                    // "3m". With no hyphen, IndexOf gives -1, and the result starts at index 1 of
                    // the whole string.
                    txt_IncidentTypeOther.Text = Incident.IncidentType.Substring(Incident.IncidentType.IndexOf("-") + 2);
                }
                else
                {
                    // Unlike the type and location pickers above, this branch first checks that
                    // the Other item exists before selecting it.
                    if (cbo_IncidentType.Items.Count((a) => a == "Other (please specify)") == 1)
                    {
                        cbo_IncidentType.SelectedIndex = cbo_IncidentType.Items.IndexOf("Other (please specify)");
                    }
                    // The full stored value goes into the free-text box even when no Other item
                    // could be selected.
                    txt_IncidentTypeOther.Text = Incident.IncidentType;
                }
            }


            if (!string.IsNullOrWhiteSpace(Incident.IncidentDescription))
            {
                //Need to replace carriage return line feed that has been escaped
                txt_AccidentDescription.Text = Incident.IncidentDescription.Replace("\\u000d\\u000a", "\r\n").Replace("\\u000d", "\r\n").Replace("\\u000a", "\r\n");
            }

            if (!string.IsNullOrWhiteSpace(Incident.Injury))
            {
                // Injury follows the same exact-once match or Other fallback rule, with the raw
                // text kept in txt_InjuryOccurredOther.
                if (cbo_InjuryOccurred.Items.Count((c) => c == Incident.Injury) == 1)
                {
                    cbo_InjuryOccurred.SelectedIndex = cbo_InjuryOccurred.Items.IndexOf(Incident.Injury);
                }
                else
                {
                    cbo_InjuryOccurred.SelectedIndex = cbo_InjuryOccurred.Items.IndexOf("Other (please specify)");
                    txt_InjuryOccurredOther.Text = Incident.Injury;
                }
            }

            if (!string.IsNullOrWhiteSpace(Incident.TreatmentGiven))
            {
                if (cbo_TreatmentGiven.Items.Count((c) => c == Incident.TreatmentGiven) == 1)
                {
                    cbo_TreatmentGiven.SelectedIndex = cbo_TreatmentGiven.Items.IndexOf(Incident.TreatmentGiven);
                }
                else
                {
                    // Treatment has no free-text companion: an unmatched value selects index 0 and
                    // the stored text is not shown anywhere on the form.
                    cbo_TreatmentGiven.SelectedIndex = 0;
                }
            }

            if (!string.IsNullOrWhiteSpace(Incident.TreatmentDetails))
            {
                txt_TreatmentDetails.Text = Incident.TreatmentDetails;
            }

            // The medical yes/no answers all use the 1 → index 1, 0 → index 2 convention; only
            // those two stored numbers change the selection.
            if (Incident.Unconscious.HasValue)
            {
                if (Incident.Unconscious.Value == 1)
                {
                    rb_IPUnconscious.SelectedIndex = 1;
                }
                else if (Incident.Unconscious.Value == 0)
                {
                    rb_IPUnconscious.SelectedIndex = 2;
                }
            }

            if (Incident.Rescuscitation.HasValue)
            {
                if (Incident.Rescuscitation.Value == 1)
                {
                    rb_IPResuscitation.SelectedIndex = 1;
                }
                else if (Incident.Rescuscitation.Value == 0)
                {
                    rb_IPResuscitation.SelectedIndex = 2;
                }
            }

            if (Incident.HospitalOver24H.HasValue)
            {
                if (Incident.HospitalOver24H.Value == 1)
                {
                    rb_IPHospital24.SelectedIndex = 1;
                }
                else if (Incident.HospitalOver24H.Value == 0)
                {
                    rb_IPHospital24.SelectedIndex = 2;
                }
            }


            // Witnesses is applied here for every incident. It is applied again inside the lounge
            // block, where the same value also drives rb_WitnessStatement.
            if (Incident.Witnesses.HasValue)
            {
                if (Incident.Witnesses.Value == 1)
                {
                    rb_Witnesses.SelectedIndex = 1;
                }
                else if (Incident.Witnesses.Value == 0)
                {
                    rb_Witnesses.SelectedIndex = 2;
                }
            }

            // This block runs only in the b_LoungersIncident mode and only when TypeOfIncident has
            // text. It fills the type-specific sections, and several of them reuse fields already
            // shown in the general section above. Because of the earlier rename, a stored
            // "Security" arrives here as "Security/Violence".
            if (b_LoungersIncident && Incident.TypeOfIncident != null && Incident.TypeOfIncident.Length > 0)
            {
                // For Accident/Incident, only an exact single match is selected. Unlike the
                // general section, there is no Other fallback here.
                if (Incident.TypeOfIncident == "Accident/Incident")
                {
                    if (cbo_IncidentType.Items.Cast<String>().Count((a) => a == Incident.IncidentType) == 1)
                    {
                        cbo_IncidentType.SelectedIndex = cbo_IncidentType.Items.IndexOf(Incident.IncidentType);
                    }
                }
                else if (Incident.TypeOfIncident == "Closure of Premises")
                {
                    // For a closure, IncidentType holds the closure reason and IncidentLocation
                    // holds the premises, so the same stored fields mean different things
                    // depending on the incident type.
                    if (cbo_ClosureReason.Items.Cast<String>().Count((a) => a == Incident.IncidentType) == 1)
                    {
                        cbo_ClosureReason.SelectedIndex = cbo_ClosureReason.Items.IndexOf(Incident.IncidentType);
                    }

                    // cbo_ClosurePremises is shared by the closure and fire branches. Both use the
                    // match-or-Other rule with txt_ClosurePremisesOther.
                    if (cbo_ClosurePremises.Items.Cast<String>().Count((a) => a == Incident.IncidentLocation) == 1)
                    {
                        cbo_ClosurePremises.SelectedIndex = cbo_ClosurePremises.Items.IndexOf(Incident.IncidentLocation);
                    }
                    else
                    {
                        cbo_ClosurePremises.SelectedIndex = cbo_ClosurePremises.Items.IndexOf("Other (please specify)");
                        txt_ClosurePremisesOther.Text = Incident.IncidentLocation;
                    }

                    // Improvements is shown in txt_PremisesOpen. A null becomes an empty string,
                    // so the box is explicitly cleared rather than left as it was.
                    txt_PremisesOpen.Text = Incident.Improvements != null ? Incident.Improvements : "";
                }
                else if (Incident.TypeOfIncident == "Enforcement Officer Visit")
                {
                    // For an enforcement visit, IncidentType is the visit type. An unknown type
                    // selects Other only if that item exists once, and the text is always kept in
                    // txt_VisitOther.
                    if (cbo_Visit.Items.Cast<String>().Count((a) => a == Incident.IncidentType) == 1)
                    {
                        cbo_Visit.SelectedIndex = cbo_Visit.Items.IndexOf(Incident.IncidentType);
                    }
                    else
                    {
                        if (cbo_Visit.Items.Cast<String>().Count((a) => a == "Other (please specify)") == 1)
                        {
                            cbo_Visit.SelectedIndex = cbo_Visit.Items.IndexOf("Other (please specify)");
                        }
                        txt_VisitOther.Text = Incident.IncidentType;
                    }

                    if (!string.IsNullOrWhiteSpace(Incident.EOEmail))
                    {
                        txt_VisitorEmail.Text = Incident.EOEmail;
                    }

                    if (!string.IsNullOrWhiteSpace(Incident.EOName))
                    {
                        txt_VisitorName.Text = Incident.EOName;
                    }

                    if (!string.IsNullOrWhiteSpace(Incident.EOTelephone))
                    {
                        txt_VisitorTelephone.Text = Incident.EOTelephone;
                    }

                    if (!string.IsNullOrWhiteSpace(Incident.EOIssuesRaised))
                    {
                        txt_VisitorIssues.Text = Incident.EOIssuesRaised;
                    }

                    // The hygiene rating is compared as text against the picker items, with no
                    // fallback, so a rating not listed leaves the picker unselected.
                    if (cbo_HygieneRating.Items.Cast<String>().Count((a) => a == Incident.EORatingScore) == 1)
                    {
                        cbo_HygieneRating.SelectedIndex = cbo_HygieneRating.Items.IndexOf(Incident.EORatingScore);
                    }

                    // Whether a rating was given follows the same 1/0 to index 1/2 mapping as the
                    // other yes/no groups.
                    if (Incident.EORatingGiven.HasValue)
                    {
                        if (Incident.EORatingGiven.Value == 1)
                        {
                            rb_HygieneScore.SelectedIndex = 1;
                        }
                        else if (Incident.EORatingGiven.Value == 0)
                        {
                            rb_HygieneScore.SelectedIndex = 2;
                        }
                    }
                }
                else if (Incident.TypeOfIncident == "Fire or Dangerous Occurrence")
                {
                    // Fire incidents reuse the closure premises picker for their location, with
                    // the same Other fallback.
                    if (cbo_ClosurePremises.Items.Cast<String>().Count((a) => a == Incident.IncidentLocation) == 1)
                    {
                        cbo_ClosurePremises.SelectedIndex = cbo_ClosurePremises.Items.IndexOf(Incident.IncidentLocation);
                    }
                    else
                    {
                        cbo_ClosurePremises.SelectedIndex = cbo_ClosurePremises.Items.IndexOf("Other (please specify)");
                        txt_ClosurePremisesOther.Text = Incident.IncidentLocation;
                    }

                    // IncidentType is the occurrence kind for fire incidents. The Other item is
                    // selected only when it exists once, but the text box is filled regardless.
                    if (cbo_IncidentOccurrence.Items.Cast<String>().Count((a) => a == Incident.IncidentType) == 1)
                    {
                        cbo_IncidentOccurrence.SelectedIndex = cbo_IncidentOccurrence.Items.IndexOf(Incident.IncidentType);
                    }
                    else
                    {
                        if (cbo_IncidentOccurrence.Items.Cast<String>().Count((a) => a == "Other (please specify)") == 1)
                        {
                            cbo_IncidentOccurrence.SelectedIndex = cbo_IncidentOccurrence.Items.IndexOf("Other (please specify)");
                        }
                        txt_IncidentOccurrenceOther.Text = Incident.IncidentType;
                    }


                    // Fire cause falls back to Other without first checking that the item exists,
                    // so a missing Other item leaves the picker at -1 while the text box holds the
                    // cause.
                    if (cbo_FireCause.Items.Cast<String>().Count((a) => a == Incident.FireCause) == 1)
                    {
                        cbo_FireCause.SelectedIndex = cbo_FireCause.Items.IndexOf(Incident.FireCause);
                    }
                    else
                    {
                        cbo_FireCause.SelectedIndex = cbo_FireCause.Items.IndexOf("Other (please specify)");
                        txt_IncidentFireCauseOther.Text = Incident.FireCause;
                    }
                }
                else if (Incident.TypeOfIncident == "Food Poisoning/Allergy")
                {
                    // The complaint type is selected only on an exact single match; an unmatched
                    // type is not shown in this section.
                    if (cbo_ComplaintType.Items.Cast<String>().Count((a) => a == Incident.IncidentType) == 1)
                    {
                        cbo_ComplaintType.SelectedIndex = cbo_ComplaintType.Items.IndexOf(Incident.IncidentType);
                    }

                    if (!string.IsNullOrWhiteSpace(Incident.IncidentDescription))
                    {
                        txt_ComplaintsDescription.Text = Incident.IncidentDescription;
                    }

                    if (!string.IsNullOrWhiteSpace(Incident.FoodSubstance))
                    {
                        txt_IncidentFoodDrinkDescription.Text = Incident.FoodSubstance;
                    }

                    if (!string.IsNullOrWhiteSpace(Incident.ProductDistributor))
                    {
                        txt_SupplierDistributor.Text = Incident.ProductDistributor;
                    }

                    if (!string.IsNullOrWhiteSpace(Incident.ProductBatchCode))
                    {
                        txt_BatchCodeUseBy.Text = Incident.ProductBatchCode;
                    }


                    if (Incident.ProductUseByDate.HasValue)
                    {
                        dtp_BatchCodeUseBy.Date = Incident.ProductUseByDate.Value;
                    }

                    // The guest title is stored in InjuredPartyTitle and matched against the radio
                    // group's own item list, so the selected index follows that list's order.
                    if (rb_GuestTitle.Items.Cast<String>().Count((a) => a == Incident.InjuredPartyTitle) == 1)
                    {
                        rb_GuestTitle.SelectedIndex = rb_GuestTitle.Items.IndexOf(Incident.InjuredPartyTitle);
                    }
                }
                else if (Incident.TypeOfIncident == "Security" || Incident.TypeOfIncident == "Security/Violence")
                {
                    //Don't need category
                    if (cbo_IncidentSecurityType.Items.Cast<String>().Count((a) => a == Incident.IncidentType) == 1)
                    {
                        // Security incidents only select their type; the description is placed
                        // later by the shared description switch.
                        cbo_IncidentSecurityType.SelectedIndex = cbo_IncidentSecurityType.Items.IndexOf(Incident.IncidentType);
                    }
                }
                else if (Incident.TypeOfIncident == "Supplier Issue")
                {
                    // Supplier issues store the nature of the issue in IncidentType, with the
                    // usual match-or-Other fallback.
                    if (cbo_NatureIssues.Items.Cast<String>().Count((a) => a == Incident.IncidentType) == 1)
                    {
                        cbo_NatureIssues.SelectedIndex = cbo_NatureIssues.Items.IndexOf(Incident.IncidentType);
                    }
                    else
                    {
                        cbo_NatureIssues.SelectedIndex = cbo_NatureIssues.Items.IndexOf("Other (please specify)");
                        txt_NatureIssuesOther.Text = Incident.IncidentType;
                    }
                }

                // KindOfAccident is read by two pickers depending on type: supplier issues show it
                // in cbo_SupplierOptions, and every other type shows it in cbo_KindOfAccident.
                if (Incident.KindOfAccident != null && Incident.KindOfAccident.Length > 0)
                {
                    if (Incident.TypeOfIncident == "Supplier Issue")
                    {
                        if (cbo_SupplierOptions.Items.Cast<String>().Count((a) => a == Incident.KindOfAccident) == 1)
                        {
                            cbo_SupplierOptions.SelectedIndex = cbo_SupplierOptions.Items.IndexOf(Incident.KindOfAccident);
                            // The options picker is enabled only when a matching option is found,
                            // so an unmatched supplier option leaves it in its reset state.
                            cbo_SupplierOptions.IsEnabled = true;
                        }
                    }
                    else
                    {
                        // This repeats the exact-match, height-prefix and Other pattern used for
                        // IncidentType above, but keys on "Fell from a height" (with "a").
                        if (cbo_KindOfAccident.Items.Cast<String>().Count((a) => a == Incident.KindOfAccident) == 1)
                        {
                            cbo_KindOfAccident.SelectedIndex = cbo_KindOfAccident.Items.IndexOf(Incident.KindOfAccident);
                        }
                        else if (Incident.KindOfAccident.StartsWith("Fell from a height"))
                        {
                            if (cbo_KindOfAccident.Items.Cast<String>().Count((a) => a == "Fell from a height") == 1)
                            {
                                cbo_KindOfAccident.SelectedIndex = cbo_KindOfAccident.Items.IndexOf("Fell from a height");
                            }
                            // Same hyphen rule as above: "Fell from a height - 2m" has its hyphen
                            // at index 19, so Substring(21) gives "2m".
                            txt_KindOfAccidentHeight.Text = Incident.KindOfAccident.Substring(Incident.KindOfAccident.IndexOf("-") + 2);
                        }
                        else
                        {
                            // Here Other is selected without checking it exists; the raw value
                            // always reaches txt_KindOfAccidentOther.
                            cbo_KindOfAccident.SelectedIndex = cbo_KindOfAccident.Items.IndexOf("Other (please specify)");
                            txt_KindOfAccidentOther.Text = Incident.KindOfAccident;
                        }
                    }
                }

                // ProductDistributor also changes meaning by type: supplier issues select it in
                // cbo_Supplier, and other types look it up in cbo_SupplierOptions. That means
                // cbo_SupplierOptions can hold either KindOfAccident or ProductDistributor.
                if (Incident.ProductDistributor != null && Incident.ProductDistributor.Length > 0)
                {
                    if (Incident.TypeOfIncident == "Supplier Issue")
                    {
                        if (cbo_Supplier.Items.Cast<String>().Count((a) => a == Incident.ProductDistributor) == 1)
                        {
                            cbo_Supplier.SelectedIndex = cbo_Supplier.Items.IndexOf(Incident.ProductDistributor);
                        }
                    }
                    else
                    {
                        // For non-supplier types, this runs after the KindOfAccident step, so a
                        // match here is the selection that remains in cbo_SupplierOptions.
                        if (cbo_SupplierOptions.Items.Cast<String>().Count((a) => a == Incident.ProductDistributor) == 1)
                        {
                            cbo_SupplierOptions.SelectedIndex = cbo_SupplierOptions.Items.IndexOf(Incident.ProductDistributor);
                        }
                    }
                }

                // FoodSubstance is mapped to the foreign body picker only for Foreign Body
                // Complaint. For Food Poisoning/Allergy, it was already written to a text box
                // above.
                if (Incident.FoodSubstance != null && Incident.FoodSubstance.Length > 0)
                {
                    if (Incident.TypeOfIncident == "Foreign Body Complaint")
                    {
                        if (cbo_ForeignBodyType.Items.Cast<String>().Count((a) => a == Incident.FoodSubstance) == 1)
                        {
                            cbo_ForeignBodyType.SelectedIndex = cbo_ForeignBodyType.Items.IndexOf(Incident.FoodSubstance);
                        }
                        else
                        {
                            cbo_ForeignBodyType.SelectedIndex = cbo_ForeignBodyType.Items.IndexOf("Other (please specify)");
                            txt_ForeignBodyOther.Text = Incident.FoodSubstance;
                        }
                    }
                }


                // For the three food complaint types, the incident date and time are also copied
                // into the guest visit pickers, so the same stored values appear in two places.
                if (Incident.TypeOfIncident == "Food or Drink Quality Complaint" || Incident.TypeOfIncident == "Food Poisoning/Allergy" || Incident.TypeOfIncident == "Foreign Body Complaint")
                {
                    if (Incident.IncidentDate.HasValue)
                    {
                        dtp_GuestVisit.Date = Incident.IncidentDate.Value;
                    }

                    if (!string.IsNullOrWhiteSpace(Incident.IncidentTime))
                    {
                        if (Incident.IncidentTime.Contains(":"))
                        {
                            // Uses the same fixed "HH:mm" parse as the main time picker, with the
                            // same throw on a malformed string.
                            tmp_GuestVisit.Time = new TimeSpan(int.Parse(Incident.IncidentTime.Substring(0, 2)), int.Parse(Incident.IncidentTime.Substring(3, 2)), 0);
                        }
                    }
                }
                


                // Only one description box is chosen by type. Any type not listed, including
                // Accident/Incident, writes to txt_AccidentDescription, overwriting the unescaped
                // text set earlier with the raw stored text. A stored "Security" reaches the
                // Security/Violence case because of the earlier rename.
                if (Incident.TypeOfIncident == "Food Poisoning/Allergy")
                {
                    txt_FoodPoisoningDescription.Text = Incident.IncidentDescription;
                }
                else if (Incident.TypeOfIncident == "Foreign Body Complaint")
                {
                    txt_ComplaintsDescription.Text = Incident.IncidentDescription;
                }
                else if (Incident.TypeOfIncident == "Closure of Premises")
                {
                    txt_IncidentDetail.Text = Incident.IncidentDescription;
                }
                else if (Incident.TypeOfIncident == "Enforcement Officer Visit")
                {
                    txt_VisitorDesc.Text = Incident.IncidentDescription;
                }
                else if (Incident.TypeOfIncident == "Security/Violence")
                {
                    txt_SecurityDescription.Text = Incident.IncidentDescription;
                }
                else if (Incident.TypeOfIncident == "Fire or Dangerous Occurrence")
                {
                    txt_FireDescription.Text = Incident.IncidentDescription;
                }
                else if (Incident.TypeOfIncident == "Supplier Issue")
                {
                    txt_ComplaintsDescription.Text = Incident.IncidentDescription;
                }
                else
                {
                    txt_AccidentDescription.Text = Incident.IncidentDescription;
                }


                // ClosureDuration goes to the closure box for closures and to the fire box for
                // every other type; null becomes an empty string.
                if (Incident.TypeOfIncident == "Closure of Premises")
                {
                    txt_ExpectedClosure.Text = Incident.ClosureDuration != null ? Incident.ClosureDuration : "";
                }
                else
                {
                    txt_FireExpectedClosure.Text = Incident.ClosureDuration != null ? Incident.ClosureDuration : "";
                }

                // FuturePrevention is split the same way: the closure section gets it for
                // closures, and txt_FollowUpDescription gets it for all other types.
                if (Incident.TypeOfIncident == "Closure of Premises")
                {
                    txt_PreventAgain.Text = Incident.FuturePrevention != null ? Incident.FuturePrevention : "";
                }
                else
                {
                    txt_FollowUpDescription.Text = Incident.FuturePrevention != null ? Incident.FuturePrevention : "";
                }

                // The guest boxes are written unconditionally with "" for null, so they always
                // reflect this record rather than any earlier one.
                txt_GuestName.Text = Incident.InjuredPartyName != null ? Incident.InjuredPartyName : "";

                txt_GuestAddress.Text = Incident.InjuredPartyAddress != null ? Incident.InjuredPartyAddress : "";

                txt_GuestTelephone.Text = Incident.InjuredPartyTelephone != null ? Incident.InjuredPartyTelephone : "";

                txt_GuestEmail.Text = Incident.InjuredPartyEmail != null ? Incident.InjuredPartyEmail : "";

                txt_GuestSymptoms.Text = Incident.Symptoms != null ? Incident.Symptoms : "";
                // The party and ill counts are nullable integers; a missing count shows as an
                // empty box instead of "0".
                txt_GuestPartyAdult.Text = Incident.PartyAdults.HasValue ? Incident.PartyAdults.Value.ToString() : "";
                txt_GuestPartyChild.Text = Incident.PartyChildren.HasValue ? Incident.PartyChildren.Value.ToString() : "";
                txt_GuestIllAdult.Text = Incident.IllAdults.HasValue ? Incident.IllAdults.Value.ToString() : "";
                txt_GuestIllChild.Text = Incident.IllChildren.HasValue ? Incident.IllChildren.Value.ToString() : "";
                txt_InvoiceNo.Text = Incident.GuestComplaintRefNo != null ? Incident.GuestComplaintRefNo : "";


                // The guest and product yes/no answers all follow the 1/0 to index 1/2 convention
                // and leave the group untouched for null.
                if (Incident.GuestContacted.HasValue)
                {
                    if (Incident.GuestContacted.Value == 1)
                    {
                        rb_GuestContacted.SelectedIndex = 1;
                    }
                    else if (Incident.GuestContacted.Value == 0)
                    {
                        rb_GuestContacted.SelectedIndex = 2;
                    }
                }

                if (Incident.ProductReachGuest.HasValue)
                {
                    if (Incident.ProductReachGuest.Value == 1)
                    {
                        rb_ReachGuest.SelectedIndex = 1;
                    }
                    else if (Incident.ProductReachGuest.Value == 0)
                    {
                        rb_ReachGuest.SelectedIndex = 2;
                    }
                }

                if (Incident.GoodwillGesture.HasValue)
                {
                    if (Incident.GoodwillGesture.Value == 1)
                    {
                        rb_Goodwill.SelectedIndex = 1;
                    }
                    else if (Incident.GoodwillGesture.Value == 0)
                    {
                        rb_Goodwill.SelectedIndex = 2;
                    }
                }

                if (Incident.GP.HasValue)
                {
                    if (Incident.GP.Value == 1)
                    {
                        rb_GuestVisitGP.SelectedIndex = 1;
                    }
                    else if (Incident.GP.Value == 0)
                    {
                        rb_GuestVisitGP.SelectedIndex = 2;
                    }
                }

                if (Incident.GPSample.HasValue)
                {
                    if (Incident.GPSample.Value == 1)
                    {
                        rb_GPSample.SelectedIndex = 1;
                    }
                    else if (Incident.GPSample.Value == 0)
                    {
                        rb_GPSample.SelectedIndex = 2;
                    }
                }




                // Team illness and environmental health involvement each have a yes/no group here
                // and a description box set just after.
                if (Incident.PubTeamIllness.HasValue)
                {
                    if (Incident.PubTeamIllness.Value == 1)
                    {
                        rb_Illness.SelectedIndex = 1;
                    }
                    else if (Incident.PubTeamIllness.Value == 0)
                    {
                        rb_Illness.SelectedIndex = 2;
                    }
                }

                if (Incident.EHInvolvement.HasValue)
                {
                    if (Incident.EHInvolvement.Value == 1)
                    {
                        rb_EHO.SelectedIndex = 1;
                    }
                    else if (Incident.EHInvolvement.Value == 0)
                    {
                        rb_EHO.SelectedIndex = 2;
                    }
                }

                // These description boxes and the meal count are cleared to "" when the field is
                // null, matching the guest fields above.
                txt_Illness.Text = Incident.PubTeamIllnessDesc != null ? Incident.PubTeamIllnessDesc : "";
                txt_EHO.Text = Incident.EHInvolvementDesc != null ? Incident.EHInvolvementDesc : "";
                txt_SimilarMeals.Text =Incident.MealsSold.HasValue ? Incident.MealsSold.Value.ToString() : "";

                txt_CrimeRef.Text = Incident.CrimeReference != null ? Incident.CrimeReference : "";
               
                // The evidence yes/no answers (CCTV, alarm, photographs) use the same 1/0 mapping.
                if (Incident.CCTVRetained.HasValue)
                {
                    if (Incident.CCTVRetained.Value == 1)
                    {
                        rb_IncidentCaptured.SelectedIndex = 1;
                    }
                    else if (Incident.CCTVRetained.Value == 0)
                    {
                        rb_IncidentCaptured.SelectedIndex = 2;
                    }
                }

                if (Incident.AlarmActivated.HasValue)
                {
                    if (Incident.AlarmActivated.Value == 1)
                    {
                        rb_SkyGuard.SelectedIndex = 1;
                    }
                    else if (Incident.AlarmActivated.Value == 0)
                    {
                        rb_SkyGuard.SelectedIndex = 2;
                    }
                }

                if (Incident.PhotoProof.HasValue)
                {
                    if (Incident.PhotoProof.Value == 1)
                    {
                        rb_Photographs.SelectedIndex = 1;
                    }
                    else if (Incident.PhotoProof.Value == 0)
                    {
                        rb_Photographs.SelectedIndex = 2;
                    }
                }

                // This repeats the Witnesses mapping from the general section, so both places end
                // on the same index.
                if (Incident.Witnesses.HasValue)
                {
                    if (Incident.Witnesses.Value == 1)
                    {
                        rb_Witnesses.SelectedIndex = 1;
                    }
                    else if (Incident.Witnesses.Value == 0)
                    {
                        rb_Witnesses.SelectedIndex = 2;
                    }
                }

                // The witness statement group is driven by Witnesses as well, not by a field of
                // its own, so the two groups always show the same answer.
                if (Incident.Witnesses.HasValue)
                {
                    if (Incident.Witnesses.Value == 1)
                    {
                        rb_WitnessStatement.SelectedIndex = 1;
                    }
                    else if (Incident.Witnesses.Value == 0)
                    {
                        rb_WitnessStatement.SelectedIndex = 2;
                    }
                }

                // The fire brigade, closure, police, risk assessment and injury answers close the
                // yes/no set with the same mapping.
                if (Incident.FireBrigade.HasValue)
                {
                    if (Incident.FireBrigade.Value == 1)
                    {
                        rb_FireBrigade.SelectedIndex = 1;
                    }
                    else if (Incident.FireBrigade.Value == 0)
                    {
                        rb_FireBrigade.SelectedIndex = 2;
                    }
                }

                if (Incident.PubClosure.HasValue)
                {
                    if (Incident.PubClosure.Value == 1)
                    {
                        rb_PubClosed.SelectedIndex = 1;
                    }
                    else if (Incident.PubClosure.Value == 0)
                    {
                        rb_PubClosed.SelectedIndex = 2;
                    }
                }

                if (Incident.Police.HasValue)
                {
                    if (Incident.Police.Value == 1)
                    {
                        rb_Police.SelectedIndex = 1;
                    }
                    else if (Incident.Police.Value == 0)
                    {
                        rb_Police.SelectedIndex = 2;
                    }
                }

                if (Incident.RiskAssessment.HasValue)
                {
                    if (Incident.RiskAssessment.Value == 1)
                    {
                        rb_RiskAssessment.SelectedIndex = 1;
                    }
                    else if (Incident.RiskAssessment.Value == 0)
                    {
                        rb_RiskAssessment.SelectedIndex = 2;
                    }
                }

                if (Incident.Injured.HasValue)
                {
                    if (Incident.Injured.Value == 1)
                    {
                        rb_InjurySustained.SelectedIndex = 1;
                    }
                    else if (Incident.Injured.Value == 0)
                    {
                        rb_InjurySustained.SelectedIndex = 2;
                    }
                }

                // Food imcidents
                txt_FoodDrinkName.Text = Incident.ProductName != null ? Incident.ProductName : "";
                // The product fields are written unconditionally with "" for null, for every
                // lounge incident type, not only for food types.
                txt_FoodDrinkCode.Text = Incident.ProductCode != null ? Incident.ProductCode : "";
                // This sets txt_BatchCodeUseBy a second time for Food Poisoning/Allergy. The final
                // value is ProductBatchCode, or "" when it is null.
                txt_BatchCodeUseBy.Text = Incident.ProductBatchCode != null ? Incident.ProductBatchCode : "";
                txt_FoodDrinkQuantity.Text = Incident.ProductQuantityAffected != null ? Incident.ProductQuantityAffected : "";

                // The use-by date is applied again here for every lounge type; a null date keeps
                // the picker's current value.
                if (Incident.ProductUseByDate.HasValue)
                {
                    dtp_BatchCodeUseBy.Date = Incident.ProductUseByDate.Value;
                }

                if (Incident.ProductDeliveryDate.HasValue)
                {
                    dtp_FoodDrinkDelivery.Date = Incident.ProductDeliveryDate.Value;
                }
            }

            // The handler is attached only after the supplier pickers have been set, so the
            // selection changes made while loading happen before this subscription exists. Each
            // call to LoadIncident runs this += again.
            cbo_Supplier.SelectedIndexChanged += cbo_Supplier_SelectionChanged;

            // Body part follows the match-or-Other rule for all incidents, outside the lounge
            // block.
            if (!string.IsNullOrWhiteSpace(Incident.BodyPartInjured))
            {
                if (acb_BodyPartInjured.Items.Count((c) => c == Incident.BodyPartInjured) == 1)
                {
                    acb_BodyPartInjured.SelectedIndex = acb_BodyPartInjured.Items.IndexOf(Incident.BodyPartInjured);
                }
                else
                {
                    acb_BodyPartInjured.SelectedIndex = acb_BodyPartInjured.Items.IndexOf("Other (please specify)");
                    txt_BodyPartInjuredOther.Text = Incident.BodyPartInjured;
                }
            }

            // The same literal escape sequences are expanded as for the addresses, with the pair
            // replaced first so that CR+LF becomes one line break.
            if (!string.IsNullOrWhiteSpace(Incident.WitnessDetails))
            {
                //Need to replace carriage return line feed that has been escaped
                txt_WitnessDetails.Text = Incident.WitnessDetails.Replace("\\u000d\\u000a", "\r\n").Replace("\\u000d", "\r\n").Replace("\\u000a", "\r\n");
            }

            if (!string.IsNullOrWhiteSpace(Incident.OtherComments))
            {
                //Need to replace carriage return line feed that has been escaped
                txt_OtherInformation.Text = Incident.OtherComments.Replace("\\u000d\\u000a", "\r\n").Replace("\\u000d", "\r\n").Replace("\\u000a", "\r\n");
            }

            // Runs only after i_Incident has been set, so anything it reads from that field sees
            // the record being loaded, including the renamed type.
            GetDocs();

            // Runs after all built-in fields are filled, so any values it writes to those controls
            // are the ones that remain.
            LoadIncidentExtraFields();

            // Save becomes available only when every step above has finished; if any step throws,
            // such as a malformed time, this line is not reached.
            btn_Save.IsEnabled = true;
        }
        #endregion
    }
}
