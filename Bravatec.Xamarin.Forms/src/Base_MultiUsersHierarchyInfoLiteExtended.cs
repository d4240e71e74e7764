/*
 * Plain data row for one user in a hierarchy; HasChildren is an int, not a bool.
 */
namespace Bravatec.Xamarin.Forms
{
	public class Base_MultiUsersHierarchyInfoLiteExtended
	{
		public int MultiUserId { get; set; }
		public string Firstname { get; set; }
		public string Surname { get; set; }
		public string Position { get; set; }
		public int HasChildren { get; set; }
	}
}
