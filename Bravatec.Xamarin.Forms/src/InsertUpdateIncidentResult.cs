/*
 * Wraps a single incident id as a result object.
 */
namespace Bravatec.Xamarin.Forms
{
	public class InsertUpdateIncidentResult
	{
		public int IncidentId { get; set; }
	}
}
