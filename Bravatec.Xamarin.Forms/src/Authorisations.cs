/*
 * Carries only an authorisation id, nothing else.
 */
namespace Bravatec.Xamarin.Forms
{
	public class Authorisations
	{
		public int AuthorisationId { get; set; }
	}
}
