using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A question of a survey section (Get_Generic_SurveyQuestion)
	/// </summary>
	public class SurveyQuestionList
	{
		public int Id { get; set; }
		public int SectionId { get; set; }
		public int QuestionTypeId { get; set; }
		public int QuestionOrder { get; set; }
		/// <summary>
		/// Nullable, unlike QuestionOrder, so any ordering on it must handle null.
		/// </summary>
		public int? DisplayOrder { get; set; }
		public string QuestionDescription { get; set; }
		public string Information { get; set; }
		public string QuestionParameters { get; set; }
		/// <summary>
		/// Kept as text, not bool, so compare it with the value exactly as the webservice sends it.
		/// </summary>
		public string Mandatory { get; set; }
		public bool Active { get; set; }
		/// <summary>
		/// Question this one depends on
		/// </summary>
		public int? Dependancy_Id { get; set; }
		/// <summary>
		/// Answer of the question depended on that leads to this one
		/// </summary>
		public string Dependancy_Value { get; set; }
		/// <summary>
		/// Other answers that lead to this one, filled by the survey pages
		/// </summary>
		public List<string> AlternativeDependancies { get; set; } = new List<string>();
	}
}
