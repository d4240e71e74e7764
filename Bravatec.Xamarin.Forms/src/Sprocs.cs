namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Stored procedure names (and parameter types) called through DataAccess.CallProcedure
	/// </summary>
	public static class Sprocs
	{
		/// <summary>
		/// Each value matches its constant's name. Changing a value changes the procedure called,
		/// while renaming a constant does not.
		/// </summary>
		public const string GetAuthorisationAssignViews = "GetAuthorisationAssignViews";
		public const string GetEventConfig = "GetEventConfig";
		public const string GetMultiUserEventsPassed = "GetMultiUserEventsPassed";
		public const string GetMultiUserResourcesViewed = "GetMultiUserResourcesViewed";
		public const string GetMultiUsersValidCustomCourses = "GetMultiUsersValidCustomCourses";
		public const string GetMultiUserValidProducts = "GetMultiUserValidProducts";

		/// <summary>
		/// Table type of a parameter holding a list of session ids
		/// </summary>
		public const string UniqueIdentifierList = "UniqueIdentifierList";
	}
}
