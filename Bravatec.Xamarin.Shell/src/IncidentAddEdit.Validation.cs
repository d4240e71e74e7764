/*
 * Decides whether the incident add/edit form can be saved by checking required fields in a fixed
 * order and stopping at the first one that is missing or invalid. It first turns each dropdown
 * selection into a plain string: no selection and the placeholder become empty, and the other
 * option is replaced by its free-text box. These strings feed one of two rule sets chosen by
 * b_LoungersIncident. One is a flat list of general checks; the other is a date check, a
 * type-of-incident check and a switch with one block of checks per incident type. On each failure
 * the method passes the field's section name to t_Tabs.SelectTab, shows an alert only when
 * ShowErrorMessages is true, and returns false; it returns true only when no applicable check
 * fails.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using PCLStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public partial class IncidentAddEdit : CorePage
	{		
		/// <summary>
		/// Returns false at the first failing field and true otherwise. ShowErrorMessages only
		/// decides whether the alert is shown: t_Tabs.SelectTab is called on every failure either
		/// way, so a silent call still moves the form to the failing section. Nothing is cached
		/// between calls; every value is read fresh from the controls, so the result reflects the
		/// form as it stands when the method is called.
		/// </summary>
		bool FormIsValid(bool ShowErrorMessages = true)
		{
			// TypeOfIncident stays empty in three cases: nothing is picked (SelectedIndex -1), the
			// placeholder is picked, or the other option is picked with an empty free-text box.
			// All comparisons are exact matches on item labels, so renaming a picker item without
			// updating these literals changes the outcome.
			string TypeOfIncident = "";
			// The -1 test has to come first, because the && short-circuits and so keeps Items from
			// being indexed with -1.
			if (cbo_TypeOfIncident.SelectedIndex != -1 && cbo_TypeOfIncident.Items[cbo_TypeOfIncident.SelectedIndex] != "-- Please Select --")
			{
				if (cbo_TypeOfIncident.Items[cbo_TypeOfIncident.SelectedIndex] == "Other (please specify)")
				{
					// Only null or "" is rejected here. Whitespace such as "   " is copied through
					// and is then caught by the Trim().Length test further down.
					if (!string.IsNullOrEmpty(txt_TypeOfIncidentOther.Text))
						TypeOfIncident = txt_TypeOfIncidentOther.Text;
				}
				else
					TypeOfIncident = cbo_TypeOfIncident.Items[cbo_TypeOfIncident.SelectedIndex];
			}

			#region ---------- Accident/Incident ----------
			// IncidentType is resolved in a different order from the others: the label is read
			// first and only replaced afterwards. With the other option chosen and
			// txt_IncidentTypeOther empty, the value stays as the label "Other (please specify)",
			// which is non-empty and so passes the required checks below.
			string IncidentType = "";
			if (cbo_IncidentType.SelectedIndex != -1)
			{
				IncidentType = cbo_IncidentType.Items[cbo_IncidentType.SelectedIndex];
				if (IncidentType == "-- Please Select --")
					IncidentType = "";
				else if (IncidentType == "Other (please specify)" && !string.IsNullOrEmpty(txt_IncidentTypeOther.Text))
					IncidentType = txt_IncidentTypeOther.Text;
			}

			// Location is resolved the same way as TypeOfIncident, using txt_LocationOther for the
			// other option. Both rule sets below read it.
			string Location = "";
			if (cbo_Location.SelectedIndex != -1 && cbo_Location.Items[cbo_Location.SelectedIndex] != "-- Please Select --")
			{
				if (cbo_Location.Items[cbo_Location.SelectedIndex] == "Other (please specify)")
				{
					if (!string.IsNullOrEmpty(txt_LocationOther.Text))
						Location = txt_LocationOther.Text;
				}
				else
					Location = cbo_Location.Items[cbo_Location.SelectedIndex];
			}

			// The relationship value follows the same rule. Only the general rule set reads this
			// string; the typed branch inspects cbo_IPRelationship directly instead.
			string IPRelationship = "";
			if (cbo_IPRelationship.SelectedIndex != -1 && cbo_IPRelationship.Items[cbo_IPRelationship.SelectedIndex] != "-- Please Select --")
			{
				if (cbo_IPRelationship.Items[cbo_IPRelationship.SelectedIndex] == "Other (please specify)")
				{
					if (!string.IsNullOrEmpty(txt_IPRelationshipOther.Text))
						IPRelationship = txt_IPRelationshipOther.Text;
				}
				else
					IPRelationship = cbo_IPRelationship.Items[cbo_IPRelationship.SelectedIndex];
			}

			// InjuryOccurred follows the same rule and, like IPRelationship, is read only by the
			// general rule set; the typed branch checks cbo_InjuryOccurred itself.
			string InjuryOccurred = "";
			if (cbo_InjuryOccurred.SelectedIndex != -1 && cbo_InjuryOccurred.Items[cbo_InjuryOccurred.SelectedIndex] != "-- Please Select --")
			{
				if (cbo_InjuryOccurred.Items[cbo_InjuryOccurred.SelectedIndex] == "Other (please specify)")
				{
					if (!string.IsNullOrEmpty(txt_InjuryOccurredOther.Text))
						InjuryOccurred = txt_InjuryOccurredOther.Text;
				}
				else
					InjuryOccurred = cbo_InjuryOccurred.Items[cbo_InjuryOccurred.SelectedIndex];
			}

			// Treatment has no free-text alternative. Any selected label other than the
			// placeholder is taken as it is, with no substitution.
			string TreatmentGiven = "";
			if (cbo_TreatmentGiven.SelectedIndex != -1 && cbo_TreatmentGiven.Items[cbo_TreatmentGiven.SelectedIndex] != "-- Please Select --")
			{
				TreatmentGiven = cbo_TreatmentGiven.Items[cbo_TreatmentGiven.SelectedIndex];
			}
			#endregion

			// With b_LoungersIncident false, one fixed list of checks runs whatever type of
			// incident was chosen. It moves through the tabs in the order General, Description,
			// Injured Party, Injuries, Witnesses.
			if (!b_LoungersIncident)
			{
				var IncidentDate = dtp_IncidentDate.Date;

				// Trim() makes whitespace-only free text count as missing. For example, choosing
				// the other option and typing "  " resolves to "  ", which trims to length 0 and
				// fails here.
				if (TypeOfIncident.Trim().Length == 0)
				{
					t_Tabs.SelectTab("General");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "Please select 'Type of incident'", "OK");
					}

					return false;
				}
				if (IncidentType.Trim().Length == 0)
				{
					t_Tabs.SelectTab("General");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "Please select 'Incident type'", "OK"); 
					}

					return false;
				}

				if (Location.Trim().Length == 0)
				{
					t_Tabs.SelectTab("Description");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "Please select 'Location of incident'", "OK");
					}

					return false;
				}

				// IsNullOrEmpty rejects only null and "", so a name made only of spaces passes
				// this test.
				if (string.IsNullOrEmpty(txt_IPName.Text))
				{
					t_Tabs.SelectTab("Injured Party");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "Please enter 'Full Name of Injured Party'", "OK");
					}

					return false;
				}
				// The < 1 test makes both no selection (-1) and index 0 fail. The typed branch
				// writes the same rule as <= 0.
				if (rb_IPSex.SelectedIndex < 1)
				{
					t_Tabs.SelectTab("Injured Party");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "Please select 'Sex'", "OK");
					}
				
					return false;
				}

				if (IPRelationship.Trim().Length == 0)
				{
					t_Tabs.SelectTab("Injured Party");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "Please select 'Was the injured party'", "OK");
					}
				
					return false;
				}

				if (InjuryOccurred.Trim().Length == 0)
				{
					t_Tabs.SelectTab("Injuries");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "Please select 'What injury occurred'", "OK"); 
					}

					return false;
				}
				if (TreatmentGiven.Trim().Length == 0)
				{
					t_Tabs.SelectTab("Injuries");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "Please select 'Treatment given'", "OK"); 
					}

					return false;
				}
			
				// This is the last general check; passing it falls through to the final return
				// true.
				if (rb_Witnesses.SelectedIndex < 1)
				{
					t_Tabs.SelectTab("Witnesses");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "Please select 'Were there any witnesses to the incident?'", "OK");
					}

					return false;
				}
			}
			else
			{
				var IncidentDate = dtp_IncidentDate.Date;
				IncidentDate = dtp_IncidentDate.Date;
				// Both dates are formatted and re-parsed with the current culture before they are
				// compared. Because DateTime.Now includes the time of day, a picker value of today
				// at midnight compares as earlier and passes, while tomorrow at midnight compares
				// as later and fails.
				if (DateTime.Parse(dtp_IncidentDate.Date.ToString()) > DateTime.Parse(DateTime.Now.ToString()))
				{
					t_Tabs.SelectTab("General");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "'Incident Date' cannot be in the future", "OK");
					}

					return false;
				}

				// This check must come before the switch. A non-empty TypeOfIncident proves that
				// SelectedIndex is not -1, so the switch can index Items at SelectedIndex.
				if (TypeOfIncident.Trim().Length == 0)
				{
					t_Tabs.SelectTab("General");
					if (ShowErrorMessages)
					{
						DisplayAlert("Required Field", "Please select 'Type of incident'", "OK");
					}

					return false;
				}

				// The switch reads the raw picker label, not the resolved TypeOfIncident. If the
				// other option is chosen and filled in, its label matches no case, so no
				// type-specific checks run and the method reaches return true.
				switch (cbo_TypeOfIncident.Items[cbo_TypeOfIncident.SelectedIndex])
				{
					// In this case the incident type is reported on the Description tab, whereas
					// the general rule set reports it on General. The block goes on to cover the
					// description, the injured party and the injuries.
					case "Accident/Incident":
						if (IncidentType.Trim().Length == 0)
						{
							t_Tabs.SelectTab("Description");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Incident type'", "OK"); 
							}

							return false;
						}

						// KindOfAccident is resolved here because only this case needs it.
						// SelectedIndex > 0 skips index 0 as well as -1, which leaves the value
						// empty. The other option takes txt_KindOfAccidentOther.Text, which may be
						// null, hence the null test below. "Fell from a height" gets the height
						// text appended: "2m" gives "Fell from a height - 2m", and an empty height
						// box still gives the non-empty "Fell from a height - ".
						var KindOfAccident = "";
						if (cbo_KindOfAccident.SelectedIndex > 0)
						{
							KindOfAccident = cbo_KindOfAccident.Items[cbo_KindOfAccident.SelectedIndex];
							if (KindOfAccident == "-- Please Select --")
								KindOfAccident = "";
							else if (KindOfAccident == "Other (please specify)")
								KindOfAccident = txt_KindOfAccidentOther.Text;
							else if (KindOfAccident == "Fell from a height")
								KindOfAccident = KindOfAccident + " - " + txt_KindOfAccidentHeight.Text;
						}

						// Location is tested before the kind of accident even though both sit on
						// the Description tab, so a form missing both reports the location first.
						if (Location.Trim().Length == 0)
						{
							t_Tabs.SelectTab("Description");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Location of incident'", "OK");
							}

							return false;
						}

						if (KindOfAccident == null || KindOfAccident.Trim().Length == 0)
						{
							t_Tabs.SelectTab("Description");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Kind of Accident'", "OK");
							}

							return false;
						}

						// From here on IsNullOrWhiteSpace is used, so text made only of spaces
						// counts as missing.
						if (string.IsNullOrWhiteSpace(txt_AccidentDescription.Text))
						{
							t_Tabs.SelectTab("Description");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Incident Description'", "OK");
							}

							return false;
						}

						// This check and the injured-party and injury checks after it apply only
						// when the resolved IncidentType equals the exact text
						// "Accident/Incident". Any other incident type, or free text entered for
						// the other option, skips them all.
						if (IncidentType == "Accident/Incident" && string.IsNullOrWhiteSpace(txt_IPName.Text))
						{
							t_Tabs.SelectTab("Injured Party");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Full Name of Injured Party'", "OK");
							}

							return false;
						}

						if (IncidentType == "Accident/Incident" && string.IsNullOrWhiteSpace(txt_IPAddress.Text))
						{
							t_Tabs.SelectTab("Injured Party");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Address'", "OK");
							}

							return false;
						}

						// The <= 0 test rejects both -1 and index 0.
						if (IncidentType == "Accident/Incident" && rb_IPSex.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Injured Party");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Sex'", "OK");
							}
							return false;
						}

						if (IncidentType == "Accident/Incident" && string.IsNullOrWhiteSpace(txt_IPAge.Text))
						{
							t_Tabs.SelectTab("Injured Party");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Age'", "OK");
							}

							return false;
						}

						// Failure needs both SelectedIndex == 0 and the placeholder label at that
						// index. A SelectedIndex of -1 is not caught here, and index 0 holding a
						// real option passes.
						if (IncidentType == "Accident/Incident" && cbo_IPRelationship.SelectedIndex == 0)
						{
							if (cbo_IPRelationship.Items[cbo_IPRelationship.SelectedIndex] == "-- Please Select --")
							{
								t_Tabs.SelectTab("Injured Party");
								if (ShowErrorMessages)
								{
									DisplayAlert("Required Field", "Please enter 'Was the injured party'", "OK");
								}

								return false;
							}
						}
						else if (cbo_InjuryOccurred.SelectedIndex == 0 && IncidentType == "Accident/Incident")
						{
							if (cbo_InjuryOccurred.Items[cbo_InjuryOccurred.SelectedIndex] == "-- Please Select --")
							{
								t_Tabs.SelectTab("Injuries");
								if (ShowErrorMessages)
								{
									DisplayAlert("Required Field", "Please enter 'What injury occurred'", "OK");
								}

								return false;
							}
						}
						else if (IncidentType == "Accident/Incident" && acb_BodyPartInjured.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Injuries");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Body part injured'", "OK");
							}

							return false;
						}
						else if (IncidentType == "Accident/Incident" && cbo_TreatmentGiven.SelectedIndex == 0)
						{
							if (cbo_TreatmentGiven.Items[cbo_TreatmentGiven.SelectedIndex] == "-- Please Select --")
							{
								t_Tabs.SelectTab("Injuries");
								if (ShowErrorMessages)
								{
									DisplayAlert("Required Field", "Please enter 'Treatment given'", "OK");
								}

								return false;
							}
						}
						else if (IncidentType == "Accident/Incident" && rb_IPUnconscious.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Injuries");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Did the injured party become unconscious'", "OK");
							}

							return false;
						}

						else if (IncidentType == "Accident/Incident" && rb_IPResuscitation.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Injuries");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Did the injured party need resuscitation'", "OK");
							}

							return false;
						}

						else if (IncidentType == "Accident/Incident" && rb_IPHospital24.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Injuries");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Did the injured party remain in hospital for more than 24hrs'", "OK");
							}

							return false;
						}

						break;

					#region ---------- Closure of Premises ----------
					// The pickers in this case fail only on index 0; a SelectedIndex of -1 passes
					// every test in this block.
					case "Closure of Premises":
						// The fire case checks cbo_ClosurePremises as well, so changing its items
						// or its placeholder position affects both cases.
						if (cbo_ClosurePremises.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Where in the premises'", "OK");
							}

							return false;
						}

						if (cbo_ClosureReason.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Reason for closure'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_ExpectedClosure.Text))
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Expected duration'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_IncidentDetail.Text))
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter '...what happened including what caused the incident'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_PremisesOpen.Text))
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter '...needs to be done to get the premises open again'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_PreventAgain.Text))
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter '...needs to be done to prevent the incident from happening again'", "OK");
							}

							return false;
						}
						break;
					#endregion
					#region ---------- Enforcement Officer Visit ----------
					// Only the type of visit is required for this type of incident.
					case "Enforcement Officer Visit":
						if (cbo_Visit.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Visit Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Type of Visit'", "OK");
							}

							return false;
						}
						break;
					#endregion
					#region ---------- Fire or Dangerous Occurrence ----------
					// This block uses == 0 for its pickers and <= 0 for its radio groups. An
					// unanswered radio group (-1) therefore fails here, while a picker left at -1
					// passes.
					case "Fire or Dangerous Occurrence":
						if (string.IsNullOrWhiteSpace(txt_FireDescription.Text))
						{
							t_Tabs.SelectTab("Description");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Describe what happened'", "OK");
							}

							return false;
						}

						if (cbo_ClosurePremises.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Where in the premises did the incident occur'", "OK");
							}

							return false;
						}

						if (cbo_IncidentOccurrence.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Type of Occurrence'", "OK");
							}

							return false;
						}

						if (cbo_FireCause.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'What is the likely cause'", "OK");
							}

							return false;
						}

						if (rb_FireBrigade.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Did the fire brigade attend'", "OK");
							}

							return false;
						}

						// An unanswered group fails first. After that, only index 1, the answer
						// the next message calls Yes, also requires txt_FireExpectedClosure. Index
						// 1 with a blank box fails; index 2 with a blank box passes.
						if (rb_PubClosed.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Was the pub closed'", "OK");
							}

							return false;
						}
						else if (rb_PubClosed.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_FireExpectedClosure.Text))
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'If Yes, how long'", "OK");
							}

							return false;
						}

						// The food-poisoning case shares these follow-up controls
						// (rb_IncidentCaptured, rb_Photographs, txt_FollowUpDescription,
						// rb_WitnessStatement, rb_RiskAssessment). That case tests the radio
						// groups with == 0, so -1 fails here but passes there.
						if (rb_IncidentCaptured.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Was the incident captured on CCTV?'", "OK");
							}

							return false;
						}

						if (rb_Photographs.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Have you taken photographs of the incident scene?'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_FollowUpDescription.Text))
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Describe action to make area safe/prevent a reoccurrence'", "OK");
							}

							return false;
						}

						if (rb_WitnessStatement.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Were there any witnesses to the incident'", "OK");
							}

							return false;
						}

						if (rb_RiskAssessment.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Have you reviewed the relevant risk assessment'", "OK");
							}

							return false;
						}
						break;
					#endregion
					#region ---------- Food Poisoning/Allergy ----------
					// This is the longest rule set. It runs through the Complaint Details, Guest,
					// Pub and Follow-Up tabs in that order. Its picker and radio tests use == 0,
					// so only index 0 fails and -1 passes; the one exception is
					// rb_AnythingInCommon, which uses <= 0.
					case "Food Poisoning/Allergy":
						if (cbo_ComplaintType.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Type of Complaint'", "OK");
							}

							return false;
						}

						// The foreign-body and supplier-issue cases also require
						// txt_ComplaintsDescription, each with its own message and tab.
						if (string.IsNullOrWhiteSpace(txt_ComplaintsDescription.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Description of what happened'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_IncidentFoodDrinkDescription.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Description of food and/or drink consumed'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_ComplaintOthersAffected.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Details of all others in same party'", "OK");
							}

							return false;
						}

						if (rb_AnythingInCommon.SelectedIndex <= 0)
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select '...anything in common in what the affected guests ate...'", "OK");
							}

							return false;
						}
						else if (rb_AnythingInCommon.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_AnythingInCommon.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter '...anything in common in what the affected guests ate...'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_EatenWhen.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'When was it eaten'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_SupplierDistributor.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Who is the supplier/distributer...'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_FoodMadeInHouse.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter '...who made it and when'", "OK");
							}

							return false;
						}

						if (rb_FoodprepCeased.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Has any food preparation ceased...'", "OK");
							}

							return false;
						}

						// The guest section starts here. Index 1 of rb_ReachGuest switches on the
						// refund, title, name, address, email and telephone checks that follow; at
						// any other index those checks are skipped.
						if (rb_ReachGuest.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Did the product reach the guest'", "OK");
							}

							return false;
						}

						if (rb_ReachGuest.SelectedIndex == 1 && rb_Goodwill.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Was a refund/gesture of goodwill given'", "OK");
							}

							return false;
						}

						if (rb_ReachGuest.SelectedIndex == 1 && rb_GuestTitle.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Title'", "OK");
							}

							return false;
						}

						if (rb_ReachGuest.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_GuestName.Text))
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Guest full name'", "OK");
							}

							return false;
						}

						if (rb_ReachGuest.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_GuestAddress.Text))
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Guest address and postcode'", "OK");
							}

							return false;
						}

						// The email is checked only for the presence of an "@": "a@" passes, while
						// "guest.example" fails.
						if (rb_ReachGuest.SelectedIndex == 1 && (string.IsNullOrWhiteSpace(txt_GuestEmail.Text) || !txt_GuestEmail.Text.Contains("@")))
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter a valid Guest email address", "OK");
							}

							return false;
						}

						if (rb_ReachGuest.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_GuestTelephone.Text))
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Phone number'", "OK");
							}

							return false;
						}

						// This check and every guest check after it are not gated by
						// rb_ReachGuest, so they apply whatever answer the product question has.
						if (rb_GuestContacted.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Does the guest wish to be contacted'", "OK");
							}

							return false;
						}

						// Either count is enough. An adult count of "2" with the child box blank
						// passes; both blank fails. The text is never parsed as a number, so any
						// non-blank text is accepted; the ill-guest counts below follow the same
						// rule.
						if (string.IsNullOrWhiteSpace(txt_GuestPartyAdult.Text) && string.IsNullOrWhiteSpace(txt_GuestPartyChild.Text))
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Number of guests in the party'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_GuestIllAdult.Text) && string.IsNullOrWhiteSpace(txt_GuestIllChild.Text))
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Number of guests fallen ill'", "OK");
							}

							return false;
						}

						if (rb_Related.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Are they related...'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_GuestSymptoms.Text))
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Describe the symptoms suffered'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_GuestDuration.Text))
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Duration'", "OK");
							}

							return false;
						}

						if (rb_GuestVisitGP.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Has the guest been to their GP'", "OK");
							}

							return false;
						}

						// Index 1 requires a description of the GP outcome; other answers do not.
						if (rb_GuestVisitGP.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_GPOutcomes.Text))
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'What were the outcomes'", "OK");
							}

							return false;
						}

						if (rb_GPSample.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Did the GP take a stool sample'", "OK");
							}

							return false;
						}

						// The Pub tab checks start here and follow the same == 0 rule for
						// unanswered groups.
						if (rb_Illness.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Pub");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Has there been any illness amongst the pub team...'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_SimilarMeals.Text))
						{
							t_Tabs.SelectTab("Pub");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Number of meals sold the same day...'", "OK");
							}

							return false;
						}

						if (rb_EHO.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Pub");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Has there been any environmental health involvement?'", "OK");
							}

							return false;
						}

						if (rb_Hospitalised.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Pub");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Is anyone in hospital?'", "OK");
							}

							return false;
						}
						// Each yes/no question with a details box uses the same pair of tests: ==
						// 0 fails as unanswered, and index 1 with blank details fails.
						if (rb_Hospitalised.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_Hospitalised.Text))
						{
							t_Tabs.SelectTab("Pub");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Which hospital?'", "OK");
							}

							return false;
						}

						if (rb_MedicalTreatment.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Pub");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Is anyone under medical treatment?'", "OK");
							}

							return false;
						}
						if (rb_MedicalTreatment.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_MedicalTreatment.Text))
						{
							t_Tabs.SelectTab("Pub");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Where are they being treated?'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_MealsSoldPrevious.Text))
						{
							t_Tabs.SelectTab("Pub");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Meals sold on previous day'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_MealsSoldFollowing.Text))
						{
							t_Tabs.SelectTab("Pub");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Meals sold on following day'", "OK");
							}

							return false;
						}

						// The Follow-Up tab checks start here, with the same controls the fire
						// case uses but tested with == 0.
						if (rb_IncidentCaptured.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Was the incident captured on CCTV?'", "OK");
							}

							return false;
						}

						if (rb_Photographs.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Have you taken photographs?'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_FollowUpDescription.Text))
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Describe action to make area safe...'", "OK");
							}

							return false;
						}

						if (rb_WitnessStatement.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Were there any witnesses?'", "OK");
							}

							return false;
						}

						if (rb_RiskAssessment.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Have you reviewed the risk assessment?'", "OK");
							}

							return false;
						}

						if (rb_Samples.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Are samples available for examination?'", "OK");
							}

							return false;
						}

						// The samples, results and rb_EHOLoungers questions each follow the same
						// answer-then-details pattern; rb_NSF only needs an answer.
						if (rb_Samples.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_Samples.Text))
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Provide details about samples'", "OK");
							}

							return false;
						}

						if (rb_GPSample.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Have samples been taken away...'", "OK");
							}

							return false;
						}

						if (rb_Results.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Have any results been issued?'", "OK");
							}

							return false;
						}

						if (rb_Results.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_Results.Text))
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Details about results'", "OK");
							}

							return false;
						}

						if (rb_EHOLoungers.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Is the EHO involved?'", "OK");
							}

							return false;
						}

						if (rb_EHOLoungers.SelectedIndex == 1 && string.IsNullOrWhiteSpace(txt_EHOLoungers.Text))
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Details about EHO'", "OK");
							}

							return false;
						}

						if (rb_NSF.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Would you like NSF to visit the house...'", "OK");
							}

							return false;
						}
						break;
					#endregion
					#region ---------- Foreign Body Complaint ----------
					// A foreign-body complaint requires the description, the body type, the
					// product details, the batch details, the quantity affected and the guest
					// answer, all reported on the Complaint Details tab apart from the guest
					// answer.
					case "Foreign Body Complaint":
						if (string.IsNullOrWhiteSpace(txt_ComplaintsDescription.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Details of Complaint'", "OK");
							}

							return false;
						}
						// Index 0 fails here. The next test reads Items at the selected index to
						// decide whether the other option also needs txt_ForeignBodyOther.
						if (cbo_ForeignBodyType.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Foreign body type'", "OK");
							}

							return false;
						}
						if (cbo_ForeignBodyType.Items[cbo_ForeignBodyType.SelectedIndex] == "Other (please specify)" && string.IsNullOrWhiteSpace(txt_ForeignBodyOther.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Foreign body type'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_FoodDrinkName.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Product name'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_FoodDrinkCode.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Product code'", "OK");
							}

							return false;
						}

						// The supplier-issue case also requires cbo_SupplierOptions, with its own
						// message, so changing its items affects both cases.
						if (cbo_SupplierOptions.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Distributor'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_BatchCodeUseBy.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Batch code'", "OK");
							}

							return false;
						}

						if (dtp_BatchCodeUseBy == null)
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Use by/best before date'", "OK");
							}

							return false;
						}

						var DeliveryDate = dtp_FoodDrinkDelivery.Date;

						if (string.IsNullOrWhiteSpace(txt_FoodDrinkQuantity.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Quantity affected'", "OK");
							}

							return false;
						}

						// rb_ReachGuest is shared with the food-poisoning case, but here no guest
						// details are required after it.
						if (rb_ReachGuest.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Guest");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Did the product reach the guest'", "OK");
							}

							return false;
						}
						break;
					#endregion
					#region ---------- Security/Violence ----------
					// A security or violence incident requires the description, the injury answer,
					// the incident type, the police answer and the CCTV answer, in that order. All
					// of these tests fail only on index 0 or on blank text.
					case "Security/Violence":
						if (string.IsNullOrWhiteSpace(txt_SecurityDescription.Text))
						{
							t_Tabs.SelectTab("Description");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Describe what happened'", "OK");
							}

							return false;
						}
						if (rb_InjurySustained.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Description");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Was an employee injured?'", "OK");
							}

							return false;
						}

						if (cbo_IncidentSecurityType.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Incident Type'", "OK");
							}

							return false;
						}
						if (rb_Police.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Did the police attend'", "OK");
							}

							return false;
						}

						// rb_IncidentCaptured is the same control the fire and food-poisoning
						// cases check, here tested with == 0.
						if (rb_IncidentCaptured.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Follow-Up");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Was the incident captured on CCTV?'", "OK");
							}

							return false;
						}
						break;
					#endregion
					#region ---------- Supplier Issue ----------
					// A supplier issue requires the supplier, the invoice number, the nature of
					// the issue, the description and the options picker, all reported on the
					// Complaint Details tab.
					case "Supplier Issue":
						if (cbo_Supplier.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please enter 'Supplier'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_InvoiceNo.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Invoice No'", "OK");
							}

							return false;
						}

						if (cbo_NatureIssues.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Nature of Issue'", "OK");
							}

							return false;
						}

						if (string.IsNullOrWhiteSpace(txt_ComplaintsDescription.Text))
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Incident Description'", "OK");
							}

							return false;
						}

						if (cbo_SupplierOptions.SelectedIndex == 0)
						{
							t_Tabs.SelectTab("Complaint Details");
							if (ShowErrorMessages)
							{
								DisplayAlert("Required Field", "Please select 'Options'", "OK");
							}

							return false;
						}
						break;
						#endregion
				}
			}

			// This is reached when every applicable check has passed, including when the
			// type-of-incident label matched no switch case.
			return true;
		}
	}
}
