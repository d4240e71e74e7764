/*
 * Holds one company or site: its name, address, optional coordinates and a distance value.
 */
namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A company or site (GetMultis, Get_Multi, Allocate_On_Demand)
	/// </summary>
	public class Multi
	{
		public int MultiId { get; set; }
		public string CompanyName { get; set; }
		public string Address1 { get; set; }
		public string Town { get; set; }
		public string Postcode { get; set; }
		public double? Latitude { get; set; }
		public double? Longitude { get; set; }
		/// <summary>
		/// Not nullable, unlike the coordinates, so it reads 0 when unset.
		/// </summary>
		public double Distance { get; set; }
		public int? ManagerOnlyOnlineCerts { get; set; }
	}
}
