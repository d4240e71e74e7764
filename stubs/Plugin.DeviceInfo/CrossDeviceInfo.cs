// Stand-in for the Xam.Plugin.DeviceInfo package (Plugin.DeviceInfo; not served on this machine's NuGet).
// A device feature: the values come from this machine; the host may set them.
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    // In its own namespace: the app imports Plugin.DeviceInfo beside its own IDeviceInfo.
    public interface IDeviceInfo
    {
        // Stable across launches: the app uses it as the password of its stored token.
        string Id { get; }
        string AppVersion { get; }
        string Version { get; }
        Version VersionNumber { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public class DeviceInfoImplementation : IDeviceInfo
    {
        public string Id { get; set; }
        public string AppVersion { get; set; }
        public string Version { get; set; }
        public Version VersionNumber { get; set; }

        public DeviceInfoImplementation()
        {
            // Env var LANLALIA_DEVICE_ID, else a hash of this machine and user (16 hex digits, like an Android id).
            Id = Environment.GetEnvironmentVariable("LANLALIA_DEVICE_ID");
            if (string.IsNullOrEmpty(Id))
            {
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                Id = Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
            AppVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3);
            VersionNumber = Environment.OSVersion.Version;
            Version = VersionNumber.ToString();
        }
    }

    public static class CrossDeviceInfo
    {
        static readonly Lazy<DeviceInfoImplementation> current = new Lazy<DeviceInfoImplementation>(() => new DeviceInfoImplementation());

        // The host may cast it to DeviceInfoImplementation to set the values.
        public static IDeviceInfo Current => current.Value;
    }
}
