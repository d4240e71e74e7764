// The platform services the missing Android head (LanlaLia.Droid) registered, done on this machine for the host:
// settings in a file, files under a data folder, no screen, no cookies, no share sheet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Newtonsoft.Json;
using PCLStorage;
using SkiaSharp;
using Xamarin.Forms;
using DeviceInfoService = Bravatec.Xamarin.Forms.Classes.Interfaces.IDeviceInfo;
using ClearCookiesService = Bravatec.Xamarin.Forms.Classes.Interfaces.IClearCookies;
using FileStorageService = Bravatec.Xamarin.Shell.Classes.Interfaces.IFileStorage;
using ImageManipulatorService = Bravatec.Xamarin.Shell.Classes.Interfaces.IImageManipulator;

namespace LanlaLia.Host
{
	public static class Platform
	{
		/// <summary>
		/// Registers what the shared code resolves through DependencyService; must run before new App()
		/// </summary>
		public static void Register(string dataFolder)
		{
			// The data folder is created first, since the settings file and the key file beside it
			// are written straight into it.
			Directory.CreateDirectory(dataFolder);
			FileSystem.BaseFolder = Path.Combine(dataFolder, "device");
			// Each service is registered as one shared instance, so every resolve sees the same
			// settings dictionary, overlay flag and badge count.
			DependencyService.RegisterSingleton<ISettingsManager>(new SettingsManager(Path.Combine(dataFolder, "settings.json")));
			DependencyService.RegisterSingleton<ILoadingOverlayControl>(new LoadingOverlay());
			DependencyService.RegisterSingleton<DeviceInfoService>(new DeviceInfo());
			DependencyService.RegisterSingleton<IDevice>(new HostDevice());
			DependencyService.RegisterSingleton<ClearCookiesService>(new ClearCookies());
			DependencyService.RegisterSingleton<IShareable>(new Shareable());
			DependencyService.RegisterSingleton<FileStorageService>(new FileStorage());
			DependencyService.RegisterSingleton<ImageManipulatorService>(new ImageManipulator());
		}
	}

	/// <summary>
	/// Key/value settings kept in one JSON file; a missing key loads as ""
	/// </summary>
	public class SettingsManager : ISettingsManager
	{
		readonly string file;
		/// <summary>
		/// In-memory copy of the whole file; every Save rewrites the file from it, and locking on
		/// it keeps a Save and a Load from interleaving.
		/// </summary>
		readonly Dictionary<string, string> values;

		public SettingsManager(string file)
		{
			this.file = file;
			// With no file yet the store starts empty, and the file first appears on the first
			// Save.
			values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
		}

		public bool Save(string filename, string text)
		{
			lock (values)
			{
				// A null value is stored as "", matching what Load gives for a key that was never
				// saved.
				values[filename] = text ?? "";
				File.WriteAllText(file, JsonConvert.SerializeObject(values));
			}
			return true;
		}

		public string Load(string filename)
		{
			lock (values)
				return values.TryGetValue(filename, out var text) ? text : "";
		}

		/// <summary>
		/// Passwords share the settings store under "password:" plus the user name, so a user named
		/// "u1" is kept at "password:u1".
		/// </summary>
		public bool SavePassword(string Username, string Password) => Save("password:" + Username, EncryptToken(Password, DeviceKey()));

		/// <summary>
		/// An unsaved or unreadable password loads as "", because Load gives "" for a missing key
		/// and DecryptToken turns any failure into "".
		/// </summary>
		public string LoadPassword(string Username) => DecryptToken(Load("password:" + Username), DeviceKey());

