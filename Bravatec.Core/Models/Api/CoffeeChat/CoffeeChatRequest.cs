/*
 * Plain request data with no logic. TopicId is a long, matching CoffeeChatTopic.Id, while
 * RecipientIds holds int values.
 */
using System;
using System.Collections.Generic;

namespace Bravatec.Core.Models.Api.CoffeeChat
{
	/// <summary>
	/// The body of POST /v1/coffeechat.
	/// </summary>
	public class CoffeeChatRequest
	{
		public long TopicId { get; set; }
		public string TopicOther { get; set; }
		public string Location { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public List<int> RecipientIds { get; set; }
		public string Note { get; set; }
	}
}
