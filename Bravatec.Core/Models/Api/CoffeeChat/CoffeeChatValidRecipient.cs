/*
 * A person a chat may go to; MultiUserId is long, unlike RecipientIds' ints.
 */
namespace Bravatec.Core.Models.Api.CoffeeChat
{
	public class CoffeeChatValidRecipient
	{
		public long MultiUserId { get; set; }
		public string Firstname { get; set; }
		public string Surname { get; set; }
	}
}
