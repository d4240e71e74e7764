/*
 * Declares a single parameterless SetColor operation for implementers to supply.
 */
namespace Bravatec.Xamarin.Forms
{
    public interface GetMapsColor
    {
        void SetColor();
    }
}
