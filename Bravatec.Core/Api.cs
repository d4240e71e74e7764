using System;

namespace Bravatec.Core
{
	/// <summary>
	/// Connection details for the BRAVATEC REST API: where it lives, the application key sent with each request,
	/// the bearer token and what to do when the token has expired.
	/// </summary>
	public class Api
	{
		private readonly Uri baseUrl;
		private readonly string applicationKey;
		private readonly string authToken;
		private readonly Action logout;

		public Api(string baseUrl, string applicationKey, string authToken, Action logout)
		{
			this.baseUrl = new Uri(baseUrl);
			this.applicationKey = applicationKey;
			this.authToken = authToken;
			this.logout = logout;
		}
	}
}
