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
		/// <summary>
		/// A new database file for each harness, so tests never see each other's data; Dispose
		/// deletes it.
		/// </summary>
		readonly string database = Path.Combine(Path.GetTempPath(), "lanlalia-test-" + Guid.NewGuid().ToString("N") + ".db");
		public readonly List<string> Alerts = new List<string>();
		public bool AcceptAlerts = true;

		public AppHarness(string dataFolder = null, params string[] serverArgs)
		{
			// Port 0 lets the system pick a free port. The caller's serverArgs come after the
			// defaults, and the real address is only known once StartAsync has bound it.
			server = BravatecServices.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--db", database }.Concat(serverArgs).ToArray());
			server.StartAsync().Wait();
			ServerUrl = server.Urls.First();
			// Pass the DataFolder of an earlier harness to start on the same phone storage;
			// otherwise each harness gets a folder of its own.
			DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "lanlalia-test-" + Guid.NewGuid().ToString("N"));
			Restart();
		}

		/// <summary>
		/// Starts the app as the host does, on the same phone storage: after the first time, as if the app was closed and opened again
		/// </summary>
		public void Restart()
		{
			Program.Start(ServerUrl, DataFolder);
			// Page.AlertHandler is static, so one handler serves the whole run; test
			// parallelisation is off for the assembly. An alert without an accept button always
			// answers false, and AcceptAlerts false picks cancel.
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
			// what came due while the user read the screen runs first, as the host runs it before a typed command
			Device.RunPending();
			var screen = Program.Render();
			// Only numbered lines count, and the first match wins, so text that repeats higher up
			// the screen is the one tapped.
			var line = screen.Split('\n').FirstOrDefault(l => Regex.IsMatch(l, @"^\[\d+\]") && l.Contains(text));
			Assert.True(line != null, "No \"" + text + "\" on the screen:\n" + screen);
			var number = Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value;
			// on the main thread, as the host runs a command; then what it queued
			Device.BeginInvokeOnMainThread(() => Program.Command(typed == null ? number : number + " " + typed));
			// The first run carries out the command; the second runs what the command itself
			// queued.
			Device.RunPending();
			Device.RunPending();
		}

		/// <summary>
		/// Types a host command against the screen as it is now, e.g. "3 text" for the third element
		/// </summary>
		public void Command(string line)
		{
			Device.RunPending();
			// Rendered first so the numbers in the line refer to the screen as it is now.
			Program.Render();
			Device.BeginInvokeOnMainThread(() => Program.Command(line));
			Device.RunPending();
			Device.RunPending();
		}

		/// <summary>
		/// From Landing through the hosted sign-in page to the menu
		/// </summary>
		public void SignIn(string username, string password, bool rememberMe = false)
		{
			Assert.True(WaitForText("Button Sign In"));
			Settle();
			Tap("Button Sign In");
			Assert.True(WaitForText("Account page"));
			Tap("Account page", username + " " + password + (rememberMe ? " true" : ""));
		}

		/// <summary>
		/// Lets Landing settle: it draws its home again once the guest content is in, as a user would wait for
		/// </summary>
		public void Settle() => WaitFor(() => false, 2);

		/// <summary>
		/// The server expires every session, as it does after a while unused
		/// </summary>
		public void ExpireSessions()
		{
			using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + database))
			{
				connection.Open();
				var command = connection.CreateCommand();
				// A fixed date in the past makes every session expired, whatever its current
				// expiry.
				command.CommandText = "UPDATE UserSessions SET Expires = '2000-01-01T00:00:00'";
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Reads one value from the server's database, to check what the server stored
		/// </summary>
		public object Scalar(string sql)
		{
			using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + database))
			{
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = sql;
				return command.ExecuteScalar();
			}
		}

		public bool WaitForMenu() => WaitFor(() => Current is Bravatec.Xamarin.Forms.Menu.Menu, 30);

		public void Dispose()
		{
			server.StopAsync().Wait();
			server.DisposeAsync().AsTask().Wait();
			// Pooled connections keep the database file open; without clearing them the delete can
			// fail.
			Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
			File.Delete(database);
		}
	}
}
