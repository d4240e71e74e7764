namespace Bravatec.Core.Interfaces.Api
{
	/// <summary>
	/// Marks the exceptions raised for an API reply, as opposed to exceptions from the transport or the framework.
	/// </summary>
	public interface IException
	{
	}
}
