/*
 * Keeps the incident add/edit form's fields in step with the user's picker choices, and copies the
 * follow-up and food-product inputs onto an Incidents record. The selection handlers and
 * TurnOnComplaintDetails match on the exact display text of a picker item or incident type, then
 * show, hide, enable or refill the dependent controls. The page's own controls are the only shared
 * state: cbo_SupplierOptions is filled by TurnOnComplaintDetails and by
 * cbo_Supplier_SelectionChanged, and later read by FoodProductTabFromForm. Because the matching is
 * on item text, renaming a picker entry silently changes which branch runs.
 */
using System;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms;


namespace Bravatec.Xamarin.Shell
{
	public partial class IncidentAddEdit : CorePage
	{
		/// <summary>
		/// Toggles the supplier, foreign-body and food-complaint sections for one of three incident
		/// type strings; any other string changes nothing. Every control is null-checked first, so
		/// a control that is not yet set is skipped rather than throwing.
		/// </summary>
		void TurnOnComplaintDetails(String s_IncidentType)
		{
			if (s_IncidentType == "Supplier")
			{
				if (sl_SupplierIssue != null)
					sl_SupplierIssue.IsVisible = true;

				if(lbl_SupplierOptions != null)
				{
					lbl_SupplierOptions.IsVisible = true;
					// The supplier branch only relabels and shows the options picker; its items
					// are left as they are and are refilled by cbo_Supplier_SelectionChanged when
					// a supplier category is chosen.
					lbl_SupplierOptions.Text = "Options";
				}

				if (cbo_SupplierOptions != null)
					cbo_SupplierOptions.IsVisible = true;

				if (sl_FoodComplaint != null)
					sl_FoodComplaint.IsVisible = false;

				// The description label is reworded per branch, so the same text box serves all
				// three incident types.
				if (lbl_ComplaintDesc != null)
					lbl_ComplaintDesc.Text = "Incident Description:";
				if (lbl_TypeOfComplaint != null)
					lbl_TypeOfComplaint.IsVisible = false;
				if (cbo_ComplaintType != null)
					cbo_ComplaintType.IsVisible = false;

				if (sl_ForeignBody != null)
					sl_ForeignBody.IsVisible = false;

				if (lbl_DeliveryDate != null)
					lbl_DeliveryDate.IsVisible = false;
				if (dtp_FoodDrinkDelivery != null)
					dtp_FoodDrinkDelivery.IsVisible = false;
				if (lbl_Quantity != null)
					lbl_Quantity.IsVisible = false;
				if (txt_FoodDrinkQuantity != null)
					txt_FoodDrinkQuantity.IsVisible = false;
				if (lbl_FoodPrepCeased != null)
					lbl_FoodPrepCeased.IsVisible = false;
				if (rb_FoodprepCeased != null)
					rb_FoodprepCeased.IsVisible = false;
				// Batch code fields are hidden only for Supplier; the Foreign Body and Food
				// Poisoning branches both show them.
				if (lbl_BatchCode != null)
					lbl_BatchCode.IsVisible = false;
				if (dtp_BatchCodeUseBy != null)
					dtp_BatchCodeUseBy.IsVisible = false;
				if (txt_BatchCodeUseBy != null)
					txt_BatchCodeUseBy.IsVisible = false;

			}
			else if (s_IncidentType == "Foreign Body")
			{
				if (sl_SupplierIssue != null)
					sl_SupplierIssue.IsVisible = false;

				if(lbl_SupplierOptions != null)
				{
					lbl_SupplierOptions.IsVisible = true;
					lbl_SupplierOptions.Text = "Distributor:";
				}
				
				if (cbo_SupplierOptions != null)
				{
					cbo_SupplierOptions.IsVisible = true;

					cbo_SupplierOptions.IsEnabled = true;
					// Clearing first keeps repeated switches to Foreign Body from stacking
					// duplicate entries.
					cbo_SupplierOptions.Items.Clear();
					cbo_SupplierOptions.Items.Add("-- Please Select --");

					// The distributor list joins the Food, Drink and fallback lists from
					// cbo_Supplier_SelectionChanged in the same order, giving 15 items with the
					// placeholder at index 0.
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

					// Index 0 is the placeholder, which FoodProductTabFromForm treats as no
					// distributor chosen.
					cbo_SupplierOptions.SelectedIndex = 0;
				}

				if (sl_FoodComplaint != null)
					sl_FoodComplaint.IsVisible = false;
				if (lbl_TypeOfComplaint != null)
					lbl_TypeOfComplaint.IsVisible = false;
				if (cbo_ComplaintType != null)
					cbo_ComplaintType.IsVisible = false;

				if(sl_ForeignBody != null)
					sl_ForeignBody.IsVisible = true;

				
				if (lbl_ComplaintDesc != null)
					lbl_ComplaintDesc.Text = "Details of Complaint:";

				if (lbl_DeliveryDate != null)
					lbl_DeliveryDate.IsVisible = true;
				if (dtp_FoodDrinkDelivery != null)
					dtp_FoodDrinkDelivery.IsVisible = true;
				if (lbl_Quantity != null)
					lbl_Quantity.IsVisible = true;
				if (txt_FoodDrinkQuantity != null)
					txt_FoodDrinkQuantity.IsVisible = true;
				if (lbl_FoodPrepCeased != null)
					lbl_FoodPrepCeased.IsVisible = false;
				if (rb_FoodprepCeased != null)
					rb_FoodprepCeased.IsVisible = false;
				if (lbl_BatchCode != null)
					lbl_BatchCode.IsVisible = true;
				if (dtp_BatchCodeUseBy != null)
					dtp_BatchCodeUseBy.IsVisible = true;
				if (txt_BatchCodeUseBy != null)
					txt_BatchCodeUseBy.IsVisible = true;

			}
			else if (s_IncidentType == "Food Poisoning")
			{
				if (sl_SupplierIssue != null)
					sl_SupplierIssue.IsVisible = false;

				if(lbl_SupplierOptions != null)
					lbl_SupplierOptions.IsVisible = false;

				if (cbo_SupplierOptions != null)
					cbo_SupplierOptions.IsVisible = false;

				// Food Poisoning shows the complaint section and the food-prep-ceased question,
				// but hides the delivery date and quantity fields that Foreign Body shows.
				if (sl_FoodComplaint != null)
					sl_FoodComplaint.IsVisible = true;
				
				if (lbl_ComplaintDesc != null)
					lbl_ComplaintDesc.Text = "Description of what happened:";

				if (lbl_TypeOfComplaint != null)
					lbl_TypeOfComplaint.IsVisible = true;
				if (cbo_ComplaintType != null)
					cbo_ComplaintType.IsVisible = true;
				
				if (sl_ForeignBody != null)
					sl_ForeignBody.IsVisible = false;


				if (lbl_DeliveryDate != null)
					lbl_DeliveryDate.IsVisible = false;
				if (dtp_FoodDrinkDelivery != null)
					dtp_FoodDrinkDelivery.IsVisible = false;
				if (lbl_Quantity != null)
					lbl_Quantity.IsVisible = false;
				if (txt_FoodDrinkQuantity != null)
					txt_FoodDrinkQuantity.IsVisible = false;
				if (lbl_FoodPrepCeased != null)
					lbl_FoodPrepCeased.IsVisible = true;
				if (rb_FoodprepCeased != null)
					rb_FoodprepCeased.IsVisible = true;
				if (lbl_BatchCode != null)
					lbl_BatchCode.IsVisible = true;
				if (dtp_BatchCodeUseBy != null)
					dtp_BatchCodeUseBy.IsVisible = true;
				if (txt_BatchCodeUseBy != null)
					txt_BatchCodeUseBy.IsVisible = true;
			}
		}

