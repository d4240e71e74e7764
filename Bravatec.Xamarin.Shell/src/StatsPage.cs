/*
 * Four stats page choices, numbered 0 to 3 in declaration order.
 */
namespace Bravatec.Xamarin.Shell
{
    public enum StatsPage
    {
        MyStats = 0,
        Employees = 1,
        DescStats = 2,
        Timeline = 3
    }
}
