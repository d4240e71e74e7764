namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A folder of a pathway group; folders nest through Parent_Id (Get_Pathway_Folder)
	/// </summary>
	public class PathwayFolder
	{
		public int Id { get; set; }
		/// <summary>
		/// Parent_Id is nullable, unlike Pathway_Group_Id, so a folder need not have a parent.
		/// </summary>
		public int? Parent_Id { get; set; }
		public int Pathway_Group_Id { get; set; }
		public int? Icon_Id { get; set; }
		public string Description { get; set; }
	}
}
