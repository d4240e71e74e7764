/*
 * Builds the option list for one appraisal question. Each option in the question's
 * semicolon-separated parameters becomes a row with a highlight box, a radio image and a tappable
 * label, and a tap changes that row's look and writes the choice back. In single-select mode a tap
 * stores the option's text as the answer value, or as the objective's Status. In multi-select mode
 * the answer value holds a semicolon-terminated list, capped by an optional MaxAns parameter. A
 * row's three controls share a ClassId of question id plus row number, which lets a tap find them
 * again, and for one MultiUser some questions also enable or hide controls elsewhere on the page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
namespace Bravatec.Xamarin.Shell
{
    public class RadioButtons : Grid
    {
        /// <summary>
        /// Label colours for chosen and unchosen options; the constructor may override both from
        /// the branding.
        /// </summary>
        Color SelectedColor = Color.White;
        Color UnselectedColor = Color.Black;
        DataManager DataManager;
        /// <summary>
        /// Answers already chosen when the control is built, used only to mark the initial
        /// multi-select rows.
        /// </summary>
        string[] sa_Answers;
        AppraisalsContent ac_Current;
        AppraisalObjectives ao_Current;
        /// <summary>
        /// Cap on selected options, read from a leading MaxAns: parameter; 0 means no cap, since
        /// the tap handler checks it only when it is above zero.
        /// </summary>
        int i_MaxAns;
        /// <summary>
        /// Recomputed on every tap; while true, a tap can deselect an option but cannot select a
        /// new one.
        /// </summary>
        bool b_ReachedMax;

        /// <summary>
        /// Holds every row; the tap handler searches its children by type and ClassId, so all rows
        /// must stay in this one grid.
        /// </summary>
        Grid g_Container;

        public RadioButtons(DataManager dataManager, AppraisalsContent ac, string Params, bool SingleSelect, AppraisalQuestions aq, AppraisalAnswers aa_CurrentAns, AppraisalObjectives ao, bool b_Employee, bool b_EmployeeEdit, bool b_ManagerEdit)
        {
            DataManager = dataManager;
            ac_Current = ac;
            this.BackgroundColor = DataManager.Options.Transparent;
            this.Padding = 0;
            // Row counter and ClassId suffix; it is raised before each row is placed, so the first
            // option lands in row 1 and row 0 stays empty.
            int i = 0;
            ao_Current = ao;

            if (new String[] { "Loungers", "BRAVATECMobileConsole" }.Contains(DataManager.Options.BrandingName))
            {
                SelectedColor = Color.Gray;
                UnselectedColor = Color.Black;
            }
            else
            {
                UnselectedColor = DataManager.Options.DarkText;
            }

            // A missing answer is made here only when there is no objective, with id 0 and the
            // employee's or manager's MultiUserId chosen by b_Employee; with an objective it stays
            // null.
            if (aa_CurrentAns == null)
            {
                if (ao_Current == null)
                {
                    aa_CurrentAns = new AppraisalAnswers()
                    { AppraisalAnswerId = 0, AppraisalAssignId = ac_Current.aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, AnswerOveridden = 0, Comments = "" };
                    if (b_Employee)
                    {
                        aa_CurrentAns.MultiUserId = ac_Current.aav_Assign.EmployeeMultiUserId;
                    }
                    else
                    {
                        aa_CurrentAns.MultiUserId = ac_Current.aav_Assign.ManagerMultiUserId;
                    }
                }
            }

            // Everything from the first '~' on is cut off and written back to aq, so the question
            // object itself changes, e.g. 'Red;Blue~x' becomes 'Red;Blue'.
            if (aq.QuestionParameters.Contains("~"))
            {
                aq.QuestionParameters.Substring(aq.QuestionParameters.IndexOf("~"));
                aq.QuestionParameters = aq.QuestionParameters.Substring(0, aq.QuestionParameters.IndexOf("~"));
            }
            // Empty pieces from doubled or trailing semicolons are dropped.
            string[] Parameters = aq.QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            if (SingleSelect == false)
            {
                if (aa_CurrentAns != null)
                {
                    if (aa_CurrentAns.AnswerValue != null)
                    {
                        sa_Answers = aa_CurrentAns.AnswerValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
                // MaxAns is read only when it is the first parameter, e.g. 'MaxAns:2;A;B;C' gives
                // i_MaxAns 2 and the options A, B and C; Single then needs exactly one such entry.
                if (Parameters.First().StartsWith("MaxAns:"))
                {
                    i_MaxAns = int.Parse(Parameters.Single(s => s.StartsWith("MaxAns:")).Substring(7));
                    Parameters = Parameters.Where(w => !w.StartsWith("MaxAns:")).ToArray();
                }
            }

            g_Container = new Grid() { RowSpacing = 0 };
            g_Container.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30) });
            g_Container.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            foreach (string s in Parameters)
            {
                i++;
                Color c_Custom = DataManager.Options.DarkText;
                string s_Par = s;
                // An option may carry a colour, e.g. 'High(#FF0000)' splits into the text 'High'
                // and the colour '#FF0000'.
                if (s.Contains("(#"))
                {
                    string[] sa = s.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                    s_Par = sa[0];
                    c_Custom = Color.FromHex(sa[1]);
                }

                g_Container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                // The box spans both columns behind the image and label and acts as the highlight,
                // shown by setting Opacity to 1; a white nav bar colour is swapped for black.
                BoxView bv = new BoxView() { ClassId = aq.AppraisalQuestionId.ToString()+"_"+ i.ToString(), BackgroundColor = DataManager.Options.NavBarBackground == Color.FromHex("FFFFFF") ? Color.Black : DataManager.Options.NavBarBackground, Opacity = 0 };
                Image img = new Image()
                {
                    ClassId = aq.AppraisalQuestionId.ToString() + "_" + i.ToString(),
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 15,
                    HeightRequest = 15,
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png")
                };
                Label lbl_Param = new Label() { ClassId = aq.AppraisalQuestionId.ToString() + "_" + i.ToString(), Text = s_Par, FontFamily = "Verdana", FontSize = 13, TextColor = UnselectedColor, VerticalTextAlignment = TextAlignment.Center };

                // The box covers columns 0 to 1 of row i; the image and label are added after it
                // so they draw on top of it.
                g_Container.Children.Add(bv, 0, 2, i, i + 1);
                g_Container.Children.Add(img, 0, i);

                g_Container.Children.Add(lbl_Param, 1, i);

                // For the starting state, single select compares the option text with the answer
                // value, or with the objective's Status when an objective is given; multi select
                // marks each option found in sa_Answers.
                if (SingleSelect == true)
                {
                    if (ao_Current == null)
                    {
                        if (aa_CurrentAns != null)
                        {
                            if (aa_CurrentAns.AnswerValue == s_Par)
                            {
                                bv.Opacity = 1;
                                lbl_Param.TextColor = SelectedColor;
                                img.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png");
                            }
                        }
                    }
                    else
                    {
                        if (ao_Current.Status == s_Par)
                        {
                            bv.Opacity = 1;
                            lbl_Param.TextColor = SelectedColor;
                            img.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png");
                        }
                    }
                }
                else
                {
                    if (aa_CurrentAns != null)
                    {
                        if (sa_Answers != null)
                        {
                            foreach (string sa in sa_Answers)
                            {
                                if (sa == s_Par)
                                {
                                    bv.Opacity = 1;
                                    lbl_Param.TextColor = SelectedColor;
                                    img.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png");
                                }
                            }
                        }
                    }
                }

                lbl_Param.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command((x) =>
                    {
                        // Taps do nothing unless the viewer's role may edit: an employee with
                        // b_EmployeeEdit, or a manager with b_ManagerEdit.
                        if ((b_Employee == true && b_EmployeeEdit == true) || (b_Employee == false && b_ManagerEdit == true))
                        {
                            b_ReachedMax = false;
                            if (aa_CurrentAns != null)
                            {
                                if (aa_CurrentAns.AnswerValue != null)
                                {
                                    // The cap counts the answers stored now, e.g. with MaxAns 2
                                    // and the value 'A;B;' the count is 2, so new selections are
                                    // blocked until one is removed.
                                    if (i_MaxAns > 0)
                                    {
                                        if (aa_CurrentAns.AnswerValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Length == i_MaxAns)
                                        {
                                            b_ReachedMax = true;
                                        }
                                    }
                                }
                            }
                            // The tapped row's ClassId, e.g. '15_3' for question 15, row 3, picks
                            // out its box, label and image in the three passes below.
                            string s_ClassId = lbl_Param.ClassId;
                            bool b_Deselect = false;
                            // Types are matched by name suffix, and the bottom spacer BoxView has
                            // no ClassId, so it is left out.
                            foreach (BoxView c in g_Container.Children.Where(w => w.GetType().ToString().EndsWith("BoxView") && ((BoxView)w).ClassId != null))
                            {
                                if (SingleSelect == true)
                                {
                                    if (((BoxView)c).ClassId == s_ClassId)
                                    {
                                        ((BoxView)c).Opacity = 1;
                                    }
                                    else
                                    {
                                        ((BoxView)c).Opacity = 0;
                                    }
                                }
                                else
                                {
                                    // Multi select toggles only the tapped box; b_Deselect records
                                    // that this tap removed a selection, which the image pass
                                    // needs.
                                    if (((BoxView)c).ClassId == s_ClassId)
                                    {
                                        if (((BoxView)c).Opacity == 1)
                                        {
                                            ((BoxView)c).Opacity = 0;
                                            b_Deselect = true;
                                        }
                                        else
                                        {
                                            if (b_ReachedMax == false)
                                            {
                                                ((BoxView)c).Opacity = 1;
                                            }
                                        }
                                    }
                                }
                            }
                            // In single select the tapped label's text is stored as the answer or
                            // as the objective's Status and queued, and every other label is reset
                            // to UnselectedColor.
                            foreach (Label l in g_Container.Children.Where(w => w.GetType().ToString().EndsWith("Label")))
                            {
                                if (SingleSelect == true)
                                {
                                    if (((Label)l).ClassId == s_ClassId)
                                    {
                                        ((Label)l).TextColor = SelectedColor;
                                        if (ao_Current == null)
                                        {
                                            aa_CurrentAns.AnswerValue = l.Text;
                                            ac_Current.AddToUpdateAppraisalAnswersList(aa_CurrentAns);
                                        }
                                        else
                                        {
                                            ao_Current.Status = l.Text;
                                            ac_Current.AddToUpdateAppraisalObjectivesList(ao_Current);
                                        }
                                    }
                                    else
                                    {
                                        ((Label)l).TextColor = UnselectedColor;
                                    }
                                }
                                else
                                {
                                    if (((Label)l).ClassId == s_ClassId)
                                    {
                                        // The selected state is read from the label colour, so
                                        // toggling depends on SelectedColor and UnselectedColor
                                        // being different.
                                        if (((Label)l).TextColor == SelectedColor)
                                        {
                                            ((Label)l).TextColor = UnselectedColor;
                                            if (ao_Current == null)
                                            {
                                                // Rebuilds the list without the tapped text and
                                                // keeps every entry ';'-terminated, e.g. 'A;B;C;'
                                                // minus B gives 'A;C;'; in multi select an objective
                                                // is never changed.
                                                aa_CurrentAns.AnswerValue = string.Concat(aa_CurrentAns.AnswerValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(v => v != l.Text).Select(v => v + ";"));
                                                ac_Current.AddToUpdateAppraisalAnswersList(aa_CurrentAns);
                                            }
                                        }
                                        else
                                        {
                                            if (b_ReachedMax == false)
                                            {
                                                ((Label)l).TextColor = SelectedColor;
                                                if (ao_Current == null)
                                                {
                                                    // Appends in tap order, and a null AnswerValue
                                                    // concatenates as empty, so the first pick gives
                                                    // e.g. 'A;'.
                                                    aa_CurrentAns.AnswerValue = aa_CurrentAns.AnswerValue + l.Text + ";";
                                                    ac_Current.AddToUpdateAppraisalAnswersList(aa_CurrentAns);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            foreach (Image im in g_Container.Children.Where(w => w.GetType().ToString().EndsWith("Image")))
                            {
                                if (SingleSelect == true)
                                {
                                    if (((Image)im).ClassId == s_ClassId)
                                    {
                                        ((Image)im).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png");
                                    }
                                    else
                                    {
                                        ((Image)im).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                                    }
                                }
                                else
                                {
                                    // The image follows b_Deselect, not the label colour: it turns
                                    // back to the plain radio when this tap removed a selection,
                                    // and shows the selected radio when the cap allows a new one.
                                    if (((Image)im).ClassId == s_ClassId && b_Deselect == true)
                                    {
                                        ((Image)im).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                                    }
                                    else
                                    {
                                        if (b_ReachedMax == false)
                                        {
                                            if (((Image)im).ClassId == s_ClassId)
                                            {
                                                ((Image)im).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png");
                                            }
                                        }
                                    }
                                }
                            }
                            // Page rules for the MultiUser whose MultiId is 29517. They walk three
                            // parents up to the question's grid and then to its siblings in the
                            // enclosing StackLayout, so they depend on that exact layout.
                            if (((MultiUser)dataManager.MultiUser).MultiId == 29517)
                            {
                                if (aq.Title.StartsWith("Document Type"))
                                {
                                    Grid g_Topic = this.Parent.Parent.Parent as Grid;
                                    StackLayout sl_QuestTop = g_Topic.Parent as StackLayout;
                                    Int32 i_Index = sl_QuestTop.Children.IndexOf(g_Topic);
                                    // Takes the first DatePicker (an ExtendedDatePicker also
                                    // matches by name) in the first Grid of the first StackLayout
                                    // of the next question's grid.
                                    DatePicker dp = ((((sl_QuestTop.Children[i_Index + 1] as Grid).Children.First() as StackLayout).Children.First(f => f.GetType().ToString().EndsWith("Grid")) as Grid).Children.First(f => f.GetType().ToString().Replace("Extended", "").EndsWith("DatePicker"))) as DatePicker;
                                    // Only this exact answer text enables the date; any other
                                    // choice disables it and sets it to DateTime.MinValue.
                                    if (aa_CurrentAns.AnswerValue == "Non UK Passport and Visa - Visa is Valid (not expired)")
                                    {
                                        dp.IsEnabled = true;
                                    }
                                    else
                                    {
                                        dp.IsEnabled = false;
                                        dp.Date = DateTime.MinValue;
                                    }
                                }
                                if (aq.Title.StartsWith("Does this require additional focus?"))
                                {
                                    Grid g_Topic = this.Parent.Parent.Parent as Grid;
                                    StackLayout sl_QuestTop = g_Topic.Parent as StackLayout;
                                    Int32 i_Index = sl_QuestTop.Children.IndexOf(g_Topic);
                                    // Every Grid after this question in the same StackLayout is
                                    // shown only when the answer is exactly 'Yes', and hidden
                                    // otherwise.
                                    foreach (Grid f in sl_QuestTop.Children.Where(w => w.GetType().ToString().EndsWith("Grid")))
                                    {
                                        if (sl_QuestTop.Children.IndexOf(f) > i_Index)
                                        {
                                            if (aa_CurrentAns.AnswerValue == "Yes")
                                            {
                                                f.IsVisible = true;
                                            }
                                            else
                                            {
                                                f.IsVisible = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    })
                });
            }

            // After the loop i is the last option row, so the spacer takes the next row; having no
            // ClassId keeps it out of the tap handler's BoxView search.
            i++; // to add space at the bottom
            g_Container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Container.Children.Add(new BoxView() { BackgroundColor = DataManager.Options.DarkGrey, HeightRequest = 2 }, 0, 2, i, i + 1);
            this.Children.Add(g_Container);
        }
    }
}
