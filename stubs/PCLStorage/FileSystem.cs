// Stand-in for the PCLStorage package (not served on this machine's NuGet).
// Works on real folders of this machine. The device's file system is rooted at a base folder:
// FileSystem.BaseFolder, else the env var LANLALIA_DEVICE_ROOT, else <temp>/lanlalia-device.
// A device path such as "/storage/emulated/0/Download/" maps to <base>/storage/emulated/0/Download;
// a path already under the base folder is taken as it is.
using System;
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    public interface IFileSystem
    {
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    public interface IFolder
    {
        string Path { get; }
        Task<IFile> GetFileAsync(string name);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task DeleteAsync();
    }

    public static class FileSystem
    {
        public static string BaseFolder { get; set; }

        public static IFileSystem Current { get; } = new DeviceFileSystem();

        internal static string Root
        {
            get
            {
                var root = BaseFolder;
                if (string.IsNullOrEmpty(root))
                    root = Environment.GetEnvironmentVariable("LANLALIA_DEVICE_ROOT");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Path.GetTempPath(), "lanlalia-device");
                return Path.GetFullPath(root);
            }
        }

        internal static string ToLocalPath(string path)
        {
            var root = Root;
            var full = Path.GetFullPath(path, root);
            if (full == root || full.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                return full;
            // Real PCLStorage uses the given path as it is; here a Windows drive path outside the
            // root, such as C:\x, still passes through Path.Combine unchanged, since only leading
            // slashes are trimmed.
            return Path.GetFullPath(Path.Combine(root, path.TrimStart('/', '\\')));
        }
    }

    class DeviceFileSystem : IFileSystem
    {
        // A device's standard folders always exist, so a missing folder is created.
        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            var local = FileSystem.ToLocalPath(path);
            // Real PCLStorage gives null for a folder that does not exist; this stub creates it
            // instead, so callers here never get null.
            Directory.CreateDirectory(local);
            return Task.FromResult<IFolder>(new FileSystemFolder(local));
        }
    }

    class FileSystemFolder : IFolder
    {
        public FileSystemFolder(string path)
        {
            Path = path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
        }

        public string Path { get; }

        public Task<IFile> GetFileAsync(string name)
        {
            var file = System.IO.Path.Combine(Path, name);
            if (!File.Exists(file))
                throw new FileNotFoundException("File does not exist: " + file, file);
            return Task.FromResult<IFile>(new FileSystemFile(file));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var target = System.IO.Path.Combine(Path, name);
            if (File.Exists(target))
                return Task.FromResult(ExistenceCheckResult.FileExists);
            if (Directory.Exists(target))
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            return Task.FromResult(ExistenceCheckResult.NotFound);
        }
    }

    class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
        }

        public string Name { get; }
        public string Path { get; }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException("File does not exist: " + Path, Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}