		// Passwords are kept encrypted with this device's own key, in a file beside the settings that only its user may read
		string DeviceKey()
		{
			// The key file takes the settings file's name, so settings.json gets settings.key
			// beside it.
			var keyFile = Path.ChangeExtension(file, ".key");
			if (!File.Exists(keyFile))
			{
				// The 32 random bytes are kept as Base64 text, and that text, not the raw bytes,
				// is what EncryptToken hashes into the AES key.
				File.WriteAllText(keyFile, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
				if (!OperatingSystem.IsWindows())
					File.SetUnixFileMode(keyFile, UnixFileMode.UserRead | UnixFileMode.UserWrite);
			}
			return File.ReadAllText(keyFile);
		}

		/// <summary>
		/// The device's connection as the Android head reported it: "no connection", "wifi" or "cellular"
		/// </summary>
		public string Connection = "wifi";

		public string InternetConnectionStatus() => Connection;

		public void SetSleepMode(bool On)
		{
		}

		public Bravatec.Xamarin.Forms.Position GetCurrentLocation() => null;

		/// <summary>
		/// Looks up the device's download folder through FileSystem and blocks on the result;
		/// GetExternalStorage and SaveFiles both read from it.
		/// </summary>
		string DownloadFolder => FileSystem.Current.GetFolderFromPathAsync("/storage/emulated/0/Download/").Result.Path;

		public List<string> GetExternalStorage()
		{
			// Each file is reported under the device path prefix rather than its host path, so
			// callers see the same names they would on the phone.
			return Directory.GetFiles(DownloadFolder).Select(f => "/storage/emulated/0/Download/" + Path.GetFileName(f)).ToList();
		}

		/// <summary>
		/// Only the file-name part of the argument is kept, so "/storage/emulated/0/Download/a.pdf"
		/// and "a.pdf" read the same file.
		/// </summary>
		public byte[] SaveFiles(string filename) => File.ReadAllBytes(Path.Combine(DownloadFolder, Path.GetFileName(filename)));

		public MediaPicker InitMediaPicker() => Pick(false);

		public MediaPicker InitMediaPicker_video() => Pick(true);

		// The gallery hands back the file the user names at the prompt
		MediaPicker Pick(bool video)
		{
			var picker = new MediaPicker();
			// The prompt runs later on the main thread, so the picker is returned before any bytes
			// are set, and callers learn the outcome through OnItemSelected.
			Device.BeginInvokeOnMainThread(() =>
			{
				var path = Program.Ask(video ? "Video file to pick (empty to cancel)" : "Picture file to pick (empty to cancel)");
				// A cancelled or nonexistent path leaves the bytes unset, but OnItemSelected still
				// fires so the caller is not left waiting.
				if (File.Exists(path))
				{
					picker.FileExtension = Path.GetExtension(path);
					if (video)
						picker.VideoBytes = File.ReadAllBytes(path);
					else
						picker.ImageBytes = File.ReadAllBytes(path);
				}
				picker.OnItemSelected();
			});
			return picker;
		}

		public string EncryptToken(string Token, string Password)
		{
			if (string.IsNullOrEmpty(Token))
				return "";
			using (var aes = Aes.Create())
			{
				// SHA-256 turns any password text into exactly 32 bytes, an AES-256 key; a null
				// password hashes the same as "".
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(Password ?? ""));
				var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(Token), aes.IV);
				// The IV is stored in front of the cipher text: a 5-byte token pads to one 16-byte
				// block, giving 32 bytes, which is 44 Base64 characters.
				return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
			}
		}

