using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A picture or video chosen by the user, handed out by ISettingsManager.InitMediaPicker / InitMediaPicker_video.
	/// The platform fills the bytes and extension, then calls OnItemSelected.
	/// </summary>
	public class MediaPicker
	{
		/// <summary>
		/// Raised once the user has picked an item (or cancelled, leaving the bytes null)
		/// </summary>
		public event EventHandler ItemSelected;

		/// <summary>
		/// Bytes of the picked image, null if none
		/// </summary>
		public byte[] ImageBytes { get; set; }

		/// <summary>
		/// Bytes of the picked video, null if none
		/// </summary>
		public byte[] VideoBytes { get; set; }

		/// <summary>
		/// Extension of the picked file, e.g. ".jpg"
		/// </summary>
		public string FileExtension { get; set; }

		/// <summary>
		/// Raises ItemSelected
		/// </summary>
		public void OnItemSelected()
		{
			// With no subscriber nothing is raised, and no exception is thrown.
			ItemSelected?.Invoke(this, EventArgs.Empty);
		}
	}
}
