/*
 * Shows a read-only summary of one assigned survey: its title, then each question in section order
 * with the latest recorded answer beneath it. The constructor builds the layout with a running
 * spinner and starts three chained stored-procedure calls, each begun from the previous one's
 * callback: sections, then questions, then answers. Sections and questions are kept in fields so
 * the last callback can number the questions across sections and build the labels on the main
 * thread before hiding the spinner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using ExifLib;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SurveySummary : MenuContainerPage
    {
        private DataManager DataManager;
        private SurveyList SurveyAssign;
        private StackLayout sl_Summary;
        private ActivityIndicator ai_Loader;
        private List<SurveyQuestionList> l_Questions = new List<SurveyQuestionList>();
        private List<SurveySectionList> l_Sections = new List<SurveySectionList>();
        /// <summary>
        /// The layout is built synchronously, so the page shows the title and spinner at once; the
        /// content arrives later through the callbacks.
        /// </summary>
        public SurveySummary(DataManager dataManager, SurveyList sa_SurveyAssign): base(false)
        {
            DataManager = dataManager;
            SurveyAssign = sa_SurveyAssign;
            Title = "Summary";

            //Allow back buttons
            NavigationPage.SetHasBackButton(this, true);

            //Show navigation bars
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            
            // Without a configured background image the page keeps its default background.
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            //Define Activity Indicator
            ai_Loader = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = true,
                Color = dataManager.Options.ActivityIndicatorColor
            };

            //Define Root Grid
            Grid g_Root = new Grid { Padding = 10, BackgroundColor = Color.White };
            // Row 0 holds the 45-unit title bar; row 1 takes all remaining height and is shared by
            // the scroll view and the spinner, which overlaps it while loading.
            g_Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            g_Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid g_Title = new Grid { Padding = 0, Margin = 0, BackgroundColor = dataManager.Options.SearchBackground };
            g_Title.Children.Add(new Label
            {
                Text = sa_SurveyAssign.Title,
                TextColor = DataManager.Options.DarkText,
                FontSize = 16,
                Margin = 0,
                FontFamily = DataManager.Options.TextFamily,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            });

            //Add title grid to root grid in row 0
            g_Root.Children.Add(g_Title);
            

            //Create Scroll View
            ScrollView sv = new ScrollView();

            //Define Form Stack Layout
            sl_Summary = new StackLayout();

            //Add Stacklayout to scrollview
            sv.Content = sl_Summary;

            //Add ScrollView to root grid and set to row 1
            g_Root.Children.Add(sv, 0, 1);

            //Add activity indicator to root grid and set to row 1
            g_Root.Children.Add(ai_Loader, 0, 1);

            //Set root of page to root grid
            Content = g_Root;

            // The question query starts only inside the section callback, so l_Sections is filled
            // before GetSurveyQuestionCompleted and the numbering step use it.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveySection", new List<Param> { new Param("Id", null), new Param("SurveyId", SurveyAssign.SurveyId) }, ar => {
                l_Sections = DataManager.DataAccess.GetList<SurveySectionList>(ar, true);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyQuestion", new List<Param> {
                        new Param("Id ", null),
                        new Param("SurveyId", SurveyAssign.SurveyId),
                        new Param("SectionId", null),
                        new Param("Active", 1),//1=true
                    }, GetSurveyQuestionCompleted);
            });
            
        }


        /// <summary>
        /// Stores the questions and chains the answer query, which is keyed by this assignment's
        /// SurveyAssignId rather than the survey id.
        /// </summary>
        void GetSurveyQuestionCompleted(IAsyncResult result)
        {
            l_Questions = DataManager.DataAccess.GetList<SurveyQuestionList>(result, true);
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyAnswer", new List<Param> { new Param("Id", null), new Param("SurveyAssignId", SurveyAssign.SurveyAssignId)}, GetSurveyAnswersCompleted);
        }

        /// <summary>
        /// Last step of the chain: assigns display numbers, then posts the building of the views to
        /// the main thread, where Xamarin.Forms views must be changed.
        /// </summary>
        void GetSurveyAnswersCompleted(IAsyncResult result)
        {
            var l_Answers = DataManager.DataAccess.GetList<SurveyAnswers>(result, true);

            //Start with the first order
            int nextDisplayOrder = 1;

            //Order Sections
            //Get sections starting with the lowest display order
            foreach (SurveySectionList ss in l_Sections.OrderBy(o => o.Order))
            {
                //Get questions starting with the lowest order and the current survey section
                foreach (SurveyQuestionList sq in l_Questions.Where(w => w.SectionId == ss.Id).OrderBy(o => o.QuestionOrder))
                {
                    // Numbers run on across sections in section Order, then QuestionOrder within a
                    // section. Example: section A (Order 1) with questions of QuestionOrder 2 and
                    // 5, and section B (Order 2) with one question, gives A's questions 1 and 2
                    // and B's question 3. A question whose SectionId matches no section is not
                    // numbered here.
                    sq.DisplayOrder = nextDisplayOrder;

                    //Increment display order for next set of questions
                    nextDisplayOrder++;
                }
            }
            
            //Start reading the questions starting with the display order not the question order
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (SurveyQuestionList ss in l_Questions.OrderBy(o => o.DisplayOrder))
                {
                    // Questions with no matching section are skipped, which also keeps unnumbered
                    // questions off the page. Where several answers share a question id, the last
                    // in the returned list is shown; with none the label reads just "Ans: ".
                    if (l_Sections.Where(t => t.Id == ss.SectionId).Count() > 0)
                    {
                        //Ques
                        sl_Summary.Children.Add(new Label()
                        {
                            Text = $"Q{ss.DisplayOrder.Value}: {ss.QuestionDescription}",
                            TextColor = DataManager.Options.DarkText,
                            FontSize = 14,
                            Margin = 5,
                            FontFamily = DataManager.Options.TextFamily
                        });

                        //Get answers for this question
                        var Q_ANS = l_Answers.LastOrDefault(l => l.SurveyQuestionId == ss.Id);

                        //Answer box
                        sl_Summary.Children.Add(new Label()
                        {
                            Text = $"Ans: {Q_ANS?.Answer}",
                            Margin = new Thickness(5, 5, 5, 15),
                            TextColor = DataManager.Options.DarkText,
                            FontSize = 14,
                            FontFamily = DataManager.Options.TextFamily
                        });

                        //Drop line onto form
                        sl_Summary.Children.Add(new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = DataManager.Options.LightGrey });
                    }
                }

                // The spinner is hidden only after all rows are added, since it sits over the same
                // grid row as the scroll view.
                ai_Loader.IsVisible = false;
                ai_Loader.IsRunning = false;
            });
        }

    }
}
