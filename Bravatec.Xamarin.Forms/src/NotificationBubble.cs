/*
 * Pairs a description text with an integer count, as public fields.
 */
namespace Bravatec.Xamarin.Forms
{
    public class NotificationBubble
    {
        public string Description;
        public int Counted;
    }


}
