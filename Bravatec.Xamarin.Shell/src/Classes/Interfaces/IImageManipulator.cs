/*
 * Declares one operation that rotates an image held as bytes by a number of degrees.
 */
namespace Bravatec.Xamarin.Shell.Classes.Interfaces
{
    public interface IImageManipulator
    {
        byte[] RotateFromBytes(byte[] image, float degrees);
    }
}
