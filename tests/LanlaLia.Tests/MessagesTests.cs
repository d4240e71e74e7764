using System;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using Xunit;

namespace LanlaLia.Tests
{
	public class MessagesTests
	{
		[Fact]
		public void Debug_Messages()
		{
			using (var app = new AppHarness())
			{
				app.SignIn("learner", "learner1");
				Assert.True(app.WaitForMenu());
				Assert.True(app.WaitForText("Tap: Messages"));
				app.Tap("Tap: Messages");
				app.WaitFor(() => false, 4);
				var nav = Application.Current.MainPage.Navigation.NavigationStack;
				Assert.Fail(Application.Current.MainPage.GetType() + " " + string.Join(",", nav.Select(p => p.GetType().Name)) + "\n" + app.Screen);
			}
		}
	}
}
