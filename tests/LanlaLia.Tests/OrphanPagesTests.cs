using Bravatec.Xamarin.Shell;
using Xunit;

namespace LanlaLia.Tests
{
	/// <summary>
	/// Of the Shell's pages taken for unreached (README: Pages of the Shell that LanlaLia does not open), those a path from the start does open
	/// </summary>
	public class OrphanPagesTests
	{
		[Fact]
		public void CustomSelectionPicker_ChoosesTheRecipientsOfANewArticle()
		{
			using (var app = new AppHarness())
			{
				Screens.OpenTile(app, "admin", "admin1", "News");
				Assert.True(app.WaitForText("Tap: Start an Article"), app.Screen);
				app.Tap("Tap: Start an Article");
				Assert.True(app.WaitForText("Tap: Text"), app.Screen);
				app.Tap("Tap: Text");
				Assert.True(app.WaitFor(() => app.Current is NewsCreateItem), app.Screen);
				Assert.Contains("Everyone", app.Screen);
				app.Tap("Button Select Recipients");

				// divisions, sites and positions: all of them; then one person
				Assert.True(app.WaitFor(() => app.Current is CustomSelectionPicker && app.Screen.Contains("Item Kitchens")), app.Screen);
				// After each Select All and Next, the named item shows the next list has opened.
				// The last one is the people list.
				foreach (var next in new[] { "Item Head Office", "Item Administrator", "Item Lucy Learner" })
				{
					app.Tap("Item Select All");
					app.Tap("Button Next");
					Assert.True(app.WaitForText(next), app.Screen);
				}
				app.Tap("Item Lucy Learner");
				app.Tap("Button Next");
				Assert.True(app.WaitFor(() => app.Current is NewsCreateItem), app.Screen);
				Assert.Contains("Lucy Learner", app.Screen);
				// Choosing one person replaces "Everyone" as the recipients.
				Assert.DoesNotContain("Everyone", app.Screen);
			}
		}
	}
}
