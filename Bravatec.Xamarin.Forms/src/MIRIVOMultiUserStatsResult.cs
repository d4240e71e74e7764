namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A row of the MIRIVO "CombinedMultiUserStatsQuery": a multi user's progress on one course or custom course (read into CourseStat)
	/// </summary>
	public class MIRIVOMultiUserStatsResult
	{
		public int MultiUserId { get; set; }
		public int ProductId { get; set; }
		/// <summary>
		/// "Custom" when ProductId is a custom course id
		/// </summary>
		public string RecordType { get; set; }
		public string Description { get; set; }
		public string CurrentStatus { get; set; }
		/// <summary>
		/// MIRIVO date text, read with HelperMethods.GetMirivoDateTime
		/// </summary>
		public string ActionDate { get; set; }
		public string FirstTransactionDate { get; set; }
		public string LastQuestionDate { get; set; }
		public int DaysSinceOnline { get; set; }
		public int Attempts { get; set; }
		public int PageCount { get; set; }
		public int TotalPages { get; set; }
		/// <summary>
		/// The percentages and times are nullable and may be absent. The int counts and PassPercent
		/// always hold a number and read 0 when unset.
		/// </summary>
		public double? PercentPagesComplete { get; set; }
		public int TotalQuestions { get; set; }
		public int Correct { get; set; }
		public double? PercentQuestionsCorrect { get; set; }
		public double PassPercent { get; set; }
		public double? CourseTime { get; set; }
		public double? ExamTime { get; set; }
	}
}
