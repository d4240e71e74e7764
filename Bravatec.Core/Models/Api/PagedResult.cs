using Newtonsoft.Json.Linq;

namespace Bravatec.Core.Models.Api
{
	/// <summary>
	/// One page of a list the API returns: the rows of this page and the number of rows in the whole list.
	/// </summary>
	public class PagedResult
	{
		public int TotalRecords { get; set; }
		public JToken Data { get; set; }

		/// <summary>
		/// The rows of this page as <typeparamref name="T"/>.
		/// </summary>
		public T GetData<T>()
		{
			if (Data == null)
			{
				return default(T);
			}
			return Data.ToObject<T>();
		}
	}
}
