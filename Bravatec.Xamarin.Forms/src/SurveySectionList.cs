using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A section (quiz round) of a survey (Get_Generic_SurveySection)
	/// </summary>
	public class SurveySectionList
	{
		public int Id { get; set; }
		public int SurveyId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public int Order { get; set; }
		public bool Active { get; set; }
		/// <summary>
		/// Nullable, unlike the survey's own dates. Check HasValue before comparing.
		/// </summary>
		public DateTime? LiveStartDate { get; set; }
		public DateTime? LiveEndDate { get; set; }
	}
}
