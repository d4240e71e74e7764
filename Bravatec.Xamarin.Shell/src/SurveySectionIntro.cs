/*
 * Shows the introduction screen for one survey section before its questions are asked. The screen
 * has a banner row with the section title laid over it, an HTML block with the section's order,
 * title and description, and a Start or Resume button. Sizes, fonts, colours and images come from
 * the DataManager options. Pressing the button pushes a SurveyQuestion page built from this
 * section, the question passed in and the answers held by the SurveyInfo page. It then removes the
 * page beneath the top of the main navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public class SurveySectionIntro : MenuContainerPage
    {
        ActivityIndicator ai_Loading;
        DataManager DataManager;
        Surveys s_parent;

        Bravatec.Xamarin.Forms.SurveyQuestionList sq;
        SurveyInfo surveyInfoPage = null;

        public int i_questionnumber;
        Bravatec.Xamarin.Forms.SurveyList surveylist;
        List<Bravatec.Xamarin.Forms.SurveyDescriptions> l_SurveyDescriptions;
        internal List<Bravatec.Xamarin.Forms.SurveyQuestionList> l_AnswerableQuestions = new List<Bravatec.Xamarin.Forms.SurveyQuestionList>();
        internal List<Bravatec.Xamarin.Forms.SurveyAnswers> l_SurveyAnswers;

        Button btn_Start;
        Button surveyAction;

        /// <summary>
        /// This empty instance is replaced by the constructor's section argument.
        /// </summary>
        Bravatec.Xamarin.Forms.SurveySectionList ssl = new Bravatec.Xamarin.Forms.SurveySectionList();

        Bravatec.Xamarin.Forms.HtmlView htmlView;

        /// <summary>
        /// The SurveyInfo argument must not be null, since its answer list decides the button text.
        /// The parent may be null.
        /// </summary>
        public SurveySectionIntro(DataManager dataManager, Surveys parent, Bravatec.Xamarin.Forms.SurveyList sl, Forms.SurveySectionList ssll, Forms.SurveyQuestionList sQues, SurveyInfo si, bool ShowBackButton = false) : base(false)
        {
            s_parent = parent;
            surveylist = sl;
            sq = sQues;
            DataManager = dataManager;

            BackgroundColor = Color.White;
            ssl = ssll;
            surveyInfoPage = si;

            // Unicode conversion runs before HTML tags are stripped for the title bar.
            Title = HelperMethods.StripHtmlFromString(surveylist.Title.ConvertUnicode());

            NavigationPage.SetHasBackButton(this, ShowBackButton);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            // A copy of the parent's descriptions, or null when there is no parent.
            l_SurveyDescriptions = parent?.l_SurveyDescriptons.ToList();

            Grid Root = new Grid
            {
                IsClippedToBounds = true
            };

            // Three rows: a fixed 125-unit banner, a star row that takes the remaining height for
            // the section text, and a fixed 52-unit row for the button.
            Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(125) });//banner
            Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });//list items
            Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(52) });//button
            Root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Added without a row, so it lands in row 0. The title label added next also goes to
            // row 0 and draws on top of the banner.
            Root.Children.Add(new FFImageLoading.Forms.CachedImage
            {
                HeightRequest = 125,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                DownsampleToViewSize = true,
                Source = dataManager.Options.SurveyBanner

            });

            //Text label
            Root.Children.Add(new FontLabel
            {
                Text = ssll.Title,
                FontSize = 22,
                FontFamily = dataManager.Options.TextFamilyBold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = dataManager.Options.SurveyBannerPrimaryText,
                Margin = new Thickness(0, 0, 0, 0)
            });

            // The cast truncates the configured size to whole pixels for the inline style.
            int baseSize = (int)DataManager.Options.SecondaryTextSize;
           
            // With order 2, title "Diet" and base size 14, the heading reads "2. Diet" at 22px and
            // the description sits in a 14px span. A null description becomes empty, and the
            // height is 65% of the main page height at construction.
            htmlView = new Bravatec.Xamarin.Forms.HtmlView
            {
 
                Text = string.Format("<span style=\"font-size: 22px\">{0}. {1}</span><div><span style=\"font-size: {2}px\">{3}</span></div>" , ssl.Order, ssl.Title.ConvertUnicode(), baseSize, ssl.Description?.ConvertUnicode() ?? ""),
                TextColor = Color.Black,
                FontFamily=this.DataManager.Options.TextFamily,
                FontSize = 22,
                BackgroundColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = Application.Current.MainPage.Height * 0.65
            };

            Root.Children.Add(htmlView, 0, 1);

            // Resume shows when answers already exist or the section's order is above 1, so only
            // section 1 with no answers shows Start.
            surveyAction = new Button
            {
                CornerRadius = 5,
                BorderColor = Color.Transparent,
                BorderWidth = 0,
                Text = surveyInfoPage.l_SurveyAnswers.Count > 0 || ssl.Order > 1 ? "Resume" : "Start",
                Margin = new Thickness(20, 5, 20, 5),
                IsVisible = true,
                TextColor = Color.White,
                BackgroundColor = dataManager.Options.Primary,
                FontFamily = this.DataManager.Options.TextFamily,
                FontSize = 15
            };
            surveyAction.Clicked += Btn_Start_Clicked;
            Root.Children.Add(surveyAction, 0, 2);

            Content = Root;
        }

        private void Btn_Start_Clicked(object sender, EventArgs e)
        {
            NextUnansweredQuestion(sq);
        }

        void NextUnansweredQuestion(Forms.SurveyQuestionList sq)
        {
            // The push is not awaited. The next line reads the entry second from the top of the
            // main page's stack, which is this page once the question page is on the stack.
            Navigation.PushAsync(new SurveyQuestion(DataManager, surveyInfoPage, sq, s_parent, surveylist, ssl, surveyInfoPage.l_SurveyAnswers));
            var page = Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 2];

            // The braced block is not tied to the if statement and runs whenever page is non-null.
            if (page == null)
                return;
            {
                Application.Current.MainPage.Navigation.RemovePage(page);
                page = null;
                GC.Collect(); // Just in case the GC is waiting for something to dump
            }
        }
        /// <summary>
        /// Exposes section fields under binding-friendly names. TitleText mirrors Title,
        /// DescriptionText is always empty and Spacing is always zero.
        /// </summary>
        public class SectionListItem : Bravatec.Xamarin.Forms.SurveySectionList
        {
            public string TitleText => Title;
            public string DescriptionText => "";
            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }
            public GridLength Spacing => new GridLength(0, GridUnitType.Absolute);
            public Color DividerColour { get; set; }
        }
    }
}
