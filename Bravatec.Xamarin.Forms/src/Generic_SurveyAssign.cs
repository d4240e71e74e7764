/*
 * Plain data row for a survey assigned to a user, with the user's name, an Active flag, and
 * creator and amender ids and times.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class Generic_SurveyAssign
	{
		public int Id { get; set; }
		public int SurveyId { get; set; }
		public int MultiUserId { get; set; }
		public string Firstname { get; set; }
		public string Surname { get; set; }
		public bool Active { get; set; }
		public int CreateId { get; set; }
		public DateTime CreateDate { get; set; }
		public int AmendId { get; set; }
		public DateTime AmendDate { get; set; }
	}
}
