/*
 * Declares one operation that opens sharing for a given piece of text.
 */
namespace Bravatec.Xamarin.Forms
{
    public interface IShareable
    {
        void OpenShareIntent(string textToShare);
    }
}
