/*
 * Pairs a MultiUserId with a ResourceCategoryId in one row keyed by ResourceCategoryAssignId.
 */
namespace Bravatec.Xamarin.Forms
{
    public class ResourceCategoryAssign
    {
        public int ResourceCategoryAssignId; // ResourceCategoryAssignId (Primary key)
        public int ResourceCategoryId; // ResourceCategoryId
        public int MultiUserId; // MultiUserId
    }
}
