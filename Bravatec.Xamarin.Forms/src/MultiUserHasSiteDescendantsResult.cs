namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Whether the user has sites below them, 1 or 0 (MultiUserHasSiteDescendants)
	/// </summary>
	public class MultiUserHasSiteDescendantsResult
	{
		/// <summary>
		/// An int, not a bool, so compare it with 1. MultiUserExtended carries a bool of the same
		/// name.
		/// </summary>
		public int HasSiteDescendants { get; set; }
	}
}
