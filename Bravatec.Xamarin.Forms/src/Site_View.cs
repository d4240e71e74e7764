/*
 * Plain data holder whose properties carry no logic, so each value is whatever the result row
 * supplies.
 */
namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A site of a company (GetSites, Get_Site, GetIncidentSites)
	/// </summary>
	public class Site_View
	{
		/// <summary>
		/// Nullable, so a row can carry no site id, unlike MultiId.
		/// </summary>
		public int? SiteId { get; set; }
		public int MultiId { get; set; }
		public int SiteMultiUserId { get; set; }
		public string SiteName { get; set; }
		public string Description { get; set; }
		public string SiteNo { get; set; }
		public string Address { get; set; }
		public string ExternalReference { get; set; }
		public int? DivisionId { get; set; }
		public string Division { get; set; }
		public string Region { get; set; }
	}
}
