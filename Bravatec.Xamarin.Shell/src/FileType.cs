/*
 * Seven file categories with explicit integer values; Pdf takes 6, after Url.
 */
namespace Bravatec.Xamarin.Shell
{
    public enum FileType
    {
        Image = 0,
        Video = 1,
        Docs = 2,
        Excel = 3,
        Other = 4,
        Url = 5,
        Pdf = 6
    }
}
