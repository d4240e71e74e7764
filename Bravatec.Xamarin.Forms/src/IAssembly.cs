/*
 * Declares one parameterless operation that returns a version as a string.
 */
namespace Bravatec.Xamarin.Forms
{
    public interface IAssembly
    {
        string GetVersion();
    }
}
