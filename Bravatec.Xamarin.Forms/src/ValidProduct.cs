using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A course the user may take with their progress (GetMultiUserValidCombined); the course pages fill the ordering and dependency members
	/// </summary>
	public class ValidProduct
	{
		public int ProductId { get; set; }
		public int CustomCourseId { get; set; }
		public string CurrentStatus { get; set; }
		public int PercentageComplete { get; set; }
		public int ParentCourseId { get; set; }
		/// <summary>
		/// Nullable, while Order is a plain int.
		/// </summary>
		public int? GroupUnlockingOrder { get; set; }
		public string GroupUnlockingName { get; set; }
		public int Order { get; set; }
		public bool ParentCourse { get; set; }
		/// <summary>
		/// Both lists start empty, so pages can call Add without a null check.
		/// </summary>
		public List<int> DependencyCourseIds { get; set; } = new List<int>();
		public List<int> DependencyCustomCourseIds { get; set; } = new List<int>();
	}
}
