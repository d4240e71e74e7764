namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// An icon used by pathway folders and items (Get_Pathway_Icon)
	/// </summary>
	public class PathwayIcon
	{
		/// <summary>
		/// Folders and items point at this Id through their nullable Icon_Id.
		/// </summary>
		public int Id { get; set; }
		public string Description { get; set; }
		public string CDN_Address { get; set; }
	}
}
