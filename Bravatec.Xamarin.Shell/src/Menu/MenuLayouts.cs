/*
 * Seven menu layout choices, numbered 0 to 6 in declaration order.
 */
namespace Bravatec.Xamarin.Shell.Menu
{
    public enum MenuLayouts
    {
        TwoGrid = 0,
        ThreeGrid = 1,
        ThreeGridCircle = 2,
        TwoGridSeperator = 3,
        TwoGridButterfly = 4,
        PrilevioLayout = 5,
        ImageGridNoTextLayout = 6
    }
}
