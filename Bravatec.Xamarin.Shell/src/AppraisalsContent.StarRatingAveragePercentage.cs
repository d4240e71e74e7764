/*
 * Turns a star-rating average question into employee and manager star scores and shows them as
 * rows of tappable star images. UpdateStarRatingAveragePercentage reads the question IDs listed in
 * the question's parameters and turns each one's employee and manager star answer into a
 * percentage of that question's maximum. It averages those percentages and scales them to the
 * number of stars drawn. It builds both star rows once, and stored override answers replace the
 * computed averages. It then hands the results to SetStarRatingSources, which paints filled and
 * empty images. Both methods share the page's question and answer lists and the sp_EmpStarsAvg and
 * sp_ManStarsAvg rows.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System.Collections.Generic;
using Xamarin.Forms;
using System;
using System.Linq;
using Plugin.Media;

using FFImageLoading.Forms;
using Xamarin.Essentials;
using Bravatec.Xamarin.Forms.Controls;
using FFImageLoading.Transformations;
using Plugin.Media.Abstractions;
using System.Security.Cryptography;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;
using static Bravatec.Xamarin.Forms.AppraisalAssignView;
using Xamarin.Forms.Shapes;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Returns the employee score as Key and the manager score as Value, both on the 0 to
        /// i_maxScore star scale, and repaints both star rows as a side effect.
        /// </summary>
        KeyValuePair<double, double> UpdateStarRatingAveragePercentage(AppraisalQuestions aq, AppraisalAnswers aa_Emp, AppraisalAnswers aa_Man)
        {
            // Comma split gives the parameter entries and semicolon split gives sections; with
            // "5;101,102" the entries are "5;101" and "102", and the average list becomes
            // "101","102".
            List<string> l_QuestionParameters = aq.QuestionParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            List<string> l_QuestionAverageParameters = aq.QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (l_QuestionAverageParameters.Count > 1)
            {
                // Only the part after the first ';' names the questions to average; without a ';'
                // the whole parameter string stays as one element.
                l_QuestionAverageParameters = l_QuestionAverageParameters[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            // Holds the first single-character lead value found, such as "5" from "5;101", and
            // stays empty when no entry starts that way; a non-empty value later fixes the star
            // count.
            string s_ForceQuestionsEqual = "";
            foreach (string s in l_QuestionParameters)
            {
                string[] s_Params = s.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (s_Params[0].Length == 1)
                {
                    s_ForceQuestionsEqual = s_Params[0];
                    break;
                }
            }

            // Each list gets one 0 to 100 percentage per averaged question, so both lists always
            // have the same length.
            List<double> l_SelectedQuestionValues = new List<double>();
            List<double> l_SelectedQuestionValuesManager = new List<double>();
            // Becomes the number of stars drawn and the scale of the returned scores; it stays 0
            // when no listed question is a StarRatingAverage question, so no stars are drawn.
            int i_maxScore = 0;
            if (l_QuestionAverageParameters.Count > 0)
            {
                foreach (var ql in l_AppraisalQuestions)
                {
                    // IDs are matched as strings, so a list entry with spaces around the number
                    // does not match.
                    if (l_QuestionAverageParameters.Contains(ql.AppraisalQuestionId.ToString()))
                    {
                        int i_Value = 1;
                        if (ql.QuestionType.Contains("StarRatingAverage"))
                        {
                            // Five stars is the default maximum when the parameters give no other
                            // value.
                            int i_maxStars = 5;
                            if (ql.QuestionParameters.Contains(";")) // Starts with max number
                            {
                                i_maxStars = Convert.ToInt32(aq.QuestionParameters.Substring(0, 1));
                            }
                            else if (!ql.QuestionType.Contains("Average"))
                            {
                                i_maxStars = Int32.Parse(ql.QuestionParameters);
                            }
                            else // Must be StarRatingAverage with a % parameter
                            {
                                string[] sa_Params = ql.QuestionParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                i_maxStars = Int32.Parse(l_AppraisalQuestions.Single(s => s.AppraisalQuestionId.ToString() == sa_Params.First()).QuestionParameters);
                            }

                            // A pending, unsaved edit wins over the saved answer, so stars tapped
                            // since the last save already count toward the average.
                            var aa = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == ql.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                            if (aa == null)
                            {
                                aa = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == ql.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                            }
                            // A missing or non-numeric answer counts as 0 rather than being left
                            // out, so it pulls the average down.
                            int i_AnswerValue = 0;
                            if (aa != null)
                            {
                                Int32.TryParse(aa.AnswerValue, out i_AnswerValue);
                            }

                            // For example, 3 stars out of 5 gives 60.
                            double d_ScorePercentage = ((double)i_AnswerValue / (i_maxStars)) * 100;
                            l_SelectedQuestionValues.Add(d_ScorePercentage);

                            var aaM = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == ql.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
                            if (aaM == null)
                            {
                                aaM = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == ql.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
                            }
                            int i_AnswerValueM = 0;
                            if (aaM != null)
                            {
                                Int32.TryParse(aaM.AnswerValue, out i_AnswerValueM);
                            }

                            double d_ScorePercentageMan = ((double)i_AnswerValueM / (i_maxStars)) * 100;
                            l_SelectedQuestionValuesManager.Add(d_ScorePercentageMan);

                            // Without a forced value the scale becomes the largest whole-number
                            // QuestionParameters of any question in the appraisal, not only the
                            // averaged ones; values such as "5;101" do not parse and are ignored.
                            if (ql.QuestionParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList().Count > 0 && s_ForceQuestionsEqual == "")
                            {
                                foreach (var aqa in l_AppraisalQuestions)
                                {
                                    // i_Value is only scratch space for the parse here.
                                    if (Int32.TryParse(aqa.QuestionParameters, out i_Value))
                                    {
                                        if (i_Value > i_maxScore)
                                        {
                                            i_maxScore = i_Value;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With a forced value such as "5", every averaged question is
                                // shown on a 5-star scale.
                                i_maxScore = Convert.ToInt32(s_ForceQuestionsEqual);
                            }
                        }
                    }
                }
            }

            // The rows are filled only while the employee row is empty, so later calls only
            // recompute scores and repaint existing images.
            if (sp_EmpStarsAvg.Children.Count == 0)
            {
                // Single throws unless exactly one section has this ID; the section is handed to
                // UpdateSpiritTalentRating after each tap.
                AppraisalSections as_Talent = l_AppraisalSections.Single(s => s.AppraisalSectionId == aq.AppraisalSectionId);
                for (int is_Star = 0; is_Star < i_maxScore; is_Star++)
                {
                    // starPic1 is the empty image and starPic2 the filled one; two branding checks
                    // swap in other image pairs.
                    string starPic1 = "Bravatec.Xamarin.Shell.Images.Star1.png";
                    string starPic2 = "Bravatec.Xamarin.Shell.Images.Star2.png";
                    if (DataManager.Options.BrandingName == "pritedex" || DataManager.MultiUser.MultiId == 29712)
                    {
                        starPic1 = "Bravatec.Xamarin.Shell.Images.PriteDexHeart1.png";
                        starPic2 = "Bravatec.Xamarin.Shell.Images.PriteDexHeart2.png";
                    }
                    else if (DataManager.Options.BrandingName == "TordetroAcademy" || DataManager.MultiUser.MultiId == 15990)
                    {
                        starPic1 = "Bravatec.Xamarin.Shell.Images.TordetroStar1.png";
                        starPic2 = "Bravatec.Xamarin.Shell.Images.TordetroStar2.png";
                    }

                    // The ClassId ends with "_" and the 1-based star position, for example
                    // "imgEmpStar123_4", and the tap handler parses the 4 back out.
                    Image img_Emp = new Image()
                    {
                        ClassId = "imgEmpStar" + aq.AppraisalQuestionId.ToString() + "_" + (is_Star + 1).ToString(),
                        Source = ImageSource.FromResource(starPic1)
                    };
                    // A narrow scroller, under 325 wide, or a desktop platform gets a fixed
                    // 35-unit image height.
                    if (sv_AppraialsScroller.Width < 325 || Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "UWP")
                    {
                        img_Emp.HeightRequest = 35;
                    }
                    img_Emp.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command((x) =>
                        {
                            // Taps do nothing unless the employee is in edit mode.
                            if (b_EmployeeEdit)
                            {
                                StackLayout sp_Starrr = (StackLayout)img_Emp.Parent;
                                // The tapped position is everything after the first "_", so the
                                // question ID in front of it does not matter.
                                int i_SelectedRating = Convert.ToInt32(img_Emp.ClassId.Substring(img_Emp.ClassId.IndexOf("_", StringComparison.Ordinal) + 1));
                                foreach (var sp in sp_Starrr.Children)
                                {
                                    int starRating = Convert.ToInt32(sp.ClassId.Substring(sp.ClassId.IndexOf("_", StringComparison.Ordinal) + 1));
                                    // Tapping star 3 of 5 fills stars 1 to 3 and empties stars 4
                                    // and 5.
                                    if (starRating <= i_SelectedRating)
                                    {
                                        ((Image)sp).Source = ImageSource.FromResource(starPic2);
                                    }
                                    else
                                    {
                                        ((Image)sp).Source = ImageSource.FromResource(starPic1);
                                    }
                                }

                                // After repainting, UpdateSpiritTalentRating recomputes from the
                                // section, which makes a tap change the result.
                                UpdateSpiritTalentRating(as_Talent);
                            }
                        })
                    });
                    sp_EmpStarsAvg.Children.Add(img_Emp);

                    // The manager row mirrors the employee row, with its own ClassId prefix and
                    // gated by manager edit mode.
                    Image img_Man = new Image()
                    {
                        ClassId = "imgManStar" + aq.AppraisalQuestionId.ToString() + "_" + (is_Star + 1).ToString(),
                        Source = ImageSource.FromResource(starPic1)
                    };
                    if (sv_AppraialsScroller.Width < 325 || Device.RuntimePlatform == "WPF" || Device.RuntimePlatform == "UWP")
                    {
                        img_Man.HeightRequest = 35;
                    }
                    img_Man.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command((x) =>
                        {
                            if (b_ManagerEdit)
                            {
                                StackLayout sp_List = (StackLayout)img_Man.Parent;
                                int i_SelectedRating = Convert.ToInt32(img_Man.ClassId.Substring(img_Man.ClassId.IndexOf("_", StringComparison.Ordinal) + 1));
                                foreach (var sp in sp_List.Children)
                                {
                                    int starRating = Convert.ToInt32(sp.ClassId.Substring(sp.ClassId.IndexOf("_", StringComparison.Ordinal) + 1));
                                    if (starRating <= i_SelectedRating)
                                    {
                                        ((Image)sp).Source = ImageSource.FromResource(starPic2);
                                    }
                                    else
                                    {
                                        ((Image)sp).Source = ImageSource.FromResource(starPic1);
                                    }
                                }

                                UpdateSpiritTalentRating(as_Talent);
                            }
                        })
                    });
                    sp_ManStarsAvg.Children.Add(img_Man);
                }

                // For one branding, both rows are disabled after being built, so their stars can't
                // be tapped.
                if (aq.QuestionType.Contains("StarRatingAverage"))
                {
                    if (DataManager.Options.BrandingName == "pritedex")
                    {
                        sp_EmpStarsAvg.IsEnabled = false;
                        sp_ManStarsAvg.IsEnabled = false;
                    }
                }
            }

            // Percentages
            double d_AveragePercentage = 0;
            double d_AveragePercentageM = 0;
            int i_EmpO = 0;
            int i_ManO = 0;

            if (l_SelectedQuestionValues.Count > 0)
            {
                // With percentages 60 and 80 on a 5-star scale, the average 70 gives 70 / 100 * 5
                // = 3.5; the employee value is kept unrounded.
                d_AveragePercentage = Math.Round((l_SelectedQuestionValues.Average()), 0) / 100 * (i_maxScore);
            }
            if (l_SelectedQuestionValuesManager.Count > 0)
            {
                // The manager value is rounded again after scaling, so 3.5 becomes 4, because
                // Math.Round rounds ties to even by default.
                d_AveragePercentageM = Math.Round((Math.Round((l_SelectedQuestionValuesManager.Average()), 0) / 100) * (i_maxScore));
            }

            // Overridden answer ?
            var aaEmp = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
            if (aaEmp == null)
            {
                aaEmp = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
            }
            // An employee answer flagged AnswerOveridden = 1 replaces the computed average with
            // its own AnswerValue; a non-numeric value gives 0.
            if (aaEmp != null && aaEmp.AnswerOveridden.HasValue && (aaEmp.AnswerOveridden.Value == 1))
            {
                double.TryParse(aaEmp.AnswerValue, out d_AveragePercentage);
                i_EmpO = 1;
            }

            // Pending manager edits again take priority over saved ones when looking for an
            // override.
            var aaMan = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
            if (aaMan == null)
            {
                aaMan = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
            }
            if (aaMan != null && aaMan.AnswerOveridden.HasValue && (aaMan.AnswerOveridden.Value == 1))
            {
                double.TryParse(aaMan.AnswerValue, out d_AveragePercentageM);
                i_ManO = 1;
            }

            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 shows 2
            // stars and 3.5 shows 4.
            int i_AveragePercentage = Convert.ToInt32(d_AveragePercentage);
            int i_AveragePercentageM = Convert.ToInt32(d_AveragePercentageM);

            // An empty ObjectiveNo is passed, because these rows are not tied to an objective.
            SetStarRatingSources(aq, sp_EmpStarsAvg, sp_ManStarsAvg,
                i_AveragePercentage.ToString(), i_AveragePercentageM.ToString(),
                "",
                i_EmpO, i_ManO);

            // The returned employee score may differ from the stars shown, for example 3.5
            // returned against 4 stars painted.
            return new KeyValuePair<double, double>(d_AveragePercentage, d_AveragePercentageM);
        }

        /// <summary>
        /// Paints star rows from answer strings: the leading number of each answer is the
        /// filled-star count, and an overridden row is marked but left unpainted.
        /// </summary>
        void SetStarRatingSources(AppraisalQuestions aq, StackLayout sp_ES, StackLayout sp_MS, string EmployeeAnswer, string ManagerAnswer, string ObjectiveNo, int i_EmpOverridden, int i_ManOveridden)
        {
            int i_EmpStarCount = 0;
            int i_MngStarCount = 0;

            // Answers may carry more after a '~' or '¬'; only the text before the first of each is
            // taken, so "4~text" gives "4".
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

            // Requires sp_ES to sit inside a StackLayout that contains a Label; First throws
            // otherwise.
            if (i_EmpOverridden == 1)
            {
                ((Label)(((StackLayout)sp_ES.Parent).Children.First(f => f is Label))).Text = "* Answer Overidden";
            }
            if (i_ManOveridden == 1)
            {
                ((Label)(((StackLayout)sp_MS.Parent).Children.First(f => f is Label))).Text = "* Answer Overidden";
            }
            
            // A count that doesn't parse becomes 0, which paints every star empty.
            Int32.TryParse(EmployeeAnswer, out i_EmpStarCount);
            Int32.TryParse(ManagerAnswer, out i_MngStarCount);

            // An overridden row keeps its current images, so only the marker label shows the
            // override.
            if (i_EmpOverridden == 0)
            {
                for (int i_ES = 0; i_ES < sp_ES.Children.Count; i_ES++)
                {
                    // MultiId 39927 uses its own image pair and also writes a description of the
                    // count into lbl_EmpStarDesc when that label exists.
                    if (DataManager.MultiUser.MultiId != 39927)
                    {
                        if (DataManager.Options.BrandingName == "pritedex" || DataManager.MultiUser.MultiId == 29712)
                        {
                            // Index i_ES is 0-based, so a count of 3 fills indexes 0 to 2 with the
                            // second image and leaves the rest on the first.
                            if (i_EmpStarCount <= i_ES)
                            {
                                ((Image)sp_ES.Children[i_ES]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PriteDexHeart1.png");
                            }
                            else
                            {
                                ((Image)sp_ES.Children[i_ES]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PriteDexHeart2.png");
                            }
                        }
                        else if (DataManager.Options.BrandingName == "TordetroAcademy" || DataManager.MultiUser.MultiId == 15990)
                        {
                            if (i_EmpStarCount <= i_ES)
                            {
                                ((Image)sp_ES.Children[i_ES]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TordetroStar1.png");
                            }
                            else
                            {
                                ((Image)sp_ES.Children[i_ES]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TordetroStar2.png");
                            }
                        }
                        else
                        {
                            if (i_EmpStarCount <= i_ES)
                            {
                                ((Image)sp_ES.Children[i_ES]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star1.png");
                            }
                            else
                            {
                                ((Image)sp_ES.Children[i_ES]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star2.png");
                            }
                        }
                    }
                    else
                    {
                        if (i_EmpStarCount <= i_ES)
                        {
                            ((Image)sp_ES.Children[i_ES]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.spiritstar.png");
                        }
                        else
                        {
                            ((Image)sp_ES.Children[i_ES]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.spiritstar2.png");
                        }

                        // A count of 0 clears the description instead of asking
                        // GetSpiritAppraisalStarDescription for it.
                        if (i_EmpStarCount > 0)
                        {
                            if (lbl_EmpStarDesc != null) { lbl_EmpStarDesc.Text = GetSpiritAppraisalStarDescription(i_EmpStarCount); }
                        }
                        else
                        {
                            if (lbl_EmpStarDesc != null) { lbl_EmpStarDesc.Text = ""; }
                        }
                    }
                }
            }
           
            // The manager row follows the same rules, using i_MngStarCount and lbl_ManStarDesc.
            if (i_ManOveridden == 0)
            {
                for (int i_MS = 0; i_MS < sp_MS.Children.Count; i_MS++)
                {
                    if (DataManager.MultiUser.MultiId != 39927)
                    {
                        if (DataManager.Options.BrandingName == "pritedex" || DataManager.MultiUser.MultiId == 29712)
                        {
                            // As with the employee row, a star at index i_MS is filled only when
                            // the count is greater than that index.
                            if (i_MngStarCount <= i_MS)
                            {
                                ((Image)sp_MS.Children[i_MS]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PriteDexHeart1.png");
                            }
                            else
                            {
                                ((Image)sp_MS.Children[i_MS]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PriteDexHeart2.png");
                            }
                        }
                        else if (DataManager.Options.BrandingName == "TordetroAcademy" || DataManager.MultiUser.MultiId == 15990)
                        {
                            if (i_MngStarCount <= i_MS)
                            {
                                ((Image)sp_MS.Children[i_MS]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TordetroStar1.png");
                            }
                            else
                            {
                                ((Image)sp_MS.Children[i_MS]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TordetroStar2.png");
                            }
                        }
                        else
                        {
                            if (i_MngStarCount <= i_MS)
                            {
                                ((Image)sp_MS.Children[i_MS]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star1.png");
                            }
                            else
                            {
                                ((Image)sp_MS.Children[i_MS]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star2.png");
                            }
                        }
                    }
                    else
                    {
                        if (i_MngStarCount <= i_MS)
                        {
                            ((Image)sp_MS.Children[i_MS]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.spiritstar.png");
                        }
                        else
                        {
                            ((Image)sp_MS.Children[i_MS]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.spiritstar2.png");
                        }

                        // The manager description is only written when lbl_ManStarDesc exists and
                        // the count is above 0; otherwise it is blanked.
                        if (i_MngStarCount > 0)
                        {
                            if (lbl_ManStarDesc != null) { lbl_ManStarDesc.Text = GetSpiritAppraisalStarDescription(i_MngStarCount); }
                        }
                        else
                        {
                            if (lbl_ManStarDesc != null) { lbl_ManStarDesc.Text = ""; }
                        }
                    }
                }
            }
        }
    }
}
