namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A chosen recipient of a message or meeting: a user, site, division, position... by Type and Id
	/// </summary>
	public class Recipient
	{
		public int Id { get; set; }
		/// <summary>
		/// Type says which kind of entity Id belongs to, so Id alone is not unique.
		/// </summary>
		public string Type { get; set; }
		public string Description { get; set; }
	}
}
