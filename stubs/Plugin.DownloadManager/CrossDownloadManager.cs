// Stand-in for the Plugin.DownloadManager package (and its Abstractions; not served on this machine's NuGet).
// A device feature: Start copies the URL's content (HttpClient for http/https, a plain copy for file://)
// to the path that PathNameForDownloadedFile gives, else into the folder named by the env var
// LANLALIA_DOWNLOAD_DIR (default <temp>/lanlalia-downloads). Status and byte counts are raised
// through PropertyChanged as the copy goes.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        INITIALIZED,
        RUNNING,
        COMPLETED,
        CANCELED,
        FAILED
    }

    public interface IDownloadFile : INotifyPropertyChanged
    {
        string Url { get; }
        DownloadFileStatus Status { get; }
        string StatusDetails { get; }
        float TotalBytesExpected { get; }
        float TotalBytesWritten { get; }
    }

    public interface IDownloadManager
    {
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }
        IDownloadFile CreateDownloadFile(string url);
        void Start(IDownloadFile file);
    }
}

namespace Plugin.DownloadManager
{
    public class DownloadFileImplementation : IDownloadFile
    {
        DownloadFileStatus status;
        string statusDetails;
        float totalBytesExpected;
        float totalBytesWritten;

        public DownloadFileImplementation(string url)
        {
            Url = url;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Url { get; }

        public DownloadFileStatus Status
        {
            get { return status; }
            internal set { status = value; Raise(nameof(Status)); }
        }

        public string StatusDetails
        {
            get { return statusDetails; }
            internal set { statusDetails = value; Raise(nameof(StatusDetails)); }
        }

        public float TotalBytesExpected
        {
            get { return totalBytesExpected; }
            internal set { totalBytesExpected = value; Raise(nameof(TotalBytesExpected)); }
        }

        public float TotalBytesWritten
        {
            get { return totalBytesWritten; }
            internal set { totalBytesWritten = value; Raise(nameof(TotalBytesWritten)); }
        }

        void Raise(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class DownloadManagerImplementation : IDownloadManager
    {
        static readonly HttpClient http = new HttpClient();

        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public IDownloadFile CreateDownloadFile(string url)
        {
            return new DownloadFileImplementation(url);
        }

        public void Start(IDownloadFile file)
        {
            var download = (DownloadFileImplementation)file;
            var destination = PathNameForDownloadedFile?.Invoke(file) ?? DefaultPath(file.Url);
            // The copy runs as a thread-pool task inside this process, so PropertyChanged is
            // raised from that thread and the download ends with the process. The real plugin
            // instead hands the download to the platform's own download service, such as Android's
            // DownloadManager or a background NSURLSession on iOS.
            Task.Run(() => Copy(download, destination));
        }

        static string DefaultPath(string url)
        {
            var folder = Environment.GetEnvironmentVariable("LANLALIA_DOWNLOAD_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "lanlalia-downloads");
            var name = Path.GetFileName(new Uri(url).LocalPath);
            return Path.Combine(folder, string.IsNullOrEmpty(name) ? "download" : name);
        }

        static async Task Copy(DownloadFileImplementation file, string destination)
        {
            try
            {
                file.Status = DownloadFileStatus.RUNNING;
                var uri = new Uri(file.Url);
                var folder = Path.GetDirectoryName(Path.GetFullPath(destination));
                Directory.CreateDirectory(folder);

                Stream source;
                HttpResponseMessage response = null;
                if (uri.IsFile)
                {
                    source = File.OpenRead(uri.LocalPath);
                    file.TotalBytesExpected = source.Length;
                }
                else
                {
                    response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();
                    file.TotalBytesExpected = response.Content.Headers.ContentLength ?? 0;
                    source = await response.Content.ReadAsStreamAsync();
                }

                using (response)
                using (source)
                using (var target = File.Create(destination))
                {
                    var buffer = new byte[81920];
                    long written = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read);
                        written += read;
                        file.TotalBytesWritten = written;
                    }
                }
                file.Status = DownloadFileStatus.COMPLETED;
            }
            catch (Exception ex)
            {
                file.StatusDetails = ex.Message;
                file.Status = DownloadFileStatus.FAILED;
            }
        }
    }

    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new DownloadManagerImplementation();
    }
}
