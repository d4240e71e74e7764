/*
 * Holds one recorded answer: the question, the value given and whether it was correct, keyed by
 * user, recorded-object and product ids, with dates as strings.
 */
namespace Bravatec.Xamarin.Forms
{
    public class MultiUsersAnswersQuery
    {
        public int MultiUserId { get; set; }
        public int RecordedObjectsId { get; set; }
        public int ProductId { get; set; }
        public string ActionDate { get; set; }
        public string ActionDate_Time { get; set; }
        public string Reference { get; set; }
        public string Value { get; set; }
        public bool IsCorrect { get; set; }
        public string Question { get; set; }
    }
}
