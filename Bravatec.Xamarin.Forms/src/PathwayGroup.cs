namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A group of a pathway and whether the user belongs to it (Get_Pathway_Group)
	/// </summary>
	public class PathwayGroup
	{
		public int Pathway_Group_Id { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Is_Member is false unless set, so a group reads as not joined.
		/// </summary>
		public bool Is_Member { get; set; }
	}
}
