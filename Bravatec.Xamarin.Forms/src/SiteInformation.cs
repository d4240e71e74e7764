namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// The site a user works at (GetSiteMulti)
	/// </summary>
	public class SiteInformation
	{
		/// <summary>
		/// CompanyName is the only member this type carries.
		/// </summary>
		public string CompanyName { get; set; }
	}
}
