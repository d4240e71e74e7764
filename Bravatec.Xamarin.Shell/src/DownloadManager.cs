/*
 * Downloads a file from a URL through the cross-platform download manager plugin, relays its
 * status and byte-count changes to subscribers of DownloadPropertyChangedEvent, and links a
 * finished file into the device photo library. IntializeDownload stores the title and attaches
 * HandleDownloadCallback before starting the file, so every later change flows through that
 * handler. The completion path is rebuilt from the gallery folder and the stored title.
 * GetDownloadSize stands apart and reads only the Content-Length header.
 */
using System;
using System.ComponentModel;
using Bravatec.Xamarin.Forms;
using Plugin.DownloadManager;
using PCLStorage;
using Plugin.DownloadManager.Abstractions;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Net.Http;

namespace Bravatec.Xamarin.Shell
{
    public class DownloadManager
    {
        public EventHandler<PropertyChangedEventArgs> DownloadPropertyChangedEvent;
        public bool DownloadInProgress;
        private DataManager DataManager;
        private IDownloadFile File;
        private string _videoTitle;

        public void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            DownloadPropertyChangedEvent?.Invoke(sender, args);
        }

        private static IDevice _device;
        /// <summary>
        /// Resolved from the DependencyService on first access and cached in a static field shared
        /// by all instances.
        /// </summary>
        public static IDevice IDevice
        {
            get
            {
                return _device ?? (_device = DependencyService.Get<IDevice>());
            }
        }

        #region IManager
        private IFolder fileDownloadFolder
        {
            get => FileSystem.Current.GetFolderFromPathAsync(IDevice.GetLocalGalleryPath()).Result;
        }
        /// <summary>
        /// Spaces are stripped from the stored title, so "My Video" becomes MyVideo inside the
        /// gallery folder; it reads _videoTitle when evaluated, so it reflects the most recent
        /// IntializeDownload call.
        /// </summary>
        private string filePath => System.IO.Path.Combine(fileDownloadFolder.Path, _videoTitle.Replace(" ", string.Empty));
        IDownloadManager _downloadManager => CrossDownloadManager.Current;
        #endregion

        #region DoThings
        /// <summary>
        /// Null or empty arguments show an alert on the current main page and nothing is started.
        /// </summary>
        public async void IntializeDownload(string url, string videoTitle)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(videoTitle))
            {
                await Application.Current.MainPage.DisplayAlert("Warning", "The file URL or FileName was null process cannot continue", "OK");
                return;
            }                

            _videoTitle = videoTitle;

            await Task.Run(() =>
            {
                File = _downloadManager.CreateDownloadFile(url);
                // Removing the handler before adding it keeps at most one subscription of
                // HandleDownloadCallback on this file object.
                File.PropertyChanged -= HandleDownloadCallback;
                File.PropertyChanged += HandleDownloadCallback;
                _downloadManager.Start(File);
            });
        }

        /// <summary>
        /// Only Status changes to COMPLETED, RUNNING, CANCELED or FAILED and changes to the two
        /// byte counters are forwarded; other statuses, StatusDetails and any other property name
        /// are dropped.
        /// </summary>
        private async void HandleDownloadCallback(object sender, PropertyChangedEventArgs e)
        {
            var downloadFile = (IDownloadFile)sender;

            switch (e.PropertyName)
            {
                case "Status":
                    switch (downloadFile.Status)
                    {
                        case DownloadFileStatus.COMPLETED:
                            // The file is linked into the photo library before subscribers hear of
                            // completion.
                            DependencyService.Get<IDevice>().LinkVideoToPhotos(filePath);
                            DownloadPropertyChangedEvent.Invoke(sender, e);
                            break;
                        case DownloadFileStatus.RUNNING:
                            DownloadPropertyChangedEvent.Invoke(sender, e);
                            break;
                        case DownloadFileStatus.CANCELED:
                            DownloadPropertyChangedEvent.Invoke(sender, e);
                            break;
                        case DownloadFileStatus.FAILED:
                            DownloadPropertyChangedEvent.Invoke(sender, e);
                            break;
                    }

                    break;

                case "StatusDetails":
                    break;

                case "TotalBytesExpected":
                case "TotalBytesWritten":
                    switch (e.PropertyName)
                    {
                        case "TotalBytesWritten":
                        case "TotalBytesExpected":
                            DownloadPropertyChangedEvent.Invoke(sender, e);
                            break;
                    }
                    break;
            }
        }

        #endregion

        public async Task<string> GetDownloadSize(string url)
        {
            long FileBytes = 0;

            using (var client = new HttpClient())
            {

                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();

                    // A response without Content-Length has a null length, which Convert.ToInt64
                    // turns into 0, giving "0MB"; otherwise, for example, 1,572,864 bytes / 1024 /
                    // 1024 = 1.5 gives "1.5MB".
                    FileBytes = Convert.ToInt64(response.Content.Headers.ContentLength);
                }
            }

            //Recorded in Megabytes
            return $"{Math.Round(((double)FileBytes / 1024L) / 1024L, 2)}MB";
        }
    }

}
