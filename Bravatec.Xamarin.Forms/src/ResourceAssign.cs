namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Link row of ResourceId to MultiUserId. Duplicates are not prevented here.
    /// </summary>
    public class ResourceAssign
    {
        public int ResourceAssignId; // ResourceAssignId (Primary key)
        public int ResourceId; // ResourceId
        public int MultiUserId; // MultiUserId
    }
}
