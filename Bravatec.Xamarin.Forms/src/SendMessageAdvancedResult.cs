/*
 * Result holder carrying a sent message's id and its total recipient count.
 */
namespace Bravatec.Xamarin.Forms
{
	public class SendMessageAdvancedResult
	{
		public int MessageId { get; set; }
		public int TotalRecipients { get; set; }
	}
}
