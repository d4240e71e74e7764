using System.Linq;
using Bravatec.Xamarin.Shell;
using LanlaLia.Host;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class NewsTests
	{
		static string AllText(Page page) =>
			string.Join("\n", Screens.Tree(page).OfType<Label>().Select(l => l.Text)) + "\n" + Screens.Html(page);

		static T InItem<T>(Page page, int newsId, string classId) where T : Element =>
			Screens.Tree(page).OfType<StackLayout>().Where(s => s.AutomationId == newsId.ToString()).SelectMany(s => Screens.Tree(s.Parent))
				.OfType<T>().First(e => e.ClassId == classId);

		[Fact]
		public void J41_TheNewsPage_ShowsTheLiveCompanyNews()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "News");
				Assert.True(app.WaitFor(() => app.Current is NewsPage && Screens.Tree(app.Current).Any(e => e.ClassId == "Emotions")), app.Screen);
				var text = AllText(app.Current);
				Assert.Contains("Kitchen refit at Riverside", text);
				Assert.Contains("Summer rota published", text);
				Assert.Contains("Welcome to the new learning app", text);
				Assert.DoesNotContain("Old announcement", text);
			}
		}

		[Fact]
		public void J42_LikeAndCommentOnNews_AreKept()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "News");
				Assert.True(app.WaitFor(() => app.Current is NewsPage && Screens.Tree(app.Current).Any(e => e.ClassId == "Emotions")), app.Screen);
				Assert.Equal("1", InItem<Label>(app.Current, 18, "LikesNumber").Text);
				var like = InItem<Image>(app.Current, 18, "LikedImage");
				like.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(like);
				app.WaitFor(() => false, 2);

				var comments = InItem<StackLayout>(app.Current, 18, "Comments");
				comments.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(comments);
				Assert.True(app.WaitFor(() => app.Current is NewsCommentsPage), app.Screen);
				Assert.True(app.WaitForText("Looking forward to cooking in it!"), app.Screen);
				app.Tap("Editor Write a comment", "Great news");
				app.Tap("Button");
				Assert.True(app.WaitForText("Great news"), app.Screen);
				Program.Command("back");
				Program.Command("back");
				Assert.True(app.WaitForMenu());

				// the like and the comment came back from the server
				app.Tap("Tap: News");
				Assert.True(app.WaitFor(() => app.Current is NewsPage && Screens.Tree(app.Current).Any(e => e.ClassId == "Emotions")), app.Screen);
				Assert.Equal("2", InItem<Label>(app.Current, 18, "LikesNumber").Text);
				Assert.Contains("2 comments", AllText(app.Current));
			}
		}
	}
}
