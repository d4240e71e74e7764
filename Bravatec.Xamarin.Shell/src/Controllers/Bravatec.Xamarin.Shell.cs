/*
 * Gets a photo or video from the device camera or gallery through the Media plugin, after checking
 * device support and runtime permissions. GetMediaFileFromUserAction asks the user for a media
 * type and a source with action sheets, then dispatches to TakePhoto, PickPhoto, TakeVideo or
 * PickVideo. Each of those initializes CrossMedia, shows a translated alert and returns null when
 * the action is unsupported, then calls EnsurePermissions. When any permission is still missing,
 * it calls AlertNonGrantedPermissions and returns null. Callers read a null file, or the
 * ContentType value -1, as meaning nothing was obtained.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using System;
using Bravatec.Xamarin.Forms.Enums;
using Bravatec.Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
namespace Bravatec.Xamarin.Shell.Controllers
{
    public static class MediaController
    {
        /// <summary>
        /// Used both as the storage directory and as the prefix of stored file names.
        /// </summary>
        private static string _appName = "app";
        /// <summary>
        /// Recomputed on every read as the app name, "-photo-" and the current local date in
        /// yyyy-MM-dd form, so captures from the same day share a base name.
        /// </summary>
        private static string _mediaStorageName => $"{_appName}-photo-{DateTime.Now.ToString("yyyy-MM-dd")}";
        public static async Task<MediaFile> TakePhoto(DataManager dataManager, bool allowCrop = true, StoreCameraMediaOptions customOptions = null)
        {
            // The plugin must be initialized before its capability flags are read.
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert(HelperMethods.GetTranslationText("Notice", dataManager), $"{ HelperMethods.GetTranslationText("Taking photos is currently not supported on your device", dataManager)}!", HelperMethods.GetTranslationText("Close", dataManager));
                return null;
            }
            // Camera, Photos and Storage are checked together, and any one that stays ungranted
            // stops the capture.
            var permissions = await EnsurePermissions(Permission.Camera, Permission.Photos, Permission.Storage);
            if (!permissions.granted)
            {
                await AlertNonGrantedPermissions(dataManager, permissions.permissions);
                return null;
            }

            var options = GetDefaultTakePhotoOptions();
            options.AllowCropping = allowCrop;
            // Custom options replace the defaults as a whole, so allowCrop has no effect when
            // customOptions is given.
            if (customOptions is object)
            {
                options = customOptions;
            }
            options.VerifyOptions();
            return await CrossMedia.Current.TakePhotoAsync(options);

        }
        public static async Task<MediaFile> PickPhoto(DataManager dataManager, PickMediaOptions customOptions = null)
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert(HelperMethods.GetTranslationText("Notice", dataManager), $"{ HelperMethods.GetTranslationText("Choosing images from your gallery is currently not supported on your device", dataManager)}!", HelperMethods.GetTranslationText("Close", dataManager));
                return null;
            }
            // Picking needs no camera permission, only Photos and Storage.
            var permissions = await EnsurePermissions(Permission.Photos, Permission.Storage);
            if (!permissions.granted)
            {
                await AlertNonGrantedPermissions(dataManager, permissions.permissions);
                return null;
            }
            var options = GetDefaultPickPhotoOptions();
            if (customOptions is object)
            {
                options = customOptions;
            }
            return await CrossMedia.Current.PickPhotoAsync(options);

        }

        public static async Task<MediaFile> TakeVideo(DataManager dataManager, bool allowCrop = true, StoreVideoOptions customOptions = null)
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
            {
                await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert(HelperMethods.GetTranslationText("Notice", dataManager), $"{ HelperMethods.GetTranslationText("Taking videos is currently not supported on your device", dataManager)}!", HelperMethods.GetTranslationText("Close", dataManager));
                return null;
            }
            // Recording video also needs Microphone on top of the photo permissions.
            var permissions = await EnsurePermissions(Permission.Camera, Permission.Microphone, Permission.Photos, Permission.Storage);
            if (!permissions.granted)
            {
                await AlertNonGrantedPermissions(dataManager, permissions.permissions);
                return null;
            }

            var options = GetDefaultTakeVideoOptions();
            options.AllowCropping = allowCrop;
            if (customOptions is object)
            {
                options = customOptions;
            }
            options.VerifyOptions();
            return await CrossMedia.Current.TakeVideoAsync(options);

        }
        public static async Task<MediaFile> PickVideo(DataManager dataManager)
        {
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickVideoSupported)
            {
                await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert(HelperMethods.GetTranslationText("Notice", dataManager), $"{ HelperMethods.GetTranslationText("Choosing videos from your gallery is currently not supported on your device", dataManager)}!", HelperMethods.GetTranslationText("Close", dataManager));
                return null;
            }
            // Picking a video asks for Microphone as well, unlike PickPhoto.
            var permissions = await EnsurePermissions(Permission.Photos, Permission.Storage, Permission.Microphone);
            if (!permissions.granted)
            {
                await AlertNonGrantedPermissions(dataManager, permissions.permissions);
                return null;
            }
            // No options are passed, so the plugin's own defaults apply.
            return await CrossMedia.Current.PickVideoAsync();

        }

        public static StoreCameraMediaOptions GetDefaultTakePhotoOptions()
        {
            // Builds the name inline, which gives the same value as _mediaStorageName.
            return new StoreCameraMediaOptions
            {
                Name = $"{_appName}-photo-{DateTime.Now.ToString("yyyy-MM-dd")}",
                Directory = _appName,
                DefaultCamera = CameraDevice.Rear,
                PhotoSize = PhotoSize.Large,
                CompressionQuality = 70,
            };
        }
        public static PickMediaOptions GetDefaultPickPhotoOptions()
        {
            return new PickMediaOptions
            {
                CompressionQuality = 70,
                PhotoSize = PhotoSize.Large
            };
        }
        public static StoreVideoOptions GetDefaultTakeVideoOptions()
        {
            return new StoreVideoOptions
            {
                Name = _mediaStorageName,
                Directory = _appName,
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 50,
                Quality = VideoQuality.Medium,
                DefaultCamera = CameraDevice.Rear
            };
        }
        /// <summary>
        /// Checks each permission's current status, and only when at least one is not Granted does
        /// it request the whole list and overwrite the stored statuses with the results. For
        /// example, with Camera granted and Storage denied both are requested; if Storage is still
        /// denied afterwards, the method returns (false, [Storage]). When everything is granted it
        /// returns true and an empty array. Passing the same permission twice throws, because
        /// Dictionary.Add rejects duplicate keys.
        /// </summary>
        public static async Task<(bool granted, Permission[] permissions)> EnsurePermissions(params Permission[] permissions)
        {
            var nonGrantedPermissions = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                nonGrantedPermissions.Add(permission, await CrossPermissions.Current.CheckPermissionStatusAsync(permission));
            }
            if (nonGrantedPermissions.Any(p => p.Value != PermissionStatus.Granted))
            {
                // The request covers already granted permissions too, not just the missing ones.
                var requestResults = await CrossPermissions.Current.RequestPermissionsAsync(permissions);
                foreach (var key in requestResults.Keys)
                {
                    nonGrantedPermissions[key] = requestResults[key];
                }
            }
            // Only statuses that are still not Granted remain, so the returned array lists exactly
            // the permissions to report.
            nonGrantedPermissions = nonGrantedPermissions.Where(p => p.Value != PermissionStatus.Granted).ToDictionary(p => p.Key, p => p.Value);
            return (nonGrantedPermissions.Count == 0, nonGrantedPermissions.Count > 0 ? nonGrantedPermissions.Keys.ToArray() : new Permission[] { });
        }
        /// <summary>
        /// Exceptions from the whole photo flow are caught here and shown as an alert, and the
        /// caller gets the -1 content type with no file. GetVideoFromUserAction has no such
        /// handler.
        /// </summary>
        public static async Task<(ContentType type, MediaFile media)> GetPhotoFromUserAction(DataManager dataManager)
        {
            try
            {
                return await GetMediaFileFromUserAction(dataManager, HelperMethods.GetTranslationText("Photo", dataManager));
            }
            catch (Exception ex)
            {
                await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert(HelperMethods.GetTranslationText("Oops", dataManager) + "!", HelperMethods.GetTranslationText("Unable to upload photo from camera roll. Please upload from another folder", dataManager), "OK");
                ex.ToString();
                return (type: (ContentType)(-1), media: null);
            }
        }
        public static async Task<(ContentType type, MediaFile media)> GetVideoFromUserAction(DataManager dataManager)
        {
            return await GetMediaFileFromUserAction(dataManager, HelperMethods.GetTranslationText("Video", dataManager));
        }
        /// <summary>
        /// The type argument is matched against the translated "photo" and "video" texts, so
        /// callers must pass translated strings, as GetPhotoFromUserAction and
        /// GetVideoFromUserAction do. The crop flag and the option objects are passed only to the
        /// matching Take or Pick call, and pickMediaOptions goes only to PickPhoto.
        /// </summary>
        public static async Task<(ContentType type, MediaFile media)> GetMediaFileFromUserAction(DataManager dataManager, string type = null, bool crop = false, PickMediaOptions pickMediaOptions = null, StoreCameraMediaOptions storeCameraMedia = null, StoreVideoOptions storeVideoOptions = null)
        {
            var mediaType = type;
            bool previoustInput = false;
            // Without a preset type the user picks one first, and previoustInput then adds a Back
            // button to the source sheet.
            if (string.IsNullOrWhiteSpace(mediaType))
            {
                mediaType = await global::Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(HelperMethods.GetTranslationText("Upload Media", dataManager), HelperMethods.GetTranslationText("Cancel", dataManager), null, new string[] { HelperMethods.GetTranslationText("Photo", dataManager), HelperMethods.GetTranslationText("Video", dataManager) });
                previoustInput = true;
            }
            // A cancelled type sheet returns the sentinel pair before the source sheet is shown.
            if (mediaType == HelperMethods.GetTranslationText("Cancel", dataManager)) { return ((ContentType)(-1), null); }
            var source = await global::Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(HelperMethods.GetTranslationText("Upload Media", dataManager), HelperMethods.GetTranslationText("Cancel", dataManager), previoustInput ? HelperMethods.GetTranslationText("Back", dataManager) : null, new string[] { HelperMethods.GetTranslationText("Gallery", dataManager), HelperMethods.GetTranslationText("Camera", dataManager) });
            // Both sides are lowercased so that a type passed in any casing still matches the
            // translated photo or video text.
            var mediaTypeLower = mediaType.ToLower();
            MediaFile result = null;
            ContentType resultContentType = (ContentType)(-1);
            // Choosing Back re-enters with the type already set, so the source sheet appears again
            // without a Back button. Crop resets to false, and the option arguments are not passed
            // on.
            if (source == HelperMethods.GetTranslationText("back", dataManager)) { return await GetMediaFileFromUserAction(dataManager, mediaType, false); }
            else
            if (source == HelperMethods.GetTranslationText("Gallery", dataManager))
            {
                if (mediaTypeLower == HelperMethods.GetTranslationText("photo", dataManager).ToLower())
                {
                    result = await Controllers.MediaController.PickPhoto(dataManager, pickMediaOptions);
                    resultContentType = ContentType.Image;
                }
                if (mediaTypeLower == HelperMethods.GetTranslationText("video", dataManager).ToLower())
                {
                    result = await Controllers.MediaController.PickVideo(dataManager);
                    resultContentType = ContentType.Video;
                }
            }
            else
            if (source == HelperMethods.GetTranslationText("Camera", dataManager))
            {
                if (mediaTypeLower == HelperMethods.GetTranslationText("photo", dataManager).ToLower())
                {
                    result = await Controllers.MediaController.TakePhoto(dataManager, crop, storeCameraMedia);
                    resultContentType = ContentType.Image;
                }
                if (mediaTypeLower == HelperMethods.GetTranslationText("video", dataManager).ToLower())
                {
                    result = await Controllers.MediaController.TakeVideo(dataManager, crop, storeVideoOptions);
                    resultContentType = ContentType.Video;
                }
            }
            // Also covers a cancelled source sheet and a type that matches neither photo nor
            // video, since result is still null in those cases.
            if (result is null) { return ((ContentType)(-1), null); }
            else { return (resultContentType, result); }
        }
        private static async Task AlertNonGrantedPermissions(DataManager dataManager, Permission[] nonGrantedPermissions)
        {
            string message = "";
            // Joins the translated permission names with commas and no separator after the last
            // one, for example "Camera,Storage".
            for (int i = 0; i < nonGrantedPermissions.Count(); i++)
            {
                message += HelperMethods.GetTranslationText(nonGrantedPermissions[i].ToString(), dataManager);
                if (i != nonGrantedPermissions.Count() - 1)
                {
                    message += ",";
                }
            }
            string messageExtra = "";
            // On iOS an explanation of camera roll access is placed before the permission list.
            if (Device.RuntimePlatform == Device.iOS) { messageExtra += HelperMethods.GetTranslationText("Enable us to access your camera roll to upload your photos and save the ones you've taken with the app", dataManager) + ".\n\n"; }
            messageExtra += "NB. " + HelperMethods.GetTranslationText("Unable to continue as the following permissions are not granted", dataManager) + ":";
            // DisplayAlert returns true for its accept button, which here is Cancel, so true means
            // the user declined to open settings.
            var cancelSelected = await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert(HelperMethods.GetTranslationText("Notice", dataManager), $"{messageExtra} {message}\n\n{HelperMethods.GetTranslationText("Would you like to open your settings to grant these permissions now", dataManager)}", HelperMethods.GetTranslationText("Cancel", dataManager), HelperMethods.GetTranslationText("Yes", dataManager));
            if (cancelSelected)
            {
                return;
            }
            try
            {
                CrossPermissions.Current.OpenAppSettings();
            }
            catch (Exception ex)
            {
                // Unlike the other alerts, this one uses untranslated text and shows the exception
                // message.
                await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Notice", $"Failed to open settings: {ex.Message}", "Close");
            }
        }

    }
}
