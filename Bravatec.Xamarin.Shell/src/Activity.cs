namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Activity type ids passed to DataManager.RecordActivity
	/// </summary>
	public enum Activity
	{
		/// <summary>
		/// Moving about a page (tabs, picking items), the same id as EventHub.ButtonClickId
		/// </summary>
		App_Navigation = 34,

		/// <summary>
		/// Viewing one individual stat, the same id as the other stats pages record
		/// </summary>
		Stats_Indiv = 34,

		/// <summary>
		/// Typing in a search box, the id the other search boxes record
		/// </summary>
		App_Search = 37
	}
}
