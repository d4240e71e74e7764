/*
 * Six resource handling kinds numbered 0 to 5, with Undefined last.
 */
namespace Bravatec.Xamarin.Shell
{
    public enum ResourceHandlerType
    {
        Video = 0,
        YouTube = 1,
        Unsupported = 2,
        Link = 3,
        Regular = 4,
        Undefined = 5
    }
}
