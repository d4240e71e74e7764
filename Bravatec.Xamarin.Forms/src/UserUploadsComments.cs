using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A comment on a social learning post (base of UserUploadsComments_Extended)
	/// </summary>
	public class UserUploadsComments
	{
		public int Id { get; set; }
		public string Comment { get; set; }
		public bool Active { get; set; }
		public int Create_Id { get; set; }
		public DateTime Create_Date { get; set; }
		/// <summary>
		/// Nullable, unlike Create_Date, which always holds a value.
		/// </summary>
		public DateTime? Amend_Date { get; set; }
	}
}
