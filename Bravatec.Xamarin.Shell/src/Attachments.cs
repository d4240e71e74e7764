/*
 * Shows the attachments of one chat item and lets the user add new ones from the camera, the photo
 * gallery or a file store, uploading each one to the server. The constructor builds a three-row
 * grid with a refresh icon, a scrolling list and a "New Attachment" button. The list is filled
 * from the parent page's l_Attachments only when the parent is a CoffeeChatDetail. Each picker
 * path turns its choice into bytes plus a name and extension and hands them to UploadFile, which
 * posts them, adds a local row through AddGraphicToStack, and then either asks the parent to
 * reload its attachments or shows a failure alert. sl_Attachments is the shared visible list, and
 * a "No Attachments" label, when present, is expected to be its first child.
 */
using ExifLib;
using Bravatec.Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Bravatec.Core.Models.Api;
using Bravatec.Core.Models.Api.CoffeeChat;
using Bravatec.Xamarin.Shell.Pages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.Forms;
using System.Linq.Expressions;
using Plugin.Calendars.Abstractions;
using System.Net.Http;
using Bravatec.Xamarin.Shell.Classes;
using ImageCircle.Forms.Plugin.Forms;

using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public class Attachments : CorePage
    {
        /// <summary>
        /// Supplies the colour and size options used for every label and button here, and is handed
        /// to the Api instance built in the constructor.
        /// </summary>
        DataManager DataManager;
        private ISettingsManager settingsManager;
        private ScrollView sv_Scroller = new ScrollView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        BackgroundButton btn_Attach;

        ScrollView sv_Body = new ScrollView();
        object _parentPage;

        ILoadingOverlayControl _overlayController;

        /// <summary>
        /// Resolved from the DependencyService on first access and cached in _overlayController
        /// after that.
        /// </summary>
        public ILoadingOverlayControl OverlayController =>
                        _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());

        List<byte> l_BytesToUpload = new List<byte>();
        /// <summary>
        /// Created lazily by AttachImageSelection, which appends each camera or gallery upload to
        /// it; the remove handler in AddGraphicToStack removes entries from it.
        /// </summary>
        List<FileUpload> fileUploads;

        /// <summary>
        /// When set, Btn_Attach_Clicked returns at once and the remove handler refuses to delete
        /// tiles.
        /// </summary>
        bool isUploading;
        FileUpload _currentFileUpload;

        /// <summary>
        /// Chat item id from the constructor. It becomes the ChatId in the upload path and is
        /// passed to the parent's GetAttachments after a successful upload.
        /// </summary>
        int ItemId;

        /// <summary>
        /// Replaced in the constructor when the parent is a CoffeeChatDetail; rows, tiles and the
        /// "No Attachments" placeholder are all added to it.
        /// </summary>
        StackLayout sl_Attachments = new StackLayout();
        readonly Api Api;

        readonly CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Tapping the refresh icon clears the list and rebuilds it from the parent's cached
        /// attachments; it does not fetch from the server itself.
        /// </summary>
        TapGestureRecognizer tap_Refresh = new TapGestureRecognizer();

        CoffeeChatAttachment cca_Attachment;

        /// <summary>
        /// ItemIdToLink is the chat item the uploads attach to. parentPage decides the layout: only
        /// a CoffeeChatDetail gets the scrolling list in row 1.
        /// </summary>
        public Attachments(DataManager dataManager, int ItemIdToLink, object parentPage)
        {

            DataManager = dataManager;
            ItemId = ItemIdToLink;
            _parentPage = parentPage;
            Api = new Api(dataManager);
            settingsManager = DependencyService.Get<ISettingsManager>();



            BackgroundColor = Color.White;

            // Three rows: Auto for the refresh icon, Star so the list takes the remaining height,
            // and a fixed 50 for the attach button.
            var contentLayout = new Grid();
            contentLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            contentLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            contentLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });

            var imgRefresh = new Image()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.refresh.png", null),
                HorizontalOptions = LayoutOptions.End,
                Scale = 2,
                Margin = new Thickness(10, 10)
            };

            imgRefresh.GestureRecognizers.Add(tap_Refresh);
            tap_Refresh.Tapped += async (object sender, EventArgs e) =>
            {
                sl_Attachments.Children.Clear();
                LoopAttachments();
               
            };
            contentLayout.Children.Add(imgRefresh, 0, 0);


            // For any other parent type, row 1 stays empty and the list is never loaded, because
            // LoopAttachments casts the parent to CoffeeChatDetail.
            if (_parentPage is CoffeeChatDetail)
            {
                sl_Attachments = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand };
                sv_Scroller.Content = sl_Attachments;
                LoopAttachments();

                contentLayout.Children.Add(sv_Scroller, 0, 1);
            }

            btn_Attach = new BackgroundButton()
            {
                Text = "New Attachment",
#pragma warning disable CS0618 // Type or member is obsolete
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = dataManager.Options.PrimaryTextSize,
                CornerRadius = DataManager.Options.MainButtonBorders
#pragma warning restore CS0618 // Type or member is obsolete
            };

            contentLayout.Children.Add(btn_Attach, 0, 2);

            btn_Attach.Clicked += Btn_Attach_Clicked;

            Content = contentLayout;
        }

        /// <summary>
        /// Precondition: _parentPage must be a CoffeeChatDetail, or the cast throws. A null or
        /// empty l_Attachments adds only the centred placeholder label.
        /// </summary>
        void LoopAttachments()
        {
            if (((CoffeeChatDetail)_parentPage).l_Attachments != null && ((CoffeeChatDetail)_parentPage).l_Attachments.Count > 0)
            {
                foreach (CoffeeChatAttachment cca in ((CoffeeChatDetail)_parentPage).l_Attachments)
                {
                    AddCoffeeChatListRow(cca);
                }
            }
            else
            {
                // The ClassId "NoAttachmentsText" is how AddCoffeeChatListRow and
                // AddGraphicToStack find this placeholder and remove it once a real row arrives.
                sl_Attachments.Children.Add(new Label()
                {
                    ClassId = "NoAttachmentsText",
                    Text = "No Attachments",
#pragma warning disable CS0618 // Type or member is obsolete
                    TextColor = DataManager.Options.CoffeeChatDarkText,
#pragma warning restore CS0618 // Type or member is obsolete
                    Margin = new Thickness(0, 15, 0, 15),
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                });
            }
        }
        /// <summary>
        /// Builds one 50-high row with three columns: a 50-wide type icon, a star-width filename
        /// and a 40-wide arrow. The row's ClassId holds the attachment URL, and tapping anywhere on
        /// the row calls OpenAttachment.
        /// </summary>
        void AddCoffeeChatListRow(CoffeeChatAttachment cca)
        {
            Grid g = new Grid() { ClassId = cca.AzureUrl, HeightRequest = 50, BackgroundColor = Color.White };

            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50) });
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });

            // Removes index 0 on the assumption that the placeholder is the first child;
            // LoopAttachments only adds it when the list is otherwise empty.
            if (sl_Attachments.Children.Any(c => c.GetType().ToString().EndsWith("Label", StringComparison.Ordinal) && c.ClassId == "NoAttachmentsText"))
            {
                sl_Attachments.Children.RemoveAt(0);
            }

            // A bordered, rounded Button spanning all three columns acts as the row's background
            // frame, so it is added before the icon, label and arrow that sit on top of it.
            g.Children.Add(new Button()
            {
                BackgroundColor = Color.White,
                BorderColor = Color.DarkGray,
                BorderWidth = 1,
                CornerRadius = 5
            }, 0, 3, 0, 1);

            Image imageType = new Image()
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                WidthRequest = 50
            };

            // Takes the text after the last dot and lowercases it, so "Report.Final.PDF" gives
            // "pdf". A name with no dot gives LastIndexOf -1, so the whole name is used and falls
            // to the default icon.
            var FileType = cca.Filename.Substring(cca.Filename.LastIndexOf(".", StringComparison.Ordinal) + 1).ToLower();
            
            // Image and audio/video extensions get their own icons; any other extension, including
            // documents, gets the PDF icon.
            switch (FileType)
            {
                case "png":
                case "jpg":
                case "bmp":
                    imageType.Source = "https://icons.example/genericforumicons/DocImage.png";
                    break;
                case "mp4": 
                case "mov":
                case "mp3": 
                    imageType.Source = "https://icons.example/genericforumicons/DocVideo.png";
                    break;
                default:
                    imageType.Source = "https://icons.example/genericforumicons/DocPDF.png";
                    break;
            }

            // Added without a position, so it lands in column 0, row 0.
            g.Children.Add(imageType);
            
            g.Children.Add(new Label() { Text = cca.Filename, TextColor = DataManager.Options.CoffeeChatDarkText, FontAttributes = FontAttributes.Bold, Margin = new Thickness(0, 15), FontSize = 14, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 1, 0);

            Image downArrow = new Image()
            {
                IsEnabled = false,
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.small-black-down-arrow.png", null),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                WidthRequest = 40
            };

            g.Children.Add(downArrow, 2, 0);

            // The URL is captured when the row is built. Rows created locally after an upload
            // carry an empty AzureUrl, so tapping them shows the "not ready" alert until the list
            // is rebuilt.
            g.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OpenAttachment(cca.AzureUrl)) });

            sl_Attachments.Children.Add(g);
        }

        /// <summary>
        /// An empty or null URL means the server has not yet returned a link for this attachment.
        /// Otherwise the URL is handed to the device to open externally.
        /// </summary>
        void OpenAttachment(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                DisplayAlert("Attachment processing", "This attachment isn't ready to be displayed yet, please come back soon", "OK");
                return;
            }

            Device.OpenUri(new Uri(url));
        }

        /// <summary>
        /// Lists the paths returned by settingsManager.GetExternalStorage, keeps those with a
        /// document or image extension, and strips the download-folder prefix so that
        /// "/storage/emulated/0/Download/a.pdf" is shown as "a.pdf".
        /// </summary>
        private async Task AttachFileAndroid()
        {
            List<string> items = settingsManager.GetExternalStorage();
            List<string> itemList = new List<string>();

            foreach (string value in items)
            {
                string extension = value.Substring(value.LastIndexOf(".") + 1);

                // The match is case-sensitive, so "A.PDF" is not offered.
                switch (extension)
                {
                    case "pdf":
                    case "xls":
                    case "xlsx":
                    case "doc":
                    case "docx":
                    case "png":
                    case "jpg":
                    case "jpeg":
                        itemList.Add(value.Replace("/storage/emulated/0/Download/", ""));
                        break;
                }
            }

            // The chosen display name is looked up again inside the same download folder, which is
            // why the prefix can be stripped for display.
            var uploadFile = await DisplayActionSheet("Pick an Item", "Back", null, itemList.ToArray());
            // A null result from the action sheet skips the upload.
            if (uploadFile != null)
            {
                var folder = await PCLStorage.FileSystem.Current.GetFolderFromPathAsync("/storage/emulated/0/Download/");

                try
                {
                    var file = await folder.GetFileAsync(uploadFile);
                    // The bytes come from settingsManager.SaveFiles, given only the file's name.
                    byte[] fileReadContents = settingsManager.SaveFiles(file.Name);
                    string fileExtension = file.Name.Substring(file.Name.LastIndexOf(".", StringComparison.Ordinal) + 1);
                    FileUpload fileUpload = new FileUpload()
                    {
                        FileExtention = fileExtension,
                        BytesToUpload = fileReadContents.ToArray().ToList(),
                        CurrentChunk = 0,
                        FileName = file.Name.GetFilenameFromPath()
                    };
                    // Awaited here, unlike the iOS and image paths.
                    await UploadFile(ItemId, null, fileUpload);
                }
                catch(Exception e)
                {
                    // Any exception from the file lookup, the read or the upload ends here, and
                    // the user sees no message.
                    e.ToString();
                }
            }
        }

        /// <summary>
        /// Entry point for all attach paths. The sheet offers Camera, Gallery and Files, and any
        /// other result, including Cancel, falls through the switch and does nothing.
        /// </summary>
        private async void Btn_Attach_Clicked(object sender, EventArgs e)
        {
            if (isUploading)
            {
                return;
            }

            var actionSelection = await DisplayActionSheet("Attach", "Cancel", null, "Camera", "Gallery", "Files");

            switch (actionSelection)
            {
                case "Gallery":
                    await AttachFromGallery();
                    break;
                case "Camera":
                    await AttachFromCamera();
                    break;
                case "Files":
                    var requiredPermission = Permission.Storage;
                    // Storage permission is checked, explained if the platform asks for a
                    // rationale, requested, then checked again.
                    if (await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
                    {
                        if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(requiredPermission))
                        {
                            await DisplayAlert("Notice", "This app requires access to your storage. Please allow this permission in your settings.", "OK");
                        }

                        await CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);

                        if (await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
                        {
                            // The denial alert is queued on the main thread and not awaited, so
                            // the method still goes on to the platform picker below. A positive
                            // reply on that alert opens the app settings.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                var deniedPermAlert = await DisplayAlert(
                                    "Required Permission Not Approved",
                                    "In order to upload a document, you must first grant us the neccessary permissions",
                                    "OK",
                                    "Back");
                                if (deniedPermAlert)
                                {
                                    CrossPermissions.Current.OpenAppSettings();
                                }
                            });
                        }
                    }

                    // Only Android and iOS have a file path; on any other platform "Files" does
                    // nothing.
                    if(Device.RuntimePlatform == "Android")
                    {
                        await AttachFileAndroid();
                    }
                    else if (Device.RuntimePlatform == "iOS")
                    {
                        await AttachFileIOS();
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the cross-platform file picker and builds a FileUpload from the returned DataArray,
        /// with the name and extension taken from the picked file name.
        /// </summary>
        private async Task AttachFileIOS()
        {
            var fileSelector = new CrossFilePicker();

            FileData fileData = await CrossFilePicker.Current.PickFile();

            if (fileData == null)
            { // user canceled file picking
                return;
            }

            FileUpload fileUpload = new FileUpload()
            {
                BytesToUpload = fileData.DataArray.ToList(),
                FileName = fileData.FileName.GetFilenameFromPath(),
                FileExtention = fileData.FileName.FileExtention(),
            };
            // Not awaited, so this method returns once UploadFile reaches its first await, and
            // exceptions are handled inside UploadFile.
            UploadFile(ItemId, null, fileUpload);

        }

        /// <summary>
        /// Initialize must run before IsPickPhotoSupported is read. iOS needs the Photos
        /// permission, while other platforms use Storage.
        /// </summary>
        private async Task AttachFromGallery()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Notice", "Cannot access device gallery!", "Close");
                return;
            }

            var requiredPermission = Device.RuntimePlatform == "iOS" ? Permission.Photos : Permission.Storage;

            if (await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(requiredPermission))
                {
                    await DisplayAlert("Notice", "This app requires access to your photo library. Please allow this permission in your settings.", "OK");
                }

                await CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);

                if (await CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission) != PermissionStatus.Granted)
                {
                    // As in the Files path, this alert is not awaited, and the photo picker below
                    // still opens.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var deniedPermAlert = await DisplayAlert(
                        "Required Permission Not Approved",
                        "In order to attach an image to this message, you must first grant us the neccessary permissions",
                        "OK",
                        "Back");
                        if (deniedPermAlert)
                        {
                            CrossPermissions.Current.OpenAppSettings();
                        }
                    });
                }
            }

            // Picks at medium size with compression quality 50. A cancelled pick gives null, which
            // AttachImageSelection ignores.
            var mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions() { PhotoSize = PhotoSize.Medium, CompressionQuality = 50 });

            AttachImageSelection(mediaFile);
        }

        /// <summary>
        /// Checks camera availability and support before asking for permission, so a device without
        /// a camera only sees the notice.
        /// </summary>
        private async Task AttachFromCamera()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("Notice", "Cannot access device camera", "Close");
                return;
            }

            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (cameraStatus != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                {
                    await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                }

                // Camera and Photos are requested together, but only the Camera result decides the
                // check below.
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera, Permission.Photos);
                cameraStatus = results[Permission.Camera];
            }

            // A refusal queues an alert offering the settings page, and the code then still calls
            // TakePhotoAsync.
            if (cameraStatus != PermissionStatus.Granted)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK", "Cancel"))
                        CrossPermissions.Current.OpenAppSettings();
                });

            // The photo is saved to the device album under the "coffeechats" directory at
            // compression quality 50, without cropping.
            var mediaFile = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                Directory = "coffeechats",
                SaveToAlbum = true,
                DefaultCamera = CameraDevice.Rear,
                CompressionQuality = 50,
                AllowCropping = false,
            });

            AttachImageSelection(mediaFile);
        }

        /// <summary>
        /// A null mediaFile, meaning the capture or pick was cancelled, is ignored. The FileUpload
        /// built here only goes into fileUploads; the upload itself is driven from mediaFile, whose
        /// path UploadFile reads again for the name and extension.
        /// </summary>
        private void AttachImageSelection(MediaFile mediaFile)
        {
            if (mediaFile == null)
                return;

            if (fileUploads == null)
                fileUploads = new List<FileUpload>();

            using (var memoryStream = new MemoryStream())
            {
                mediaFile.GetStream().CopyTo(memoryStream);
                string fileExtension = mediaFile.Path.FileExtention("jpg");

                FileUpload fileUpload = new FileUpload()
                {
                    FileExtention = fileExtension,
                    BytesToUpload = memoryStream.ToArray().ToList(),
                    CurrentChunk = 0,
                    FileName = mediaFile.Path.GetFilenameFromPath() + "." + fileExtension
                };

                fileUploads.Add(fileUpload);

                isUploading = false;

                // UploadFile runs synchronously until its first await, so its read of mediaFile's
                // stream happens before the Dispose on the next line.
                UploadFile(ItemId, mediaFile);
                mediaFile.Dispose();
            }
        }

        /// <summary>
        /// Called from UploadFile, which may resume off the UI thread, so all view changes are
        /// posted to the main thread. SourceType is the file extension.
        /// </summary>
        void AddGraphicToStack(FileUpload upload, string SourceType)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_parentPage is CoffeeChatDetail)
                {
                    // The local row has an empty AzureUrl and zero ids. Tapping it shows the "not
                    // ready" alert until the parent's list is reloaded and refreshed.
                    AddCoffeeChatListRow(new CoffeeChatAttachment()
                    {
                        AzureUrl = "",
                        CoffeeChatId = 0,
                        DocumentId = 0,
                        Filename = upload.FileName + "." + upload.FileExtention,
                        MultiUserId = 0
                    });
                }
                else
                {
                    // For other parents, a single-cell grid stacks three layers in the same cell:
                    // the thumbnail, a transparent overlay and the remove badge, with the last one
                    // added on top.
                    var imageContainer = new Grid
                    {

                        RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                        },

                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                        }
                    };
                    CachedImageExtended img_AttachedPhoto = new CachedImageExtended()
                    {
#pragma warning disable
                        DownsampleToViewSize = true,
                        HeightRequest = 120,
                        WidthRequest = 120,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Aspect = Aspect.AspectFill
#pragma warning restore
                    };

                    // Image extensions, and the literal "Image", show the uploaded bytes
                    // themselves. Audio/video extensions get the video icon, and anything else
                    // gets the PDF icon.
                    switch (SourceType)
                    {
                        case "mp4":
                        case "mov":
                        case "mp3":
                            img_AttachedPhoto.Source = "https://icons.example/genericforumicons/DocVideo.png";
                            break;
                        case "png":
                        case "jpg":
                        case "jpeg":
                        case "Image":
                            // The stream factory builds a new MemoryStream over a copy of the
                            // bytes each time the image source asks for data.
                            img_AttachedPhoto.Source = ImageSource.FromStream(() => new MemoryStream(upload.BytesToUpload.ToArray()));
                            break;
                        default:
                            img_AttachedPhoto.Source = "https://icons.example/genericforumicons/DocPDF.png";
                            break;
                    }

                    var bv_ImageClick = new BoxView()
                    {
                        BackgroundColor = Color.Transparent,
                    };
                    var grid_RemoveAttachedPhoto = new Grid()
                    {
                        Margin = 5,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        HeightRequest = 20,
                        WidthRequest = 20,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                        },

                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        }
                    };
                    var img_RemoveAttachedPhoto = new CachedImageExtended()
                    {
                        Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Cross.png", null),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    var bv_RemoveAttachedPhoto = new BoxView
                    {
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                    };
                    // The same recognizer is attached to both the cross image and its overlay box,
                    // so a tap on either starts removal.
                    var tapRemoveImage = new TapGestureRecognizer();
                    tapRemoveImage.Tapped += (object sender, EventArgs e) =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Removal needs the tile to still be in the list, its upload to be in
                            // fileUploads, and no upload in progress; then the user must confirm
                            // before the tile and the upload entry are removed.
                            if (sl_Attachments != null && sl_Attachments.Children.Contains(imageContainer) && fileUploads.Contains(upload) && !isUploading)
                            {
                                var removeAlert = await DisplayAlert("Notice", "Are you sure you want to remove this item?", "Yes", "Cancel");

                                if (removeAlert)
                                {
                                    sl_Attachments.Children.Remove(imageContainer);
                                    fileUploads.Remove(upload);
                                }
                            }
                        });
                    };
                    img_RemoveAttachedPhoto.GestureRecognizers.Add(tapRemoveImage);
                    bv_RemoveAttachedPhoto.GestureRecognizers.Add(tapRemoveImage);

                    grid_RemoveAttachedPhoto.Children.Add(img_RemoveAttachedPhoto, 0, 0);
                    grid_RemoveAttachedPhoto.Children.Add(bv_RemoveAttachedPhoto, 0, 0);

                    imageContainer.Children.Add(img_AttachedPhoto, 0, 0);
                    imageContainer.Children.Add(bv_ImageClick, 0, 0);
                    imageContainer.Children.Add(grid_RemoveAttachedPhoto, 0, 0);

                    sl_Attachments.Children.Add(imageContainer);

                    sl_Attachments.IsVisible = true;

                    // Here the placeholder check runs after the tile is added, and index 0 is
                    // still the placeholder when it exists.
                    if (sl_Attachments.Children.Any(c => c is Label && c.ClassId == "NoAttachmentsText"))
                    {
                        sl_Attachments.Children.RemoveAt(0);
                    }
                }
            });
        }

        /// <summary>
        /// Takes bytes from fileData when given, otherwise from fileUpload; with neither it returns
        /// without posting. All callers pass ItemId as ChatId.
        /// </summary>
        async Task UploadFile(int ChatId, MediaFile fileData = null, FileUpload fileUpload = null)
        {
            try
            {
                string name, extension;
                byte[] bytes;

                if (fileData != null)
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        fileData.GetStream().CopyTo(memoryStream);
                        bytes = memoryStream.ToArray();
                    }
                    name = fileData.Path.GetFilenameFromPath();
                    extension = fileData.Path.FileExtention();
                }
                else if (fileUpload != null)
                {
                    bytes = fileUpload.BytesToUpload.ToArray();
                    name = fileUpload.FileName;
                    extension = fileUpload.FileExtention;
                }
                else
                {
                    return;
                }
                // Spaces become underscores, so "My Photo" becomes "My_Photo" in both the form
                // name and the file name "My_Photo.jpg".
                name = name.Replace(' ', '_');
                // For ChatId 42 the path is "/v1/coffeechat/42/attachments". Item1 of the result
                // is read as the success flag below.
                var result = await Api.UploadFile($"/v1/coffeechat/{ChatId}/attachments", RequestMethod.POST, bytes, name, name + "." + extension);

                // The local row or tile is added before the result is checked, so it appears
                // whether the upload succeeded or failed.
                AddGraphicToStack(new FileUpload() { FileName = name, BytesToUpload = bytes.ToList(), FileExtention = extension }, extension);

                if (!result.Item1)
                {
                    UploadFailed();
                    return;
                }
                else
                {
                    // On success the parent reloads its attachments for ItemId. If the parent is
                    // not a CoffeeChatDetail, the cast throws and the empty catch ignores it.
                    try
                    {
                        ((CoffeeChatDetail)_parentPage).GetAttachments(ItemId);
                    }
                    catch
                    { }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The alert is posted to the main thread and not awaited, so callers continue at once.
        /// </summary>
        void UploadFailed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert("Upload Failed", "An error occurred while trying to upload the required file. Please check your connection and try again.", "OK");
            });
        }
        /// <summary>
        /// Does the same as the refresh icon's tap handler: it clears the list and rebuilds it from
        /// the parent's cached attachments, with the same CoffeeChatDetail precondition.
        /// </summary>
        async void RefreshAttachments(object sender, EventArgs e)
        {
            sl_Attachments.Children.Clear();
            LoopAttachments();
        }
    }

}
