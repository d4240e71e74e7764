/*
 * Flat data row joining one authorisation assigned to a user with its group, the user's manager,
 * who authorised it and when, and the comments on it.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class AuthorisationsAssign_View
	{
		public int AuthorisationAssignId { get; set; }
		public int AuthorisationId { get; set; }
		public int AuthorisationGroupId { get; set; }
		public int MultiUserId { get; set; }
		public int ManagerMultiUserId { get; set; }
		public string ActionId { get; set; }
		public string AuthorisationDescription { get; set; }
		public string AuthorisationGroup { get; set; }
		/// <summary>
		/// Only the group's display order is nullable; AuthDisplayOrder always has a value.
		/// </summary>
		public int? GroupDisplayOrder { get; set; }
		public int AuthDisplayOrder { get; set; }
		/// <summary>
		/// AllowComments, NA and ShowNAOption are nullable ints rather than bools, so callers test
		/// their numeric values.
		/// </summary>
		public int? AllowComments { get; set; }
		public int? AuthorisedById { get; set; }
		public DateTime? AuthorisedDate { get; set; }
		public DateTime? SelfAuthDate { get; set; }
		public string AuthoriserFirstname { get; set; }
		public string AuthoriserSurname { get; set; }
		public DateTime? CommentDate { get; set; }
		public string Commentor { get; set; }
		public string Comments { get; set; }
		public string EmployeeComments { get; set; }
		public string Firstname { get; set; }
		public string Surname { get; set; }
		public int? NA { get; set; }
		public int? ShowNAOption { get; set; }
	}
}
