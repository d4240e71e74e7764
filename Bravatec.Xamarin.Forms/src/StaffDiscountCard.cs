namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A user's staff discount (reward) card (Get_Staff_Discount_Card)
	/// </summary>
	public class StaffDiscountCard
	{
		public int Id { get; set; }
		public string Discount_Card_Number { get; set; }
		public string Card_Type { get; set; }
		/// <summary>
		/// Nullable, so callers must check HasValue before using it.
		/// </summary>
		public int? Cloud_Object_Id { get; set; }
	}
}