		/// <summary>
		/// Each yes/no radio maps the same way: index 1 stores 1, index 2 stores 0, and any other
		/// index (0 or -1) stores null. For example, rb_SkyGuard at index 2 gives AlarmActivated =
		/// 0, while an unanswered rb_Photographs leaves PhotoProof null.
		/// </summary>
		private void FollowUpTabFromForm(Incidents i)
		{
			if (this.rb_IncidentCaptured.SelectedIndex == 1)
				i.CCTVRetained = 1;
			else if (this.rb_IncidentCaptured.SelectedIndex == 2)
				i.CCTVRetained = 0;
			else
				i.CCTVRetained = null;

			if (this.rb_SkyGuard.SelectedIndex == 1)
				i.AlarmActivated = 1;
			else if (this.rb_SkyGuard.SelectedIndex == 2)
				i.AlarmActivated = 0;
			else
				i.AlarmActivated = null;

			if (this.rb_Photographs.SelectedIndex == 1)
				i.PhotoProof = 1;
			else if (this.rb_Photographs.SelectedIndex == 2)
				i.PhotoProof = 0;
			else
				i.PhotoProof = null;

			if (this.rb_WitnessStatement.SelectedIndex == 1)
				i.Witnesses = 1;
			else if (this.rb_WitnessStatement.SelectedIndex == 2)
				i.Witnesses = 0;
			else
				i.Witnesses = null;

			if (this.rb_RiskAssessment.SelectedIndex == 1)
				i.RiskAssessment = 1;
			else if (this.rb_RiskAssessment.SelectedIndex == 2)
				i.RiskAssessment = 0;
			else
				i.RiskAssessment = null;

			// The free text is copied unchanged, so an empty box stores whatever Text holds,
			// including null.
			i.FuturePrevention = this.txt_FollowUpDescription.Text;
		}

