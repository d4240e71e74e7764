using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// One shift of a RotaData row
	/// </summary>
	public class Shift
	{
		/// <summary>
		/// Start and End are not nullable and read DateTime.MinValue when unset.
		/// </summary>
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public int Location_Object_Id { get; set; }
		/// <summary>
		/// Morning shift, set by the rota page from Start
		/// </summary>
		public bool AM { get; set; }
	}
}
