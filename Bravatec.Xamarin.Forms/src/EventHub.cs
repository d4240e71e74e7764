/*
 * Holds one shared button-click identifier, fixed when the type initializes.
 */
namespace Bravatec.Xamarin.Forms
{
    public static class EventHub
    {
        public static readonly int ButtonClickId = 34;
    }
}