		/// <summary>
		/// Copies the food-product inputs onto the record whether or not their controls are
		/// currently visible.
		/// </summary>
		private void FoodProductTabFromForm(Incidents i)
		{
			i.ProductName = this.txt_FoodDrinkName.Text;
			i.ProductCode = this.txt_FoodDrinkCode.Text;
			i.ProductBatchCode = this.txt_BatchCodeUseBy.Text;
			i.ProductQuantityAffected = this.txt_FoodDrinkQuantity.Text;

			// The distributor is written only when an item past the placeholder is selected. At
			// index 0 or -1, ProductDistributor keeps whatever value the record already had.
			if (this.cbo_SupplierOptions.SelectedIndex > 0)
            {
				var itemName = cbo_SupplierOptions.Items[cbo_SupplierOptions.SelectedIndex];
				// Items holds strings, so this is a text comparison; the empty string is stored
				// only if the placeholder text sits at a later index.
				if (itemName != "-- Please Select --")
					i.ProductDistributor = itemName;
				else
					i.ProductDistributor = "";
            }

			// DatePicker.Date always has a value, so both dates are stored even when their pickers
			// are hidden.
			i.ProductUseByDate = this.dtp_BatchCodeUseBy.Date;

			i.ProductDeliveryDate = this.dtp_FoodDrinkDelivery.Date;
		}

