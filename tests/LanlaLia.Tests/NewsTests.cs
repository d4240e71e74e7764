/*
 * End-to-end tests of the news feed. They seed rows through app.Scalar, which runs SQL against the
 * backing database and returns one value, then read the rendered page and query the database again
 * after each action. Like, comment and archive controls are found by ClassId while walking the
 * logical tree, not by screen text. The last test bypasses the UI and calls the UpdateNews
 * procedure directly. It checks that the server refuses the call for a user who is not offered to
 * start an article and accepts it for one who is.
 */
using System.Linq;
using Bravatec.Xamarin.Shell;
using LanlaLia.Host;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class NewsTests
	{
		/// <summary>
		/// Label text alone misses article bodies shown in web views, so the HTML of every WebView
		/// is appended.
		/// </summary>
		static string AllText(Page page) =>
			string.Join("\n", Screens.Tree(page).OfType<Label>().Select(l => l.Text)) + "\n" + Screens.Html(page);

		/// <summary>
		/// The StackLayout tagged with the article id is only one part of the item, so the search
		/// runs over its parent's whole subtree to reach sibling controls. First throws if no
		/// control of type T has the ClassId. For example, InItem&lt;Label&gt;(page, 18,
		/// "LikesNumber") finds the like count of article 18.
		/// </summary>
		static T InItem<T>(Page page, int newsId, string classId) where T : Element =>
			Screens.Tree(page).OfType<StackLayout>().Where(s => s.AutomationId == newsId.ToString()).SelectMany(s => Screens.Tree(s.Parent))
				.OfType<T>().First(e => e.ClassId == classId);

		[Fact]
		public void TheNewsPage_ShowsTheLiveCompanyNews()
		{
			using (var app = new AppHarness())
			{
				// two articles posted for chosen users: one for the learner, one for Sophie
				foreach (var (id, title, recipient) in new[] { (91, "Your first-aid refresher", 200001), (92, "Sophie's rota swap", 200004) })
				{
					// Single quotes in a title are doubled for the SQL literal, so an apostrophe
					// becomes two. The creation time is set one hour ago, in the form strftime
					// produces.
					app.Scalar("INSERT INTO News (NewsId, MultiId, NewsTitle, NewsType, NewsContent, Caption, Author, CreateId, CreateDate) " +
						$"VALUES ({id}, 109897, '{title.Replace("'", "''")}', 'Text', 'Details', '', 'Ada Admin', 200006, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-1 hours'))");
					// Each article gets a single recipient row, which limits it to that one user.
					app.Scalar($"INSERT INTO News_Recipients (NewsId, MultiUserId) VALUES ({id}, {recipient})");
				}
				Screens.OpenTile(app, "learner", "learner1", "News");
				// An element with ClassId Emotions appears once the list items are drawn, so
				// waiting for it marks the feed as loaded.
				Assert.True(app.WaitFor(() => app.Current is NewsPage && Screens.Tree(app.Current).Any(e => e.ClassId == "Emotions")), app.Screen);
				var text = AllText(app.Current);
				Assert.Contains("Kitchen refit at Riverside", text);
				Assert.Contains("Summer rota published", text);
				Assert.Contains("Welcome to the new learning app", text);
				// "Old announcement" must be left out while the live articles are shown. Of the
				// two inserted articles, only the one addressed to this user may appear.
				Assert.DoesNotContain("Old announcement", text);
				Assert.Contains("Your first-aid refresher", text);
				Assert.DoesNotContain("Sophie's rota swap", text);
			}
		}

		[Fact]
		public void LikeAndCommentOnNews_AreKept()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "learner", "learner1", "News");
				Assert.True(app.WaitFor(() => app.Current is NewsPage && Screens.Tree(app.Current).Any(e => e.ClassId == "Emotions")), app.Screen);
				// Article 18 starts with one like; once the tap is stored, the count read back
				// after reopening must be two.
				Assert.Equal("1", InItem<Label>(app.Current, 18, "LikesNumber").Text);
				var like = InItem<Image>(app.Current, 18, "LikedImage");
				like.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(like);
				// A never-true condition turns WaitFor into a fixed pause of 2, so the like
				// request can finish before the comments page is opened.
				app.WaitFor(() => false, 2);

				var comments = InItem<StackLayout>(app.Current, 18, "Comments");
				comments.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(comments);
				Assert.True(app.WaitFor(() => app.Current is NewsCommentsPage), app.Screen);
				Assert.True(app.WaitForText("Looking forward to cooking in it!"), app.Screen);
				app.Tap("Editor Write a comment", "Great news");
				app.Tap("Button");
				// the comment is listed (not only typed in the editor) once the server has it
				Assert.True(app.WaitFor(() => app.Screen.Split('\n').Any(l => l.Trim() == "Great news")), app.Screen);
				// Two backs are needed: from the comments page to the news page, then from the
				// news page to the menu.
				Program.Command("back");
				Program.Command("back");
				Assert.True(app.WaitForMenu());

				// the like and the comment came back from the server
				app.Tap("Tap: News");
				Assert.True(app.WaitFor(() => app.Current is NewsPage && Screens.Tree(app.Current).Any(e => e.ClassId == "Emotions")), app.Screen);
				Assert.Equal("2", InItem<Label>(app.Current, 18, "LikesNumber").Text);
				// Reopening fetches the item again, so both the like count and the comment total
				// show what the server stored.
				Assert.Contains("2 comments", AllText(app.Current));
			}
		}
			[Fact]
		public void AnAdminPublishesAnArticle_ThenRemovesIt()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "admin", "admin1", "News");
				Assert.True(app.WaitFor(() => app.Current is NewsPage && Screens.Tree(app.Current).Any(e => e.ClassId == "Emotions")), app.Screen);
				Assert.True(app.WaitForText("Tap: Start an Article"), app.Screen);
				app.Tap("Tap: Start an Article");
				Assert.True(app.WaitFor(() => app.Current is NewsCreate), app.Screen);
				app.Tap("Tap: Text");
				Assert.True(app.WaitFor(() => app.Current is NewsCreateItem), app.Screen);
				app.Tap("Entry Title", "Fire drill on Monday");
				app.Tap("Editor Article", "Please meet at the car park at 10.");
				// one division and every site: the positions of that division's people are offered; then back out to the article
				app.Tap("Button Select Recipients");
				Assert.True(app.WaitForText("Item Kitchens"), app.Screen);
				app.Tap("Item Kitchens");
				app.Tap("Button Next");
				Assert.True(app.WaitForText("Item Riverside"), app.Screen);
				app.Tap("Item Select All");
				app.Tap("Button Next");
				Assert.True(app.WaitForText("Item Team Member"), app.Screen);
				// Back from the positions, the sites and the divisions
				for (int i = 0; i < 3; i++)
					app.Tap("Button Back");
				Assert.True(app.WaitFor(() => app.Current is NewsCreateItem), app.Screen);

				// for Sophie only: every division, site and position, then her
				app.Tap("Button Select Recipients");
				foreach (var list in new[] { "Item Kitchens", "Item Riverside", "Item Team Member" })
				{
					Assert.True(app.WaitForText(list), app.Screen);
					app.Tap("Item Select All");
					app.Tap("Button Next");
				}
				Assert.True(app.WaitForText("Item Sophie Staff"), app.Screen);
				app.Tap("Item Sophie Staff");
				app.Tap("Button Next");
				// The chosen recipient's name appearing on the article page shows that the
				// selection replaced the default audience.
				Assert.True(app.WaitFor(() => app.Current is NewsCreateItem && app.Screen.Contains("Sophie Staff")), app.Screen);
				app.Tap("Button Post");
				Assert.True(app.WaitFor(() => app.Current is NewsPage && AllText(app.Current).Contains("Fire drill on Monday")),
					app.Screen + string.Join("\n", app.Alerts));
				// Scalar returns integers as long, hence the cast. The title together with Active
				// and CreateId picks out the row that was just posted.
				var id = (long)app.Scalar("SELECT NewsId FROM News WHERE NewsTitle = 'Fire drill on Monday' AND Active = 1 AND CreateId = 200006");
				// group_concat joins all recipient ids with commas, so a single id proves that
				// exactly one recipient row was stored.
				Assert.Equal("200004", app.Scalar("SELECT group_concat(MultiUserId) FROM News_Recipients WHERE NewsId = " + id));

				// the author removes it: it leaves the list and the server keeps it inactive
				var item = Screens.Tree(app.Current).OfType<Grid>().First(g => g.ClassId == id.ToString());
				var archive = Screens.Tree(item).OfType<Frame>().First(f => f.ClassId == "Archive");
				// Executing the recognizer's Command with a null parameter runs the archive action
				// directly instead of raising a tap event.
				archive.GestureRecognizers.OfType<TapGestureRecognizer>().First().Command.Execute(null);
				// Removal is checked in the database: the row stays, but its Active flag drops to
				// 0.
				Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT Active FROM News WHERE NewsId = " + id) == 0), app.Screen);
				Program.Command("back");
				Assert.True(app.WaitForMenu());
				app.Tap("Tap: News");
				Assert.True(app.WaitFor(() => app.Current is NewsPage && Screens.Tree(app.Current).Any(e => e.ClassId == "Emotions")), app.Screen);
				Assert.DoesNotContain("Fire drill on Monday", AllText(app.Current));
			}
		}

		[Fact]
		public void UpdateNews_IsTakenOnlyFromThoseOfferedToStartAnArticle()
		{
			using (var app = new AppHarness())
			{
				// only site managers post besides the admins (key 658): the learner is not offered to start an article
				Screens.OpenTile(app, "learner", "learner1", "News");
				Assert.True(app.WaitFor(() => app.Current is NewsPage && Screens.Tree(app.Current).Any(e => e.ClassId == "Emotions")), app.Screen);
				// Waiting for the page to settle first means the missing offer was not drawn at
				// all, rather than not drawn yet.
				app.Settle();
				Assert.DoesNotContain("Start an Article", app.Screen);
				// The server answers "[]" when it refuses the call. The two queries after it
				// confirm that article 18 kept its title and stayed active.
				Assert.Equal("[]", UpdateNews(app, 18, "Hacked", 0));
				Assert.Equal(1L, app.Scalar("SELECT Active FROM News WHERE NewsId = 18"));
				Assert.Equal("Kitchen refit at Riverside", app.Scalar("SELECT NewsTitle FROM News WHERE NewsId = 18"));

				// a site manager is offered it, and the server takes the article
				Screens.LogOut(app);
				Screens.OpenTile(app, "manager", "manager1", "News");
				Assert.True(app.WaitForText("Tap: Start an Article"), app.Screen);
				// A null Id asks for a new article. Any answer other than "[]" means the article
				// was accepted, and exactly one active row with that title and creator must then
				// exist.
				Assert.NotEqual("[]", UpdateNews(app, null, "Rota swaps", 1));
				Assert.Equal(1L, app.Scalar("SELECT count(*) FROM News WHERE NewsTitle = 'Rota swaps' AND CreateId = 200002 AND Active = 1"));
			}
		}

		/// <summary>
		/// UpdateNews as the signed-in user calls it, and the server's answer
		/// </summary>
		static string UpdateNews(AppHarness app, int? id, string title, int active)
		{
			// Uses the session of whoever is signed in, so the server judges the call as that
			// user.
			var dm = Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
			string answer = null;
			// The callback sets answer from the result's Value. The call returns before the
			// callback runs, so the wait below blocks until it does; if Value comes back null, the
			// wait times out and the assert fails.
			dm.DataAccess.CallProcedure(dm.SessionId, "UpdateNews", new System.Collections.Generic.List<Bravatec.Xamarin.Forms.Param>
			{
				new Bravatec.Xamarin.Forms.Param("Id", id), new Bravatec.Xamarin.Forms.Param("NewsTitle", title),
				new Bravatec.Xamarin.Forms.Param("NewsType", "Text"), new Bravatec.Xamarin.Forms.Param("NewsContent", "x"),
				new Bravatec.Xamarin.Forms.Param("Caption", ""), new Bravatec.Xamarin.Forms.Param("Active", active),
				new Bravatec.Xamarin.Forms.Param("AllowComments", 1)
			}, r => answer = dm.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(r).Value);
			Assert.True(app.WaitFor(() => answer != null));
			return answer;
		}
	}
}
