/*
 * Copies the food-poisoning answers from the incident form's controls onto an incident and its
 * extra-field records, and shows or hides detail and description controls for an incident type.
 * Each extra answer is a record in l_IncidentExtraFields, keyed by the incident id and a fixed
 * reference string. An existing record is updated in place. A new record is created only when the
 * control holds an answer. New records, and stored records whose value now differs from the
 * matching entry in l_OriginalReturnedExtraFields, are placed in l_AmendedAndNewFields. Supplier,
 * batch code and use-by date are written straight onto the incident.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
  public partial class IncidentAddEdit : CorePage
  {
    #region Private Methods

    /// <summary>
    /// Handles six extra answers in turn with one pattern. The update path runs only when exactly
    /// one record matches the incident and reference. Otherwise a record is created if the control
    /// has an answer. Every record it touches gets the current multi-user id and local time as its
    /// amend stamp, even when the value is unchanged.
    /// </summary>
    private void LoungersFoodPoisoningDetailsFromForm(Incidents i)
    {
      #region Others in the Party who were not affected

      if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "OthersInPartyNotAffected") == 1)
      {
        IncidentExtras ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "OthersInPartyNotAffected");
        // Blank or whitespace text is stored as null, so clearing the box gives a null value that
        // can be compared with the stored one.
        ie.Value = string.IsNullOrWhiteSpace(txt_ComplaintOthersAffected.Text) ? null : txt_ComplaintOthersAffected.Text;
        ie.AmendId = DataManager.MultiUser.MultiUserId;
        ie.AmendDate = DateTime.Now;
        // Only records with Id above zero are compared with their originals. Single throws if the
        // originals list has no entry with that Id. Example: stored "2 adults", box still "2
        // adults", so nothing is queued; box cleared, null differs, so the record is queued.
        if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
        {
          // Drops any entry already queued for this reference, so repeated passes leave exactly
          // one entry per field.
          if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "OthersInPartyNotAffected") == 1)
            l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "OthersInPartyNotAffected"));
          l_AmendedAndNewFields.Add(ie);
        }
      }
      else if (!string.IsNullOrWhiteSpace(txt_ComplaintOthersAffected.Text))
      {
        // Reached only with non-blank text, so an empty answer never creates a record. Create and
        // amend stamps share the same user and time.
        IncidentExtras ie = new IncidentExtras
        {
          IncidentId = i.IncidentId,
          Reference = "OthersInPartyNotAffected",
          Value = txt_ComplaintOthersAffected.Text,
          CreateId = DataManager.MultiUser.MultiUserId,
          CreateDate = DateTime.Now,
          AmendId = DataManager.MultiUser.MultiUserId,
          AmendDate = DateTime.Now
        };
        // Adding to both lists means a later pass finds the record on the update path instead of
        // creating a second one. Because its Id is not above zero, that pass does not queue it
        // again.
        l_IncidentExtraFields.Add(ie);
        l_AmendedAndNewFields.Add(ie);
      }

      #endregion

      #region Anything In Common Before Eating

      if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "CommonFactorsBeforeEating") == 1)
      {
        IncidentExtras ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "CommonFactorsBeforeEating");

        // Maps the radio selection. Index 1 gives "Yes", index 2 gives "No", and any other index,
        // such as 0 or -1, clears the value to null.
        if (rb_AnythingInCommon.SelectedIndex == 1)
          ie.Value = "Yes";
        else if (rb_AnythingInCommon.SelectedIndex == 2)
          ie.Value = "No";
        else
          ie.Value = null;

        ie.AmendId = DataManager.MultiUser.MultiUserId;
        ie.AmendDate = DateTime.Now;
        if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
        {
          if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "CommonFactorsBeforeEating") == 1)
            l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "CommonFactorsBeforeEating"));
          l_AmendedAndNewFields.Add(ie);
        }
      }
      else
      {
        // An index of 0 or below counts as no answer, so no record is created. Within this branch
        // the null case below applies only to an index above 2.
        if (rb_AnythingInCommon.SelectedIndex > 0)
        {
          IncidentExtras ie = new IncidentExtras
          {
            IncidentId = i.IncidentId,
            Reference = "CommonFactorsBeforeEating",
            CreateId = DataManager.MultiUser.MultiUserId,
            CreateDate = DateTime.Now,
            AmendId = DataManager.MultiUser.MultiUserId,
            AmendDate = DateTime.Now
          };

          if (rb_AnythingInCommon.SelectedIndex == 1)
            ie.Value = "Yes";
          else if (rb_AnythingInCommon.SelectedIndex == 2)
            ie.Value = "No";
          else
            ie.Value = null;

          l_IncidentExtraFields.Add(ie);
          l_AmendedAndNewFields.Add(ie);
        }
      }

      // Free-text details for the common-factors question, handled independently of the Yes/No
      // answer above it.
      if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "CommonFactorsBeforeEatingDetails") == 1)
      {
        IncidentExtras ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "CommonFactorsBeforeEatingDetails");
        ie.Value = string.IsNullOrWhiteSpace(txt_AnythingInCommon.Text) ? null : txt_AnythingInCommon.Text;
        ie.AmendId = DataManager.MultiUser.MultiUserId;
        ie.AmendDate = DateTime.Now;
        if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
        {
          if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "CommonFactorsBeforeEatingDetails") == 1)
            l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "CommonFactorsBeforeEatingDetails"));
          l_AmendedAndNewFields.Add(ie);
        }
      }
      else if (!string.IsNullOrWhiteSpace(txt_AnythingInCommon.Text))
      {
        IncidentExtras ie = new IncidentExtras
        {
          IncidentId = i.IncidentId,
          Reference = "CommonFactorsBeforeEatingDetails",
          Value = txt_AnythingInCommon.Text,
          CreateId = DataManager.MultiUser.MultiUserId,
          CreateDate = DateTime.Now,
          AmendId = DataManager.MultiUser.MultiUserId,
          AmendDate = DateTime.Now
        };
        l_IncidentExtraFields.Add(ie);
        l_AmendedAndNewFields.Add(ie);
      }

      #endregion

      #region When was it eaten

      // Stores the "when was it eaten" text under its own reference, using the same
      // update-or-create steps.
      if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "WhenWasItEaten") == 1)
      {
        IncidentExtras ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "WhenWasItEaten");
        ie.Value = string.IsNullOrWhiteSpace(txt_EatenWhen.Text) ? null : txt_EatenWhen.Text;
        ie.AmendId = DataManager.MultiUser.MultiUserId;
        ie.AmendDate = DateTime.Now;
        if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
        {
          if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "WhenWasItEaten") == 1)
            l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "WhenWasItEaten"));
          l_AmendedAndNewFields.Add(ie);
        }
      }
      else if (!string.IsNullOrWhiteSpace(txt_EatenWhen.Text))
      {
        IncidentExtras ie = new IncidentExtras
        {
          IncidentId = i.IncidentId,
          Reference = "WhenWasItEaten",
          Value = txt_EatenWhen.Text,
          CreateId = DataManager.MultiUser.MultiUserId,
          CreateDate = DateTime.Now,
          AmendId = DataManager.MultiUser.MultiUserId,
          AmendDate = DateTime.Now
        };
        l_IncidentExtraFields.Add(ie);
        l_AmendedAndNewFields.Add(ie);
      }

      #endregion

      #region Who was supplier/distributor

      // Use text box already on form
      i.ProductDistributor = string.IsNullOrWhiteSpace(txt_SupplierDistributor.Text) ? null : txt_SupplierDistributor.Text;

      #endregion

      #region If Food made on premise, who made and when it was made

      // Stores who made in-house food and when, under its own reference, using the same
      // update-or-create steps.
      if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "WhoMadeItAndWhen") == 1)
      {
        IncidentExtras ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "WhoMadeItAndWhen");
        ie.Value = string.IsNullOrWhiteSpace(txt_FoodMadeInHouse.Text) ? null : txt_FoodMadeInHouse.Text;
        ie.AmendId = DataManager.MultiUser.MultiUserId;
        ie.AmendDate = DateTime.Now;
        if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
        {
          if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "WhoMadeItAndWhen") == 1)
            l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "WhoMadeItAndWhen"));
          l_AmendedAndNewFields.Add(ie);
        }
      }
      else if (!string.IsNullOrWhiteSpace(txt_FoodMadeInHouse.Text))
      {
        IncidentExtras ie = new IncidentExtras
        {
          IncidentId = i.IncidentId,
          Reference = "WhoMadeItAndWhen",
          Value = txt_FoodMadeInHouse.Text,
          CreateId = DataManager.MultiUser.MultiUserId,
          CreateDate = DateTime.Now,
          AmendId = DataManager.MultiUser.MultiUserId,
          AmendDate = DateTime.Now
        };
        l_IncidentExtraFields.Add(ie);
        l_AmendedAndNewFields.Add(ie);
      }

      #endregion

      #region Product Batch Code

      // Use text box already on form
      i.ProductBatchCode = string.IsNullOrWhiteSpace(txt_BatchCodeUseBy.Text) ? null : txt_BatchCodeUseBy.Text;

      #endregion

      #region Product Use By

      // Use date picker already on form
      i.ProductUseByDate = dtp_BatchCodeUseBy.Date;

      #endregion

      #region Was Food Preparation Stopped

      // Food-preparation-stopped answer, with the same index-to-"Yes"/"No" mapping as the
      // common-factors radio.
      if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "FoodPrepStopped") == 1)
      {
        IncidentExtras ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "FoodPrepStopped");

        if (rb_FoodprepCeased.SelectedIndex == 1)
          ie.Value = "Yes";
        else if (rb_FoodprepCeased.SelectedIndex == 2)
          ie.Value = "No";
        else
          ie.Value = null;

        ie.AmendId = DataManager.MultiUser.MultiUserId;
        ie.AmendDate = DateTime.Now;
        if (ie.Id > 0 && ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value)
        {
          if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "FoodPrepStopped") == 1)
            l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "FoodPrepStopped"));
          l_AmendedAndNewFields.Add(ie);
        }
      }
      else
      {
        // As with the other radio, index 0 or below leaves no record behind.
        if (rb_FoodprepCeased.SelectedIndex > 0)
        {
          IncidentExtras ie  =new IncidentExtras
          {
            IncidentId = i.IncidentId,
            Reference = "FoodPrepStopped",
            CreateId = DataManager.MultiUser.MultiUserId,
            CreateDate = DateTime.Now,
            AmendId = DataManager.MultiUser.MultiUserId,
            AmendDate = DateTime.Now
          };

          if (rb_FoodprepCeased.SelectedIndex == 1)
            ie.Value = "Yes";
          else if (rb_FoodprepCeased.SelectedIndex == 2)
            ie.Value = "No";
          else
            ie.Value = null;

          l_IncidentExtraFields.Add(ie);
          l_AmendedAndNewFields.Add(ie);
        }
      }

      #endregion
    }

    /// <summary>
    /// Shows one of the crime, closure or fire panels for "Closure", "Fire" or "Security", compared
    /// exactly and case-sensitively. Any other type leaves panel visibility as it was, but the
    /// three "other" text boxes are still hidden.
    /// </summary>
    private void TurnOnDetailsFields(string s_IncidentType)
    {
      #region Hide/show the correct panel

      if (s_IncidentType == "Closure")
      {
        if (sl_Crime != null) sl_Crime.IsVisible = false;
        if (sl_Closure != null) sl_Closure.IsVisible = true;
        if (sl_Fire != null) sl_Fire.IsVisible = false;
        // The premises picker is toggled only inside the label's null check, and the picker itself
        // is not checked for null.
        if (lbl_WherePremises != null)
        {
          lbl_WherePremises.IsVisible = true;
          // Closure uses shorter wording for the location question than fire does.
          lbl_WherePremises.Text = "Where in the premises?";
          cbo_ClosurePremises.IsVisible = true;
        }
      }
      else if (s_IncidentType == "Fire")
      {
        if (sl_Crime != null) sl_Crime.IsVisible = false;
        if (sl_Closure != null) sl_Closure.IsVisible = false;
        if (sl_Fire != null) sl_Fire.IsVisible = true;
        if (lbl_WherePremises != null)
        {
          lbl_WherePremises.IsVisible = true;
          lbl_WherePremises.Text = "Where in the premises did the incident occur?";
          cbo_ClosurePremises.IsVisible = true;
        }
      }
      else if (s_IncidentType == "Security")
      {
        if (sl_Crime != null) sl_Crime.IsVisible = true;
        if (sl_Closure != null) sl_Closure.IsVisible = false;
        if (sl_Fire != null) sl_Fire.IsVisible = false;
        if (lbl_WherePremises != null)
        {
          // Security hides both the location label and the picker. The text is reset so the label
          // holds the fire wording while hidden.
          lbl_WherePremises.IsVisible = false;
          lbl_WherePremises.Text = "Where in the premises did the incident occur?";
          cbo_ClosurePremises.IsVisible = false;
        }
      }

      // These run for every type and are not null-checked. A type change therefore always starts
      // with the "other" boxes hidden until a later selection shows them.
      txt_ClosurePremisesOther.IsVisible = false;
      txt_IncidentFireCauseOther.IsVisible = false;
      txt_IncidentTypeOther.IsVisible = false;

      #endregion
    }

    /// <summary>
    /// Shows or hides the description-type panel and the injury question for "Accident", "Fire" or
    /// "Security", and sets the description prompt. Any other type leaves the controls untouched.
    /// </summary>
    private void TurnOnDescriptionFields(string s_IncidentType)
    {
      #region Hide/show the correct panel

      if (s_IncidentType == "Accident")
      {
        if (sl_DescType != null) sl_DescType.IsVisible = true;
        if (lbl_InjurySustained != null) lbl_InjurySustained.IsVisible = true;
        if (rb_InjurySustained != null) rb_InjurySustained.IsVisible = true;

        // The description label is set without a null check, unlike the visibility toggles above
        // it.
        lbl_IncidentDescription.Text = "Incident Description:";
        // Accident and Security share the injury control but ask different questions, so its label
        // text is set for each.
        lbl_InjurySustained.Text = "Was an injury sustained?";
      }
      else if (s_IncidentType == "Fire")
      {
        if (sl_DescType != null) sl_DescType.IsVisible = false;
        if (lbl_InjurySustained != null) lbl_InjurySustained.IsVisible = false;
        if (rb_InjurySustained != null) rb_InjurySustained.IsVisible = false;

        // Fire hides the injury question, so its label text is left as the previous type set it.
        lbl_IncidentDescription.Text = "Describe what happened:";
      }
      else if (s_IncidentType == "Security")
      {
        if (sl_DescType != null) sl_DescType.IsVisible = false;
        if (lbl_InjurySustained != null) lbl_InjurySustained.IsVisible = true;
        if (rb_InjurySustained != null) rb_InjurySustained.IsVisible = true;

        lbl_IncidentDescription.Text = "Describe what happened:";
        // Security shows the injury question reworded to ask about an employee.
        lbl_InjurySustained.Text = "Was an employee injured?";
      }

      #endregion
    }

    #endregion
  }
}
