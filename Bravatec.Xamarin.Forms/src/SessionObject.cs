/*
 * Plain data holder for two settable integer ids.
 */
namespace Bravatec.Xamarin.Forms
{
	public class SessionObject
	{
		public int SingleId { get; set; }
		public int MultiUserId { get; set; }
	}
}
