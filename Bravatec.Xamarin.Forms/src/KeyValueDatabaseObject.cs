/*
 * Holds one string key paired with one string value.
 */
namespace Bravatec.Xamarin.Forms
{
	public class KeyValueDatabaseObject
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}
}
