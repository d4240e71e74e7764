using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Essentials
{
	/// <summary>
	/// Shown over the menu when the account has to change its password (MenuData.DefaultAppearHandlers).
	/// Passwords are kept by the account site, so this hosts its security page and closes once the site
	/// sends the user back to the app.
	/// </summary>
	public class ChangePasswordContainer : NavigationPage
	{
		public ChangePasswordContainer(DataManager dataManager)
		{
			// The same device id decrypts the stored token and is sent to the site as DeviceId.
			var id = CrossDeviceInfo.Current.Id;
			var token = DependencyService.Get<ISettingsManager>().DecryptToken(DependencyService.Get<ISettingsManager>().Load("ApiAuthToken"), id);
			// Never loaded: the web view stops at any navigation whose URL starts with this one,
			// in any letter case.
			var returnUrl = "http://" + DependencyService.Get<IDeviceInfo>().GetBundleIdentifier() + "-Account/Access";

			var webView = new WebView
			{
				Source = "https://account.learning.example/Security?Token=" + token + "&DeviceId=" + id + "&DeviceType=" + Device.RuntimePlatform + "&OriginUrl=" + System.Uri.EscapeDataString(returnUrl)
			};

			webView.Navigating += (sender, e) =>
			{
				// The account site returns to the app once the new password is saved
				if (e.Url.StartsWith(returnUrl, System.StringComparison.OrdinalIgnoreCase))
				{
					e.Cancel = true;
					// Clears the flag that opened this container. MultiUser must be set.
					dataManager.MultiUser.ResetPassword = 0;
					Navigation.PopModalAsync();
				}
			};

			var page = new ContentPage { Title = "Change Password", Content = webView };
			// With no back arrow and the back button blocked, the only way out is the site's
			// return URL.
			NavigationPage.SetHasBackButton(page, false);
			PushAsync(page);
		}

		protected override bool OnBackButtonPressed()
		{
			// The password has to be changed before the app can be used
			return true;
		}
	}
}
