using System;
using System.Linq;
using Bravatec.Xamarin.Shell;
using Xunit;

namespace LanlaLia.Tests
{
	public class QuizTests
	{
		static void OpenQuiz(AppHarness app, string user, string password)
		{
			app.SignIn(user, password);
			Assert.True(app.WaitForMenu(), app.Screen);
			Assert.True(app.WaitForText("Quiz", 30), app.Screen);
			app.Tap("Quiz");
			Assert.True(app.WaitFor(() => app.Current is QuizHome), app.Screen);
			app.Settle();
		}

		/// <summary>
		/// QuizHome hooks PLAY NOW up when the answer about the user's team comes in; when that answer beats the page's own
		/// drawing of the button the hook is lost (the app's own race), and the user opens the quiz again
		/// </summary>
		static void PlayNow(AppHarness app)
		{
			// The page gets three tries; a lost hook rarely happens twice in a row.
			for (int i = 0; i < 3; i++)
			{
				Assert.True(app.WaitForText("Think you should be part of the team?"), app.Screen);
				app.Settle();
				app.Tap("PLAY NOW");
				// A short wait, so that a lost hook costs 10 rather than the default before it is
				// retried.
				if (app.WaitFor(() => app.Current is QuizChoices && app.Screen.Contains("Button PLAY"), 10))
					return;
				// Back to the menu and into the quiz again, which draws the button and asks about
				// the team once more.
				app.Command("back");
				Assert.True(app.WaitForMenu(), app.Screen);
				app.Tap("Quiz");
				Assert.True(app.WaitFor(() => app.Current is QuizHome), app.Screen);
			}
			// Reached only after three misses.
			Assert.Fail(app.Screen);
		}

		/// <summary>
		/// From the round's intro through its videos to the given question
		/// </summary>
		static void StartRound(AppHarness app, int question)
		{
			app.Tap("Button START");
			Assert.True(app.WaitFor(() => app.Current is QuizIntroVideo), app.Screen);
			// One NEXT for each of the round's two videos.
			app.Tap("Button NEXT");
			app.Tap("Button NEXT");
			// A round that was left part way through starts at the first question not yet
			// answered, so callers pass 1 or 2.
			Assert.True(app.WaitFor(() => app.Current is QuizSurveyQuestion && app.Screen.Contains("Question " + question + " of 3")), app.Screen);
		}

		static void PlayRound(AppHarness app)
		{
			app.Tap("Button PLAY");
			Assert.True(app.WaitFor(() => app.Current is QuizRoundIntro && app.Screen.Contains("Button START")), app.Screen);
			app.Settle();
			StartRound(app, 1);
			app.Tap("Below 5C");
			Assert.True(app.WaitForText("Question 2 of 3"), app.Screen);
			// This is the one wrong answer of the three: the resume test answers "20 seconds" here
			// and scores 3.
			app.Tap("5 seconds");
			Assert.True(app.WaitForText("Question 3 of 3"), app.Screen);
			app.Tap("Red");
			Assert.True(app.WaitFor(() => app.Current is Congratulations), app.Screen);
		}

		[Fact]
		public void PlayingARound_ScoresTheRightAnswers_AndStoresTheScore()
		{
			using (var app = new AppHarness())
			{
				OpenQuiz(app, "learner", "learner1");
				PlayNow(app);
				PlayRound(app);
				// two of the three answers are right
				Assert.True(app.WaitFor(() => System.Text.RegularExpressions.Regex.IsMatch(app.Screen, @"You have scored\.\.\.\s+2\s+points")), app.Screen);
				// Three answers are stored, one for each question, whether right or wrong.
				Assert.Equal(3L, app.Scalar("SELECT count(*) FROM Generic_SurveyAnswer a JOIN Generic_SurveyAssign s ON s.SurveyAssignId = a.SurveyAssignId WHERE s.MultiUserId = 200001 AND s.SurveyId = 13401"));
				// The round's points equal its score of 2.
				Assert.Equal(2L, app.Scalar("SELECT sum(p.Value) FROM Generic_League_Point p JOIN Generic_League_Point_Earner e ON e.Point_Id = p.Id AND e.Generic_Configuration_Table_Id = 2 WHERE e.Parent_Id = 200001 AND p.Parent_Id = 13411 AND p.Generic_Configuration_Table_Id = 118"));
				app.Tap("Button HOME");
				Assert.True(app.WaitFor(() => app.Current is QuizHome), app.Screen);
				// the round is marked as played by the learner
				Assert.Equal(1L, app.Scalar("SELECT count(*) FROM Generic_Link WHERE Object_Id = 13411 AND Object_Generic_Configuration_Table_Id = 118 AND Generic_Configuration_Key_Id = 1060 AND Link_Id = 200001 AND Link_Generic_Configuration_Table_Id = 2"));
			}
		}

