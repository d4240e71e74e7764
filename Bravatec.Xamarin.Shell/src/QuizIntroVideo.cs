/*
 * Holds the quiz context it is given only to pass it unchanged to QuizSurveyQuestion, while one
 * WebView shows the first URL and then the second. b_ShowingSecond records which step the page is
 * on. The NEXT button therefore either moves to the second video or, once there, leaves for the
 * questions. A blank first URL starts on the second step, and a blank second URL makes the first
 * NEXT go straight to the questions.
 */
using System;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Plays the quiz intro video and then the round's video (both in a WebView) before the questions of the round.
	/// Opened by QuizRoundIntro "START"; "NEXT" goes from the first video to the second, then to QuizSurveyQuestion.
	/// </summary>
	public class QuizIntroVideo : ContentPage
	{
		private DataManager dataManager;
		private SurveyDescriptions sd_Survey;
		private SurveySectionList ss_Round;
		private Generic_SurveyAssign ga_Assign;
		private Generic_Configuration gc_Team;
		private SurveyQuestionList sq_Resume;

		private string s_SecondURL;
		private bool b_ShowingSecond;

		private WebView wv_Video;
		private Button btn_Next;

		public QuizIntroVideo(DataManager dm, string s_FirstURL, string s_SecondURL, SurveyDescriptions currentSurvey, SurveySectionList ss_CurrentRound, Generic_SurveyAssign currentAssign, Generic_Configuration gc_YourTeam, string s_DeviceVersion, SurveyQuestionList sq_ResumeQuestion)
		{
			dataManager = dm;
			sd_Survey = currentSurvey;
			ss_Round = ss_CurrentRound;
			ga_Assign = currentAssign;
			gc_Team = gc_YourTeam;
			sq_Resume = sq_ResumeQuestion;
			this.s_SecondURL = s_SecondURL;

			Title = ss_CurrentRound?.Title ?? currentSurvey.Title;
			// The navigation bar is shown on iOS only.
			NavigationPage.SetHasNavigationBar(this, Device.RuntimePlatform == Device.iOS);
			BackgroundColor = dm.Options.QuizPrimaryBGColor;

			Grid g_Main = new Grid { RowSpacing = 0, Padding = 0 };
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			// The video fills all the height above a fixed 80-unit strip that holds the NEXT
			// button.
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Absolute) });

			wv_Video = new WebView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			g_Main.Children.Add(wv_Video, 0, 0);

			btn_Next = new Button
			{
				BackgroundColor = dm.Options.QuizSecondaryColor,
				TextColor = dm.Options.QuizButtonText,
				Text = "NEXT",
				CornerRadius = 5,
				HeightRequest = 40,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(25, 0, 25, 0),
				FontFamily = dm.Options.QuizFontFamily
			};
			btn_Next.Clicked += Btn_Next_Clicked;
			g_Main.Children.Add(btn_Next, 0, 1);

			Content = g_Main;

			if (!string.IsNullOrWhiteSpace(s_FirstURL))
			{
				wv_Video.Source = new UrlWebViewSource { Url = s_FirstURL };
			}
			else
			{
				ShowSecondVideo();
			}
		}

		/// <summary>
		/// Sets the flag even when the second URL is blank, so the next tap leaves the page. The
		/// WebView then keeps whatever it last showed, which is nothing if the first URL was blank
		/// too.
		/// </summary>
		private void ShowSecondVideo()
		{
			b_ShowingSecond = true;
			if (!string.IsNullOrWhiteSpace(s_SecondURL))
			{
				wv_Video.Source = new UrlWebViewSource { Url = s_SecondURL };
			}
		}

		private async void Btn_Next_Clicked(object sender, EventArgs e)
		{
			if (!b_ShowingSecond && !string.IsNullOrWhiteSpace(s_SecondURL))
			{
				ShowSecondVideo();
				return;
			}

			// The button is disabled before pushing so repeated taps cannot push the question page
			// twice. The WebView is pointed at about:blank so the video stops playing on the page
			// left in the stack.
			btn_Next.IsEnabled = false;
			wv_Video.Source = new UrlWebViewSource { Url = "about:blank" };
			await Navigation.PushAsync(new QuizSurveyQuestion(dataManager, sd_Survey, ss_Round, ga_Assign, gc_Team, sq_Resume));
		}
	}
}
