/*
 * A document attached to a chat, linked by CoffeeChatId and MultiUserId.
 */
namespace Bravatec.Core.Models.Api.CoffeeChat
{
	public class CoffeeChatAttachment
	{
		public int DocumentId { get; set; }
		public int CoffeeChatId { get; set; }
		public int MultiUserId { get; set; }
		public string Filename { get; set; }
		public string AzureUrl { get; set; }
	}
}
