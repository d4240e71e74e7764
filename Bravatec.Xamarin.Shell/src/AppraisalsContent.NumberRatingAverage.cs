/*
 * Builds and refreshes a number rating for an appraisal question whose value is the average of the
 * answers to the other questions it lists, and shows the past documents of the assignment.
 * UpdateNumberRatingAverage reads the listed question ids from the question's parameter string. It
 * collects the employee and manager answers to those questions, taking pending updates before
 * loaded answers, and builds two rows of round rating buttons on its first call. It then picks an
 * overridden value or the rounded average, queues the answers for saving and hands the values to
 * SetNumberRatingSources. DrawPastDocuments adds one tappable grid per document, and
 * Tap_PastDocuments_Tapped maps the tapped grid's ClassId back to its document and opens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Appraisals page
    /// </summary>
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Update number rating to use the average of the questions
        /// </summary>
        private void UpdateNumberRatingAverage(AppraisalQuestions aq, AppraisalAnswers aa_EmpRating, AppraisalAnswers aa_ManRating)
        {
            //Modify question paramaters
            string s_QuestionParamaters = aq.QuestionParameters;
            // The prefix is exactly 24 characters long, so Substring(24) removes it together with
            // its semicolon. The match ignores case, but the prefix must be at the very start of
            // the string.
            if (s_QuestionParamaters.StartsWith("DescriptionInPopup:true;", StringComparison.OrdinalIgnoreCase))
            {
                s_QuestionParamaters = s_QuestionParamaters.Substring(24);
            }

            // Each ';'-separated entry is one parameter. The last entry holds the comma-separated
            // question ids, so "12,15,StartingNo=1" yields three items. There must be at least one
            // non-empty entry, because Last() throws on an empty sequence.
            string[] aList_QuestionParameters = s_QuestionParamaters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string[] aList_Options = aList_QuestionParameters.Last().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // One parsed value is added per listed question that has an answer, and a missing
            // answer adds nothing. The counts therefore show how many listed questions are
            // answered.
            List<int> l_EmpAnswers = new List<int>();
            List<int> l_ManAnswers = new List<int>();

            // Largest number of Option entries among the listed questions. It sets how many
            // buttons are drawn and how big they are.
            int i_MaxOptions = 0;

            //Determine if and where custom starting number is
            string s_StartingNo = aList_Options.First();
            if (s_StartingNo.Length > 10)
            {
                string s_StartingNumber = s_StartingNo.Substring(11); // remove "StartingNo="
            }

            //get only numbers from options
            List<string> l_AList_Options = new List<string>();
            foreach (string s_Option in aList_Options)
            {
                // Only question ids are kept. The comparison ignores case, so an entry such as
                // "startingno=2" is dropped as well.
                if (!s_Option.StartsWith("StartingNo", StringComparison.OrdinalIgnoreCase))
                {
                    l_AList_Options.Add(s_Option);
                }
            }

            List<string> l_Options = new List<string>();
            if (l_AList_Options.Count > 0)
            {
                //Go through all question options and see which one is highest
                foreach (AppraisalQuestions aq_NR in l_AppraisalQuestions)
                {
                    if (aList_Options.Contains(aq_NR.AppraisalQuestionId.ToString()))
                    {
                        // Pending edits in l_UpdatedAppraisalAnswers come first. The loaded
                        // l_AppraisalAnswers are searched only when no pending answer exists for
                        // this question and this employee.
                        AppraisalAnswers aa_EmployeeRating = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                        if (aa_EmployeeRating == null)
                        {
                            aa_EmployeeRating = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                        }

                        int i_EmpAnswerValue = 0;
                        if (aa_EmployeeRating != null)
                        {
                            // If AnswerValue does not parse, the value stays 0 and that 0 is still
                            // added, so it lowers the average.
                            Int32.TryParse(aa_EmployeeRating.AnswerValue, out i_EmpAnswerValue);
                            l_EmpAnswers.Add(i_EmpAnswerValue);
                        }

                        // Any answer whose MultiUserId is not the employee's counts as the
                        // manager's answer, and the first match is used.
                        AppraisalAnswers aa_ManagerRating = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && !(f.MultiUserId == aav_Assign.EmployeeMultiUserId));
                        if (aa_ManagerRating == null)
                        {
                            aa_ManagerRating = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && !(f.MultiUserId == aav_Assign.EmployeeMultiUserId));
                        }

                        int i_ManAnswerValue = 0;
                        if (aa_ManagerRating != null)
                        {
                            Int32.TryParse(aa_ManagerRating.AnswerValue, out i_ManAnswerValue);
                            l_ManAnswers.Add(i_ManAnswerValue);
                        }

                        //options are in Content=1,Bg=#24FF23
                        l_Options = aq_NR.QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(w => w.StartsWith("Option", StringComparison.OrdinalIgnoreCase)).ToList();
                        // The Option entries of each listed question are counted. l_Options ends
                        // up holding the entries of the last listed question visited, and that
                        // list is later passed to SetNumberRatingSources.
                        int i_Options = l_Options.Count;
                        if (i_Options > i_MaxOptions)
                        {
                            i_MaxOptions = i_Options;
                        }
                    }
                }
            }

            //calculated diameters of ball icons based on the maximum number of options, but cap the size at 70
            double baseSize = Math.Round(((screenWidth - i_MaxOptions * 3) / i_MaxOptions), MidpointRounding.AwayFromZero) - 1;
            // For example, a screenWidth of 360 with 5 options gives round((360 - 15) / 5) - 1 =
            // 68. With 3 options the result would be 118, so the cap of 70 applies. Three units
            // per option are held back for spacing.
            if (baseSize > 70)
                baseSize = 70;

            // A corner radius of half the diameter makes the square buttons look round. The value
            // is cut to an int when it is applied.
            double roundness = Math.Round(baseSize / 2);

            //Create the children if they dont exist
            if (sp_EmpNumbersAvg.Children.Count == 0)
            {
                // Buttons are built only while sp_EmpNumbersAvg is empty, so later calls reuse
                // them and only refresh the values. Button i takes its Content, Bg and Desc from
                // parameter entry i of this question.
                for (int i = 0; i < i_MaxOptions; i++)
                {
                    string s_NoContent = "";
                    string NumberBg = "";
                    string NumberDescription = "";

                    //iterate thru each Option properties in set Options, Content, Bg, and Desc of selected text
                    string[] aOptions = aList_QuestionParameters[i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s_Option in aOptions)
                    {
                        // Only key=value pieces are read. The key is the text before the first '='
                        // and the value is everything after it, so "Bg=#24FF23" gives the key Bg
                        // and the value #24FF23.
                        if (s_Option.Contains("=")) // ignore "Startingno=" value
                        {
                            string s_OptionProp = s_Option.Substring(0, s_Option.IndexOf('='));
                            string s_OptionValue = s_Option.Substring(s_Option.IndexOf('=') + 1);
                            switch (s_OptionProp)
                            {
                                case "Content":
                                case "Option:Content":
                                    s_NoContent = s_OptionValue;
                                    break;
                                case "Bg":
                                    NumberBg = s_OptionValue;
                                    break;
                                case "Desc":
                                case "Desc=":
                                    NumberDescription = s_OptionValue;
                                    break;
                            }
                        }
                    }

                    // ClassId ends with '_' plus the content text, which the click handler reads
                    // back as the answer value. AutomationId carries the highlight colour, and the
                    // button starts grey.
                    Button btn_EmpNum = new Button
                    {
                        ClassId = "imgEmpNumberAvg" + aq.AppraisalQuestionId + "_" + s_NoContent,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        HeightRequest = baseSize,
                        WidthRequest = baseSize,
                        CornerRadius = (int)roundness,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = Color.FromHex("#C0C0C0"),
                        Text = s_NoContent,
                        TextColor = Color.White,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 12 : (s_NoContent.Length == 1 ? 9 : 7),
                        AutomationId = NumberBg
                    }; // did not set circle width due to issue with circle separations

                    // A click acts only when the employee may edit and the question type does not
                    // contain "average" in any case. The handler captures aa_EmpRating, so an
                    // answer created by one click is reused by the next.
                    btn_EmpNum.Clicked += (sender, e) =>
                    {
                        StackLayout sl_Parent = (StackLayout)((Button)sender).Parent;
                        if (b_EmployeeEdit && !aq.QuestionType.ToLower().Contains("average"))
                        {
                            // Every sibling is reset to grey so that only the clicked button stays
                            // highlighted. The cast expects the parent to hold only buttons.
                            foreach (Button View in sl_Parent.Children)
                            {
                                ((Button)View).BackgroundColor = Color.FromHex("#C0C0C0");
                            }

                            ((Button)sender).BackgroundColor = Color.FromHex(NumberBg);
                            this.lbl_EmpNumberDesc.Text = NumberDescription;

                            if (aa_EmpRating == null)
                            {
                                aa_EmpRating = new AppraisalAnswers
                                {
                                    AppraisalAnswerId = 0,
                                    AppraisalAssignId = aav_Assign.AppraisalAssignId,
                                    AppraisalQuestionId = aq.AppraisalQuestionId,
                                    Comments = "",
                                    MultiUserId = aav_Assign.EmployeeMultiUserId
                                };
                            }

                            // Setting AnswerOveridden to 1 makes the later branch of this method
                            // use the stored value instead of the average when it finds this
                            // answer.
                            aa_EmpRating.AnswerOveridden = 1;
                            // The answer value is the text after the first '_'. For example, the
                            // ClassId "imgEmpNumberAvg42_3" gives "3".
                            aa_EmpRating.AnswerValue = ((Button)sender).ClassId.Substring(((Button)sender).ClassId.IndexOf("_") + 1);

                            AddToUpdateAppraisalAnswersList(aa_EmpRating);
                            CheckTalentRatingParamsAndUpdate();
                        }
                    };

                    sp_EmpNumbersAvg.Children.Add(btn_EmpNum);

                    // Manager counterpart of the employee button. It is added to sp_ManNumbersAvg,
                    // and its answer is saved under ManagerAnswerMuid.
                    Button btn_ManNum = new Button
                    {
                        ClassId = "imgManNumberAvg" + aq.AppraisalQuestionId + "_" + s_NoContent,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        HeightRequest = baseSize,
                        WidthRequest = baseSize,
                        CornerRadius = (int)roundness,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        BackgroundColor = Color.FromHex("#C0C0C0"),
                        Text = s_NoContent,
                        TextColor = Color.White,
                        FontSize = Device.RuntimePlatform == Device.iOS ? 12 : (s_NoContent.Length == 1 ? 9 : 7),
                        AutomationId = NumberBg
                    };

                    btn_ManNum.Clicked += (sender, ea) =>
                    {
                        StackLayout sl_Parent = (StackLayout)((Button)sender).Parent;
                        if (b_ManagerEdit && !aq.QuestionType.ToLower().Contains("average"))
                        {
                            foreach (Button View in sl_Parent.Children)
                            {
                                ((Button)View).BackgroundColor = Color.FromHex("#C0C0C0");
                            }

                            ((Button)sender).BackgroundColor = Color.FromHex(NumberBg);
                            this.lbl_ManNumberDesc.Text = NumberDescription;

                            if (aa_ManRating == null)
                            {
                                aa_ManRating = new AppraisalAnswers
                                {
                                    AppraisalAnswerId = 0,
                                    AppraisalAssignId = aav_Assign.AppraisalAssignId,
                                    AppraisalQuestionId = aq.AppraisalQuestionId,
                                    Comments = "",
                                    MultiUserId = aav_Assign.ManagerAnswerMuid
                                };
                            }

                            aa_ManRating.AnswerOveridden = 1;
                            aa_ManRating.AnswerValue = ((Button)sender).ClassId.Substring(((Button)sender).ClassId.IndexOf("_", StringComparison.Ordinal) + 1);

                            AddToUpdateAppraisalAnswersList(aa_ManRating);
                            CheckTalentRatingParamsAndUpdate();
                        }
                    };

                    sp_ManNumbersAvg.Children.Add(btn_ManNum);
                }

                // The rows are placed on the page only for the roles named in aq.Target. Each
                // container goes in row 1 of its grid, below the rating label.
                if (aq.Target.Contains("Employee"))
                {
                    g_EmployeeNumberRatingAvg.Children.Add(lbl_EmpNumberRating);
                    sp_EmpNumberAvgContainer.Children.Add(sp_EmpNumbersAvg);
                    sp_EmpNumberAvgContainer.Children.Add(lbl_EmpNumberDesc);
                    g_EmployeeNumberRatingAvg.Children.Add(sp_EmpNumberAvgContainer, 0, 1);
                    this.sl.Children.Add(g_EmployeeNumberRatingAvg);
                }

                if (aq.Target.Contains("Manager"))
                {
                    g_ManagerNumberRatingAvg.Children.Add(lbl_ManNumberRating);
                    sp_ManNumberAvgContainer.Children.Add(sp_ManNumbersAvg);
                    sp_ManNumberAvgContainer.Children.Add(lbl_ManNumberDesc);
                    g_ManagerNumberRatingAvg.Children.Add(sp_ManNumberAvgContainer, 0, 1);
                    this.sl.Children.Add(g_ManagerNumberRatingAvg);
                }
            }

            //Set default values
            double d_EmpRating = 0.0;
            double d_ManRating = 0.0;

            double d_EmpRatingMin = 0.0;
            double d_ManRatingMin = 0.0;

            double d_EmpRatingAvg = 0.0;
            double d_ManRatingAvg = 0.0;

            // Math.Round uses banker's rounding by default. Answers 3 and 4 average 3.5 and give
            // 4, while answers 2 and 3 average 2.5 and give 2.
            if (l_EmpAnswers.Count > 0)
            {
                d_EmpRatingMin = Convert.ToDouble(l_EmpAnswers.Min());
                d_EmpRatingAvg = Math.Round(l_EmpAnswers.Average());
            }

            if (l_ManAnswers.Count > 0)
            {
                d_ManRatingMin = Convert.ToDouble(l_ManAnswers.Min());
                d_ManRatingAvg = Math.Round(l_ManAnswers.Average());
            }

            AppraisalAnswers emp_aq = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
            if (emp_aq == null)
            {
                emp_aq = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
            }

            // An overridden answer is used before the average. With no override and no answers to
            // the listed questions, the rating is 0.
            if (emp_aq != null && emp_aq.AnswerOveridden.HasValue && emp_aq.AnswerOveridden.Value == 1)
            {
                double.TryParse(emp_aq.AnswerValue, out d_EmpRating);
            }
            else if (l_EmpAnswers.Count > 0) //else set average
            {
                d_EmpRating = d_EmpRatingAvg;
            }
            else
            {
                d_EmpRating = 0.0;
            }

            // Same choice for the manager, where any answer not from the employee counts.
            AppraisalAnswers man_aq = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && !(f.MultiUserId == aav_Assign.EmployeeMultiUserId));
            if (man_aq == null)
            {
                man_aq = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && !(f.MultiUserId == aav_Assign.EmployeeMultiUserId));
            }

            if (man_aq != null && man_aq.AnswerOveridden.HasValue && man_aq.AnswerOveridden.Value == 1)
            {
                double.TryParse(man_aq.AnswerValue, out d_ManRating);
            }
            else if (l_ManAnswers.Count > 0)
            {
                d_ManRating = d_ManRatingAvg;
            }
            else
            {
                d_ManRating = 0.0;
            }

            double d_NewEmpRating = d_EmpRating;
            double d_NewManRating = d_ManRating;

            // The stored answer is rewritten only when every listed question has an answer, for
            // example 3 answers for 3 ids. Because of the else, the manager branch runs only when
            // the employee cannot edit.
            if (b_EmployeeEdit)
            {
                if (l_EmpAnswers.Count == l_AList_Options.Count)
                {
                    if (emp_aq != null && emp_aq.AnswerValue != d_NewEmpRating.ToString())
                    {
                        // The rating is stored as text formatted with the current culture, so a
                        // whole average such as 4 is stored as "4".
                        emp_aq.AnswerValue = d_NewEmpRating.ToString();
                    }
                }
            }
            else if (b_ManagerEdit)
            {
                if (l_ManAnswers.Count == l_AList_Options.Count)
                {
                    if (man_aq != null && man_aq.AnswerValue != d_NewManRating.ToString())
                    {
                        man_aq.AnswerValue = d_NewManRating.ToString();
                    }
                }
            }

            // Unlike the block above, this runs for each role that can edit and queues the answer
            // even if some listed questions are unanswered. An answer created here is marked as
            // not overridden.
            if (b_EmployeeEdit)
            {
                if (aa_EmpRating == null)
                {
                    aa_EmpRating = new AppraisalAnswers
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                        AppraisalQuestionId = aq.AppraisalQuestionId,
                        MultiUserId = aav_Assign.EmployeeMultiUserId,
                        Comments = "",
                        AnswerOveridden = 0
                    };
                }

                aa_EmpRating.AnswerValue = d_EmpRating.ToString();
                AddToUpdateAppraisalAnswersList(aa_EmpRating);
            }

            if (b_ManagerEdit)
            {
                if (aa_ManRating == null)
                {
                    aa_ManRating = new AppraisalAnswers
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                        AppraisalQuestionId = aq.AppraisalQuestionId,
                        MultiUserId = aav_Assign.ManagerAnswerMuid,
                        Comments = "",
                        AnswerOveridden = 0
                    };
                }

                aa_ManRating.AnswerValue = d_ManRating.ToString();
                AddToUpdateAppraisalAnswersList(aa_ManRating);
            }

            StackLayout sp_EmpNumber = null;
            StackLayout sp_ManNumber = null;

            // This looks for the question's own layout: the question Grid, a StackLayout, a role
            // Grid and StackLayout tagged by AutomationId, then the inner number StackLayout, each
            // with ClassId equal to the question id. If any level is missing, the averaged rows
            // built above are used instead.
            Grid g_Question = (Grid)sl_AppraisalQuestions.Children.FirstOrDefault(f => f is Grid && f.ClassId == aq.AppraisalQuestionId.ToString());
            if (g_Question != null)
            {
                StackLayout sl = (StackLayout)g_Question.Children.FirstOrDefault(f => f is StackLayout && f.ClassId == aq.AppraisalQuestionId.ToString());
                if (sl != null)
                {
                    Grid g_Man = (Grid)sl.Children.FirstOrDefault(f => f is Grid && f.AutomationId == "Manager" && f.ClassId == aq.AppraisalQuestionId.ToString());
                    if (g_Man != null)
                    {
                        StackLayout sl_Man = (StackLayout)g_Man.Children.FirstOrDefault(f => f is StackLayout && f.AutomationId == "Manager" && f.ClassId == aq.AppraisalQuestionId.ToString());
                        if (sl_Man != null)
                        {
                            sp_ManNumber = (StackLayout)sl_Man.Children.FirstOrDefault(f => f is StackLayout && f.AutomationId == "Manager" && f.ClassId == aq.AppraisalQuestionId.ToString());
                        }
                    }

                    Grid g_Emp = (Grid)sl.Children.FirstOrDefault(f => f is Grid && f.AutomationId == "Employee" && f.ClassId == aq.AppraisalQuestionId.ToString());
                    if (g_Emp != null)
                    {
                        StackLayout sl_Emp = (StackLayout)g_Emp.Children.FirstOrDefault(f => f is StackLayout && f.AutomationId == "Employee" && f.ClassId == aq.AppraisalQuestionId.ToString());
                        if (sl_Emp != null)
                        {
                            sp_EmpNumber = (StackLayout)sl_Emp.Children.FirstOrDefault(f => f is StackLayout && f.AutomationId == "Employee" && f.ClassId == aq.AppraisalQuestionId.ToString());
                        }
                    }
                }
            }

            // The ratings are passed as strings along with l_Options from the last listed
            // question, and the talent rating check is then run again.
            SetNumberRatingSources(aq, (sp_EmpNumber != null ? sp_EmpNumber : sp_EmpNumbersAvg), (sp_ManNumber != null ? sp_ManNumber : sp_ManNumbersAvg),
                d_NewEmpRating.ToString(), d_NewManRating.ToString(), l_Options);
            CheckTalentRatingParamsAndUpdate();
        }

        /// <summary>
        /// Open the tapped past document
        /// </summary>
        private void Tap_PastDocuments_Tapped(object sender, EventArgs e)
        {
            // The document is found by comparing its id as a string with the grid's ClassId, which
            // DrawPastDocuments sets. If nothing matches, no page opens, and PushAsync is not
            // awaited.
            Grid g_PD = (Grid)sender;
            Documents doc_Selected = l_AssignDocuments.FirstOrDefault(f => f.DocumentId.ToString() == g_PD.ClassId);
            if (doc_Selected != null)
            {
                Navigation.PushAsync(new ViewDocument(this.DataManager, doc_Selected));
            }
        }

        /// <summary>
        /// Draw the list of past documents
        /// </summary>
        private void DrawPastDocuments()
        {
            // Layout changes run on the UI thread. Rows are appended to sl, and its existing
            // children are not cleared.
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (Documents doc in l_AssignDocuments)
                {
                    Grid g_Document = new Grid
                    {
                        ClassId = doc.DocumentId.ToString(),
                        BackgroundColor = Color.Transparent,
                        Margin = 5
                    };

                    g_Document.RowDefinitions.Add(new RowDefinition());
                    g_Document.Children.Add(new Label
                    {
                        Text = doc.FileName,
                        TextColor = this.DataManager.Options.DarkText,
                        FontFamily = this.DataManager.Options.TextFamily,
                        FontSize = 13
                    });

                    this.sl.Children.Add(g_Document);
                    // Every row shares the one tap_PastDocuments recognizer, and the sender's
                    // ClassId identifies which document was tapped.
                    g_Document.GestureRecognizers.Add(tap_PastDocuments);
                }
            });
        }
    }
}
