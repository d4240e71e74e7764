namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// The current period of a timeframe (Get_Generic_Period)
	/// </summary>
	public class TimeFrame_Period
	{
		/// <summary>
		/// Id is the only column of the response mapped to this class.
		/// </summary>
		public int Id { get; set; }
	}
}
