/*
 * Shows an account web page in a WebView, goes back to the previous page when the view starts
 * navigating to a fixed logoff login address, and clears cookies whenever the page disappears.
 */
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class AccountsSecurity : ContentPage
	{
		private WebView accountsWV;

		public AccountsSecurity(string accountURL)
		{
			// Page Specific
			NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);
			NavigationPage.SetHasNavigationBar(this, true);

			// Create WebView
			accountsWV = new WebView
			{
				Source = accountURL
			};

			// Content
			Content = accountsWV;

			// Event handlers
			accountsWV.Navigating += (sender, e) =>
			{
				// If we have been redirected back to login
				if (e.Url == "https://account.portal.example/Account/Login?LogOff=true")
				{
					// Popping this page triggers OnDisappearing, which clears the cookies.
					Navigation.PopAsync();
				}
			};
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning false lets the platform's default back handling proceed.
			return false;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			DependencyService.Get<IClearCookies>().Clear();
		}
	}
}
