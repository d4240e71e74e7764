// Stand-in for the Xamarin.Plugin.FilePicker package (Plugin.FilePicker and its Abstractions; not served on this machine's NuGet).
// A device feature: the picker hands back a file of this machine that the host names,
// through CrossFilePicker.ChooseFile or else the env var LANLALIA_PICK_FILE; null when none is named.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string fileName, byte[] dataArray)
        {
            FileName = fileName;
            DataArray = dataArray;
        }

        public string FileName { get; }
        public byte[] DataArray { get; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }
}

namespace Plugin.FilePicker
{
    public class FilePickerImplementation : IFilePicker
    {
        public Task<FileData> PickFile()
        {
            var path = CrossFilePicker.ChooseFile != null
                ? CrossFilePicker.ChooseFile()
                : Environment.GetEnvironmentVariable("LANLALIA_PICK_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return Task.FromResult<FileData>(null);
            return Task.FromResult(new FileData(Path.GetFileName(path), File.ReadAllBytes(path)));
        }
    }

    // Not static: the app also does `new CrossFilePicker()`.
    public class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new FilePickerImplementation();

        // Set by the host: returns the path of a file of this machine, or null when the user cancels.
        public static Func<string> ChooseFile { get; set; }
    }
}
