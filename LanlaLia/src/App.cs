/*
 * Starts the app on a login flow and, once login succeeds, hands over to the menu through
 * NavContainer, which replaces the main page itself. Going to sleep records the time and clears
 * the saved push notification ids. Resuming after more than 55 minutes rebuilds the whole login
 * flow. A shorter resume handles any pending push notification, but only if a menu can be found.
 * Launch also registers itself under the "launch" menu action, so the menu can restart the flow.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell;
using LanlaLia.Classes;
using LanlaLia.Pages;

namespace LanlaLia
{
	public class App : Application
	{
		/// <summary>
		/// Stays DateTime.MinValue if OnResume runs before any OnSleep, which makes the elapsed
		/// time huge and forces a relaunch.
		/// </summary>
		DateTime dt_Sleep;

		public App()
        {
            Launch();
        }

		protected override void OnStart()
		{
        }

		protected override void OnSleep()
		{
			dt_Sleep = DateTime.Now;

			// Save blank ids of opened from push notifications
			DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushMessageIdToLaunch", "");
			DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushNewsIdToLaunch", "");
			DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushUserUploadIdSubmitted", "");
			DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushUserUploadIdApproved", "");
		}

		protected override void OnResume()
		{
            // For example, sleeping at 10:00 and resuming at 10:56 gives 56 minutes and
            // relaunches, while exactly 55 minutes does not.
            TimeSpan ts = DateTime.Now - dt_Sleep;

            // Check if over 55 minutes
            if (ts.TotalMinutes > 55)
            {
                // Login Again
                Launch();
            }
            else
            {
                var pg = MainPage as Login;
				// Matches the layout NavContainer installs, where the main page is a
				// NavigationPage whose root is the menu.
				Bravatec.Xamarin.Forms.Menu.Menu menu = (MainPage as NavigationPage)?.RootPage as Bravatec.Xamarin.Forms.Menu.Menu;

				// While a login page is still the main page, the menu may instead live in the
				// topmost modal page.
				if (pg != null && pg.Navigation.ModalStack.Count > 0)
				{
					var modalPage = pg.Navigation.ModalStack[pg.Navigation.ModalStack.Count - 1];

					if (modalPage is NavContainer)
						menu = ((NavContainer)modalPage).m_Menu;
					else if (modalPage is NavContainer)
						menu = ((NavContainer)modalPage).m_Menu;
				}

				// The menu only gates the call; the data manager used is the static one on Menu.
				if (menu != null) {
					((Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager).HandlePushNotificationSuppliedInfo();
				}
            }
		}
        
        /// <summary>
        /// A fresh Settings is built on every launch, so options and menu data are recreated each
        /// time.
        /// </summary>
        void Launch()
        {
			Settings options = new Settings();

			// Login Page
			Login login = new Login(options);

			// Login Successful, go to our app
			login.LoginSuccessful += (sender, e) => {
				// The page swap is dispatched to the UI thread. The new NavContainer needn't be
				// kept, since its constructor sets MainPage.
				Device.BeginInvokeOnMainThread(() => {
					new NavContainer(new Bravatec.Xamarin.Shell.DataManager(e.SessionId, e.options, e.MultiUserInfo, e.SingleUserInfo, new Bravatec.Xamarin.Forms.DataAccess()));
				});
			};

			Xamarin.Forms.Page startPage = login;

			// Without a saved account, the start page is options.InitalPage, created through its
			// parameterless constructor, or otherwise a Landing page wrapping the login page.
			if (!Login.HasAccountSaved())
			{
				startPage = options.InitalPage != null ? (Xamarin.Forms.Page)Activator.CreateInstance(options.InitalPage) : new Landing(login);
			}

			// Replacing MainPage here is what discards the logged-in navigation when Launch runs
			// again from OnResume or the menu action.
			MainPage = new Xamarin.Forms.NavigationPage(startPage);
			
            // Set Nav Colours
            ((NavigationPage)MainPage).BarBackgroundColor = options.NavBarBackground;
            ((NavigationPage)MainPage).BarTextColor = options.NavBarText;

			// Menu Data Actions by default
			if (((Bravatec.Xamarin.Shell.Menu.BaseMenuData)options.MenuData).Actions == null)
			{
				((Bravatec.Xamarin.Shell.Menu.BaseMenuData)options.MenuData).Actions = new Dictionary<string, Action>();
			}

            // Add built in menu actions
            if (!((Bravatec.Xamarin.Shell.Menu.BaseMenuData)options.MenuData).Actions.ContainsKey("launch"))
            {
                ((Bravatec.Xamarin.Shell.Menu.BaseMenuData)options.MenuData).Actions.Add("launch", () => Launch());
            }
		}
	}
}
