namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A category of a pathway (Get_Pathway_Category)
	/// </summary>
	public class PathwayCategory
	{
		public int Id { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Order_Index reads 0 when it is never set.
		/// </summary>
		public int Order_Index { get; set; }
	}
}
