namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Activity type ids passed to DataManager.RecordActivity from the news pages (the same id as EventHub.ButtonClickId)
	/// </summary>
	public enum ActivityTypes
	{
		/// <summary>
		/// Callers pass this number, so changing it changes the id sent to RecordActivity.
		/// </summary>
		NewsLikePageLike = 34
	}
}
