using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;
using LanlaLia.Host;
using Xunit;

namespace LanlaLia.Tests
{
	public class CoffeeChatTests
	{
		[Fact]
		public void J47_OpenACoffeeChat_AndAttachAFile()
		{
			using (var app = new AppHarness())
			{
				var notes = Path.Combine(app.DataFolder, "career notes.jpg");
				Directory.CreateDirectory(app.DataFolder);
				File.WriteAllBytes(notes, Enumerable.Range(0, 30000).Select(i => (byte)(i * 7)).ToArray());
				Plugin.Media.CrossMedia.ChooseFile = _ => notes;
				Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) =>
					Task.FromResult(buttons.Contains("Gallery") ? "Gallery" : cancel);
				try
				{
					Screens.OpenTile(app, "learner", "learner1", "Coffee Chats");
					Assert.True(app.WaitFor(() => app.Current is CoffeeChat && app.Screen.Contains("Mark Manager")), app.Screen);
					app.Tap("Mark Manager");
					Assert.True(app.WaitFor(() => app.Current is CoffeeChatDetail && app.Screen.Contains("Career development")), app.Screen);
					Assert.Contains("Waiting", app.Screen);
					Assert.True(app.WaitForText("Button Attachments (0)"), app.Screen);
					app.Tap("Button Attachments");
					Assert.True(app.WaitForText("Button New Attachment"), app.Screen);
					app.Tap("Button New Attachment");
					Assert.True(app.WaitFor(() => (long)app.Scalar("SELECT count(*) FROM Documents WHERE DocumentType = 'CoffeeChat' AND ItemId = 501") == 1), app.Screen);
					Program.Command("back");
					Assert.True(app.WaitForText("Button Attachments (1)"), app.Screen);
					var url = (string)app.Scalar("SELECT d.DocumentId || '_' || d.FileName FROM Documents d WHERE d.DocumentType = 'CoffeeChat'");
					using (var http = new System.Net.Http.HttpClient())
						Assert.Equal(File.ReadAllBytes(notes), http.GetByteArrayAsync(app.ServerUrl + "/blob/documents/" + url.Replace(" ", "%20")).Result);
				}
				finally
				{
					Plugin.Media.CrossMedia.ChooseFile = null;
					Page.ActionSheetHandler = null;
				}
			}
		}
	}
}
