/*
 * Copies the follow-up answers from the incident editing page's controls into an incident and its
 * extra-field records. Columns on the Incidents object get 1, 0 or null from three-way radio
 * selections, plus one free-text value. Each extra answer is an IncidentExtras record keyed by
 * incident id and a reference string. The method either updates the single matching record in
 * l_IncidentExtraFields or creates one when the user gave an answer, and collects changed saved
 * records and new records in l_AmendedAndNewFields. Saved values are compared against
 * l_OriginalReturnedExtraFields, so the three lists must already be loaded, and each touched
 * record is stamped with the current multi-user id and local time.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Bravatec.Xamarin.Forms;
    using global::Xamarin.Essentials;
    using global::Xamarin.Forms;

    public partial class IncidentAddEdit : CorePage
    {
        /// <summary>
        /// Changes the passed incident and the page's extra-field lists in place and returns
        /// nothing. It reads only the current control state, so calling it again overwrites earlier
        /// values instead of adding to them.
        /// </summary>
        private void LoungersFoodPoisoningFollowUpFromForm(Incidents i)
        {
            #region Tab Follow Up

            // Radio index 1 is stored as 1 (yes) and index 2 as 0 (no). Any other index, such as 0
            // or -1 for no selection, clears the column to null. The same mapping is used for the
            // next three columns.
            if (rb_IncidentCaptured.SelectedIndex == 1) { i.CCTVRetained = 1; }
            else if (rb_IncidentCaptured.SelectedIndex == 2) { i.CCTVRetained = 0; }
            else { i.CCTVRetained = null; }

            if (rb_Photographs.SelectedIndex == 1) { i.PhotoProof = 1; }
            else if (rb_Photographs.SelectedIndex == 2) { i.PhotoProof = 0; }
            else { i.PhotoProof = null; }

            if (rb_WitnessStatement.SelectedIndex == 1) { i.Witnesses = 1; }
            else if (rb_WitnessStatement.SelectedIndex == 2) { i.Witnesses = 0; }
            else { i.Witnesses = null; }

            // The text is copied as it is, so an empty or whitespace-only box is kept. The
            // extra-field text boxes below turn blank input into null instead.
            i.FuturePrevention = txt_FollowUpDescription.Text;

            if (rb_RiskAssessment.SelectedIndex == 1) { i.RiskAssessment = 1; }
            else if (rb_RiskAssessment.SelectedIndex == 2) { i.RiskAssessment = 0; }
            else { i.RiskAssessment = null; }

            // Extra Fields
            if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "AreSamplesAvailableForExamination") == 1)
            {
                // Single is safe here only because the Count check just above found exactly one
                // match. With zero or several matches the code falls to the else branch.
                var ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "AreSamplesAvailableForExamination");
                // Extra fields hold strings, so the radio mapping here is index 1 to "Yes", index
                // 2 to "No" and anything else to null. For example, index 2 stores "No" and index
                // 0 stores null.
                if (rb_SampleAnalysis.SelectedIndex == 1) { ie.Value = "Yes"; }
                else if (rb_SampleAnalysis.SelectedIndex == 2) { ie.Value = "No"; }
                else { ie.Value = null; }
                // The amend id and time are stamped on every pass, even when the value did not
                // change.
                ie.AmendId = DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                // Only records that already have a database id (Id above zero) are checked against
                // the values first loaded. Single throws if that id is missing from
                // l_OriginalReturnedExtraFields or appears more than once, so each saved extra
                // must appear there exactly once.
                if ((ie.Id > 0) && (ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value))
                {
                    // Any earlier entry for this incident and reference is removed before the
                    // current record is added. This keeps at most one pending change per reference
                    // when the form is saved more than once.
                    if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "AreSamplesAvailableForExamination") == 1)
                    {
                        l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "AreSamplesAvailableForExamination"));
                    }
                    l_AmendedAndNewFields.Add(ie);
                }
            }
            else
            {
                // A new record is created only for a real answer. Because index 0 means no answer,
                // picking nothing leaves no empty row behind, and the null branch below is reached
                // only for indexes above 2.
                if (rb_SampleAnalysis.SelectedIndex > 0)
                {
                    // Create and amend fields get the same user and nearly the same time, since
                    // the record is new. Id is not set here.
                    var e = new IncidentExtras
                    {
                        IncidentId = i.IncidentId,
                        Reference = "AreSamplesAvailableForExamination",
                        CreateId = DataManager.MultiUser.MultiUserId,
                        CreateDate = DateTime.Now,
                        AmendId = DataManager.MultiUser.MultiUserId,
                        AmendDate = DateTime.Now
                    };
                    if (rb_SampleAnalysis.SelectedIndex == 1) { e.Value = "Yes"; }
                    else if (rb_SampleAnalysis.SelectedIndex == 2) { e.Value = "No"; }
                    else { e.Value = null; }
                    // The new record goes into both lists. The next pass then finds it by
                    // reference and takes the update path, and since its Id is not above zero it
                    // is not compared or added to the change list again.
                    l_IncidentExtraFields.Add(e);
                    l_AmendedAndNewFields.Add(e);
                }
            }

            if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "SamplesForExaminationDetails") == 1)
            {
                var ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "SamplesForExaminationDetails");
                // Whitespace-only input becomes null. For example, "   " clears the value while "
                // 2 plates " is stored as typed, with its spaces.
                ie.Value = !string.IsNullOrWhiteSpace(txt_Samples.Text) ? txt_Samples.Text : null;
                ie.AmendId = DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                // Follows the same saved-record check as the first extra field: an update is
                // queued only when the value differs from what was loaded.
                if ((ie.Id > 0) && (ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value))
                {
                    if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "SamplesForExaminationDetails") == 1)
                    {
                        l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "SamplesForExaminationDetails"));
                    }
                    l_AmendedAndNewFields.Add(ie);
                }
            }
            else
            {
                // A details record is created only for non-blank text. Clearing the box therefore
                // never creates a record holding null.
                if (!string.IsNullOrWhiteSpace(txt_Samples.Text))
                {
                    var e = new IncidentExtras
                    {
                        IncidentId = i.IncidentId,
                        Reference = "SamplesForExaminationDetails",
                        Value = txt_Samples.Text,
                        CreateId = DataManager.MultiUser.MultiUserId,
                        CreateDate = DateTime.Now,
                        AmendId = DataManager.MultiUser.MultiUserId,
                        AmendDate = DateTime.Now
                    };
                    // Like every new record here, it is registered in the page list for later
                    // lookups and in the change list to be saved.
                    l_IncidentExtraFields.Add(e);
                    l_AmendedAndNewFields.Add(e);
                }
            }

            // Uses the same find-or-create pattern, reading its answer from rb_SampleAnalysis.
            if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "HaveSamplesBeenTakenAwayForAnalysis") == 1)
            {
                var ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "HaveSamplesBeenTakenAwayForAnalysis");
                if (rb_SampleAnalysis.SelectedIndex == 1) { ie.Value = "Yes"; }
                else if (rb_SampleAnalysis.SelectedIndex == 2) { ie.Value = "No"; }
                else { ie.Value = null; }
                ie.AmendId = DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                // A saved record whose value matches what was loaded is left out of the change
                // list, even though its amend fields were restamped above.
                if ((ie.Id > 0) && (ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value))
                {
                    if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "HaveSamplesBeenTakenAwayForAnalysis") == 1)
                    {
                        l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "HaveSamplesBeenTakenAwayForAnalysis"));
                    }
                    l_AmendedAndNewFields.Add(ie);
                }
            }
            else
            {
                // With no selection (index 0), no record is created for this reference.
                if (rb_SampleAnalysis.SelectedIndex > 0)
                {
                    var e = new IncidentExtras
                    {
                        IncidentId = i.IncidentId,
                        Reference = "HaveSamplesBeenTakenAwayForAnalysis",
                        CreateId = DataManager.MultiUser.MultiUserId,
                        CreateDate = DateTime.Now,
                        AmendId = DataManager.MultiUser.MultiUserId,
                        AmendDate = DateTime.Now
                    };
                    if (rb_SampleAnalysis.SelectedIndex == 1) { e.Value = "Yes"; }
                    else if (rb_SampleAnalysis.SelectedIndex == 2) { e.Value = "No"; }
                    else { e.Value = null; }
                    l_IncidentExtraFields.Add(e);
                    l_AmendedAndNewFields.Add(e);
                }
            }

            // Stores whether results have been issued, from rb_Results, using the same Yes/No/null
            // strings.
            if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "HaveResultsBeenIssued") == 1)
            {
                var ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "HaveResultsBeenIssued");
                if (rb_Results.SelectedIndex == 1) { ie.Value = "Yes"; }
                else if (rb_Results.SelectedIndex == 2) { ie.Value = "No"; }
                else { ie.Value = null; }
                ie.AmendId = DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                // Queues the results answer for saving only when its saved value differs from the
                // loaded one.
                if ((ie.Id > 0) && (ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value))
                {
                    if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "HaveResultsBeenIssued") == 1)
                    {
                        l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "HaveResultsBeenIssued"));
                    }
                    l_AmendedAndNewFields.Add(ie);
                }
            }
            else
            {
                // A missing results answer creates no record.
                if (rb_Results.SelectedIndex > 0)
                {
                    var e = new IncidentExtras
                    {
                        IncidentId = i.IncidentId,
                        Reference = "HaveResultsBeenIssued",
                        CreateId = DataManager.MultiUser.MultiUserId,
                        CreateDate = DateTime.Now,
                        AmendId = DataManager.MultiUser.MultiUserId,
                        AmendDate = DateTime.Now
                    };
                    if (rb_Results.SelectedIndex == 1) { e.Value = "Yes"; }
                    else if (rb_Results.SelectedIndex == 2) { e.Value = "No"; }
                    else { e.Value = null; }
                    l_IncidentExtraFields.Add(e);
                    l_AmendedAndNewFields.Add(e);
                }
            }
            // Holds the free-text details of the results, using the same blank-to-null handling as
            // the sample details.
            if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "ResultsIssuedDetails") == 1)
            {
                var ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "ResultsIssuedDetails");
                // As with the other text extras, blank input becomes null so that an emptied box
                // can clear a saved value.
                ie.Value = !string.IsNullOrWhiteSpace(txt_Results.Text) ? txt_Results.Text : null;
                ie.AmendId = DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                // Clearing text that was saved turns the value into null, which differs from the
                // loaded text and so queues the record for update.
                if ((ie.Id > 0) && (ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value))
                {
                    if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "ResultsIssuedDetails") == 1)
                    {
                        l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "ResultsIssuedDetails"));
                    }
                    l_AmendedAndNewFields.Add(ie);
                }
            }
            else
            {
                // Blank results text creates nothing.
                if (!string.IsNullOrWhiteSpace(txt_Results.Text))
                {
                    var e = new IncidentExtras
                    {
                        IncidentId = i.IncidentId,
                        Reference = "ResultsIssuedDetails",
                        Value = txt_Results.Text,
                        CreateId = DataManager.MultiUser.MultiUserId,
                        CreateDate = DateTime.Now,
                        AmendId = DataManager.MultiUser.MultiUserId,
                        AmendDate = DateTime.Now
                    };
                    l_IncidentExtraFields.Add(e);
                    l_AmendedAndNewFields.Add(e);
                }
            }

            // Reads the EHO answer from rb_EHOLoungers and applies the same index-to-string
            // mapping.
            if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "IsEHOInvolved") == 1)
            {
                var ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "IsEHOInvolved");
                if (rb_EHOLoungers.SelectedIndex == 1) { ie.Value = "Yes"; }
                else if (rb_EHOLoungers.SelectedIndex == 2) { ie.Value = "No"; }
                else { ie.Value = null; }
                ie.AmendId = DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                // Uses the same remove-then-add step, keeping a single pending entry for this
                // reference.
                if ((ie.Id > 0) && (ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value))
                {
                    if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "IsEHOInvolved") == 1)
                    {
                        l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "IsEHOInvolved"));
                    }
                    l_AmendedAndNewFields.Add(ie);
                }
            }
            else
            {
                // Index 0 means no answer and creates no record.
                if (rb_EHOLoungers.SelectedIndex > 0)
                {
                    var e = new IncidentExtras
                    {
                        IncidentId = i.IncidentId,
                        Reference = "IsEHOInvolved",
                        CreateId = DataManager.MultiUser.MultiUserId,
                        CreateDate = DateTime.Now,
                        AmendId = DataManager.MultiUser.MultiUserId,
                        AmendDate = DateTime.Now
                    };
                    if (rb_EHOLoungers.SelectedIndex == 1) { e.Value = "Yes"; }
                    else if (rb_EHOLoungers.SelectedIndex == 2) { e.Value = "No"; }
                    else { e.Value = null; }
                    l_IncidentExtraFields.Add(e);
                    l_AmendedAndNewFields.Add(e);
                }
            }
            // The EHO details text follows the same blank-to-null handling as the other text
            // extras.
            if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "EHOInvolvementDetails") == 1)
            {
                var ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "EHOInvolvementDetails");
                // Whitespace-only text is stored as null.
                ie.Value = !string.IsNullOrWhiteSpace(txt_EHOLoungers.Text) ? txt_EHOLoungers.Text : null;
                ie.AmendId = DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                if ((ie.Id > 0) && (ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value))
                {
                    if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "EHOInvolvementDetails") == 1)
                    {
                        l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "EHOInvolvementDetails"));
                    }
                    l_AmendedAndNewFields.Add(ie);
                }
            }
            else
            {
                // A record is created only for non-blank details.
                if (!string.IsNullOrWhiteSpace(txt_EHOLoungers.Text))
                {
                    var e = new IncidentExtras
                    {
                        IncidentId = i.IncidentId,
                        Reference = "EHOInvolvementDetails",
                        Value = txt_EHOLoungers.Text,
                        CreateId = DataManager.MultiUser.MultiUserId,
                        CreateDate = DateTime.Now,
                        AmendId = DataManager.MultiUser.MultiUserId,
                        AmendDate = DateTime.Now
                    };
                    l_IncidentExtraFields.Add(e);
                    l_AmendedAndNewFields.Add(e);
                }
            }

            // The last extra field, the NSF visit answer from rb_NSF, also uses the Yes/No/null
            // mapping.
            if (l_IncidentExtraFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "NSFVisit") == 1)
            {
                var ie = l_IncidentExtraFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "NSFVisit");
                if (rb_NSF.SelectedIndex == 1) { ie.Value = "Yes"; }
                else if (rb_NSF.SelectedIndex == 2) { ie.Value = "No"; }
                else { ie.Value = null; }
                ie.AmendId = DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                // Checked against the loaded value the same way as the other saved extras.
                if ((ie.Id > 0) && (ie.Value != l_OriginalReturnedExtraFields.Single(s => s.Id == ie.Id).Value))
                {
                    if (l_AmendedAndNewFields.Count(c => c.IncidentId == i.IncidentId && c.Reference == "NSFVisit") == 1)
                    {
                        l_AmendedAndNewFields.Remove(l_AmendedAndNewFields.Single(s => s.IncidentId == i.IncidentId && s.Reference == "NSFVisit"));
                    }
                    l_AmendedAndNewFields.Add(ie);
                }
            }
            else
            {
                // No selection, so no new record.
                if (rb_NSF.SelectedIndex > 0)
                {
                    var e = new IncidentExtras
                    {
                        IncidentId = i.IncidentId, 
                        Reference = "NSFVisit",
                        CreateId = DataManager.MultiUser.MultiUserId,
                        CreateDate = DateTime.Now,
                        AmendId = DataManager.MultiUser.MultiUserId,
                        AmendDate = DateTime.Now
                    };
                    // Index 1 stores "Yes" and index 2 stores "No". The null branch is reachable
                    // only for indexes above 2, because the guard above excludes index 0.
                    if (rb_NSF.SelectedIndex == 1) { e.Value = "Yes"; }
                    else if (rb_NSF.SelectedIndex == 2) { e.Value = "No"; }
                    else { e.Value = null; }
                    // Added to both lists, like every other new extra field, so a later pass
                    // updates this record instead of creating a second one.
                    l_IncidentExtraFields.Add(e);
                    l_AmendedAndNewFields.Add(e);
                }
            }
            #endregion
        }
    }
}
