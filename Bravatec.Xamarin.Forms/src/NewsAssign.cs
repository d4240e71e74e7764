namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Link row of NewsId to MultiUserId. Nothing here prevents duplicate pairs.
    /// </summary>
    public class NewsAssign
    {
        public int NewsAssignId; // NewsAssignId (Primary key)
        public int NewsId; // NewsId
        public int MultiUserId; // MultiUserId
    }
}
