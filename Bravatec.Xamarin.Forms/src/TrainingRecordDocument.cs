namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A document attached to a training record (Get_TrainingRecordDocuments)
	/// </summary>
	public class TrainingRecordDocument
	{
		/// <summary>
		/// The record this document belongs to. DocumentType is free text.
		/// </summary>
		public int TrainingRecordId { get; set; }
		public string DocumentType { get; set; }
	}
}
