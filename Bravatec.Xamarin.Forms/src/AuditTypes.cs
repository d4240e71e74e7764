namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Activity type ids passed to DataManager.RecordActivity from the social learning pages (the same id as EventHub.ButtonClickId)
	/// </summary>
	public enum AuditTypes
	{
		/// <summary>
		/// Both names share one value, so they compare equal and ToString cannot tell them apart.
		/// </summary>
		Navigation_RelevantPage = 34,
		Open_Add_Form = 34
	}
}
