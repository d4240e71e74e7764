using System;
using Bravatec.Core.Enums.Api;
using Bravatec.Core.Interfaces.Api;

namespace Bravatec.Core.Exceptions.Api
{
	/// <summary>
	/// An API call that did not succeed, with what was sent and what came back.
	/// </summary>
	public class ApiRequestFailedException : Exception, IException
	{
		public string Path { get; }
		public CallType CallType { get; }
		public object Payload { get; }
		public string Response { get; }

		public ApiRequestFailedException(string path, CallType callType, object payload, string response)
			: base($"API request {callType} {path} failed: {response}")
		{
			Path = path;
			CallType = callType;
			Payload = payload;
			Response = response;
		}
	}
}
