/*
 * Shows the sections of one survey, plus a start button that moves a question counter past the
 * questions already answered. The constructor lays out a two-row grid. The disabled button goes in
 * the top row, and the list with a spinner over it goes in the bottom row; the constructor then
 * requests the sections. Each data callback starts the next request: sections first, then
 * questions, then answers. The answers request is sent before the question list is read. Once the
 * questions arrive, the section list is drawn on the main thread and the button is enabled, and
 * each click then advances i_questionnumber through l_SurveyQuestionToDraw.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp.Views.Forms;
using FFImageLoading.Svg.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SurveySection : MenuContainerPage
    {
        ListView lv_List;

        DataManager DataManager;
        private ActivityIndicator ai_Loading;
        private Surveys s_parent;

        /// <summary>
        /// Section record with display values added. TitleText mirrors Title, while DescriptionText
        /// always returns an empty string and Spacing always returns a zero-width absolute length,
        /// whatever the record holds.
        /// </summary>
        public class SectionListItem : SurveySectionList
        {
            public string TitleText
            {
                get
                {
                    return this.Title;
                }
            }

            public string DescriptionText
            {
                get
                {
                    return "";
                }
            }

            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }

            public GridLength Spacing
            {
                get
                {
                    return new GridLength(0, GridUnitType.Absolute);
                }
            }

            /// <summary>
            /// Set only under the "Loungers" branding in DrawSectionList.
            /// </summary>
            public Color DividerColour { get; set; }
        }

        Bravatec.Xamarin.Forms.SurveyList surveylist;
        /// <summary>
        /// Index into l_SurveyQuestionToDraw of the next question to read. The first click that
        /// finds answers adds their count to it, so with 3 answers it starts at 3.
        /// </summary>
        public int i_questionnumber = 0;
        /// <summary>
        /// Ensures the answer count is added to the counter at most once, however many clicks
        /// follow.
        /// </summary>
        private bool b_answersCounted = false;
        Button btn_Start;

        /// <summary>
        /// Raw sections from the first request, replaced whole when that request returns.
        /// </summary>
        internal List<SurveySectionList> l_SurveySections = new List<SurveySectionList>();
        /// <summary>
        /// Sorted SectionListItem copies of the sections, used as the list view's source.
        /// </summary>
        internal List<SurveySectionList> l_SurveySectionsToDraw;
        internal List<SurveyQuestionList> l_SurveyQuestionToDraw;

        /// <summary>
        /// Answers for this assignment. Only their count is read, and the list stays null until the
        /// answers request returns successfully.
        /// </summary>
        internal List<SurveyQuestionList> l_SurveyAnswers;
        internal enum Question_Type
        {
            YesNo,
            TrueFalse,
            MCQ_Single,
            MCQ_Multi,
            FreeType,
            DropList,
            Rating,
            Scale
        }

        /// <summary>
        /// The sections request is sent before the button is created. The button starts disabled,
        /// and only DrawSectionList enables it.
        /// </summary>
        public SurveySection(DataManager dataManager, Surveys parent, Bravatec.Xamarin.Forms.SurveyList sl) : base(false)
        {
            s_parent = parent;
            surveylist = sl;
            this.DataManager = dataManager;

            this.BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            Title = HelperMethods.StripHtmlFromString(surveylist.Title);

            if (DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            var grid = new Grid()
            {
                Padding = 0,
                RowSpacing = 0
            };
            // Row 0 sizes to the button panel; row 1 takes all remaining height for the list.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            lv_List = new ListView()
            {
                RowHeight = 40,
                BackgroundColor = Color.White,
                SeparatorVisibility = SeparatorVisibility.None
            };

            if (this.DataManager.Options.BrandingName == "Loungers")
            {
                lv_List.BackgroundColor = Color.Transparent;
            }

            lv_List.ItemTemplate = new DataTemplate(typeof(ListViewRow));

            lv_List.ItemTapped += Lv_List_ItemTapped;

            //create a new activity indicator
            ai_Loading = new ActivityIndicator
            {
                Color = DataManager.Options.ActivityIndicatorColor,
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            //add the list to the content
            grid.Children.Add(lv_List, 0, 1);
            // The spinner shares the list's cell, centred over it until the sections are drawn or
            // the question step fails.
            grid.Children.Add(ai_Loading, 0, 1);

            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_SurveySection", new List<Bravatec.Xamarin.Forms.Param>
            {
                new Bravatec.Xamarin.Forms.Param("Id ", null),
                new Bravatec.Xamarin.Forms.Param("SurveyId", surveylist.SurveyId)
            }, GetSurveySectionCompleted);

            var grid2 = new Grid()
            {
                BackgroundColor = Color.White
            };

            btn_Start = new Button
            {
                Text = "Start " + surveylist.Title,
                HeightRequest = (Device.RuntimePlatform == "iOS" ? 40 : 46),
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.SecondaryTextSize,
                BackgroundColor = DataManager.Options.MainButtonBackground,
                TextColor = Color.White,
                CornerRadius = 0,
                BorderWidth = 2,
                BorderColor = Color.Transparent,
                IsEnabled = false,
                Margin = 10,
            };

            btn_Start.Clicked += Btn_Start_Clicked;

            grid2.Children.Add(btn_Start);

            grid.Children.Add(grid2, 0, 0);

            Content = grid;
        }

        private void Btn_Start_Clicked(object sender, EventArgs e)
        {
            // If the answers have not arrived yet, nothing is added and the flag stays false, so a
            // later click adds the count instead.
            if (l_SurveyAnswers != null && !b_answersCounted)
            {
                i_questionnumber = i_questionnumber + l_SurveyAnswers.Count();
                b_answersCounted = true;
            }

            NextUnansweredQuestion();
        }

        private void NextUnansweredQuestion()
        {

            // Example: with 3 answers, the first click reads index 3 and leaves the counter at 4.
            // Each further click moves it on by one.
            var nextquestion = l_SurveyQuestionToDraw[i_questionnumber];

            // Single demands exactly one section whose Id matches the question's SectionId and
            // throws otherwise.
            var section = l_SurveySectionsToDraw.Single(s => s.Id == nextquestion.SectionId);

            i_questionnumber++;
        }
        

        /// <summary>
        /// Runs when the sections request returns. It parses the sections, then chains the question
        /// request for the same survey with SectionId passed as null.
        /// </summary>
        private void GetSurveySectionCompleted(IAsyncResult result)
        {
            try
            {
               l_SurveySections = this.DataManager.DataAccess.GetList<SurveySectionList>(result);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyQuestion", new List<Bravatec.Xamarin.Forms.Param>
                {
                    new Bravatec.Xamarin.Forms.Param("Id ", null),
                    new Bravatec.Xamarin.Forms.Param("SurveyId", surveylist.SurveyId),
                    new Bravatec.Xamarin.Forms.Param("SectionId", null)
                }, GetSurveyQuestionCompleted);
            }
            catch (Exception ex)
            {
                // A failure here ends the chain, so neither questions nor answers are requested.
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetSurveyQuestionCompleted(IAsyncResult result)
        {
            try
            {
            // The answers request is sent before this result is parsed, so it runs alongside the
            // drawing and may finish after the button is enabled.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyAnswer", new List<Bravatec.Xamarin.Forms.Param>
                {
                    new Bravatec.Xamarin.Forms.Param("Id ", null),
                    new Bravatec.Xamarin.Forms.Param("SurveyAssignId ", surveylist.SurveyAssignId),
                }, GetSurveyAnswersCompleted);

            l_SurveyQuestionToDraw = this.DataManager.DataAccess.GetList<SurveyQuestionList>(result);
            // The list view and button are updated on the UI thread because the callback need not
            // run there.
            Device.BeginInvokeOnMainThread(() =>
            {
                DrawSectionList();
            });
            }
            catch (Exception ex)
            {
                // On failure the spinner is hidden, so the page does not stay in a loading state;
                // the button stays disabled.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                });
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetSurveyAnswersCompleted(IAsyncResult result)
        {
            try
            {
                // A failed parse leaves l_SurveyAnswers null, so the start button adds nothing to
                // the counter.
                l_SurveyAnswers = this.DataManager.DataAccess.GetList<SurveyQuestionList>(result);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void DrawSectionList()
        {
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            btn_Start.IsEnabled = true;

            l_SurveySectionsToDraw = new List<SurveySectionList>();
            // Sections are shown in ascending Order, and l_SurveySectionsToDraw is rebuilt from
            // scratch on each call.
            foreach (var item in l_SurveySections.OrderBy(o => o.Order))
            {
                var section = new SectionListItem()
                {
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = Color.White,
                    Id = item.Id,
                    SurveyId = item.SurveyId,
                    Title = item.Title,
                    Description = item.Description,
                    Order = item.Order
                };

                if (DataManager.Options.BrandingName == "Loungers")
                {
                    section.DividerColour = this.DataManager.Options.DarkGrey;
                }

                this.l_SurveySectionsToDraw.Add(section);
            }

            lv_List.ItemsSource = l_SurveySectionsToDraw;
        }

        /// <summary>
        /// Clearing the selection right after a tap keeps the tapped row from staying highlighted.
        /// </summary>
        void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Walks the questions whose SectionId equals the given id.
        /// </summary>
        private void DrawQuestionList(int i_sectionId)
        {

            foreach (var q in l_SurveyQuestionToDraw
                .Where(o => o.SectionId == i_sectionId))
            {


            }
        }
    }
}
