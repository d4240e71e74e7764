namespace Bravatec.Core.Models.Api
{
	/// <summary>
	/// The token the API hands out on authentication.
	/// </summary>
	public class AuthenticationToken
	{
		public string Token { get; set; }
	}
}
