/*
 * Holds one company user's record: links to company, site, position and division, personal and
 * contact details, login and lockout state, directory settings, per-area admin flags and audit
 * fields. Three members sit outside the row's columns: a nullable HasDescendants, a configuration
 * list that starts empty rather than null so queries over it work on a new object, and optional
 * reward card bytes. Most flags are nullable ints, so null must be handled apart from any stored
 * value.
 */
using System;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A user of a company (GetMultiUser, GetMultiUsers)
	/// </summary>
	public class MultiUser
	{
		public int MultiUserId { get; set; }
		public int MultiId { get; set; }
		/// <summary>
		/// MultiId is a plain int and reads 0 when unset; these three ids can be null instead.
		/// </summary>
		public int? SiteId { get; set; }
		public int? PositionId { get; set; }
		public int? DivisionId { get; set; }
		public string Title { get; set; }
		public string Firstname { get; set; }
		public string Initials { get; set; }
		public string Surname { get; set; }
		public string Gender { get; set; }
		public DateTime? DateofBirth { get; set; }
		public string NINumber { get; set; }
		public string StaffId { get; set; }
		public string ExternalReference { get; set; }
		public string ExternalReference2 { get; set; }
		public string Email { get; set; }
		public string Telephone { get; set; }
		public string Mobile { get; set; }
		public string HomeAddress1 { get; set; }
		public string HomeAddress2 { get; set; }
		public string HomeAddress3 { get; set; }
		public string HomeTown { get; set; }
		public string HomeCounty { get; set; }
		public string HomePostcode { get; set; }
		public string UserName { get; set; }
		public string ReminderQuestion { get; set; }
		public string ReminderAnswer { get; set; }
		/// <summary>
		/// From here the flags are nullable ints, not bools, so any test must decide how to treat
		/// null.
		/// </summary>
		public int? ResetPassword { get; set; }
		public int? FailedLoginCount { get; set; }
		public DateTime? LockoutDateTime { get; set; }
		public DateTime? LastLogin { get; set; }
		public DateTime? StartDate { get; set; }
		public DateTime? LeaveDate { get; set; }
		public int? Active { get; set; }
		public int? VirtualUser { get; set; }
		public int? TCsConfirmed { get; set; }
		public string Segment { get; set; }
		public int? MenuSelector { get; set; }
		public int? Start_Visible { get; set; }
		public int? Image_Id { get; set; }
		public int? Include_In_Directory { get; set; }
		public int? Directory_Position_Id { get; set; }
		public string Directory_Bio { get; set; }
		/// <summary>
		/// Admin rights are split per area, and each flag is independent of the others.
		/// </summary>
		public int? Admin { get; set; }
		public int? CompanyAdmin { get; set; }
		public int? RolesAdmin { get; set; }
		public int? AppraisalAdmin { get; set; }
		public int? AuthorisationAdmin { get; set; }
		public int? ComplaintsAdmin { get; set; }
		public int? EnforcementLiaisonAdmin { get; set; }
		public int? EnquiriesAdmin { get; set; }
		public int? IncidentAdmin { get; set; }
		public int? ResitAdmin { get; set; }
		public int? TrainingRecordAdmin { get; set; }
		public int? DocumentsAdmin { get; set; }
		public int? CustomCourseCreator { get; set; }
		public int? QuestionBankTool { get; set; }
		public int? ShowReports { get; set; }
		/// <summary>
		/// Audit fields give the creator and amender ids with their times, all nullable here unlike
		/// in IncidentExtras.
		/// </summary>
		public int? CreateId { get; set; }
		public DateTime? CreateDate { get; set; }
		public int? AmendId { get; set; }
		public DateTime? AmendDate { get; set; }

		/// <summary>
		/// Whether the user manages staff, null until known
		/// </summary>
		public bool? HasDescendants { get; set; }

		/// <summary>
		/// Generic configuration of the user's company, site and user levels
		/// </summary>
		public List<Generic_Configuration> GenericConfigMultiLevel { get; set; } = new List<Generic_Configuration>();

		/// <summary>
		/// Photo of the user's reward card, fetched on demand
		/// </summary>
		public byte[] RewardCardImage { get; set; }
	}
}
