/*
 * Plain data row of one user's progress on one course: its status, dates, attempts, pages and
 * questions done, percentages and times.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class CourseStat
	{
		public int MultiUserId { get; set; }
		public int SingleId { get; set; }
		public int ProductId { get; set; }
		public bool CustomCourse { get; set; }
		public string Product { get; set; }
		public string ProductColourHex { get; set; }
		public string ProductIconUrl { get; set; }
		public string CourseStatus { get; set; }
		public string CurrentStatus { get; set; }
		public int CourseReset { get; set; }
		public DateTime? ActionDate { get; set; }
		public DateTime? FirstTransaction { get; set; }
		public DateTime? LastQuestion { get; set; }
		public int DaysSinceOnline { get; set; }
		public int TotalAttempts { get; set; }
		public int PagesComplete { get; set; }
		public int TotalPages { get; set; }
		/// <summary>
		/// Both percentages are nullable, while PassPercent always has a value.
		/// </summary>
		public double? PercentPagesComplete { get; set; }
		public int TotalQuestions { get; set; }
		public int TotalCorrect { get; set; }
		public double? PercentQuestionsCorrect { get; set; }
		public double PassPercent { get; set; }
		/// <summary>
		/// The course and exam times are nullable doubles, so either may be missing.
		/// </summary>
		public double? CourseTime { get; set; }
		public double? ExamTime { get; set; }
	}
}
