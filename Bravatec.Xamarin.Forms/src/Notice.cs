namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A confirmation shown before leaving a page (MenuContainerPage.PreNavigationNotice)
	/// </summary>
	public class Notice
	{
		public string Title { get; set; }

		public string Message { get; set; }

		/// <summary>
		/// Only an active notice is shown
		/// </summary>
		public bool Active { get; set; }

		public bool HasConfirmationButton { get; set; }

		/// <summary>
		/// Neither button label has a default, so both are null unless set.
		/// </summary>
		public string ConfirmButtonText { get; set; }

		public string CancelButtonText { get; set; }
	}
}