		[Fact]
		public void ARoundLeftHalfWay_ResumesAtTheNextQuestion_AndScoresTheStoredAnswers()
		{
			using (var app = new AppHarness())
			{
				OpenQuiz(app, "learner", "learner1");
				PlayNow(app);
				app.Tap("Button PLAY");
				Assert.True(app.WaitFor(() => app.Current is QuizRoundIntro && app.Screen.Contains("Button START")), app.Screen);
				app.Settle();
				StartRound(app, 1);
				app.Tap("Below 5C");
				Assert.True(app.WaitForText("Question 2 of 3"), app.Screen);
				app.Command("back");
				// Two backs lead from the second question past the videos to the round's intro.
				app.Command("back");
				Assert.True(app.WaitFor(() => app.Current is QuizRoundIntro && app.Screen.Contains("Button START")), app.Screen);
				// The round starts again at question 2, after the answer stored to question 1.
				StartRound(app, 2);
				app.Tap("20 seconds");
				Assert.True(app.WaitForText("Question 3 of 3"), app.Screen);
				app.Tap("Red");
				// the first answer, given before leaving, counts too
				Assert.True(app.WaitFor(() => System.Text.RegularExpressions.Regex.IsMatch(app.Screen, @"You have scored\.\.\.\s+3\s+points")), app.Screen);
			}
		}

		[Fact]
		public void Leaderboard_AddsTheRoundScoreToThePlayersPoints()
		{
			using (var app = new AppHarness())
			{
				OpenQuiz(app, "learner", "learner1");
				PlayNow(app);
				PlayRound(app);
				app.Tap("Button HOME");
				Assert.True(app.WaitFor(() => app.Current is QuizHome), app.Screen);
				app.Settle();
				app.Tap("LEADERBOARD");
				Assert.True(app.WaitFor(() => app.Current is QuizLeaderboard), app.Screen);
				app.Settle();
				// the individual board ("All Points"): 105 Miles and the 2 points of the round
				app.Command("2");
				Assert.True(app.WaitFor(() => app.Screen.Contains("Item 1 Lucy Learner Riverside 107")), app.Screen);
				Assert.Contains("Item 2 Sam Staff Riverside", app.Screen);

				// the quiz's own board, then All Points again: only the two players' totals
				app.Tap("Tap: --All Points--");
				app.Tap("Picker --All Points--", "Food Safety Quiz");
				// The quiz's own board counts only the round: 2, without the 105 Miles.
				Assert.True(app.WaitFor(() => app.Screen.Contains("Item 1 Lucy Learner Riverside 2")), app.Screen);
				app.Tap("Tap: Food Safety Quiz");
				app.Tap("Picker", "All Points");
				Assert.True(app.WaitFor(() => app.Screen.Contains("Item 1 Lucy Learner Riverside 107")), app.Screen);
				// Late rows get time to appear before the count.
				app.Settle();
				// Numbered Item lines are the board's rows, so exactly two players are listed.
				Assert.Equal(2, app.Screen.Split('\n').Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\[\d+\]\s+Item ")));
			}
		}

		[Fact]
		public void TeamLeader_ManagesTheTeamsMembers()
		{
			using (var app = new AppHarness())
			{
				OpenQuiz(app, "manager", "manager1");
				Assert.True(app.WaitForText("You are a Team Leader!"), app.Screen);
				app.Settle();
				// as the banner says, a tap on the team icon (the second picture; its first recognizer is the pictures' own) opens the team
				var icon = app.Screen.Split('\n').Where(l => l.Contains("Tap: ImageCircle")).ElementAt(1);
				// The element number between '[' and ']', e.g. "12" from "[12] Tap: ImageCircle".
				app.Command(icon.Substring(1, icon.IndexOf(']') - 1));
				Assert.True(app.WaitFor(() => app.Current is QuizTeamDetails && app.Screen.Contains("Item Sam Staff")), app.Screen);
				app.Tap("Manage team members");
				Assert.True(app.WaitFor(() => app.Current is QuizTeam && app.Screen.Contains("Tom Trainer")), app.Screen);
				// the leader adds Tom by flipping the switch in his row
				var lines = app.Screen.Split('\n');
				// Tom's switch is drawn on the line after his row; it must be off, so that the tap
				// adds him.
				var tomsSwitch = System.Text.RegularExpressions.Regex.Match(lines[Array.FindIndex(lines, l => l.Contains("Item Tom Trainer")) + 1], @"^\[(\d+)\] +Switch off");
				Assert.True(tomsSwitch.Success, app.Screen);
				app.Command(tomsSwitch.Groups[1].Value);
				app.Tap("CONFIRM SELECTION");
				Assert.True(app.WaitFor(() => app.Alerts.Contains("Success: Your team has been updated")), app.Screen + string.Join("\n", app.Alerts));
				// the list offers the leader's own site; a member not ticked there (Sam, of Riverside) leaves the team
				Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Generic_Link WHERE Object_Id = 13433 AND Object_Generic_Configuration_Table_Id = 17 AND Generic_Configuration_Key_Id = 1026 AND Link_Id = 200003") == 0));
				Assert.Equal(1L, app.Scalar("SELECT count(*) FROM Generic_Link WHERE Object_Id = 13433 AND Object_Generic_Configuration_Table_Id = 17 AND Generic_Configuration_Key_Id = 1026 AND Link_Id = 200002"));
				Assert.Equal(1L, app.Scalar("SELECT count(*) FROM Generic_Link WHERE Object_Id = 13433 AND Object_Generic_Configuration_Table_Id = 17 AND Generic_Configuration_Key_Id = 1026 AND Link_Id = 200005"));
			}
		}
	}
}
