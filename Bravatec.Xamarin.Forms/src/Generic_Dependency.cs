/*
 * Pairs an object id with a table id and an integer value.
 */
namespace Bravatec.Xamarin.Forms
{
	public class Generic_Dependency
	{
		public int Object_Id { get; set; }
		public int Dependency_Generic_Configuration_Table_Id { get; set; }
		public int Dependency_Value { get; set; }
	}
}
