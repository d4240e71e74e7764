/*
 * A topic to choose from; its long Id fits CoffeeChatRequest.TopicId.
 */
namespace Bravatec.Core.Models.Api.CoffeeChat
{
	public class CoffeeChatTopic
	{
		public long Id { get; set; }
		public string Label { get; set; }
	}
}
