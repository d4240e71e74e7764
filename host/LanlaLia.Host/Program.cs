// Does the Android head's part on this machine: registers the platform services, points the app at the
// server named by a setting, starts App, runs the main-thread queue, and shows the current page as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;

namespace LanlaLia.Host
{
	public static class Program
	{
		static TextReader input = Console.In;
		static List<(string text, Action tap, Action<string> type)> actions = new List<(string, Action, Action<string>)>();
		static WebView shownWebView;
		static string server;
		static bool asked;
		static Task<string> reading;

		public static int Main(string[] args)
		{
			var server = Setting(args, "--server", "LANLALIA_SERVER", "http://127.0.0.1:5080");
			var data = Setting(args, "--data", "LANLALIA_DATA", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lanlalia-host"));
			Start(server, data);

			Device.RunUntil(() => false, TimeSpan.FromSeconds(2));
			// an alert answered at the start (an expired saved token) is followed as one answered after a command
			while (Device.RunUntil(() => asked, TimeSpan.FromSeconds(1.5)))
				asked = false;
			while (true)
			{
				Console.WriteLine(Render());
				Console.Write("> ");
				// the app runs on while the user reads and types, as on a phone: what comes due (timers, queued work) runs
				// before the command acts; an alert shown meanwhile takes the line typed, and the screen is shown again
				reading = Task.Run(() => input.ReadLine());
				Device.RunUntil(() => reading == null || reading.IsCompleted, Timeout.InfiniteTimeSpan);
				if (reading == null)
					continue;
				var line = reading.Result;
				reading = null;
				if (line == null || line.Trim() == "quit")
					return 0;
				Device.BeginInvokeOnMainThread(() => Command(line.Trim()));
				// after an alert answered at the prompt the app goes on as after a command (e.g. a list reloads)
				asked = false;
				while (Device.RunUntil(() => asked, TimeSpan.FromSeconds(1.5)))
					asked = false;
			}
		}

		static string Setting(string[] args, string flag, string variable, string fallback)
		{
			int i = Array.IndexOf(args, flag);
			if (i >= 0 && i + 1 < args.Length)
				return args[i + 1];
			return Environment.GetEnvironmentVariable(variable) ?? fallback;
		}

		/// <summary>
		/// What the head does before and at App start: services, the server's address, the app itself
		/// </summary>
		public static LanlaLia.App Start(string server, string dataFolder)
		{
			Program.server = server;
			Device.Reset();
			Platform.Register(dataFolder);
			Bravatec.Xamarin.Forms.Options.WebserviceUrl = server.TrimEnd('/') + "/MobileDataAccess/Service1.svc/";
			Bravatec.Xamarin.Forms.Options.ForceCustomWebserviceInProduction = true;
			Bravatec.Xamarin.Forms.Options.DebugWebserviceCalls = false;
			Bravatec.Xamarin.Forms.Options.BravatecApiBaseUrl = new Uri(server);
			Page.AlertHandler = (page, title, message, accept, cancel) =>
			{
				if (accept == null || cancel == null)
				{
					Ask("[" + title + "] " + message + " (" + (accept ?? cancel) + ")");
					return Task.FromResult(accept != null);
				}
				return Task.FromResult(Ask("[" + title + "] " + message + " (1 " + accept + ", 2 " + cancel + ")") != "2");
			};
			Page.ActionSheetHandler = (page, title, cancel, destruction, buttons) =>
			{
				var choices = buttons.Concat(new[] { destruction, cancel }).Where(w => w != null).ToList();
				var answer = Ask("[" + title + "] " + string.Join(", ", choices.Select((c, i) => (i + 1) + " " + c)));
				return Task.FromResult(int.TryParse(answer, out int n) && n >= 1 && n <= choices.Count ? choices[n - 1] : cancel);
			};
			Device.OpenUriHandler = uri => Console.WriteLine("(browser opens " + uri + ")");
			Xamarin.Essentials.Launcher.UriOpened += uri => Console.WriteLine("(browser opens " + uri + ")");

			LanlaLia.App app = null;
			Device.BeginInvokeOnMainThread(() =>
			{
				app = new LanlaLia.App();
				app.SendStart();
			});
			Device.RunPending();
			return app;
		}

		public static string Ask(string question)
		{
			Console.Write(question + " ? ");
			asked = true;
			// the line the host was already waiting for, if any, is the answer
			var answer = reading != null ? reading.Result : input.ReadLine();
			reading = null;
			return answer?.Trim() ?? "";
		}

		/// <summary>
		/// The page the user sees: the top modal page or MainPage, through navigation pages to their current page
		/// </summary>
		public static Page CurrentPage
		{
			get
			{
				var page = Application.Current?.VisiblePage;
				while (true)
				{
					if (page is NavigationPage nav && nav.CurrentPage != null)
						page = nav.CurrentPage;
					else
						return page;
				}
			}
		}

		public static string Render()
		{
			actions.Clear();
			shownWebView = null;
			var page = CurrentPage;
			if (page == null)
				return "(no page)";
			var lines = new List<string> { "== " + (page.Title ?? page.GetType().Name) + " (" + page.GetType().Name + ") ==" };
			var overlay = DependencyService.Get<ILoadingOverlayControl>() as LoadingOverlay;
			if (overlay != null && overlay.IsOverlayVisible())
				lines.Add("(busy: " + overlay.Text + ")");
			foreach (var item in page.ToolbarItems)
				Add(lines, "Toolbar " + item.Text, () => item.Activate(), null);
			if (page is SlideOverKit.MenuContainerPage slide && slide.SlideMenu != null && slide.SlideMenu.IsShown)
			{
				lines.Add("-- menu --");
				Walk(slide.SlideMenu, lines, 1);
				lines.Add("-- page --");
			}
			Walk(page, lines, 0);
			return string.Join(Environment.NewLine, lines);
		}

		static void Add(List<string> lines, string text, Action tap, Action<string> type)
		{
			actions.Add((text, tap, type));
			lines.Add("[" + actions.Count + "] " + text);
		}

		static void Walk(Element element, List<string> lines, int depth)
		{
			// a hidden picker that has focus is shown: its dialog is open
			if (element is VisualElement visual && !visual.IsVisible && !visual.IsFocused)
				return;
			var pad = new string(' ', Math.Min(depth, 8));
			var tap = element is View view ? view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() : null;
			if (tap != null)
			{
				// a picker that is also tapped (to explain why it is disabled) can still be picked from
				var tappedPicker = element as Picker;
				Add(lines, pad + "Tap: " + TapText((View)element) + Disabled((View)element) + (tappedPicker != null ? " {" + string.Join(" | ", tappedPicker.Items) + "}" : ""), () => TapAll((View)element),
					tappedPicker == null ? null : t => tappedPicker.SelectedIndex = int.TryParse(t, out int n) ? n - 1 : tappedPicker.Items.IndexOf(t));
				// what takes its own touches inside it, in its order: a check box or button in a tappable row, an entry,
				// a picker once its dialog is open
				foreach (var inner in element.LogicalChildren.SelectMany(Descendants))
				{
					if (inner is Button || inner is InputView || inner is Picker || inner is DatePicker || inner is TimePicker)
						Walk(inner, lines, depth + 1);
					else if (inner is View innerView && innerView.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
						Add(lines, pad + " Tap: " + TapText(innerView) + Disabled(innerView), () => TapAll(innerView), null);
				}
				return;
			}
			switch (element)
			{
				case Label label:
					var labelText = ShownText(label);
					if (!string.IsNullOrWhiteSpace(labelText))
						lines.Add(pad + labelText.Trim());
					return;
				case Button button:
					Add(lines, pad + "Button " + button.Text + Disabled(button), () => button.SendClicked(), null);
					return;
				case Entry entry:
					Add(lines, pad + "Entry " + entry.Placeholder + ": " + entry.Text + Disabled(entry), null, t => { if (entry.Focus()) { entry.Text = t; entry.SendCompleted(); entry.Unfocus(); } });
					return;
				case Editor editor:
					Add(lines, pad + "Editor " + editor.Placeholder + ": " + editor.Text + Disabled(editor), null, t => { if (editor.IsEnabled) editor.Text = t; });
					return;
				case Picker picker:
					Add(lines, pad + "Picker " + picker.Title + ": " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "") + " {" + string.Join(" | ", picker.Items) + "}" + Disabled(picker), null,
						t => { if (!picker.IsEnabled) return; picker.SelectedIndex = int.TryParse(t, out int n) ? n - 1 : picker.Items.IndexOf(t); picker.Unfocus(); });
					return;
				case DatePicker date:
					Add(lines, pad + "Date " + date.Date.ToString("yyyy-MM-dd") + Disabled(date), null, t => { if (!DateTime.TryParse(t, out var day) || !date.Focus()) return; date.Date = day; date.Unfocus(); });
					return;
				case TimePicker time:
					Add(lines, pad + "Time " + time.Time + Disabled(time), null, t => { if (!time.IsEnabled || !TimeSpan.TryParse(t, out var clock)) return; time.Time = clock; time.Unfocus(); });
					return;
				case Switch toggle:
					Add(lines, pad + "Switch " + (toggle.IsToggled ? "on" : "off") + Disabled(toggle), () => { if (toggle.IsEnabled) toggle.IsToggled = !toggle.IsToggled; }, null);
					return;
				case WebView web:
					shownWebView = web;
					var url = (web.Source as UrlWebViewSource)?.Url;
					// an address typed with a slip is not absolute: the page shows it, as a phone shows its error page
					if (Uri.TryCreate(url, UriKind.Absolute, out var address) && address.Host.StartsWith("account"))
						Add(lines, pad + "Account page " + url + " (type the form's fields, e.g. username password)", null, t => SubmitAccountPage(web, url, t));
					else if (url != null && url.Contains("/xconsole/Certificate.ashx"))
						lines.Add(pad + "Certificate page: " + CertificateText(url));
					else
						Add(lines, pad + "Web page " + (url ?? "(html)"), null, t => web.NavigateTo(t));
					return;
				case ListView list:
					var cells = list.RealizeCells();
					foreach (var cell in cells)
					{
						var item = cell.BindingContext;
						var text = string.Join(" ", Texts(cell).Take(4));
						Add(lines, pad + "Item " + (text == "" ? item?.ToString() : text), () => list.SendItemTapped(item), null);
						// a switch in the row is flipped on its own, as on a phone (a disabled one does not move)
						foreach (var toggle in cell is ViewCell viewCell && viewCell.View != null ? Descendants(viewCell.View).OfType<Switch>().Where(w => w.IsVisible) : Enumerable.Empty<Switch>())
							Add(lines, pad + " Switch " + (toggle.IsToggled ? "on" : "off") + Disabled(toggle), () => { if (toggle.IsEnabled) toggle.IsToggled = !toggle.IsToggled; }, null);
						// and so is its check box, with all that its tap does
						foreach (var box in cell is ViewCell boxCell && boxCell.View != null ? Descendants(boxCell.View).OfType<Bravatec.Xamarin.Forms.Controls.Checkbox>().Where(w => w.IsVisible) : Enumerable.Empty<Bravatec.Xamarin.Forms.Controls.Checkbox>())
							Add(lines, pad + " " + TapText(box) + Disabled(box), () => TapAll(box), null);
						// a long press on the row shows its context actions; here they are listed under it
						foreach (var menuItem in cell.ContextActions)
							Add(lines, pad + " Action " + menuItem.Text, () => menuItem.Activate(), null);
					}
					return;
			}
			// of a carousel only its current page shows
			foreach (var child in element is CarouselPage carousel ? carousel.Children.Where(c => c == carousel.CurrentPage) : element.LogicalChildren)
				Walk(child, lines, depth + 1);
		}

		/// <summary>
		/// The hosted account pages come from the server stand-in: fills the page's form with the typed
		/// words in order and follows its answer, a redirect back to the app or the page again
		/// </summary>
		static void SubmitAccountPage(WebView web, string url, string typed)
		{
			var page = new Uri(new Uri(server), new Uri(url).PathAndQuery);
			using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
			{
				var html = http.GetStringAsync(page).Result;
				var form = Regex.Match(html, "<form[^>]*action=\"([^\"]*)\"");
				var words = new Queue<string>(typed.Split(' ', StringSplitOptions.RemoveEmptyEntries));
				var fields = new List<KeyValuePair<string, string>>();
				foreach (Match input in Regex.Matches(html, "<input[^>]*>"))
				{
					string Attribute(string name) => Regex.Match(input.Value, name + "=\"([^\"]*)\"").Groups[1].Value;
					var type = Attribute("type");
					if (type == "submit" || Attribute("name") == "")
						continue;
					fields.Add(new KeyValuePair<string, string>(Attribute("name"), type == "hidden" ? System.Net.WebUtility.HtmlDecode(Attribute("value")) : (words.Count > 0 ? words.Dequeue() : "")));
				}
				var response = http.PostAsync(form.Success ? new Uri(page, System.Net.WebUtility.HtmlDecode(form.Groups[1].Value)) : page, new FormUrlEncodedContent(fields)).Result;
				if (response.Headers.Location != null)
					web.NavigateTo(response.Headers.Location.ToString());
				else
					Console.WriteLine("(the page says: " + Regex.Replace(response.Content.ReadAsStringAsync().Result, "<[^>]*>|\\s+", " ").Trim() + ")");
			}
		}

		static string certificateUrl, certificateText;

		/// <summary>
		/// The learning portal's certificate handler (a fixed address in the app, also inside the document viewer's address)
		/// is answered by the server stand-in, as the account pages are: the text of the certificate it serves
		/// </summary>
		static string CertificateText(string url)
		{
			if (url != certificateUrl)
			{
				using (var http = new HttpClient())
				using (var response = http.GetAsync(new Uri(new Uri(server), url.Substring(url.IndexOf("/xconsole/")))).Result)
					certificateText = response.IsSuccessStatusCode ? Regex.Replace(Regex.Replace(response.Content.ReadAsStringAsync().Result, "<head>.*</head>|<[^>]*>", " "), "\\s+", " ").Trim() : "(not found)";
				certificateUrl = url;
			}
			return certificateText;
		}

		static IEnumerable<Element> Descendants(Element element)
		{
			// what is hidden is not on the screen (a hidden picker that has focus shows its dialog)
			if (element is VisualElement visual && !visual.IsVisible && !visual.IsFocused)
				yield break;
			yield return element;
			if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
				yield break;
			foreach (var child in element.LogicalChildren)
				foreach (var inner in Descendants(child))
					yield return inner;
		}

		/// <summary>
		/// A tap on a view fires each of its tap recognizers, as on a phone
		/// </summary>
		static void TapAll(View view)
		{
			foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
				tap.SendTapped(view);
		}

		/// <summary>
		/// What a tappable view shows: a check box its state, else its first texts, else its kind
		/// </summary>
		static string TapText(View view)
		{
			if (view is Bravatec.Xamarin.Forms.Controls.Checkbox box)
				return "Checkbox " + (box.IsChecked ? "on" : "off");
			var text = string.Join(" ", Texts(view).Take(4));
			return text == "" ? view.GetType().Name : text;
		}

		/// <summary>
		/// A disabled control is greyed on a phone; here it says so
		/// </summary>
		static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

		/// <summary>
		/// What a label shows: its formatted text's spans, else its text
		/// </summary>
		static string ShownText(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

		static IEnumerable<string> Texts(Element element)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				yield break;
			if (element is Label label)
			{
				var labelText = ShownText(label);
				if (!string.IsNullOrWhiteSpace(labelText))
					yield return labelText.Trim();
			}
			if (element is Button button && !string.IsNullOrWhiteSpace(button.Text))
				yield return button.Text.Trim();
			foreach (var child in element.LogicalChildren)
				foreach (var text in Texts(child))
					yield return text;
		}

		/// <summary>
		/// Where the head keeps the id of a tapped push notification until the app resumes
		/// </summary>
		static readonly Dictionary<string, string> PushKeys = new Dictionary<string, string>
		{
			{ "message", "BravatecMobileConsolePushMessageIdToLaunch" },
			{ "news", "BravatecMobileConsolePushNewsIdToLaunch" },
			{ "upload", "BravatecMobileConsolePushUserUploadIdSubmitted" },
			{ "approved", "BravatecMobileConsolePushUserUploadIdApproved" }
		};

		/// <summary>
		/// A number taps; a number and text types or picks; back; open URL; swipe; sleep; resume; offline; online
		/// </summary>
		public static void Command(string line)
		{
			var parts = line.Split(' ', 2);
			if (parts[0] == "back")
			{
				if (Application.Current.VisiblePage is Page top && !top.SendBackButtonPressed())
					Console.WriteLine("(the app closes)");
			}
			else if (parts[0] == "open" && parts.Length == 2)
			{
				if (shownWebView != null)
					shownWebView.NavigateTo(parts[1]);
				else if (Uri.TryCreate(parts[1], UriKind.Absolute, out var uri))
					Device.OpenUri(uri);
				else
					Console.WriteLine("(not an address: " + parts[1] + ")");
			}
			else if ((line == "swipe left" || line == "swipe right") && CurrentPage is CarouselPage carousel)
			{
				// a carousel's next (left) or previous (right) page
				var i = carousel.Children.IndexOf(carousel.CurrentPage) + (line == "swipe left" ? 1 : -1);
				if (i >= 0 && i < carousel.Children.Count)
					carousel.CurrentPage = carousel.Children[i];
			}
			else if (parts[0] == "sleep")
				Application.Current.SendSleep();
			else if (parts[0] == "resume")
				Application.Current.SendResume();
			else if (parts[0] == "offline" || parts[0] == "online" && (parts.Length == 1 || parts[1] == "wifi" || parts[1] == "cellular"))
				Connect(parts[0] == "offline" ? "no connection" : parts.Length == 2 ? parts[1] : "wifi");
			else if (parts[0] == "push" && parts.Length == 2 && parts[1].Split(' ') is var push && push.Length == 2 && PushKeys.ContainsKey(push[0]))
				DependencyService.Get<ISettingsManager>().Save(PushKeys[push[0]], push[1]);
			else if (int.TryParse(parts[0], out int n) && n >= 1 && n <= actions.Count)
			{
				var action = actions[n - 1];
				if (parts.Length == 2 && action.type != null)
					action.type(parts[1]);
				else if (action.tap != null)
					action.tap();
				else if (action.type != null)
					action.type("");
			}
			else
				Console.WriteLine("(commands: a number taps, a number and text types or picks, back, open URL, swipe left|right, sleep, push message|news|upload|approved ID, resume, offline, online [wifi|cellular], quit)");
		}

		/// <summary>
		/// The device loses or finds its connection: what the Android head's connectivity receiver did
		/// </summary>
		static void Connect(string status)
		{
			var settings = (SettingsManager)DependencyService.Get<ISettingsManager>();
			var old = settings.Connection;
			settings.Connection = status;
			if (old != status && Bravatec.Xamarin.Forms.Menu.Menu.DataManager is Bravatec.Xamarin.Shell.DataManager dataManager)
				dataManager.NetworkManager.OnNetworkStatusChange(settings, new NetworkStatusChangeEventArgs { OldStatus = old, NewStatus = status });
		}
	}
}
