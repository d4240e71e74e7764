namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A row of "Get_Pathway_Progression": a message shown once the user's progress through a pathway reaches its percentage
	/// </summary>
	public class PathwayProgression
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public string Information { get; set; }
		/// <summary>
		/// Icon_Id is nullable, so a row need not have an icon. Active is false unless set.
		/// </summary>
		public int? Icon_Id { get; set; }
		public bool Active { get; set; }
	}
}
