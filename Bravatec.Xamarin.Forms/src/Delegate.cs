/*
 * Declares a generic parameterless delegate returning T; MenuContainerPage uses Delegate<bool> for
 * back presses.
 */
namespace Bravatec.Xamarin.Forms
{
    public delegate T Delegate<T>();
}
