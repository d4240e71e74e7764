/*
 * Declares a single parameterless Clear operation for implementers to supply.
 */
namespace Bravatec.Xamarin.Forms.Classes.Interfaces
{
    public interface IClearCookies
    {
        void Clear();
    }
}
