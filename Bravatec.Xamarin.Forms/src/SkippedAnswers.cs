using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A survey question skipped because of the answer given to the question it depends on
	/// </summary>
	public class SkippedAnswers
	{
		public int QuestionId { get; set; }
		public string ChosenAnswer { get; set; }
		/// <summary>
		/// OtherAnswers has no initializer, so it is null until it is assigned.
		/// </summary>
		public List<string> OtherAnswers { get; set; }
		public int SkippedQuestionId { get; set; }
	}
}
