/*
 * Declares a contract exposing one read-write string ImageSource property.
 */
namespace Bravatec.Xamarin.Forms.Controls
{
    public interface ITabProvider
    {
        string ImageSource { get; set; }
    }
}
