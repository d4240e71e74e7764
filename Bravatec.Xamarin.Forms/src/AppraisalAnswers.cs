/*
 * Holds one answer row: the answer text, comments, and the ids tying it to an assignment, question
 * and user.
 */
namespace Bravatec.Xamarin.Forms
{
	public class AppraisalAnswers
	{
		public int AppraisalAnswerId { get; set; }
		public int AppraisalAssignId { get; set; }
		public int AppraisalQuestionId { get; set; }
		public int MultiUserId { get; set; }
		public string AnswerValue { get; set; }
		public string Comments { get; set; }
		public int? AnswerOveridden { get; set; }
	}
}
