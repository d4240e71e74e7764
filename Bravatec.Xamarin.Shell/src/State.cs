/*
 * Four load states: Unloaded, Attempting, Failed and Loaded, valued 0 to 3.
 */
namespace Bravatec.Xamarin.Shell
{
    public enum State
    {
        Unloaded = 0,
        Attempting = 1,
        Failed = 2,
        Loaded = 3
    }
}
