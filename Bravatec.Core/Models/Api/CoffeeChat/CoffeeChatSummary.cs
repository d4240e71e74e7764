using System;
using System.Collections.Generic;

namespace Bravatec.Core.Models.Api.CoffeeChat
{
	/// <summary>
	/// A coffee chat as listed by /v1/coffeechat and its recipient, requester and archived variants.
	/// </summary>
	public class CoffeeChatSummary
	{
		public int Id { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public List<string> RecipientNames { get; set; }
		public string RequesterName { get; set; }
		public CoffeeChatStatus Status { get; set; }
		public string Topic { get; set; }
		public string TopicColour { get; set; }
		public string Location { get; set; }
		public string Note { get; set; }
		public bool Archived { get; set; }
		public bool IsYours { get; set; }
	}
}
