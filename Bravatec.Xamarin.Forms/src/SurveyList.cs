using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A survey assigned to the user with its status (Get_Generic_SurveyStatus)
	/// </summary>
	public class SurveyList
	{
		/// <summary>
		/// Display types asked for with Get_Generic_SurveyStatus
		/// </summary>
		public enum ListType
		{
			/// <summary>
			/// ActivityCenter leaves out 27, along with 21 and 22, when it looks up a survey by
			/// assignment.
			/// </summary>
			StudentSurveyList = 27
		}

		public int SurveyId { get; set; }
		public int SurveyAssignId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// ActivityCenter compares this exactly, and case-sensitively, with "Complete" and
		/// "Submitted".
		/// </summary>
		public string Status { get; set; }
		public string Active { get; set; }
		public int Display_Type { get; set; }
		public int Pathway_Group_Id { get; set; }
		public int? Percentage_Complete { get; set; }
		public DateTime CreateDate { get; set; }
		public DateTime LiveStartDate { get; set; }
		public DateTime LiveEndDate { get; set; }

		public string TitleFormatted
		{
			get { return Title; }
		}

		public string StartDateFormatted
		{
			// The "/" in the pattern is replaced by the current culture's date separator.
			get { return LiveStartDate.ToString("dd/MM/yyyy"); }
		}

		public string EndDateFormatted
		{
			get { return LiveEndDate.ToString("dd/MM/yyyy"); }
		}
	}
}
