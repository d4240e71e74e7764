namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Uses the UWP class to download the pdf file and return the path to the file for request
    /// </summary>
    public interface DownloadPDFFile
    {
        /// <summary>
        /// The extension is passed separately, so requestUri need not end with it.
        /// </summary>
        string RunThis(string requestUri, string fileExtention);
    }
}
