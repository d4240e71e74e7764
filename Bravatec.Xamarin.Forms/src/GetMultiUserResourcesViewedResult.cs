/*
 * Holds a resource id plus an object id and that object's configuration table id.
 */
namespace Bravatec.Xamarin.Forms
{
	public class GetMultiUserResourcesViewedResult
	{
		public int ResourceId { get; set; }
		public int ObjectId { get; set; }
		public int ObjectGenericConfigurationTableId { get; set; }
	}
}
