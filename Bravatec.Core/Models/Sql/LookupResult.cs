namespace Bravatec.Core.Models.Sql
{
	/// <summary>
	/// A single looked-up value.
	/// </summary>
	public class LookupResult
	{
		public string Description { get; set; }
	}
}
