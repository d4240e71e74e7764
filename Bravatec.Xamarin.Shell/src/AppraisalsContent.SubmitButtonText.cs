/*
 * Sets the text, visibility and enabled state of the submit and complete buttons on an appraisal
 * page, builds the introduction view, and keeps the section list and button states in step with
 * the section being shown. The decision uses the user's role flags, the assignment's status, the
 * sign-off process and the signed-in user's MultiId. SubmitButtonText works in passes: the submit
 * button by role, then the complete button for managers, then line-manager and "Results"
 * adjustments. Because a later pass can overwrite an earlier label, the order of these blocks
 * decides what the user finally sees. DrawIntroMethod's "Next Section" button leads into
 * SectionPicker and EnableOrDisableSubmitButton, and all of them share page fields such as
 * aav_Assign, l_AppraisalSections, btn_Submit and btn_Complete.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Appraisal Content
    /// </summary>
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Change text
        /// </summary>
        private void SubmitButtonText()
        {
            // The true case handles the employee's submit button. The false case changes buttons
            // only when b_UserManager is set. A user who is both employee and manager takes the
            // employee path here, and still gets the manager complete-button block further down.
            switch (b_UserEmployee)
            {
                case true:
                    btn_Submit.IsVisible = true;

                    #region Submit button text
                    // Link_Description is compared as an exact, case-sensitive string. With no
                    // sign-off process, both description branches are skipped and the label is
                    // chosen from the assignment status instead.
                    if (gl_SignOffProcess != null && gl_SignOffProcess.Link_Description == "Man - Emp")
                    {
                        if (b_MFGUser)
                        {
                            btn_Submit.Text = "Complete";
                        }
                        else
                        {
                            btn_Submit.Text = "Complete Appraisal";
                        }
                    }
                    else if (gl_SignOffProcess != null && gl_SignOffProcess.Link_Description == "Emp - Select Man - Select Line Man")
                    {
                        // Inside the true case b_UserEmployee is always true, so this branch
                        // depends only on ManagerMultiUserId being 0. For example, with
                        // ManagerMultiUserId 0 the label is "Select Manager" even for a manager.
                        // The manager branch is reached only once a manager id is set.
                        if (b_UserEmployee && aav_Assign.ManagerMultiUserId == 0)
                        {
                            btn_Submit.Text = "Select Manager";
                        }
                        else if (b_UserManager && aav_Assign.LineManagerMultiUserId == null)
                        {
                            btn_Submit.Text = "Choose Manager";
                        }
                        else
                        {
                            btn_Submit.Text = "Send to Manager";
                        }
                    }
                    else if ((aav_Assign.AppraisalStatus == "Awaiting Employee") && (l_AppraisalAnswers != null && l_AppraisalAnswers.Count(c => c.MultiUserId != DataManager.MultiUser.MultiUserId && c.AppraisalAssignId == aav_Assign.AppraisalAssignId) > 0))
                    {
                        // This is reached when the assignment awaits the employee and at least one
                        // answer for this assignment was saved under a MultiUserId other than the
                        // signed-in user's. For example, two answers by another user give Count 2
                        // > 0, so the label is "Agree". If l_AppraisalAnswers is null, this branch
                        // is skipped.
                        btn_Submit.Text = "Agree";

                        // Runs after "Agree" is assigned, so for this one MultiId the earlier text
                        // is replaced.
                        if (DataManager.MultiUser.MultiId == 42177)
                        {
                            btn_Submit.Text = "Complete Appraisal";
                        }
                    }
                    else if (aav_Assign.AppraisalStatus == "Edited by Employee")
                    {
                        // Only the MultiId 39927 gets the "Appraiser" wording. Every other MultiId
                        // gets "Submit to Manager".
                        if (DataManager.MultiUser.MultiId != 39927)
                        {
                            btn_Submit.Text = "Submit to Manager";
                        }
                        else
                        {
                            btn_Submit.Text = "Submit to Appraiser";
                        }
                    }
                    else
                    {
                        // This is the employee fallback when no sign-off description matched and
                        // the status is neither of the two checked above.
                        btn_Submit.Text = "Submit to Manager";
                    }
                    #endregion

                    break;
                case false:
                    //manager and/or reviewer
                    if (b_UserManager)
                    {
                        // Submit is made visible only for managers. For any other non-employee,
                        // its visibility stays as it was before this call.
                        btn_Submit.IsVisible = true;

                        #region Submit button text
                        if (aav_Assign.AppraisalStatus == "Edited by Manager")
                        {
                            // For MultiId 29712 the label depends only on platform, and the
                            // sign-off process handling in the default case is skipped entirely.
                            switch (DataManager.MultiUser.MultiId)
                            {
                                case 29712:
                                    // The platform string must equal "Android" exactly. Every
                                    // other platform value takes the else branch and gets the
                                    // longer label.
                                    if (Device.RuntimePlatform == "Android")
                                    {
                                        btn_Submit.Text = "Submit";
                                    }
                                    else
                                    {
                                        btn_Submit.Text = "Submit to Colleague";
                                    }
                                    break;
                                default:
                                    // "Return to Employee" is the starting label. A known sign-off
                                    // Link_Id below replaces it, or changes which button is
                                    // enabled.
                                    btn_Submit.Text = "Return to Employee";

                                    if (gl_SignOffProcess != null)
                                    {
                                        switch (gl_SignOffProcess.Link_Id)
                                        {
                                            case 1389:
                                                //Processes without a one on one meeting before sign off
                                                if (b_MFGUser)
                                                {
                                                    btn_Submit.Text = "Complete";
                                                }
                                                else
                                                {
                                                    btn_Submit.Text = "Complete Appraisal";
                                                }
                                                break;
                                            case 1390:
                                                //Process's with a one on one meeting before sign off
                                                btn_Submit.Text = "Agree & Meet";
                                                // With Link_Id 1390, only one button is disabled:
                                                // complete until a meeting date exists, submit after
                                                // it. The button that is not touched keeps whatever
                                                // enabled state it already had.
                                                if (!aav_Assign.MeetingDate.HasValue)
                                                {
                                                    btn_Complete.IsEnabled = false;
                                                }
                                                else
                                                {
                                                    btn_Submit.IsEnabled = false;
                                                }
                                                break;
                                            default:
                                                // Any other Link_Id explicitly re-enables submit and
                                                // disables complete.
                                                btn_Submit.IsEnabled = true;
                                                btn_Complete.IsEnabled = false;
                                                break;
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // This sets the complete button's text, not submit's. Every user
                            // reaching this line is a manager, so the complete-button block below
                            // may overwrite it.
                            btn_Complete.Text = "Return to Employee";

                            if (gl_SignOffProcess != null)
                            {
                                switch (gl_SignOffProcess.Link_Id)
                                {
                                    case 1389:
                                        //Processes without a one on one meeting before sign off
                                        if (b_MFGUser)
                                        {
                                            btn_Submit.Text = "Complete";
                                        }
                                        else
                                        {
                                            btn_Submit.Text = "Complete Appraisal";
                                        }
                                        break;
                                    // Link_Id 1390 and any unlisted id share the meeting-based
                                    // handling.
                                    case 1390:
                                    default:
                                        //Processes with a one on one meeting before sign off
                                        if (!aav_Assign.MeetingDate.HasValue)
                                        {
                                            btn_Submit.Text = "Agree & Meet";
                                            btn_Complete.IsEnabled = false;
                                        }
                                        else
                                        {
                                            btn_Submit.IsEnabled = false;
                                            btn_Complete.IsEnabled = true;
                                            btn_Complete.Text = "Complete Appraisal";
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // With no sign-off process, the label depends only on b_MFGUser.
                                if (b_MFGUser)
                                {
                                    btn_Submit.Text = "Select Manager";
                                }
                                else
                                {
                                    btn_Submit.Text = "Submit";
                                }
                            }
                        }
                        #endregion
                    }
                    break;
                default:
                    break;
            }

            #region Complete button
            // Runs for any manager, including one who is also an employee, after the submit label
            // was chosen. Any btn_Submit.Text written in this block, such as "Return to Employee",
            // therefore replaces the text set earlier.
            if (b_UserManager)
            {
                btn_Complete.IsVisible = true;

                // This branch needs an answer for this assignment saved by the signed-in user.
                // Without one, an "Awaiting Manager" status falls to the later "Awaiting Manager"
                // branch instead. For example, with no own answers and a default MultiId on a
                // non-Android platform, the label becomes "Arrange a meeting / Complete".
                if (aav_Assign.AppraisalStatus == "Awaiting Manager" && l_AppraisalAnswers != null && l_AppraisalAnswers.Count(c => c.MultiUserId == DataManager.MultiUser.MultiUserId && c.AppraisalAssignId == aav_Assign.AppraisalAssignId) > 0)
                {
                    switch (DataManager.MultiUser.MultiId)
                    {
                        case 34147:
                        case 42177:
                            if (Device.RuntimePlatform == "Android")
                            {
                                btn_Complete.Text = "Complete";
                            }
                            else
                            {
                                btn_Complete.Text = "Complete Appraisal";
                            }
                            break;
                        case 29517:
                            if (Device.RuntimePlatform == "Android")
                            {
                                btn_Complete.Text = "Complete";
                            }
                            else
                            {
                                btn_Complete.Text = "Complete Review";
                            }
                            break;
                        case 29712:
                            if (Device.RuntimePlatform == "Android")
                            {
                                btn_Complete.Text = "Finalise PCR";
                            }
                            else
                            {
                                btn_Complete.Text = "Submit & finalise PCR";
                            }
                            break;
                        case 67387:
                            #region Check Questions answered
                            // Only questions with a non-blank Target are counted, and the label is
                            // set only when every one of them targets "Manager". For example,
                            // three targeted questions all marked "Manager" give 3 == 3 and the
                            // label is set; if one is marked "Employee", 2 != 3 and the text is
                            // left unchanged. With no targeted questions, 0 == 0 also sets it.
                            // Where throws ArgumentNullException if l_AppraisalQuestions is null.
                            List<AppraisalQuestions> l_Q = l_AppraisalQuestions.Where(w => !String.IsNullOrWhiteSpace(w.Target)).ToList();
                            if (l_Q.Count(c => c.Target == "Manager") == l_Q.Count)
                            {
                                if (Device.RuntimePlatform == "Android")
                                {
                                    btn_Complete.Text = "Complete";
                                }
                                else
                                {
                                    btn_Complete.Text = "Complete Appraisal";
                                }
                            }
                            #endregion
                            break;
                        default: //Managers only
                            // With no sign-off process, the default MultiId gets "Sign Off".
                            if (gl_SignOffProcess != null)
                            {
                                switch (gl_SignOffProcess.Link_Id)
                                {
                                    case 1390:
                                        // For Link_Id 1390, complete is disabled only while there
                                        // is no meeting date; it is never re-enabled here.
                                        if (!aav_Assign.MeetingDate.HasValue)
                                        {
                                            btn_Complete.IsEnabled = false;
                                        }
                                        break;
                                    // For Link_Id 10193, submit becomes the return action, and the
                                    // complete label depends on whether a line manager has been
                                    // assigned yet.
                                    case 10193:
                                        //Site Scorecard
                                        btn_Submit.Text = "Return to Employee";
                                        if (aav_Assign.LineManagerMultiUserId == null)
                                        {
                                            btn_Complete.Text = "Choose Manager";
                                        }
                                        else
                                        {
                                            btn_Complete.Text = "Send to Manager";
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                btn_Complete.Text = "Sign Off";
                            }
                            break;
                    }
                }
                else if (aav_Assign.AppraisalStatus == "Edited by Manager")
                {
                    // Under "Edited by Manager" the default case changes nothing, so the complete
                    // text stays as it was before this call.
                    switch (DataManager.MultiUser.MultiId)
                    {
                        case 29517:
                            if (Device.RuntimePlatform == "Android")
                            {
                                btn_Complete.Text = "Complete";
                            }
                            else
                            {
                                btn_Complete.Text = "Complete Review";
                            }
                            break;
                        case 18870:
                        case 39927:
                            if (Device.RuntimePlatform == "Android")
                            {
                                btn_Complete.Text = "Sign Off";
                            }
                            else
                            {
                                btn_Complete.Text = "Agree and Sign Off";
                            }
                            break;
                        case 29712:
                            if (Device.RuntimePlatform == "Android")
                            {
                                btn_Complete.Text = "Finalise PCR";
                            }
                            else
                            {
                                btn_Complete.Text = "Submit & finalise PCR";
                            }
                            break;
                        case 67387:
                            #region Check Questions answered
                            // Same rule as the "Awaiting Manager" check: the text is set only when
                            // all non-blank Target values equal "Manager", including when there
                            // are none.
                            List<AppraisalQuestions> l_Q = l_AppraisalQuestions.Where(w => !String.IsNullOrWhiteSpace(w.Target)).ToList();
                            if (l_Q.Count(c => c.Target == "Manager") == l_Q.Count)
                            {
                                if (Device.RuntimePlatform == "Android")
                                {
                                    btn_Complete.Text = "Complete";
                                }
                                else
                                {
                                    btn_Complete.Text = "Complete Appraisal";
                                }
                            }
                            #endregion
                            break;
                        case 93227:
                            // A null LineManagerMultiUserId means no line manager has been chosen
                            // yet, so the button offers to choose one.
                            if (aav_Assign.LineManagerMultiUserId == null)
                            {
                                btn_Complete.Text = "Choose Manager";
                            }
                            else
                            {
                                btn_Complete.Text = "Send to Manager";
                            }
                            break;
                        default: //Managers only
                            break;
                    }
                }
                else if (aav_Assign.AppraisalStatus == "Awaiting Manager")
                {
                    // Reached for "Awaiting Manager" when the signed-in user has no saved answer
                    // for this assignment.
                    switch (DataManager.MultiUser.MultiId)
                    {
                        case 29712:
                            if (Device.RuntimePlatform == "Android")
                            {
                                btn_Complete.Text = "Finalise PCR";
                            }
                            else
                            {
                                btn_Complete.Text = "Submit & finalise PCR";
                            }
                            break;
                        case 93227:
                            // The three role checks are independent ifs, so a later one overrides
                            // an earlier one. For example, a user who is both manager and line
                            // manager ends with complete "Complete" instead of "Send to Manager".
                            if (b_UserEmployee)
                            {
                                btn_Complete.Text = "Select Manager";
                            }

                            if (b_UserManager)
                            {
                                if (aav_Assign.LineManagerMultiUserId == null)
                                {
                                    btn_Complete.Text = "Choose Manager";
                                }
                                else
                                {
                                    btn_Complete.Text = "Send to Manager";
                                }

                                btn_Submit.Text = "Return to Employee";
                            }

                            if (b_UserLineManager)
                            {
                                btn_Complete.Text = "Complete";
                                btn_Submit.Text = "Return to Employee";
                            }
                            break;
                        default:
                            if (Device.RuntimePlatform == "Android")
                            {
                                btn_Complete.Text = "Complete";
                            }
                            else
                            {
                                btn_Complete.Text = "Arrange a meeting / Complete";
                            }
                            break;
                    }
                }
                else if (aav_Assign.AppraisalStatus == "Awaiting Manager Final Comments")
                {
                    // Used for the "Awaiting Manager Final Comments" status.
                    switch (DataManager.MultiUser.MultiId)
                    {
                        case 29517:
                            if (Device.RuntimePlatform == "Android")
                            {
                                btn_Complete.Text = "Complete";
                            }
                            else
                            {
                                btn_Complete.Text = "Complete Review";
                            }
                            break;
                        default:
                            // Android is tested before the MultiId, so MultiId 93227 on Android
                            // already gets "Complete" from the first branch. The 93227 test only
                            // matters on other platforms.
                            if (Device.RuntimePlatform == "Android")
                            {
                                btn_Complete.Text = "Complete";
                            }
                            else if (DataManager.MultiUser.MultiId == 93227)
                            {
                                btn_Complete.Text = "Complete";
                            }
                            else
                            {
                                btn_Complete.Text = "Complete Appraisal";
                            }
                            break;
                    }
                }
            }
            #endregion
            // Runs after both blocks for any line manager. When the process description matches,
            // "Return to Manager" replaces whatever submit text was chosen above.
            if (b_UserLineManager)
            {
                if (gl_SignOffProcess != null)
                {
                    if (gl_SignOffProcess.Link_Description == "Emp - Select Man - Select Line Man")
                    {
                        btn_Submit.Text = "Return to Manager";
                    }
                }
            }

            // For "Results" users, the page jumps straight to the section titled "Results": it
            // draws that section's questions, highlights it, and starts an animated horizontal
            // scroll to x = 730. The scroll is not awaited, so this method returns while it is
            // still running.
            if (UserType == "Results")
            {
                AppraisalSections a_Section = l_AppraisalSections.FirstOrDefault(f => f.Title == "Results");
                DrawAppraisalQuestions(a_Section.AppraisalSectionId);
                //Select Section
                SectionPicker(a_Section);
                sv_AppraialsScroller.ScrollToAsync(730, 0, true); //notes section
            }
        }

        /// <summary>
        /// Draw Intro method
        /// </summary>
        private void DrawIntroMethod()
        {
            // All view work is queued onto the main thread, so the caller returns before the intro
            // view exists.
            Device.BeginInvokeOnMainThread(() =>
            {
                g_Intro.BackgroundColor = Color.White;
                lbl_IntroTitle.TextColor = DataManager.Options.Primary;

                //clear existing
                sl_AppraisalQuestions.Children.Clear();

                #region Intro
                // A new grid is built on every call. Its star-sized row 0 holds the intro content
                // and its auto-sized row 1 holds the button; the question list is cleared first.
                gr_Intro = new Grid() { RowSpacing = 3, BackgroundColor = Color.White };
                gr_Intro.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                gr_Intro.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                if (DataManager.Options.BrandingName == "Loungers")
                {
                    gr_Intro.BackgroundColor = Color.White;
                }
                #region Intro Text
                if (Device.RuntimePlatform == "Android")
                {
                    // On Android the web view is sized to the main page height less 200. For
                    // example, an 800-high page gives a 600-high view.
                    double bigheight = Application.Current.MainPage.Height;
                    bigheight -= 200;
                    // The introduction HTML is wrapped in a page whose CSS background matches the
                    // grid's colour, converted by GetCssRgbString. The Android page also sets
                    // overflow:scroll. Android decodes the text with ConvertUnicode, while other
                    // platforms use DecodeEncodedNonAsciiCharacters.
                    MyWebView wb_IntroView = new MyWebView()
                    {
                        Source = new HtmlWebViewSource
                        {
                            Html = "<html><head><style type=\"text/css\">html, body { overflow:scroll;background:" + HelperMethods.GetCssRgbString(gr_Intro.BackgroundColor) + "; }</style></head><body>" + aav_Assign.Introduction.ConvertUnicode() + "</body></html>"
                        },
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HeightRequest = bigheight,
                        OpenLinksInNewTab = true
                    };

                    gr_Intro.Children.Add(wb_IntroView);
                }
                else
                {
                    CustomWKWebView wb_IntroView = new CustomWKWebView()
                    {
                        Source = new HtmlWebViewSource
                        {
                            Html = "<html><head><style type=\"text/css\">html, body { background:" + HelperMethods.GetCssRgbString(gr_Intro.BackgroundColor) + "; }</style></head><body>" + aav_Assign.Introduction.DecodeEncodedNonAsciiCharacters() + "</body></html>"
                        }
                    };

                    gr_Intro.Children.Add(wb_IntroView);
                }

                // The button's font, size and colours come from DataManager.Options, so it follows
                // the current branding.
                Button btn_NextSection = new Button() { FontSize = DataManager.Options.PrimaryTextSize, HeightRequest = 40, FontFamily = DataManager.Options.TextFamily, Text = "Next Section", BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, CornerRadius = 0 };
                btn_NextSection.Clicked += delegate
               {
                   // The section with the lowest SectionOrder is taken as the first one. First
                   // throws InvalidOperationException if l_AppraisalSections is empty.
                   AppraisalSections a_Section = l_AppraisalSections.OrderBy(o => o.SectionOrder).First();

                   // The questions are drawn, the section is highlighted, and the button states
                   // are recomputed for that section id, in that order.
                   DrawAppraisalQuestions(a_Section.AppraisalSectionId);

                   //Select Section
                   SectionPicker(a_Section);

                   //Enable or disable submit button
                   EnableOrDisableSubmitButton(a_Section.AppraisalSectionId);
               };
                // Placed in column 0, row 1, the auto-sized row below the intro text.
                gr_Intro.Children.Add(btn_NextSection, 0, 1);
                #endregion

                // On Android the intro grid goes into grid g at column 0, row 2. Elsewhere it
                // replaces the content of the question scroller.
                if (Device.RuntimePlatform == "Android")
                {
                    g.Children.Add(gr_Intro, 0, 2);
                }
                else
                {
                    sv_AppQuestionsScroller.Content = gr_Intro;
                }

                // Animates the question list's opacity to 1 over 250 ms.
                sl_AppraisalQuestions.FadeTo(1, 250);
                #endregion
            });
        }

        /// <summary>
        /// Picker
        /// </summary>
        private void SectionPicker(AppraisalSections a_Sec)
        {
            #region Select Section
            // The foreach casts every child of sl_AppraisalSections to Grid and every child of
            // each grid to Label, so a child of any other type throws InvalidCastException.
            // Section rows and labels are matched by comparing ClassId to the section id as a
            // string.
            foreach (Grid g in sl_AppraisalSections.Children)
            {
                if (g.ClassId == a_Sec.AppraisalSectionId.ToString())
                {
                    g.BackgroundColor = Color.White;
                }
                else
                {
                    g.BackgroundColor = Color.White;
                }

                foreach (Label l in g.Children)
                {
                    // The selected section's label takes the primary colour, and every other label
                    // takes the secondary colour.
                    if (l.ClassId == a_Sec.AppraisalSectionId.ToString())
                    {
                        l.TextColor = DataManager.Options.Primary;
                    }
                    else
                    {
                        l.TextColor = DataManager.Options.Secondary;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Despite its name, i_IsEnabled is a section id. It is compared with a threshold section
        /// id stored for the current appraisal in l_SectionsToEnableSubmit, a list of
        /// KeyValuePair&lt;int?, int&gt;.
        /// </summary>
        private void EnableOrDisableSubmitButton(int i_IsEnabled)
        {
            // When no entry matches, FirstOrDefault returns a default pair with a null Key and
            // Value 0, which the null check below detects.
            var v_I = l_SectionsToEnableSubmit.FirstOrDefault(f => f.Key == aav_Assign.AppraisalId);

            if (v_I.Key != null)
            {
                // Statuses are matched case-insensitively by substring, and "employee" is tested
                // first. An employee's submit is enabled once the current section id reaches the
                // threshold. For example, with threshold 2747, section 2750 enables it and section
                // 2700 disables it.
                if (aav_Assign.AppraisalStatus.ToLower().Contains("employee"))
                {
                    if (i_IsEnabled >= v_I.Value) //sees if equal or higher as you could go backwards!
                    {
                        btn_Submit.IsEnabled = true;
                    }
                    else
                    {
                        btn_Submit.IsEnabled = false;
                    }
                }
                else if (aav_Assign.AppraisalStatus.ToLower().Contains("manager"))
                {
                    // For manager statuses the entry is removed on every call. Only the four
                    // listed appraisal ids are re-added, each with a fixed threshold at the end of
                    // the list.
                    l_SectionsToEnableSubmit.Remove(v_I);

                    var i_Key = v_I.Key;

                    switch (i_Key)
                    {
                        case 458: //Site Scorecard Brand Livery
                            l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(v_I.Key, 2747));
                            break;
                        case 468: //Site Scorecard Quality Customer Service
                            l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(v_I.Key, 2812));
                            break;
                        case 1012: //Site Scorecard Ops Support
                            l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(v_I.Key, 6354));
                            break;
                        case 1013: //Site Scorecard Management Objectives
                            l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(v_I.Key, 6358));
                            break;
                        default:
                            break;
                    }

                    // For an appraisal id not re-added above, this lookup returns the default pair
                    // with Value 0. Complete is then enabled for any non-negative section id, and
                    // later calls find no entry, so they change neither button.
                    v_I = l_SectionsToEnableSubmit.FirstOrDefault(f => f.Key == aav_Assign.AppraisalId);

                    if (i_IsEnabled >= v_I.Value) //sees if equal or higher as you could go backwards!
                    {
                        btn_Complete.IsEnabled = true;
                    }
                    else
                    {
                        btn_Complete.IsEnabled = false;
                    }
                }
            }

        }
    }
}
