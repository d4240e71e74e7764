using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A user's shifts for a week (RotaInformation, RotaInformationMine)
	/// </summary>
	public class RotaData
	{
		/// <summary>
		/// PositionId and DivisionId are nullable, while MultiUserId is not.
		/// </summary>
		public int MultiUserId { get; set; }
		public string Firstname { get; set; }
		public string Surname { get; set; }
		public int? PositionId { get; set; }
		public string Position { get; set; }
		public int? DivisionId { get; set; }
		public string Division { get; set; }
		/// <summary>
		/// Shifts has no initializer, so it stays null until it is assigned.
		/// </summary>
		public List<Shift> Shifts { get; set; }
		/// <summary>
		/// Sort order of the staff list, set by the rota page
		/// </summary>
		public int Order { get; set; }
		/// <summary>
		/// Second sort order of the staff list (shift start hour), set by the rota page
		/// </summary>
		public int SecondaryOrder { get; set; }
	}
}
