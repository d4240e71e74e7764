using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LanlaLia.Host;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanlaLia.Tests
{
	/// <summary>
	/// The server stand-in on 127.0.0.1 with a fresh database, and the app started as the host starts it;
	/// the test reads the screen as the host shows it and taps what it shows
	/// </summary>
	public sealed class AppHarness : IDisposable
	{
		readonly WebApplication server;
		public readonly string ServerUrl;
		public readonly string DataFolder;
		public readonly List<string> Alerts = new List<string>();
		public bool AcceptAlerts = true;

		public AppHarness(string dataFolder = null, params string[] serverArgs)
		{
			server = BravatecServices.Program.Build(new[] { "--urls", "http://127.0.0.1:0" }.Concat(serverArgs).ToArray());
			server.StartAsync().Wait();
			ServerUrl = server.Urls.First();
			DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "lanlalia-test-" + Guid.NewGuid().ToString("N"));
			Program.Start(ServerUrl, DataFolder);
			Page.AlertHandler = (page, title, message, accept, cancel) =>
			{
				Alerts.Add(title + ": " + message);
				return Task.FromResult(accept != null && AcceptAlerts);
			};
		}

		public Page Current => Program.CurrentPage;

		public string Screen => Program.Render();

		public bool WaitFor(Func<bool> condition, int seconds = 20) => Device.RunUntil(condition, TimeSpan.FromSeconds(seconds));

		public bool WaitForText(string text, int seconds = 20) => WaitFor(() => Program.Render().Contains(text), seconds);

		/// <summary>
		/// Taps (or types into) the first numbered element whose text holds the given text
		/// </summary>
		public void Tap(string text, string typed = null)
		{
			var screen = Program.Render();
			var line = screen.Split('\n').FirstOrDefault(l => Regex.IsMatch(l, @"^\[\d+\]") && l.Contains(text));
			Assert.True(line != null, "No \"" + text + "\" on the screen:\n" + screen);
			var number = Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value;
			Program.Command(typed == null ? number : number + " " + typed);
			Device.RunPending();
		}

		/// <summary>
		/// From Landing through the hosted sign-in page to the menu
		/// </summary>
		public void SignIn(string username, string password, bool rememberMe = false)
		{
			// Landing draws its home again once the guest content is in: let it settle first, as a user would
			Assert.True(WaitForText("Button Sign In"));
			WaitFor(() => false, 2);
			Tap("Button Sign In");
			Assert.True(WaitForText("Account page"));
			Tap("Account page", username + " " + password + (rememberMe ? " true" : ""));
		}

		public bool WaitForMenu() => WaitFor(() => Current is Bravatec.Xamarin.Forms.Menu.Menu, 30);

		public void Dispose()
		{
			server.StopAsync().Wait();
		}
	}
}
