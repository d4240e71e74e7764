namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Holder for ids. NewsCommentsPage passes 34 as a plain number, so Browsing should stay 34.
	/// </summary>
	public static class MultiAngleProcedures
	{
		/// <summary>
		/// Activity type ids passed to DataManager.RecordActivity
		/// </summary>
		public enum ActionTypes
		{
			/// <summary>
			/// Moving about a page, the same id as EventHub.ButtonClickId
			/// </summary>
			Browsing = 34
		}
	}
}
