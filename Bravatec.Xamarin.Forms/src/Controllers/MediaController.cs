/*
 * Lets the user pick or capture a photo or video. An action sheet chooses between gallery and
 * camera, the device's support for that route is checked, the runtime permissions it needs are
 * checked and requested, and the media plugin then takes or picks the file. Every cancel or
 * failure returns (ContentType.None, null), after an alert wherever the user has to be told why.
 * EnsurePermissions is public and can also be used on its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms.Enums;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Controllers
{
	/// <summary>
	/// Asks the user for a photo or video from the gallery or the camera, with the permissions it needs.
	/// </summary>
	public static class MediaController
	{
		public static Task<(ContentType type, MediaFile media)> GetPhotoFromUserAction()
		{
			return GetMediaFileFromUserAction(ContentType.Image);
		}

		public static Task<(ContentType type, MediaFile media)> GetVideoFromUserAction()
		{
			return GetMediaFileFromUserAction(ContentType.Video);
		}

		public static async Task<(bool granted, Permission[] permissions)> EnsurePermissions(params Permission[] permissions)
		{
			var statuses = new Dictionary<Permission, PermissionStatus>();
			foreach (var permission in permissions)
			{
				// Statuses are checked one by one first, so the system prompt only appears when
				// something is missing.
				statuses[permission] = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
			}
			if (statuses.Any(p => p.Value != PermissionStatus.Granted))
			{
				// All the given permissions are requested, not only the missing ones; returned
				// answers overwrite the checked statuses, and any permission absent from the reply
				// keeps its checked status.
				var requestResults = await CrossPermissions.Current.RequestPermissionsAsync(permissions);
				foreach (var key in requestResults.Keys)
				{
					statuses[key] = requestResults[key];
				}
			}
			// Example: Photos granted and Camera denied gives (false, [Camera]); an empty argument
			// list gives (true, []).
			var notGranted = statuses.Where(p => p.Value != PermissionStatus.Granted).Select(p => p.Key).ToArray();
			return (notGranted.Length == 0, notGranted);
		}

		static async Task<(ContentType type, MediaFile media)> GetMediaFileFromUserAction(ContentType type)
		{
			var page = Application.Current.MainPage;
			var source = await page.DisplayActionSheet("Upload Media", "Cancel", null, "Gallery", "Camera");
			// Cancel or any answer other than the two sources ends the flow without an alert.
			if (source != "Gallery" && source != "Camera")
			{
				return (ContentType.None, null);
			}

			bool b_Camera = source == "Camera";
			bool b_Photo = type == ContentType.Image;
			// The plugin is initialised before its availability flags are read.
			await CrossMedia.Current.Initialize();

			bool supported = b_Camera
				? CrossMedia.Current.IsCameraAvailable && (b_Photo ? CrossMedia.Current.IsTakePhotoSupported : CrossMedia.Current.IsTakeVideoSupported)
				: (b_Photo ? CrossMedia.Current.IsPickPhotoSupported : CrossMedia.Current.IsPickVideoSupported);
			if (!supported)
			{
				await page.DisplayAlert("Notice", "This is currently not supported on your device!", "Close");
				return (ContentType.None, null);
			}

			// Photos and Storage are always required; the camera adds Camera and video adds
			// Microphone, so a camera video needs all four.
			var required = new List<Permission> { Permission.Photos, Permission.Storage };
			if (b_Camera)
			{
				required.Add(Permission.Camera);
			}
			if (!b_Photo)
			{
				required.Add(Permission.Microphone);
			}
			var permissions = await EnsurePermissions(required.ToArray());
			if (!permissions.granted)
			{
				// string.Join over the enum array lists the names of the refused permissions, e.g.
				// "Camera, Microphone".
				await page.DisplayAlert("Notice", "Unable to continue as the following permissions are not granted: " + string.Join(", ", permissions.permissions), "Close");
				return (ContentType.None, null);
			}

			MediaFile result;
			if (b_Photo)
			{
				result = b_Camera
					? await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "app", DefaultCamera = CameraDevice.Rear, PhotoSize = PhotoSize.Large, CompressionQuality = 70 })
					: await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions { PhotoSize = PhotoSize.Large, CompressionQuality = 70 });
			}
			else
			{
				result = b_Camera
					? await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions { Directory = "app", DefaultCamera = CameraDevice.Rear, Quality = VideoQuality.Medium })
					: await CrossMedia.Current.PickVideoAsync();
			}

			// A null file from the plugin is reported the same way as every other cancel.
			return result == null ? (ContentType.None, null) : (type, result);
		}
	}
}