		public string DecryptToken(string Token, string Password)
		{
			try
			{
				var bytes = Convert.FromBase64String(Token ?? "");
				// Sixteen bytes or fewer can hold at most the IV with no cipher block, so there is
				// nothing to decrypt; this also covers the "" stored for empty tokens.
				if (bytes.Length <= 16)
					return "";
				using (var aes = Aes.Create())
				{
					aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(Password ?? ""));
					// The first 16 bytes are the IV that EncryptToken wrote and the rest is the
					// cipher text; a wrong key normally fails the padding check and ends in the
					// catch.
					return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.Skip(16).ToArray(), bytes.Take(16).ToArray()));
				}
			}
			catch (Exception)
			{
				// Not ours (another device or a damaged value): as if nothing was saved
				return "";
			}
		}
	}

	/// <summary>
	/// The busy overlay: shown in the text of the screen while visible
	/// </summary>
	public class LoadingOverlay : ILoadingOverlayControl
	{
		/// <summary>
		/// Volatile because the flag can be set and read from different threads.
		/// </summary>
		volatile bool visible;

		public string Text { get; private set; } = "";

		/// <summary>
		/// The assignment's value, true, is what gets returned.
		/// </summary>
		public bool ShowOverlay() => visible = true;

		public bool HideOverlay()
		{
			visible = false;
			return true;
		}

		public bool IsOverlayVisible() => visible;

		public bool ChangeOverlayText(string text)
		{
			Text = text ?? "";
			return true;
		}
	}

	public class DeviceInfo : DeviceInfoService
	{
		public string GetCurrentVersion() => "1.0.4";

		public string GetBundleIdentifier() => "com.bravatec.lanlalia";
	}

	/// <summary>
	/// The phone: a 360x640 screen, a launcher badge, a gallery and downloads under the data folder
	/// </summary>
	public class HostDevice : IDevice
	{
		/// <summary>
		/// Nullable so that callers can clear the badge with null; it starts at 0.
		/// </summary>
		int? badge = 0;

		public double GetWidth() => 360;

		public double GetHeight() => 640;

		public int? GetNotificationBadgeCount() => badge;

		public void SetNotificationBadgeCount(int? badgeCount) => badge = badgeCount;

		public string GetLocalGalleryPath() => FileSystem.Current.GetFolderFromPathAsync("/storage/emulated/0/DCIM/").Result.Path;

		public byte[] GetAssetsLibrary(string filename) => null;

		public void SaveImageSourceToDevice(ImageSource source) => Console.WriteLine("(image saved to the gallery: " + source + ")");

		public void IntentDocument(int resourceId, string document, Action<DownloadEventArgs> callback, string extention = null)
		{
			// The download runs off the calling thread, and the callback is posted back to the
			// main thread whether or not the download succeeded.
			Task.Run(async () =>
			{
				var args = new DownloadEventArgs();
				try
				{
					var folder = await FileSystem.Current.GetFolderFromPathAsync("/storage/emulated/0/Download/");
					var name = resourceId + (extention ?? Path.GetExtension(new Uri(document).AbsolutePath));
					using (var http = new HttpClient())
						File.WriteAllBytes(Path.Combine(folder.Path, name), await http.GetByteArrayAsync(document));
					// The file is fetched back through the folder, so the callback gets the
					// folder's own file object and not only a path.
					args.File = await folder.GetFileAsync(name);
					args.CurrentPercentage = 100;
					args.Complete = true;
					Console.WriteLine("(document opened: " + args.File.Path + ")");
				}
				catch (Exception ex)
				{
					// Any failure, such as a malformed URI, an HTTP error or a failed write,
					// reaches the callback here; Complete is not set on this path and no file is
					// attached.
					args.Exception = ex;
				}
				Device.BeginInvokeOnMainThread(() => callback?.Invoke(args));
			});
		}

		public void LinkVideoToPhotos(string path) => Console.WriteLine("(video added to the gallery: " + path + ")");

		public bool OldAPILevel() => false;

		public bool OreoLevel() => true;
	}

	/// <summary>
	/// Web views here keep no cookies
	/// </summary>
	public class ClearCookies : ClearCookiesService
	{
		public void Clear()
		{
		}
	}

	public class Shareable : IShareable
	{
		public void OpenShareIntent(string textToShare) => Console.WriteLine("(shared: " + textToShare + ")");
	}

	public class FileStorage : FileStorageService
	{
		public byte[] ReadAllBytes(string filePath) => File.ReadAllBytes(filePath);
	}

	public class ImageManipulator : ImageManipulatorService
	{
		public byte[] RotateFromBytes(byte[] image, float degrees)
		{
			// Whole turns, including 0 and -360, return an empty array instead of the image.
			if (degrees % 360 == 0)
				return new byte[0];
			using (var source = SKBitmap.Decode(image))
			{
				// Quarter turns swap width and height, so 90 degrees on a 400x300 image gives a
				// 300x400 bitmap. Negative angles behave the same way, since -90 % 180 is -90.
				bool sideways = degrees % 180 != 0;
				using (var rotated = new SKBitmap(sideways ? source.Height : source.Width, sideways ? source.Width : source.Height))
				using (var canvas = new SKCanvas(rotated))
				{
					// Move to the new bitmap's centre, rotate, then step back by half the source
					// size. This puts the source's centre on the new centre, so no part of the
					// image is cut off.
					canvas.Translate(rotated.Width / 2f, rotated.Height / 2f);
					canvas.RotateDegrees(degrees);
					canvas.Translate(-source.Width / 2f, -source.Height / 2f);
					canvas.DrawBitmap(source, 0, 0);
					// Every rotated result is re-encoded as JPEG at quality 90, whatever format
					// came in.
					using (var data = SKImage.FromBitmap(rotated).Encode(SKEncodedImageFormat.Jpeg, 90))
						return data.ToArray();
				}
			}
		}
	}
}
