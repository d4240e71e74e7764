namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Activity ids passed to DataManager.RecordActivity from the incident pages (the same ids IncidentsSites passes)
	/// </summary>
	public enum VisitorLogPage
	{
		/// <summary>
		/// A button or row tapped on the incident list
		/// </summary>
		IncidentList = 34,
		/// <summary>
		/// The incident search text changed
		/// </summary>
		IncidentSearch = 37
	}
}
