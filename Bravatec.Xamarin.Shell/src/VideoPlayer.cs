using System;

using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// In-app video player: shows the video URL (a stored resource or a YouTube link) in a WebView.
	/// Opened by DataManager.PlayVideo; NavContainer disposes it when it is popped.
	/// </summary>
	public class VideoPlayer : ContentPage, IDisposable
	{
		private WebView wv_Video;

		public VideoPlayer(string Title, string Url)
		{
			base.Title = Title;
			BackgroundColor = Color.Black;

			wv_Video = new WebView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Source = new UrlWebViewSource { Url = Url }
			};

			Content = wv_Video;
		}

		/// <summary>
		/// Stops the playback by leaving the video page and lets go of the WebView.
		/// </summary>
		public void Dispose()
		{
			if (wv_Video == null)
				return;

			// Blanking the source ends playback before the view is detached. Clearing the field
			// afterwards makes any later Dispose call return at the null check.
			wv_Video.Source = new UrlWebViewSource { Url = "about:blank" };
			Content = null;
			wv_Video = null;
		}
	}
}
