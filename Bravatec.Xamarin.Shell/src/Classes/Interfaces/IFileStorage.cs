/*
 * Declares one operation that returns the contents of the file at a path as bytes.
 */
namespace Bravatec.Xamarin.Shell.Classes.Interfaces
{
    public interface IFileStorage
    {
        byte[] ReadAllBytes(string filePath);
    }
}
