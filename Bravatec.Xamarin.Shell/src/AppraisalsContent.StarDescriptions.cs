/*
 * Drives parts of an appraisal page. It rearranges the objective panels for particular objective
 * types, highlights numbered rating buttons and shows their descriptions, maps star or heart
 * values to fixed description texts, and uploads a document in chunks. The objective methods
 * change the shared stl_ObjectivePanel and stl_ObjectiveCommentsPanel layouts and read the shared
 * l_AppraisalObjectives list, so the layout shown depends on which of them ran last. The
 * description lookups are plain switches that return an empty string when no case matches. The
 * upload methods form an asynchronous chain: InsertDocumentCompleted stores the server's new id,
 * UploadNextChunk sends one slice of _currentFileUpload.BytesToUpload, and UploadFilePartCompleted
 * either sends the next slice or stops and reports, until the byte list is empty and
 * CompleteUpload runs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
#endregion

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        #region Objective Methods

        /// <summary>
        /// Lays out the objective panel for the objective held in ao_ObjectiveData. It first strips
        /// the measure, support, completion-date and future-actions grids, then adds back only what
        /// the objective type needs, and finally offers a remove button when more than one
        /// objective shares the type.
        /// </summary>
        void EATFakeObjective()
        {
            // Removing these first gives a known starting layout, so the branches below only add
            // back the grids their type uses; removing a child that is not in the collection
            // leaves it unchanged.
            stl_ObjectivePanel.Children.Remove(g_Measures);
            stl_ObjectivePanel.Children.Remove(g_Support);
            stl_ObjectivePanel.Children.Remove(g_CompletionDate);
            stl_ObjectivePanel.Children.Remove(g_ActionsFuture);

            // The past-actions grid becomes the main text field and is labelled as the objective,
            // and the strength branch below relabels it again.
            stl_ObjectivePanel.Children.Add(g_ActionsPast);

            stl_ObjectiveCommentsPanel.Children.Add(g_ManObjComments);

            lbl_ActionsPast.Text = "Objective:";

            // Enabled here so the field is editable whichever branch runs next.
            g_ActionsPast.IsEnabled = true;

            // Ordinal prefix checks, so any ObjectiveType that begins with
            // "DirectorNotCarriedStrength" takes this branch whatever follows. The strength prefix
            // is tested first, then the areas prefix, and only types matching neither fall through
            // to the title check.
            if (ao_ObjectiveData.ObjectiveType.StartsWith("DirectorNotCarriedStrength", StringComparison.Ordinal))
            {
                lbl_ActionsPast.Text = "Strength:";
                stl_ObjectivePanel.Children.Add(g_Measures);
                lbl_Measures.Text = "Optimising Impact:";
                // Both director branches hide the employee comments grid, so only the manager
                // comments remain.
                stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
            }
            else if (ao_ObjectiveData.ObjectiveType.StartsWith("DirectorNotCarriedAreas", StringComparison.Ordinal))
            {
                // Two fields are shown here: measures, relabelled as the area to work on, and
                // support, relabelled as the development action.
                stl_ObjectivePanel.Children.Add(g_Measures);
                lbl_Measures.Text = "Area to Work On:";
                stl_ObjectivePanel.Children.Add(g_Support);
                lbl_Support.Text = "Development Action / Minimising Impact:";
                stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
            }
            else if (!aav_Assign.Title.StartsWith("EAT. Director's Annual Review FY15", StringComparison.Ordinal))
            {
                stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
            }
            // Counts the objectives in the shared list that have the same type. For example, three
            // objectives of one type give 3, which is more than 1, so the button is drawn. A lone
            // objective of its type gets no remove button.
            if (l_AppraisalObjectives.Count(c => c.ObjectiveType == ao_ObjectiveData.ObjectiveType) > 1)
            {
                RemoveObjectivesButton(ao_ObjectiveData);
            }
        }

        /// <summary>
        /// Lays out the panel for a business-plan objective. The future-actions, support, measures
        /// and actual-completion-date grids are shown and relabelled as objective, who, measure and
        /// by when. The past-actions grid and employee comments are dropped, and manager comments
        /// are shown.
        /// </summary>
        internal void EATBusinessPlanDrawMethod(AppraisalQuestions aq, Bravatec.Xamarin.Forms.AppraisalObjectives ao)
        {
            stl_ObjectivePanel.Children.Add(g_ActionsFuture);
            stl_ObjectivePanel.Children.Add(g_Support);
            stl_ObjectivePanel.Children.Add(g_Measures);
            // The planned completion date is removed and the actual completion date grid is used
            // in its place under the "By When:" label.
            stl_ObjectivePanel.Children.Remove(g_CompletionDate);
            stl_ObjectivePanel.Children.Add(g_ActualCompletionDate);
            
            lbl_ActionsFuture.Text = "Objective:";
            lbl_Measures.Text = "Measure:";
            lbl_Support.Text = "Who:";
            lbl_ActualCompletionDate.Text = "By When:";

            stl_ObjectivePanel.Children.Remove(g_ActionsPast);
            stl_ObjectiveCommentsPanel.Children.Add(g_ManObjComments);
            stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);

            // The ReadOnly test does not depend on c, so when the question parameters contain
            // "ReadOnly" the count is zero and no button is drawn. Otherwise the button appears
            // when more than one objective shares the type of ao_ObjectiveData, and it is bound to
            // the ao parameter.
            if (l_AppraisalObjectives.Count(c => c.ObjectiveType == ao_ObjectiveData.ObjectiveType && !aq.QuestionParameters.Contains("ReadOnly")) > 1)
            {
                RemoveObjectivesButton(ao);
            }
        }

        /// <summary>
        /// Adds a "Remove Objective" button at the end of the objective panel. The click handler
        /// captures ao_ToDelete, so each button deletes the objective it was built for rather than
        /// whichever objective is current when it is clicked.
        /// </summary>
        void RemoveObjectivesButton(Bravatec.Xamarin.Forms.AppraisalObjectives ao_ToDelete)
        {
            Button removeObjectiveBtn = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = DataManager.Options.Transparent,
                Text = "Remove Objective"
            };
            // Each click sends one deactivation request and removes the captured objective from
            // both local lists.
            removeObjectiveBtn.Clicked += (sender, e) =>
            {
                // Asks the server to deactivate the objective, passing the multi-user id as the
                // amending id. The reply is handled by DeactivateAppraisalObjectiveCompleted.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "DeactivateAppraisalObjective",
                    new List<Param>
                    {
                        new Param("AmendId", DataManager.MultiUser.MultiUserId),
                        new Param("AppraisalObjectiveId", ao_ToDelete.AppraisalObjectiveId)
                    }, DeactivateAppraisalObjectiveCompleted);
                // The local lists are updated right after the call is issued, without waiting for
                // the reply, so the objective leaves both the shown list and the pending-update
                // list whatever the server later answers.
                l_AppraisalObjectives.Remove(ao_ToDelete);
                l_UpdatedAppraisalObjectives.Remove(ao_ToDelete);
            };
            stl_ObjectivePanel.Children.Add(removeObjectiveBtn);
        }

        /// <summary>
        /// Callback for the deactivation request. It shows a confirmation alert, or passes any
        /// exception to GenericFaultHandling.
        /// </summary>
        void DeactivateAppraisalObjectiveCompleted(IAsyncResult result)
        {
            try
            {
                // The StringResult is read only so that any exception raised while reading it
                // reaches the catch block; its value is discarded.
                DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result);
                // The callback may run off the UI thread, so the alert is sent to the main thread
                // with BeginInvokeOnMainThread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Deleted", "Objective deleted", "OK");
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Highlights the selected employee and manager rating buttons and fills lbl_EmpNumberDesc
        /// and lbl_ManNumberDesc from l_Options. Each answer is cut at its first "~" or "¬", an
        /// empty result means nothing is selected, and a button counts as selected when its Text
        /// equals the cut answer.
        /// </summary>
        void SetNumberRatingSources(Bravatec.Xamarin.Forms.AppraisalQuestions aq, StackLayout sp_ENR, StackLayout sl_MNR, string EmployeeAnswer, string ManagerAnswer, List<string> l_Options)
        {
            // "-1" marks no selection and stays when the cut answer is empty, so an answer of ""
            // or "~note" selects no button. Both answers must be non-null, because Contains is
            // called on them.
            string erBtn = "-1";
            string mrBtn = "-1";
            // Cuts at "~" first, then at "¬". For example, "4~good" becomes "4", and "4¬x~y"
            // becomes "4¬x" after the first step and "4" after the second.
            if (EmployeeAnswer.Contains("~"))
            {
                EmployeeAnswer = EmployeeAnswer.Substring(0, EmployeeAnswer.IndexOf("~", StringComparison.Ordinal));
            }
            if (EmployeeAnswer.Contains("¬"))
            {
                EmployeeAnswer = EmployeeAnswer.Substring(0, EmployeeAnswer.IndexOf("¬", StringComparison.Ordinal));
            }
            if (ManagerAnswer.Contains("~"))
            {
                ManagerAnswer = ManagerAnswer.Substring(0, ManagerAnswer.IndexOf("~", StringComparison.Ordinal));
            }
            if (ManagerAnswer.Contains("¬"))
            {
                ManagerAnswer = ManagerAnswer.Substring(0, ManagerAnswer.IndexOf("¬", StringComparison.Ordinal));
            }
            // Only a non-empty cut answer replaces the sentinel, so "0" is still a valid
            // selection.
            if (EmployeeAnswer.Length > 0)
            {
                erBtn = EmployeeAnswer;
            }
            if (ManagerAnswer.Length > 0)
            {
                mrBtn = ManagerAnswer;
            }
            // Walks the employee buttons by index and uses the same index in the manager layout.
            // sl_MNR must therefore have at least as many children as sp_ENR, and every child of
            // both layouts must be a Button or the cast throws.
            for (int i = 0; i < sp_ENR.Children.Count; i++)
            {
                // A matching button takes the colour stored as a hex string in its AutomationId,
                // and every other button is reset to the fixed "#C0C0C0" colour. Running the
                // method again therefore clears an earlier highlight.
                if (erBtn != "-1" && erBtn == ((Button)sp_ENR.Children[i]).Text)
                {
                    ((Button)sp_ENR.Children[i]).BackgroundColor = Color.FromHex(((Button)sp_ENR.Children[i]).AutomationId);
                }
                else
                {
                    ((Button)sp_ENR.Children[i]).BackgroundColor = Color.FromHex("#C0C0C0");
                }
                // The manager button is compared with the manager answer on its own, so the two
                // highlights can fall on the same index or on different ones.
                if (mrBtn != "-1" && mrBtn == ((Button)sl_MNR.Children[i]).Text)
                {
                    Color manNumDescBtnColour = Color.FromHex(((Button)sl_MNR.Children[i]).AutomationId);
                    ((Button)sl_MNR.Children[i]).BackgroundColor = manNumDescBtnColour;
                }
                else
                {
                    ((Button)sl_MNR.Children[i]).BackgroundColor = Color.FromHex("#C0C0C0");
                }
                // Finds the option whose content equals the employee answer and shows its Desc
                // text. Options are split at the first "=", so "Content=4,Desc=Good,Colour=X"
                // gives the type "Content" and the value "4,Desc=Good,Colour=X". The content is
                // then "4" and the description "Good". When no option matches, the label keeps its
                // previous text.
                if (erBtn != "-1")
                {
                    foreach (string option in l_Options)
                    {
                        if (option.Contains("="))
                        {
                            string optionType = option.Substring(0, option.IndexOf('='));
                            string optionValue = option.Substring(option.IndexOf('=') + 1);
                            switch (optionType)
                            {
                                case "Content":
                                // "Option:Content" is handled exactly like "Content", and options
                                // of any other type are ignored.
                                case "Option:Content":
                                    int commaIndex = optionValue.IndexOf(",", StringComparison.Ordinal);
                                    string content = commaIndex >= 0 ? optionValue.Substring(0, commaIndex) : optionValue;
                                    if (content == erBtn && optionValue.Contains("Desc="))
                                    {
                                        // Adding 5 skips the characters of "Desc=", and only the
                                        // first "Desc=" in the value is used. The text is then cut
                                        // at the next comma, or kept whole when there is none.
                                        string desc = optionValue.Substring(optionValue.IndexOf("Desc=", StringComparison.Ordinal) + 5);
                                        lbl_EmpNumberDesc.Text = desc.Contains(",") ? desc.Substring(0, desc.IndexOf(",", StringComparison.Ordinal)) : desc;
                                    }
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // With no employee selection the description label is cleared.
                    lbl_EmpNumberDesc.Text = "";
                }
                // The same lookup runs for the manager answer and writes to lbl_ManNumberDesc.
                if (mrBtn != "-1")
                {
                    foreach (string option in l_Options)
                    {
                        if (option.Contains("="))
                        {
                            string optionType = option.Substring(0, option.IndexOf('='));
                            string optionValue = option.Substring(option.IndexOf('=') + 1);
                            switch (optionType)
                            {
                                case "Content":
                                case "Option:Content":
                                    int commaIndex = optionValue.IndexOf(",", StringComparison.Ordinal);
                                    string content = commaIndex >= 0 ? optionValue.Substring(0, commaIndex) : optionValue;
                                    if (content == mrBtn && optionValue.Contains("Desc="))
                                    {
                                        string desc = optionValue.Substring(optionValue.IndexOf("Desc=", StringComparison.Ordinal) + 5);
                                        lbl_ManNumberDesc.Text = desc.Contains(",") ? desc.Substring(0, desc.IndexOf(",", StringComparison.Ordinal)) : desc;
                                    }
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    lbl_ManNumberDesc.Text = "";
                }
            }
        }

        #endregion

        #region Appraisal Star Description

        /// <summary>
        /// Maps a star value from 1 to 5 to a fixed text. Any other value, including 0 or a
        /// negative, gives "".
        /// </summary>
        string GetSpiritAppraisalStarDescription(int Value)
        {
            string Description = "";
            switch (Value)
            {
                case 1:
                    Description = "Does not meet expectations";
                    break;
                case 2:
                    Description = "Partially meets expectations";
                    break;
                case 3:
                    Description = "Meets all expectations";
                    break;
                case 4:
                    Description = "Exceeds all expectations";
                    break;
                case 5:
                    Description = "Significantly exceeds expectations";
                    break;
            }
            return Description;
        }

        /// <summary>
        /// Groups a value from 1 to 10 into three bands, 1–4, 5–7 and 8–10, and returns that band's
        /// text for an exact, case-sensitive Title. For example, Value 6 with Title "Innovation"
        /// falls into the 5–7 band. An unlisted title, or a value outside 1–10, returns "".
        /// </summary>
        string GetEATAppraisalStarDescription(int Value, string Title)
        {
            string Description = "";
            switch (Value)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    // The title checks are separate ifs rather than else-ifs, but because they
                    // test exact equality at most one of them matches for a given title.
                    if (Title == "Customer First")
                        Description = "Unwelcoming. Thinks OK is good enough. Avoids contact. Is slow to react. Misses service opportunities. Lacks energy. Takes the customer for granted";
                    if (Title == "Plain Talking")
                        Description = "Is insensitive. Uses too many work phrases. Confuses people. Doesn’t get to the point. Relies on Email";
                    if (Title == "Real Me")
                        Description = "Blames others. Just here for the money. Needs close supervision. Compromises on standards. Puts in minimal eﬀort, is lazy";
                    if (Title == "Working Together")
                        Description = "Moody and uninterested. Thinks of themselves ﬁrst. Moans and complains. Poor timekeeping. Intolerant & impatient. Keeps to themselves";
                    if (Title == "Open to Change")
                        Description = "Unwilling to try something new. Thinks problems not solutions. Inﬂexible or stubborn. Only sees why ideas won’t work";
                    if (Title == "Innovation")
                        Description = "Afraid of making mistakes. Is not forgiving. Dampens other’s ideas. Unwilling to experiment. Resists trying new things";
                    if (Title == "Results Focus")
                        Description = "Makes decisions without facts. Lacks awareness of competitors. Lacks follow up. Only thinks numbers.";
                    if (Title == "Leading Others")
                        Description = "Micro-manages. Favouritism. Intimidates others. Doesn’t include others. Lacks integrity. Avoids performance issues";
                    if (Title == "Develops Potential")
                        Description = "Writes people oﬀ quickly. Goes through the motions of training. Is critical and judgemental about people. Holds people back";
                    if (Title == "Alignment")
                        Description = "Takes decisions in isolation. Out of touch. Disrespects other functions. Doesn’t build bridges. Only interested in own area";
                    if (Title == "Thinks Big")
                        Description = "Lacks focus. Creates confusion. Over loads people. Over reacts. Fault ﬁnding. Acts impulsively. Not open to new ideas";
                    break;
                case 5:
                case 6:
                case 7:
                    if (Title == "Customer First")
                        Description = "Attends to the detail. Is friendly. Has a sense of urgency. Puts customers needs ﬁrst.\r\nIs polite";
                    if (Title == "Plain Talking")
                        Description = "Says what they mean, respectfully. Listens to understand. Is genuine. Expresses themselves clearly";
                    if (Title == "Real Me")
                        Description = "Enthusiastic. Takes ownership. Wants to do their best. Organised when it matters. Is presentable Wants to learn. Takes the initiative";
                    if (Title == "Working Together")
                        Description = "Helps others. Respects others. Is reliable. Light hearted. Supportive of all. Asks for help when needed";
                    if (Title == "Open to Change")
                        Description = "Wants to make a diﬀerence. Asks for feedback & embraces change. Supports other’s ideas. Listens to experts. Open-minded and adaptable. Keen to learn";
                    if (Title == "Innovation")
                        Description = "Sees innovation as a continual process. Spots trends Is curious. Keeps up to date. Thinks whole business solutions. Happy to experiment";
                    if (Title == "Results Focus")
                        Description = "Measures success by impact not just eﬀort. Gets things done. Keeps an eye on progress. Delivers on a promise";
                    if (Title == "Leading Others")
                        Description = "Publicly recognises success. Is consistent. Builds a team. Delegates suitably. Makes time for people. Sets realistic expectations. Learns from mistakes";
                    if (Title == "Develops Potential")
                        Description = "Encourages people to give their best. Shows patience and support to all. Catches people doing things right. Oﬀers eﬀective feedback, always. Coaches others";
                    if (Title == "Alignment")
                        Description = "Aligns systems to vision. Links initiatives to strategy. Maintains direction. Inﬂuences widely. Seeks input from other functions. Builds productive relationships";
                    if (Title == "Thinks Big")
                        Description = "Drives business forward. Leads through leaders. In tune with key issues. Has a vision. Approachable. 'What if' thinking";
                    break;
                case 8:
                case 9:
                case 10:
                    if (Title == "Customer First")
                        Description = "Eﬀortlessly thinks service. Cool under pressure. Delivers great Service consistently. Delivers service in style!. Delivers enthusiastic service, with a smile";
                    if (Title == "Plain Talking")
                        Description = "Talks with energy & conﬁdence. Debates constructively. Uses clear simple language. Open to giving and receiving feedback";
                    if (Title == "Real Me")
                        Description = "Proud and committed to being part of Brightfield. Always willing to share their opinion. Adds their own style. Brings energy and conﬁdence to their job";
                    if (Title == "Working Together")
                        Description = "Brings a sense of fun to their day. Cares about other’s needs. Committed to team success. Actively strives to create a great team";
                    if (Title == "Open to Change")
                        Description = "Doesn’t give up. Questions constructively. Resourceful. Sees change as an opportunity. Consistently overcomes obstacles. Sees creative solutions";
                    if (Title == "Innovation")
                        Description = "Creates realistic solutions. Dares to be diﬀerent. Inventive and fresh ideas";
                    if (Title == "Results Focus")
                        Description = "Has a plan to grow proﬁt.Looks for meaning beneath the numbers. Celebrates success. Understands the relationship between people & proﬁt";
                    if (Title == "Leading Others")
                        Description = "Always acts as a role model. Holds self and others to account. Able to adapt leadership style. Inspires and empowers others. Challenges fairly. Ambitious and driven";
                    if (Title == "Develops Potential")
                        Description = "Spots potential in others. Is insightful & encouraging. Committed to development. Helps people ﬁnd & use their strengths. Provides opportunity to all";
                    if (Title == "Alignment")
                        Description = "Helps inﬂuence strategy. Resolves conﬂict neatly. Is transparent. Always puts Brightfield’s interests ﬁrst, not department’s needs";
                    if (Title == "Thinks Big")
                        Description = "Develops fresh strategies. Spots opportunities. Strives for what’s right. Shares the vision";
                    break;
            }
            return Description;
        }

        /// <summary>
        /// Returns a text only for a Value from 1 to 3 combined with an Order of 5 or 8. For
        /// example, Value 2 with Order 8 gives the "ready for next role" text, while Order 6 gives
        /// "" for every value.
        /// </summary>
        string GetEATAppraisalStarOverall(int Value, int Order)
        {
            string Description = "";
            switch (Value)
            {
                case 1:
                    if (Order == 5)
                        Description = "Not delivering or meeting expectations. Having trouble keeping up with the demands of the role";
                    if (Order == 8)
                        Description = "Should remain in current role this year";
                    break;
                case 2:
                    if (Order == 5)
                        Description = "Majority of Objectives have been met. Performance is consistenly positive";
                    if (Order == 8)
                        Description = "Will be ready for next role this year";
                    break;
                case 3:
                    if (Order == 5)
                        Description = "100% or more of objectives have been achieved. Performance is consistently excellent";
                    if (Order == 8)
                        Description = "Should be fast tracked into a business leader role";
                    break;
            }
            return Description;
        }


        #endregion

        #region Heart Description

        /// <summary>
        /// Chooses the heart description table by the number of hearts. With 3, it uses the
        /// colleague table when the assignment title starts with "Colleague PCR" and the Not
        /// Met/Met/Exceeded table otherwise. With 5 it uses GetPriteDex5HeartDesc, and any other
        /// count returns "".
        /// </summary>
        string GetPriteDexAppraisalStarDescription(int AnswerValue, int NoOfStars)
        {
            if (NoOfStars == 3)
            {
                if (aav_Assign.Title.StartsWith("Colleague PCR", StringComparison.Ordinal))
                    return GetPriteDexColleague3HeartDesc(aav_Assign.Title, AnswerValue);
                return GetPriteDex3HeartDesc(AnswerValue);
            }
            if (NoOfStars == 5)
                return GetPriteDex5HeartDesc(AnswerValue);
            return "";
        }

        /// <summary>
        /// Three-level text for values 1 to 3; any other value gives "".
        /// </summary>
        string GetPriteDex3HeartDesc(int Value)
        {
            string Description = "";
            switch (Value)
            {
                case 1:
                    Description = "Not Met";
                    break;
                case 2:
                    Description = "Met";
                    break;
                case 3:
                    Description = "Exceeded";
                    break;
            }
            return Description;
        }

        /// <summary>
        /// Two-level lookup: the exact Title picks a criterion and a Value from 1 to 3 picks its
        /// text. An unknown title or an out-of-range value returns "". Matching is case-sensitive
        /// and needs the full title, punctuation included.
        /// </summary>
        string GetPriteDexColleague3HeartDesc(string Title, int Value)
        {
            string Description = "";
            switch (Title)
            {
                case "Training Compliance at 90%":
                    switch (Value)
                    {
                        case 1:
                            Description = "Training compliance below 90% with no exceptional circumstances";
                            break;
                        case 2:
                            Description = "Training compliance at 90%";
                            break;
                        case 3:
                            Description = "Training compliance over 90%";
                            break;
                    }
                    break;
                case "Person Centred Care":
                    switch (Value)
                    {
                        case 1:
                            Description = "Does not understand the importance of person centred care and does not display the necessary skills";
                            break;
                        case 2:
                            Description = "Understands the importance of person centred care and displays the necessary skills to enable residents to lead fulfilling lives and encourages other colleagues to display this behaviour";
                            break;
                        case 3:
                            Description = "Completely understands the importance of person centred care and display the necessary skills to enable residents to lead fulfilling lives";
                            break;
                    }
                    break;
                case "Documentation and Care Planning":
                    switch (Value)
                    {
                        case 1:
                            Description = "Care Planning and documentation skills not at an appropriate level";
                            break;
                        case 2:
                            Description = "Care Planning and documentation skills at an appropriate level but improvements can still be made";
                            break;
                        case 3:
                            Description = "Care Planning and documentation skills at an excellent level";
                            break;
                    }
                    break;
                case "Communication Skills":
                    switch (Value)
                    {
                        case 1:
                            Description = "Has limited verbal and/or written communication skills and does not openly interact unless driven by others";
                            break;
                        case 2:
                            Description = "Communicates verbally and written to a satisfactory level but improvements could be made";
                            break;
                        case 3:
                            Description = "Effectively communicates verbally and in writing with confidence on all levels.";
                            break;
                    }
                    break;
                case "Proactive Approach":
                    switch (Value)
                    {
                        case 1:
                            Description = "Has no sense of initiative and does not take ownership of issues that arise";
                            break;
                        case 2:
                            Description = "Occasionally uses own initiative and takes ownership of issues that arise within their day to day tasks";
                            break;
                        case 3:
                            Description = "Regularly uses own initiative and owns and resolves issues that arise within their day to day tasks";
                            break;
                    }
                    break;
                // This case label matches only the full title, bracketed text included, character
                // for character.
                case "Shift Standards (Take responsibility by following tailored plans of assistance for mobility, communication, social)":
                    switch (Value)
                    {
                        case 1:
                            Description = "Consistently fails to maintain expected shift standards";
                            break;
                        case 2:
                            Description = "Achieves expected shift standard but never exceeds";
                            break;
                        case 3:
                            Description = "Exceeds expected shift standards";
                            break;
                    }
                    break;
                case "Customer Awareness":
                    switch (Value)
                    {
                        case 1:
                            Description = "Has no knowledge of the operation and makes no attempt to understand";
                            break;
                        case 2:
                            Description = "Has knowledge of the operation but does not understand the impact of each dept on each other";
                            break;
                        case 3:
                            Description = "Has a sound knowledge of the operation and works to encourage the smooth running";
                            break;
                    }
                    break;
                case "Time-keeping":
                    switch (Value)
                    {
                        case 1:
                            Description = "A counselling session has been triggered due to time-keeping within the last 6 months";
                            break;
                        case 2:
                            Description = "Rarely will be late for work and may arrive early";
                            break;
                        case 3:
                            Description = "Never is late for work and often arrives early";
                            break;
                    }
                    break;
                case "Attendance":
                    switch (Value)
                    {
                        case 1:
                            Description = "A counselling session has been triggered due to time-keeping within the last 6 months";
                            break;
                        case 2:
                            Description = "Rarely will be absent from work";
                            break;
                        case 3:
                            Description = "Never is absent from work";
                            break;
                    }
                    break;
                case "Attitude & Behaviour":
                    switch (Value)
                    {
                        case 1:
                            Description = "A counselling session has been triggered due to conduct within the last 6 months and/ or they often exhibit an unfavourable attitude towards work";
                            break;
                        case 2:
                            Description = "Rarely they exhibit an unfavourable attitude towards work and their behaviour is usually consistently good";
                            break;
                        case 3:
                            Description = "Never exhibits an unfavourable attitude towards work and their behaviour is always";
                            break;
                    }
                    break;
                case "Individual Working":
                    switch (Value)
                    {
                        case 1:
                            Description = "Occasionally fails to work productively alone and can lose momentum quickly";
                            break;
                        case 2:
                            Description = "Works well alone with good momentum";
                            break;
                        case 3:
                            Description = "Excels when working alone with better momentum";
                            break;
                    }
                    break;
                case "Team Working":
                    switch (Value)
                    {
                        case 1:
                            Description = "Occasionally fails to work productively in a team and can lose momentum quickly";
                            break;
                        case 2:
                            Description = " Works well in a team with good momentum";
                            break;
                        case 3:
                            Description = "Excels when working in a team with better  momentum";
                            break;
                    }
                    break;
                case "Flexibility":
                    switch (Value)
                    {
                        case 1:
                            Description = "Cannot adapt from their general role and does not have the ability to learn new skills";
                            break;
                        case 2:
                            Description = "Prefers to stay in their general role but will adapt if necessary. Has no inclination to learn new skills.";
                            break;
                        case 3:
                            Description = "Easily adapts to every situation and has required skill set to do so or is willing to learn new skills";
                            break;
                    }
                    break;
            }
            return Description;
        }

        #endregion

        #region Upload Methods

        /// <summary>
        /// Callback for the document insert. It takes the first returned NewId as the upload id,
        /// which later prefixes the stored file name, and then starts sending chunks.
        /// </summary>
        void InsertDocumentCompleted(IAsyncResult result)
        {
            try
            {
                var objs = DataManager.DataAccess.GetList<NewIdObj>(result);
                // A null or empty list means no id was issued, so the spinner is hidden on the
                // main thread, the uploading flag is cleared and no chunk is sent.
                if (objs == null || objs.Count == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ai_Loading.IsVisible = false;
                        ai_Loading.IsRunning = false;
                    });
                    isUploading = false;
                    return;
                }
                else
                    _currentFileUpload.UploadId = objs[0].NewId;

                // _currentFileUpload must already be set when the insert reply arrives, because
                // both the id assignment and the chunk loop read it.
                UploadNextChunk();
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Sends the next slice of the pending bytes, or finishes when none are left. Each
        /// successful chunk reply calls back into this method, so the chain ends only when the byte
        /// list is empty or a reply fails.
        /// </summary>
        void UploadNextChunk()
        {
            // A null upload, a null byte list or an empty one all lead to CompleteUpload, so the
            // last successful chunk reply ends the chain here.
            if (_currentFileUpload == null || _currentFileUpload.BytesToUpload == null || _currentFileUpload.BytesToUpload.Count == 0)
            {
                CompleteUpload();
                return;
            }

            // Take returns fewer bytes on the last slice, and RemoveRange uses the actual count,
            // so the removal stays in range. With a ChunkSize of 4 and 10 bytes, three calls send
            // 4, 4 and 2 bytes.
            var b = _currentFileUpload.BytesToUpload.Take(_currentFileUpload.ChunkSize).ToArray();
            _currentFileUpload.BytesToUpload.RemoveRange(0, b.Length);
            // The chunk number is raised before sending, so the first chunk carries the starting
            // value plus one (1 when it starts at 0), and each later slice is one higher.
            _currentFileUpload.CurrentChunk++;

            // The stored name joins the upload id and the file name, so id 42 and "report.pdf"
            // give "42_report.pdf" in the "documents" container. The bytes are sent as a Base64
            // string.
            DataManager.DataAccess.GetData("UploadChunkToAzureStorage", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("FileName", _currentFileUpload.UploadId + "_" + _currentFileUpload.FileName),
                new Param("Container", "documents"),
                new Param("ChunkNo", _currentFileUpload.CurrentChunk),
                new Param("BytesBase64String", Convert.ToBase64String(b))
            }, UploadFilePartCompleted);
        }

        /// <summary>
        /// Callback for each chunk. Only the exact value "Success" continues with the next chunk;
        /// any other outcome stops the chain.
        /// </summary>
        void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                var sr = DataManager.DataAccess.GetObject<StringResult>(result);
                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    if (sr.Value == "Success")
                        UploadNextChunk();
                    else
                    {
                        // Any other non-blank value stops the upload, clears the flag and the
                        // spinner on the main thread, and shows the server's text to the user.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            isUploading = false;
                            ai_Loading.IsVisible = false;
                            ai_Loading.IsRunning = false;
                            DisplayAlert("Upload Failed", "Failed to upload documents to this message, details below:\n\n" + sr.Value, "OK");
                        });
                    }
                }
                else
                {
                    // A blank or null value also stops the upload, but shows a general message
                    // instead.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        isUploading = false;
                        ai_Loading.IsVisible = false;
                        ai_Loading.IsRunning = false;
                        DisplayAlert("Upload Failed", "An unknown error occured while uploading documents to this message, sorry about that.", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                // An exception while reading the reply, including a null result object, hides the
                // spinner on the main thread before GenericFaultHandling runs.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                });
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion
    }
}
