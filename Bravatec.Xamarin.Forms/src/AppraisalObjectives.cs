/*
 * Plain data row for one user's appraisal objective: its title, description and type, past and
 * future actions, measure, support needed, ratings, status, comments and dates.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class AppraisalObjectives
	{
		public int AppraisalObjectiveId { get; set; }
		public int MultiUserId { get; set; }
		public int CreatedOnAppraisalAssignId { get; set; }
		public string ObjectiveTitle { get; set; }
		public string ObjectiveDescription { get; set; }
		public string ObjectiveType { get; set; }
		public string ActionsPast { get; set; }
		public string ActionsFuture { get; set; }
		public string Measure { get; set; }
		public string SupportRequired { get; set; }
		/// <summary>
		/// Both ratings are nullable, so either can be missing while the other is set.
		/// </summary>
		public int? EmployeeRating { get; set; }
		public int? ManagerRating { get; set; }
		public string Status { get; set; }
		public DateTime? CompleteDate { get; set; }
		public string EmployeeComments { get; set; }
		public string ManagerComments { get; set; }
		public string CompletionType { get; set; }
		public DateTime? TargetCompletionDate { get; set; }
		public DateTime? ActualCompletionDate { get; set; }
		/// <summary>
		/// Active is held as an int, not a bool, so callers compare it with numbers.
		/// </summary>
		public int Active { get; set; }
	}
}
