/*
 * Plain data row for one question within an appraisal section; Mandatory is held as text, not a
 * bool, and LinkedQuestionId may be null.
 */
namespace Bravatec.Xamarin.Forms
{
	public class AppraisalQuestions
	{
		public int AppraisalQuestionId { get; set; }
		public int AppraisalSectionId { get; set; }
		public string Name { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public string QuestionType { get; set; }
		public string QuestionParameters { get; set; }
		public string Target { get; set; }
		public string Mandatory { get; set; }
		public int? LinkedQuestionId { get; set; }
	}
}
