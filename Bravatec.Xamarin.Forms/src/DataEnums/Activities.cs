namespace Bravatec.Xamarin.Forms.DataEnums
{
	/// <summary>
	/// Activity type ids passed to DataManager.RecordActivity
	/// </summary>
	public static class Activities
	{
		/// <summary>
		/// The user did something on a page (same id as EventHub.ButtonClickId)
		/// </summary>
		public const int UI_Action = 34;
	}
}
