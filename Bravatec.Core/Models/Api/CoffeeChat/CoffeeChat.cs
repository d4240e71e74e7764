namespace Bravatec.Core.Models.Api.CoffeeChat
{
	/// <summary>
	/// The reply of POST /v1/coffeechat: the new chat's Id, or -1 when it clashes with another chat.
	/// </summary>
	public class CoffeeChat
	{
		public int Id { get; set; }
	}
}
