/*
 * Plain data holder: every member is an auto-property with no logic, so each value is exactly what
 * the result row or the caller sets.
 */
namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// An item of a pathway folder: what it opens (Action, Action_Data) and how it is grouped (Get_Pathway_Item)
	/// </summary>
	public class PathwayItem
	{
		public int Id { get; set; }
		/// <summary>
		/// Nullable, so an item may have no parent.
		/// </summary>
		public int? Parent_Id { get; set; }
		public int Pathway_Group_Id { get; set; }
		public int PathwayGroupId { get; set; }
		/// <summary>
		/// Nullable, unlike CategoryId and the other category ids below, so among the category
		/// members only this one can be null.
		/// </summary>
		public int? Category_Id { get; set; }
		public int CategoryId { get; set; }
		public int PathwayCategoryId { get; set; }
		public int Pathway_Category_Id { get; set; }
		public int Carousel_Category { get; set; }
		public int Order_Index { get; set; }
		public int DisplayOrder { get; set; }
		public int GroupOrder { get; set; }
		/// <summary>
		/// Nullable, so an item may have no icon id; Icon_Key is a separate string.
		/// </summary>
		public int? Icon_Id { get; set; }
		public string Icon_Key { get; set; }
		public string Description { get; set; }
		public string Action { get; set; }
		public string ActionId { get; set; }
		public string Action_Data { get; set; }
		public string Action_Data_2 { get; set; }
		public string AlternativeAction { get; set; }
		public string AlternativeAction_Data { get; set; }
		public string CategoryAction { get; set; }
		public string RequiredData { get; set; }
		public int CustomCourseId { get; set; }
		public bool ItemComplete { get; set; }
	}
}
