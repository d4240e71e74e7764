namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A row of the MIRIVO "TrainingRecordStatsQuery": one entry of a user's training timeline
	/// </summary>
	public class MIRIVOTrainingRecord
	{
		/// <summary>
		/// Strings stay null and numbers zero until set, and nothing in this class checks them.
		/// </summary>
		public int MultiUserId { get; set; }
		public int ProductId { get; set; }
		public string Description { get; set; }
		public string Outcome { get; set; }
		public string Supplier { get; set; }
		/// <summary>
		/// MIRIVO date text, read with HelperMethods.GetMirivoDateTime
		/// </summary>
		public string StartDate { get; set; }
		/// <summary>
		/// MIRIVO date text, read with HelperMethods.GetMirivoDateTime
		/// </summary>
		public string EndDate { get; set; }
	}
}
