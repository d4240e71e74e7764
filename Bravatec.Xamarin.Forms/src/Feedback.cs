namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// UnitId is nullable. The other ids always hold a value, which is 0 if never set.
    /// </summary>
    public class Feedback
    {
        public int FeedbackId; // FeedbackId (Primary key)
        public int SingleId; // SingleId
        public int MultiUserId; // MultiUserId
        public int ProductId; // ProductId
        public int? UnitId; // UnitId
        public string Comments; // Comments
    }
}
