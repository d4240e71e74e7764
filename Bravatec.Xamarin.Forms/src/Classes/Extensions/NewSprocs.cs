/*
 * Stored procedure names kept as constants, each equal to its own identifier, so callers pass
 * names that the compiler checks instead of loose string literals.
 */
namespace Bravatec.Xamarin.Forms.Classes.Extensions
{
	/// <summary>
	/// Stored procedure names called through DataAccess.CallProcedure
	/// </summary>
	public static class NewSprocs
	{
		public const string GetDirectDescendants = "GetDirectDescendants";
		public const string Get_MultiUser_Notification_Bubble_Counts = "Get_MultiUser_Notification_Bubble_Counts";
		public const string Get_MultiUsers_Notification_Email_Address = "Get_MultiUsers_Notification_Email_Address";
		public const string Get_Pathway = "Get_Pathway";
		public const string Get_Pathway_Category = "Get_Pathway_Category";
		public const string Get_Pathway_Folder = "Get_Pathway_Folder";
		public const string Get_Pathway_Group = "Get_Pathway_Group";
		public const string Get_Pathway_Icon = "Get_Pathway_Icon";
		public const string Get_Pathway_Item = "Get_Pathway_Item";
		/// <summary>
		/// Unauthenticate_UserSession is the only name here that does not start with Get.
		/// </summary>
		public const string Unauthenticate_UserSession = "Unauthenticate_UserSession";
	}
}
