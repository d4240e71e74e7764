/*
 * Two event map placements: Top (0) and Bottom (1).
 */
namespace Bravatec.Xamarin.Shell
{
    public enum EventMapPosition
    {
        Top = 0,
        Bottom = 1
    }
}