		/// <summary>
		/// Reacts to the incident type by item text. The two specify-style options reveal a
		/// free-text box. Accident/Incident restores the injury tabs and sets the injury radio to
		/// index 1, Near Miss removes those tabs and sets it to index 2, and every other choice
		/// hides the free-text box. A cleared selection (-1) is ignored.
		/// </summary>
		void cbo_IncidentType_SelectionChanged(object sender, EventArgs e)
		{
			if (this.cbo_IncidentType.SelectedIndex != -1)
			{
				var itemName = this.cbo_IncidentType.Items[this.cbo_IncidentType.SelectedIndex];

				if (itemName == "Other (please specify)" || itemName == "Fell from height (specify height)")
				{
					if (this.txt_IncidentTypeOther != null)
						this.txt_IncidentTypeOther.IsVisible = true;
				}
				else if (itemName == "Accident/Incident")
				{
					// The tabs are addressed by their header text, so these names must match the
					// tab titles exactly.
					this.t_Tabs.ReAddTab("Injured Party");
					this.t_Tabs.ReAddTab("Injuries");
					this.lbl_InjurySustained.IsVisible = true;
					this.rb_InjurySustained.IsVisible = true;
					this.rb_InjurySustained.SelectedIndex = 1;
					// Returns the user to the Description tab after the tab set changes.
					this.t_Tabs.SelectTab("Description");
				}
				else if (itemName == "Near Miss")
				{
					this.t_Tabs.RemoveTab("Injured Party");
					this.t_Tabs.RemoveTab("Injuries");
					this.lbl_InjurySustained.IsVisible = true;
					this.rb_InjurySustained.IsVisible = true;
					this.rb_InjurySustained.SelectedIndex = 2;
					this.t_Tabs.SelectTab("Description");
				}
				else
				{
					if (this.txt_IncidentTypeOther != null)
						this.txt_IncidentTypeOther.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// For the injured party, "Employee" reveals the job title and off-work fields. Any other
		/// relationship hides them and resets rb_IPOffWork to index 0, so an earlier answer is not
		/// carried over. "Other (please specify)" also shows the free-text box, which every other
		/// choice hides.
		/// </summary>
		void cbo_IPRelationship_SelectionChanged(object sender, EventArgs e)
		{
			if (this.cbo_IPRelationship != null && this.cbo_IPRelationship.SelectedIndex != -1)
			{
				var itemName = this.cbo_IPRelationship.Items[this.cbo_IPRelationship.SelectedIndex];

				if (itemName == "Employee")
				{
					if (this.tb_IPJobTitleLabel != null)
						this.tb_IPJobTitleLabel.IsVisible = true;
					if (this.tb_IPOffWorkLabel != null)
						this.tb_IPOffWorkLabel.IsVisible = true;

					if (this.txt_IPJobTitle != null)
						this.txt_IPJobTitle.IsVisible = true;
					if (this.rb_IPOffWork != null)
						this.rb_IPOffWork.IsVisible = true;
				}
				else
				{
					if (this.tb_IPJobTitleLabel != null)
						this.tb_IPJobTitleLabel.IsVisible = false;
					if (this.tb_IPOffWorkLabel != null)
						this.tb_IPOffWorkLabel.IsVisible = false;

					if (this.txt_IPJobTitle != null)
						this.txt_IPJobTitle.IsVisible = false;
					if (this.rb_IPOffWork != null)
						this.rb_IPOffWork.IsVisible = false;

					if (this.rb_IPOffWork != null)
						this.rb_IPOffWork.SelectedIndex = 0;
				}

				// This check runs after either branch, so the free-text box follows the choice
				// independently of the employee fields.
				if (this.txt_IPRelationshipOther != null)
				{
					if (itemName == "Other (please specify)")
						this.txt_IPRelationshipOther.IsVisible = true;
					else
						this.txt_IPRelationshipOther.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Applies the same rules as the injured-party handler to the OP controls: the job fields
		/// show only for "Employee", rb_OPOffWork resets to 0 otherwise, and the free-text box
		/// shows only for "Other (please specify)".
		/// </summary>
		void cbo_OPRelationship_SelectionChanged(object sender, EventArgs e)
		{
			if (this.cbo_OPRelationship != null && this.cbo_OPRelationship.SelectedIndex != -1)
			{
				var itemName = this.cbo_OPRelationship.Items[this.cbo_OPRelationship.SelectedIndex];

				if (itemName == "Employee")
				{
					if (this.tb_OPJobTitleLabel != null)
						this.tb_OPJobTitleLabel.IsVisible = true;
					if (this.tb_OPOffWorkLabel != null)
						this.tb_OPOffWorkLabel.IsVisible = true;

					if (this.txt_OPJobTitle != null)
						this.txt_OPJobTitle.IsVisible = true;
					if (this.rb_OPOffWork != null)
						this.rb_OPOffWork.IsVisible = true;
				}
				else
				{
					if (this.tb_OPJobTitleLabel != null)
						this.tb_OPJobTitleLabel.IsVisible = false;
					if (this.tb_OPOffWorkLabel != null)
						this.tb_OPOffWorkLabel.IsVisible = false;

					if (this.txt_OPJobTitle != null)
						this.txt_OPJobTitle.IsVisible = false;
					if (this.rb_OPOffWork != null)
						this.rb_OPOffWork.IsVisible = false;

					if (this.rb_OPOffWork != null)
						this.rb_OPOffWork.SelectedIndex = 0;
				}

				if (this.txt_OPRelationshipOther != null)
				{
					if (itemName == "Other (please specify)")
						this.txt_OPRelationshipOther.IsVisible = true;
					else
						this.txt_OPRelationshipOther.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Shows the free-text box only for "Other (please specify)". Both branches enable the
		/// body-part and treatment-detail inputs, but only the non-Other branch also enables
		/// cbo_TreatmentGiven.
		/// </summary>
		void cbo_InjuryOccurred_SelectionChanged(object sender, EventArgs e)
		{
			if (this.cbo_InjuryOccurred.SelectedIndex != -1)
			{
				var itemName = this.cbo_InjuryOccurred.Items[this.cbo_InjuryOccurred.SelectedIndex];

				if (itemName == "Other (please specify)")
				{
					if (this.txt_InjuryOccurredOther != null)
						this.txt_InjuryOccurredOther.IsVisible = true;

					this.acb_BodyPartInjured.IsEnabled = true;
					this.txt_TreatmentDetails.IsEnabled = true;
				}
				else
				{
					if (this.txt_InjuryOccurredOther != null)
						this.txt_InjuryOccurredOther.IsVisible = false;

					this.acb_BodyPartInjured.IsEnabled = true;
					this.cbo_TreatmentGiven.IsEnabled = true;
					this.txt_TreatmentDetails.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Rebuilds the supplier options for the chosen category. "Food" gives six names, "Drink"
		/// five, and any other category three, each list headed by the placeholder.
		/// </summary>
		void cbo_Supplier_SelectionChanged(object sender, EventArgs e)
		{
			if (this.cbo_Supplier != null && this.cbo_Supplier.SelectedIndex != -1)
			{
				// Clearing before the branch keeps each refill from adding to the previous
				// category's names.
				cbo_SupplierOptions.Items.Clear();
				var itemName = this.cbo_Supplier.Items[this.cbo_Supplier.SelectedIndex];
				if(itemName == "Food")
				{
					cbo_SupplierOptions.Items.Add("-- Please Select --");
					cbo_SupplierOptions.Items.Add("Reynolds");
					cbo_SupplierOptions.Items.Add("Elite");
					cbo_SupplierOptions.Items.Add("Russell Hume");
					cbo_SupplierOptions.Items.Add("Olleco");
					cbo_SupplierOptions.Items.Add("Direct Seafoods");
					cbo_SupplierOptions.Items.Add("H&B");
				}
				else if(itemName == "Drink")
				{
					cbo_SupplierOptions.Items.Add("-- Please Select --");
					cbo_SupplierOptions.Items.Add("Bablakes");
					cbo_SupplierOptions.Items.Add("Boutinot");
					cbo_SupplierOptions.Items.Add("Clifton Coffee");
					cbo_SupplierOptions.Items.Add("OJ Fresh");
					cbo_SupplierOptions.Items.Add("Think Drinks");
				}
				else
                {
					cbo_SupplierOptions.Items.Add("-- Please Select --");
					cbo_SupplierOptions.Items.Add("Yates");
					cbo_SupplierOptions.Items.Add("Nisbets");
					cbo_SupplierOptions.Items.Add("United");
                }

				// Selecting the placeholder resets any earlier distributor choice, so the user
				// must pick again from the new list.
				cbo_SupplierOptions.SelectedIndex = 0;
				this.cbo_SupplierOptions.IsEnabled = true;
			}
		}
	}
}
