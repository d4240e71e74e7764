namespace Bravatec.Xamarin.Forms
{
    public class MessageAssign
    {
        public int MessageAssignId; // MessageAssignId (Primary key)
        public int MessageId; // MessageId
        public int MultiUserId; // MultiUserId
        public string FirstName; // FirstName
        public string Surname; // Surname
        /// <summary>
        /// Archived is nullable, so null, false and true are three distinct states.
        /// </summary>
        public bool? Archived; // Archived
    }
}
