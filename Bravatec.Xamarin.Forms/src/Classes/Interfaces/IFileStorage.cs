/*
 * Declares reading a file path into bytes and writing text that returns a string.
 */
namespace Bravatec.Xamarin.Forms.Classes.Interfaces
{
    public interface IFileStorage
    {
        byte[] ReadAllBytes(string filePath);
        string WriteFile(string text);
    }
}
