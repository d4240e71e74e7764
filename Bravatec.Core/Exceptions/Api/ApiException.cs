using System;
using Bravatec.Core.Interfaces.Api;

namespace Bravatec.Core.Exceptions.Api
{
	/// <summary>
	/// An error the API reported in its reply.
	/// </summary>
	public class ApiException : Exception, IException
	{
		public ApiException(string message) : base(message)
		{
		}
	}
}
