/*
 * Declares a parameterless delegate that returns a bool.
 */
namespace Bravatec.Xamarin.Forms
{
    public delegate bool BooleanDelegate();
}
