using System;
using Bravatec.Core.Exceptions.Api;

namespace Bravatec.Core.Exceptions
{
	/// <summary>
	/// The error body of a failed API reply.
	/// </summary>
	public class ExceptionDetails
	{
		public string Message { get; set; }

		/// <summary>
		/// The exception that reports this error to the app.
		/// </summary>
		public Exception GenerateException()
		{
			return new ApiException(Message);
		}
	}
}
