/*
 * Declares device services for each platform to supply: screen size, a nullable notification badge
 * count to read and write, gallery and asset access, saving an ImageSource, opening a document
 * with a DownloadEventArgs callback, and API-level checks.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public interface IDevice
    {
        double GetWidth();
        double GetHeight();
        int? GetNotificationBadgeCount();
        string GetLocalGalleryPath();
        byte[] GetAssetsLibrary(string filename);
        void SetNotificationBadgeCount(int? badgeCount);
        void SaveImageSourceToDevice(ImageSource source);
        void IntentDocument(int resourceId, string document, System.Action<DownloadEventArgs> callback, string extention = null);
        void LinkVideoToPhotos(string path);
        bool OldAPILevel();
        bool OreoLevel();
    }
}
