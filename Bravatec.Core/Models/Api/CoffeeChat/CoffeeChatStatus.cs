/*
 * The states a CoffeeChatSummary reports, valued 0, 1 and 2 in declaration order.
 */
namespace Bravatec.Core.Models.Api.CoffeeChat
{
	public enum CoffeeChatStatus
	{
		Waiting,
		Accepted,
		Completed
	}
}
