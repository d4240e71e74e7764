namespace Bravatec.Core.Enums.Api
{
	/// <summary>
	/// HTTP verb of a failed API call, as recorded in <see cref="Bravatec.Core.Exceptions.Api.ApiRequestFailedException"/>.
	/// </summary>
	public enum CallType
	{
		GET
	}
}
