/*
 * Holds a __type string with an object id and a type id.
 */
namespace Bravatec.Xamarin.Forms
{
	public class Object_Type_Id
	{
		public string __type { get; set; }
		public int Object_Id { get; set; }
		public int Type_Id { get; set; }
	}
}
