using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A survey or quiz of the company (Get_Generic_Surveys, Get_Generic_Survey)
	/// </summary>
	public class SurveyDescriptions
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public bool Active { get; set; }
		/// <summary>
		/// Nullable here, while SurveyList.Display_Type is a plain int.
		/// </summary>
		public int? Display_Type { get; set; }
		public DateTime LiveStartDate { get; set; }
		public DateTime LiveEndDate { get; set; }
	}
}
