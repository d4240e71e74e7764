/*
 * Builds the tappable list of appraisal section headers in sl_AppraisalSections and handles a star
 * tap that sets the employee's own rating. DrawAppraisalSections clears the layout and may add an
 * Introduction header. It appends a Documents entry to the given list and adds one grid per
 * section in SectionOrder, each carrying its section id in ClassId. Tapping a header resets every
 * header's look, highlights that header and passes its id to DrawAppraisalQuestions and
 * EnableOrDisableSubmitButton. EmployeeAverageStarTapped redraws the stars, queues the answer in
 * l_UpdatedAppraisalAnswers and refreshes the section's average question if there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public partial class AppraisalsContent : MenuContainerPage
	{
		#region Appraisal Sections
		void DrawAppraisalSections(List<AppraisalSections> l_Sections)
		{
			#region sl_AppraisalSections.Children Load Up
			// Drawing the list of appraisal sections 
			sl_AppraisalSections.Children.Clear();

			// g_Intro is built on every call, but it is only placed in the layout when the checks
			// below pass.
			g_Intro = new Grid
			{
				BackgroundColor = Color.White,
				HeightRequest = 40,
				Padding = new Thickness(6, 0, 6, 0),
				ColumnSpacing = 0
			};
			g_Intro.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

			lbl_IntroTitle = new Label { TextColor = DataManager.Options.Primary, VerticalOptions = LayoutOptions.Center, FontSize = 13, HorizontalOptions = LayoutOptions.Center };
			lbl_IntroTitle.Text = "Introduction";
			g_Intro.Children.Add(lbl_IntroTitle);

			// The Introduction header is skipped for titles starting with the first prefix, for
			// multi id 692 with a title starting with "Job Chat", and when the introduction text
			// is blank.
			if (!aav_Assign.Title.StartsWith("LIVE - Half Year 2015", StringComparison.Ordinal))
			    if (!(DataManager.MultiUser.MultiId == 692 && aav_Assign.Title.StartsWith("Job Chat", StringComparison.Ordinal)))
			        if (!string.IsNullOrWhiteSpace(aav_Assign.Introduction))
			        {
				        sl_AppraisalSections.Children.Add(g_Intro);
				        DrawIntroMethod();
			        }

			// Tapping Introduction resets every header to white with Secondary text, shows the
			// intro and passes 0 as the section id to the submit button check. The loop casts each
			// child to Grid and each grid child to Label, so the layout must hold only such
			// headers.
			g_Intro.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(x => {
				foreach (Grid g_App in sl_AppraisalSections.Children)
				{
					g_App.Opacity = 1;
					
					g_App.BackgroundColor = Color.White;
					
					foreach (View l in g_App.Children)
						((Label)l).TextColor = DataManager.Options.Secondary;
				}
				
				DrawIntroMethod();

				EnableOrDisableSubmitButton(0);
			}) });

			// This adds to the caller's own list. Id -1 marks Documents, and order 999 puts it
			// after sections with a lower SectionOrder.
			l_Sections.Add(new Bravatec.Xamarin.Forms.AppraisalSections { AppraisalId = aav_Assign.AppraisalId, AppraisalSectionId = -1, SectionOrder = 999, Title = "Documents", Introduction = "" });

			Label addlabel = null;

			// If the first grid in the layout shows "Introduction", a section with that title is
			// dropped from the list so the header is not drawn twice.
			Grid mygridcontainer = (Grid)sl_AppraisalSections.Children.FirstOrDefault(f => f is Grid);

            if (mygridcontainer != null) {
                addlabel = (Label)mygridcontainer.Children.FirstOrDefault(f => f is Label);
            }


            AppraisalSections keyIntro = l_Sections.FirstOrDefault(f => f.Title == "Introduction");

            if (keyIntro != null && addlabel != null && addlabel.Text == "Introduction") {
                l_Sections.Remove(keyIntro);
            }

            foreach (AppraisalSections App in l_Sections.OrderBy(o => o.SectionOrder))
			{
				// ClassId holds the section id as text, and the tap handler parses it back, so
				// Documents yields -1.
				var g_App = new Grid
				{
					BackgroundColor = Color.White,
					HeightRequest = 40,
					Padding = new Thickness(8, 0, 8, 0),
					ColumnSpacing = 0,
					ClassId = App.AppraisalSectionId.ToString()
				};
				g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

				var lbl_Title = new Label { TextColor = DataManager.Options.Secondary, VerticalOptions = LayoutOptions.Center, FontSize = 13, HorizontalOptions = LayoutOptions.Center, ClassId = App.AppraisalSectionId.ToString() };
				lbl_Title.Text = App.Title;
				g_App.Children.Add(lbl_Title);

				sl_AppraisalSections.Children.Add(g_App);

				g_App.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(x =>
				{
					// Switching is refused while an upload runs or while answers are unsaved. It
					// is silently ignored while SpamSections is set or while answers or objectives
					// are not loaded.
					if (isUploading)
					{
						DisplayAlert("Document Uploading", "In Progress. Please wait", "OK");
					}
					else
					{
					    if (SpamSections)
						    return;

					    if (l_UpdatedAppraisalAnswers.Count > 0)
					    {
						    DisplayAlert("Unsaved answers", "Save your answers before switching sections", "OK");
					    }
					    else
					    {
						    if (l_AppraisalAnswers != null)
						    {
						        if (l_AppraisalObjectives != null)
						        {
						            // SpamSections blocks further taps until the one-shot timer
						            // clears it after one second; returning false stops the timer.
						            SpamSections = true;
						            foreach (Grid sect in sl_AppraisalSections.Children)
						            {
						                sect.Opacity = 1;

						                sect.BackgroundColor = Color.White;

						                foreach (View l in sect.Children)
						                    ((Label) l).TextColor = DataManager.Options.Secondary;
						            }

						            g_App.BackgroundColor = Color.White;

						            lbl_Title.TextColor = DataManager.Options.Primary;

						            i_SectionClicked = Int32.Parse(g_App.ClassId);
						            DrawAppraisalQuestions(Int32.Parse(g_App.ClassId));

						            EnableOrDisableSubmitButton(Int32.Parse(g_App.ClassId));

						            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
						            {
						                SpamSections = false;
						                return false;
						            });
					            }
					        }
					    }
					}
				}) });
			}

            sv_AppraialsScroller.Content = sl_AppraisalSections;

			sl_AppraisalSections.FadeTo(1, 250);
			#endregion
		}
		#endregion

		#region Employee Average Star Rating
		AppraisalAnswers EmployeeAverageStarTapped(Image img_EmpAvg, AppraisalQuestions aq, string starPic1, string starPic2, AppraisalAnswers aa_Employee, AppraisalAnswers aa_Manager)
		{
			// When the employee may not edit, the passed answer is returned untouched and nothing
			// is redrawn.
			if (!b_EmployeeEdit)
				return aa_Employee;

			var sl_Stars = (StackLayout)img_EmpAvg.Parent;
			// The rating is the number after the first underscore in ClassId, e.g. "s_3" gives 3.
			int i_Rating = Convert.ToInt32(img_EmpAvg.ClassId.Substring(img_EmpAvg.ClassId.IndexOf("_", StringComparison.Ordinal) + 1));

			// Filling the stars up to the tapped one
			foreach (Image star in sl_Stars.Children)
			{
				// Every star numbered up to the rating gets starPic2 and the rest get starPic1, so
				// tapping star 3 of 5 fills stars 1 to 3.
				if (Convert.ToInt32(star.ClassId.Substring(star.ClassId.IndexOf("_", StringComparison.Ordinal) + 1)) <= i_Rating)
					star.Source = ImageSource.FromResource(starPic2);
				else
					star.Source = ImageSource.FromResource(starPic1);
			}

			// Pending edits are searched first, then saved answers, so a repeat tap updates the
			// same object. If neither holds an answer, a new one with id 0 is made.
			aa_Employee = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);

			if (aa_Employee == null)
				aa_Employee = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);

			if (aa_Employee == null)
			{
				aa_Employee = new AppraisalAnswers
				{
					AppraisalAnswerId = 0,
					AppraisalAssignId = aav_Assign.AppraisalAssignId,
					AppraisalQuestionId = aq.AppraisalQuestionId,
					AnswerOveridden = 1,
					Comments = "",
					MultiUserId = aav_Assign.EmployeeMultiUserId
				};
			}

			aa_Employee.AnswerValue = i_Rating.ToString();
			aa_Employee.AnswerOveridden = 1;
			AddToUpdateAppraisalAnswersList(aa_Employee);

			((Label)((StackLayout)sl_Stars.Parent).Children.First(f => f is Label)).Text = "* Answer Overidden";

			// If the question's section has an average-percentage question, the first such
			// question is recomputed from the new employee answer and the manager answer.
			if (l_AppraisalQuestions.Count(c => c.QuestionType.Contains("StarRatingAveragePercentage") && c.AppraisalSectionId == aq.AppraisalSectionId) > 0)
			{
				AppraisalQuestions aq_Average = l_AppraisalQuestions.First(f => f.QuestionType.Contains("StarRatingAveragePercentage") && f.AppraisalSectionId == aq.AppraisalSectionId);
				UpdateStarRatingAveragePercentage(aq_Average, aa_Employee, aa_Manager);
			}

			return aa_Employee;
		}
		#endregion
    }
}
