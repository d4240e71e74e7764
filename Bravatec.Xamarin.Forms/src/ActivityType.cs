namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Activity type ids passed to DataManager.RecordActivity (the same id as EventHub.ButtonClickId)
	/// </summary>
	public enum ActivityType
	{
		/// <summary>
		/// MenuButton and Library share one value, so they compare equal and ToString cannot tell
		/// them apart.
		/// </summary>
		MenuButton = 34,
		Library = 34
	}
}
