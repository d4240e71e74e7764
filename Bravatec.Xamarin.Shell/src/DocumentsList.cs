/*
 * Fetches a list of documents from the server through DataManager's procedure calls and shows it
 * as a page. The list holds either the signed-in user's attachments or the documents of an event
 * course and its course name. The user can also attach new files from the camera, the gallery or
 * storage. The constructor shows a spinner and starts the fetch, and the completion callback
 * either renders one tappable row per document or shows a notice. An upload runs as a chain of
 * callbacks: the picked file is queued in fileUploads, InsertNextDocument creates a database
 * record, InsertDocumentCompleted keeps the new id, UploadNextChunk sends base64 chunks until the
 * bytes run out, CompleteUpload finalises the stored file, and CompleteMessageSend either starts
 * the next pending file or adds a row and hides the overlay. _currentFileUpload, isUploading,
 * rowContainer and rowId are shared by these callbacks, so Render has to build rowContainer before
 * any upload adds a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;


namespace Bravatec.Xamarin.Shell
{
    public class DocumentsList : ContentPage
    {
        /// <summary>
        /// When this is null the page shows an Add Document button under the list. When it is set,
        /// the list has no add button, a finished upload pops the page, and document type 1 reads
        /// its course ids.
        /// </summary>
        private Xamarin.Forms.Events_View _events;
        /// <summary>
        /// Starts empty so that GetDocumentsComplete can AddRange into it for type 0. For type 1 it
        /// is replaced by the first query's list before the second query's results are appended.
        /// </summary>
        private List<Documents> _documents = new List<Documents>();

        /// <summary>
        /// Render replaces this instance with a new button before anything is added to the layout,
        /// and that new button gets the Clicked handler.
        /// </summary>
        private Button btn_AddDoc = new Button();

        /// <summary>
        /// Files picked for upload. Entries are not removed after upload; an entry counts as
        /// finished once UploadNextChunk has drained its BytesToUpload list to empty.
        /// </summary>
        private List<FileUpload> fileUploads = new List<FileUpload>();
        /// <summary>
        /// Documents created by InsertDocumentCompleted during this page's life. AddRowToList finds
        /// them again by DocumentId through the row's ClassId.
        /// </summary>
        private List<Documents> newDocs = new List<Documents>();
        private DataManager DataManager;
        private Grid mainGrid;
        /// <summary>
        /// Set true when an InsertDocument call starts. It is cleared when the insert completes,
        /// when a chunk upload fails, or when a new image is queued. While it is true,
        /// Btn_AddDoc_Clicked ignores taps.
        /// </summary>
        private bool isUploading = false;
        /// <summary>
        /// The file currently being inserted and uploaded in chunks, read by
        /// InsertDocumentCompleted, UploadNextChunk and CompleteUpload. Because these share one
        /// field, only one file moves through the chain at a time.
        /// </summary>
        private FileUpload _currentFileUpload;
        /// <summary>
        /// Used only by the Android file path, to list external storage and to read the chosen
        /// file's bytes.
        /// </summary>
        private readonly Xamarin.Forms.ISettingsManager ism;
        private ILoadingOverlayControl _overlayController;

        public ILoadingOverlayControl OverlayController
        {
            // Resolved from DependencyService on first access and then cached. It can still be
            // null, which is why every caller checks it before use.
            get => _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
        }




        /// <summary>
        /// i_DocType 0 lists the user's attachments. Type 1 lists event course documents and needs
        /// events to be non-null. Any other value sets no title and sends no query, so the spinner
        /// stays on screen.
        /// </summary>
        public DocumentsList(DataManager dataManager, Xamarin.Forms.Events_View events, int i_DocType)
        {
            NavigationPage.SetHasBackButton(this, dataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);

            DataManager = dataManager;

            _events = events;
            ism = DependencyService.Get<Xamarin.Forms.ISettingsManager>();
            switch (i_DocType)
            {
                case 0:
                    Title = "Documents";
                    break;
                case 1:
                    Title = DataManager.Options.EventLabelText + " Documents";
                    break;

            }
            BackgroundColor = DataManager.Options.PageBackground;

            // A single star-sized row. Render puts the document list in row 0, and DisplayNotice
            // puts the notice label in that same row.
            mainGrid = new Grid
            {
                BackgroundColor = DataManager.Options.PageBackground,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                }
            };

            // This spinner stays as the page content until Render or DisplayNotice replaces
            // Content.
            Content = new ActivityIndicator
                {
                    IsRunning = true,
                    IsEnabled = true,
                    IsVisible = true,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Color = dataManager.Options.ActivityIndicatorColor
                };

            // The call is asynchronous, so the constructor returns while the spinner is still
            // showing.
            GetDocuments(i_DocType);
        }


        /// <summary>
        /// Both branches end in GetDocumentsComplete, which reads the last result and renders the
        /// combined _documents.
        /// </summary>
        private void GetDocuments(int i_DocType)
        {
            switch (i_DocType)
            {
                case 0:
                    // A single query for the current MultiUser's "Attachment" documents, with
                    // GetDocumentsComplete as its direct callback.
                    DataManager.DataAccess.CallProcedure(
                       DataManager.SessionId,
                       "GetDocuments",
                       new List<Param>
                       {
                            new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId),
                            new Param("DocumentType", "Attachment")
                        },
                       GetDocumentsComplete
                       );

                    break;
                case 1:
                    {
                        // Two queries run in sequence. The EventCourse query's callback stores its
                        // list and only then sends the EventCourseName query. GetDocumentsComplete
                        // appends the second list, so course documents come before course-name
                        // documents.
                        DataManager.DataAccess.CallProcedure(
                                            DataManager.SessionId, "GetDocuments",
                                            new List<Param>
                                            {
                                                new Param("MultiUserId", -1),
                                                new Param("DocumentType", "EventCourse"),
                                                new Param("ItemId", _events.EventCourseId)
                                            },
                                            new AsyncCallback(result =>
                                            {
                                                // This assigns the list instead of appending to it,
                                                // so the EventCourse list becomes the base that the
                                                // second query's results are added to.
                                                _documents = DataManager.DataAccess.GetList<Documents>(
                                                    result, true, null);

                                                DataManager.DataAccess.CallProcedure(
                                                    DataManager.SessionId, "GetDocuments",
                                                    new List<Param>
                                                    {
                                                        new Param("MultiUserId", -1),
                                                        new Param("DocumentType", "EventCourseName"),
                                                        new Param("ItemId", _events.EventCourseNamesId)
                                                    },
                                                    GetDocumentsComplete
                                                    );
                                            }
                                            )

                                            );
                    }

                    break;
            }
        }

        /// <summary>
        /// Runs on the data access callback, so UI work goes through
        /// Device.BeginInvokeOnMainThread; DisplayNotice does this itself. For example, two course
        /// documents plus zero course-name documents render two rows. Any exception ends in the
        /// notice instead of a list.
        /// </summary>
        private void GetDocumentsComplete(IAsyncResult result)
        {
            try
            {
                _documents.AddRange(
                                    DataManager.DataAccess.GetList<Documents>(result, true, null));

                // An empty combined list shows the "no documents" label in place of the spinner.
                // That layout has no Add Document button.
                if (_documents == null || _documents.Count == 0)
                {
                    DisplayNotice();
                    return;
                }

                Device.BeginInvokeOnMainThread(Render);
            }
            catch
            {
                DisplayNotice();
            }

        }

        /// <summary>
        /// Builds rowContainer with one 50-unit row per document. Each row is a white Grid holding
        /// the file name and a 1-unit divider in the page background colour, at the bottom. Rows
        /// are numbered by rowId, and runs on the main thread.
        /// </summary>
        private void Render()
        {

            rowContainer = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            // rowId is a field so that AddRowToList can carry on the numbering. For example, three
            // documents leave rowId at 3, and the first finished upload lands in row 3.
            foreach (var document in _documents)
            {
                rowContainer.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(50, GridUnitType.Absolute)
                });
                var row = new Grid
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10, 0, 0, 0),
                    Children =
                    {
                        new Label
                        {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Start,
                            TextColor = DataManager.Options.DarkText,
                            Text = document.FileName
                        },
                        new BoxView
                        {
                            HeightRequest = 1,
                            BackgroundColor = DataManager.Options.PageBackground,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.End
                        }
                    }
                };
                var ImageTap = new TapGestureRecognizer();
                // The lambda captures the foreach variable. In C# 5 and later each iteration has
                // its own copy, so each row opens its own document.
                ImageTap.Tapped += (s, e) =>
                {

                    OpenDocument(document);
                };
                row.GestureRecognizers.Add(ImageTap);
                rowContainer.Children.Add(row, 0, rowId++);
            }

            // The list goes into mainGrid's single row, and mainGrid is then wrapped in a
            // ScrollView so that long lists scroll.
            mainGrid.Children.Add(rowContainer, 0, 0);
            if (_events != null)
            {
                Content = new ScrollView
                {
                    Content = mainGrid
                };
            }
            else
            {
                // The first row is star-sized for the scrolling list. The second is 55 units for
                // the 50-unit button, which is centred vertically within it.
                var sl = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        },
                        new RowDefinition
                        {
                            Height = new GridLength(55, GridUnitType.Absolute)
                        }
                    }
                };
                sl.Children.Add(new ScrollView
                {
                    Content = mainGrid
                });
                btn_AddDoc = new Button
                {
                    Text = "Add Document",
                    HeightRequest = 50,
                    CornerRadius = 0,
                    FontSize = 13,
                    TextColor = DataManager.Options.ButtonText,
                    BackgroundColor = DataManager.Options.Primary,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                };
                sl.Children.Add(btn_AddDoc, 0, 1);

                // The handler is attached to the button just created, which is the one on screen.
                btn_AddDoc.Clicked += Btn_AddDoc_Clicked;
                Content = sl;
            }


        }



        /// <summary>
        /// Entry point for adding a document. Each branch ends by queuing a FileUpload and calling
        /// InsertNextDocument, or returns when the user cancels.
        /// </summary>
        private async void Btn_AddDoc_Clicked(object sender, EventArgs e)
        {
            if (isUploading)
            {
                // Cannot upload more than one image at a time
                return;
            }

            // DisplayActionSheet returns the text of the tapped button: "Photos", "Files",
            // "Cancel", or null when dismissed. Only "Photos" and "Files" lead to an attach path.
            var action = await DisplayActionSheet("Attach", "Cancel", null, "Photos", "Files");

            if (action == "Gallery")
            {
                await AttachFromGallery();
            }
            else if (action == "Photos")
            {
                await AttachFromCamera();
            }
            else if (action == "Files")
            {
                Plugin.Permissions.Abstractions.Permission requiredPermission = Plugin.Permissions.Abstractions.Permission.Storage;
                // Permission flow: check the status, show a rationale if the platform asks for
                // one, request the permission, then check again. If it is still not granted, an
                // alert offers to open the app settings.
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission);

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(requiredPermission))
                    {
                        await DisplayAlert("Notice", "This app requires access to your storage. Please allow this permission in your settings.", "OK");
                    }

                    await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);

                    status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission);
                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        // Not explicilty granted, just denied so nag them
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var approveResult = await this.DisplayAlert("Required Permission Not Approved", "In order to upload a document, you must first grant us the neccessary permissions", "OK", "Back");
                            if (approveResult)
                            {
                                Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                            }
                        });
                    }
                }

                // Only Android and iOS have a file path; on other platforms this branch does
                // nothing further.
                if (Device.RuntimePlatform == Device.Android)
                {
                    await AttachFileAndroid();
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    await AttachFileIOS();
                }

            }
            else { return; }
        }

        /// <summary>
        /// The FilePicker plugin returns the whole file, and its byte array is copied into a List
        /// so that UploadNextChunk can remove chunks from the front. A cancelled pick returns null
        /// and nothing is queued. Exceptions are shown as an alert on the main thread.
        /// </summary>
        private async Task AttachFileIOS()
        {
            try
            {
                var prof = new Plugin.FilePicker.CrossFilePicker();

                var file = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();
                if (file == null)
                    return;


                FileUpload newUpload = new FileUpload
                {

                    BytesToUpload = file.DataArray.ToList(),
                    FileName = file.FileName.GetFilenameFromPath(),
                    FileExtention = file.FileName.FileExtention()

                };
                // After queuing, InsertNextDocument picks the most recently added pending file,
                // which is this one.
                fileUploads.Add(newUpload);
                if (newUpload != null)
                {
                    newUpload.BytesToUpload.ToArray();
                    var name = newUpload.FileName;
                    var extention = newUpload.FileExtention;
                }
                else
                    return;

                InsertNextDocument();
            }
            catch (Exception ex)
            {
                ex.ToString();
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Oops!", "Files not accessible at present.", "OK");
                });
            }
        }

        /// <summary>
        /// Lists the paths from ism.GetExternalStorage and keeps those with an allowed extension.
        /// The Download folder prefix is stripped before the names are offered in an action sheet.
        /// The chosen name is opened in that folder through PCLStorage. For example,
        /// "/storage/emulated/0/Download/report.pdf" has extension "pdf" and is shown as
        /// "report.pdf".
        /// </summary>
        private async Task AttachFileAndroid()
        {
            try
            {
                var folderPath = "/storage/emulated/0/Download/";
                List<string> fileList = ism.GetExternalStorage();

                List<string> correctFileList = new List<string>();

                foreach (var file in fileList)
                {
                    // The extension is the text after the last dot, and the comparison is
                    // case-sensitive. So "IMG.JPG" is not offered. A path with no dot gives index
                    // -1 + 1 = 0, so the whole path is compared and it is not offered.
                    var extention = file.Substring(file.LastIndexOf(".") + 1);
                    switch (extention)
                    {
                        case "png":
                        case "jpg":
                        case "jpeg":
                        case "doc":
                        case "docx":
                        case "xls":
                        case "xlsx":
                        case "pdf":
                            correctFileList.Add(file.Replace("/storage/emulated/0/Download/", ""));
                            break;
                    }
                }

                // The chosen text is a name relative to the Download folder, which is why that
                // folder is opened by path below.
                var result = await DisplayActionSheet("Pick an Item", "Back", null, correctFileList.ToArray());

                if (result != null)
                {
                    var folder = await PCLStorage.FileSystem.Current.GetFolderFromPathAsync(folderPath);

                    try
                    {
                        var finalFile = await folder.GetFileAsync(result);
                        // The bytes are read by file name through the settings manager, not from
                        // the PCLStorage file object.
                        var bytes = ism.SaveFiles(finalFile.Name);
                        var extention = (finalFile.Name.Substring(finalFile.Name.LastIndexOf(".", StringComparison.Ordinal) + 1));
                        // CurrentChunk starts at 0. UploadNextChunk increments it before sending,
                        // so the first chunk goes out as number 1.
                        FileUpload newUpload = new FileUpload
                        {
                            FileExtention = extention,
                            BytesToUpload = bytes.ToArray().ToList(),
                            CurrentChunk = 0,
                            FileName = finalFile.Name.GetFilenameFromPath()
                        };
                        fileUploads.Add(newUpload);

                        InsertNextDocument();
                    }
                    catch (Exception ex)
                    {
                        // A failure to open or read the chosen file ends here without an alert.
                        // The outer catch does the same for failures while listing.
                        ex.ToString();
                        return;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Initialises CrossMedia, checks that picking is supported, and runs the permission flow:
        /// Photos on iOS, Storage elsewhere. It then picks a photo at medium size and quality 50.
        /// AttachImageSelection ignores a null result, which is what a cancelled pick returns.
        /// </summary>
        private async Task AttachFromGallery()
        {
            try
            {
                // We must check here first since if CrossMedia is not initialized the permission function crash.
                await CrossMedia.Current.Initialize();


                if (!CrossMedia.Current.IsPickPhotoSupported)
                {

                    await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Cannot access device gallery", DataManager) + "!", HelperMethods.GetTranslationText("Close", DataManager));

                    return;

                }

                Plugin.Permissions.Abstractions.Permission requiredPermission = Device.RuntimePlatform == Device.iOS ? Plugin.Permissions.Abstractions.Permission.Photos : Plugin.Permissions.Abstractions.Permission.Storage;
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission);

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(requiredPermission))
                    {
                        await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("This app requires access to your photo library", DataManager) + ". " + HelperMethods.GetTranslationText("Please allow this permission in your settings", DataManager), "OK");
                    }

                    await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(requiredPermission);

                    status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(requiredPermission);
                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        // Not explicilty granted, just denied so nag them
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var approveResult = await this.DisplayAlert(HelperMethods.GetTranslationText("Required Permission Not Proven", DataManager), HelperMethods.GetTranslationText("In order to attach an image to this message, you must first grant us the necessary permissions", DataManager), "OK", HelperMethods.GetTranslationText("Back", DataManager));

                            if (approveResult)
                            {
                                Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                            }
                        });
                    }
                }

                // This runs whatever the permission outcome above. If picking throws, the catch
                // below shows the photo-library message.
                var mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 50
                });

                AttachImageSelection(mediaFile);

            }
            catch (Exception e)
            {
                e.ToString();
                // Every exception in this method is reported with the same photo-library
                // permission text.
                await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("This app requires access to your photo library", DataManager) + ". " + HelperMethods.GetTranslationText("Please allow this permission in your settings", DataManager), "OK", HelperMethods.GetTranslationText("Cancel", DataManager));

            }
        }

        /// <summary>
        /// Gets a photo through MediaController.GetPhotoFromUserAction. A null media field means no
        /// photo was produced, and nothing is queued.
        /// </summary>
        private async Task AttachFromCamera()
        {
            try
            {
                var picTaken = await Controllers.MediaController.GetPhotoFromUserAction(DataManager);

                if (picTaken.media != null)
                {
                    AttachImageSelection(picTaken.media);
                }
            }
            catch (Exception e)
            {
                e.ToString();

                await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("This app requires access to your camera", DataManager) + ". " + HelperMethods.GetTranslationText("Please allow this permission in your settings", DataManager), "OK", HelperMethods.GetTranslationText("Cancel", DataManager));
            }

        }

        /// <summary>
        /// Copies the media stream into memory and turns it into a FileUpload. The extension comes
        /// from the path, with "jpg" passed to FileExtention. It then starts the upload chain.
        /// </summary>
        private void AttachImageSelection(Plugin.Media.Abstractions.MediaFile mediaFile)
        {
            if (mediaFile == null)
            {
                return; // if it is cancelled
            }

            if (fileUploads == null)
            {
                fileUploads = new List<FileUpload>();
            }

            using (var memoryStream = new System.IO.MemoryStream())
            {
                mediaFile.GetStream().CopyTo(memoryStream);

                FileUpload newUpload = new FileUpload
                {

                    FileExtention = mediaFile.Path.FileExtention("jpg"),
                    BytesToUpload = memoryStream.ToArray().ToList(),
                    CurrentChunk = 0,
                    FileName = mediaFile.Path.GetFilenameFromPath()
                };
                fileUploads.Add(newUpload);
                // Cleared here; InsertNextDocument sets it true again once it finds pending bytes.
                isUploading = false;
                InsertNextDocument();

                // InsertNextDocument only starts an asynchronous call. The bytes are already
                // copied into the FileUpload by ToArray().ToList(), so disposing the media file
                // here does not affect the upload.
                mediaFile.Dispose();
            }
        }

        /// <summary>
        /// Adds a light-blue row for a finished upload at the next rowId, below the rendered
        /// documents. ClassId holds the DocumentId of the latest newDocs entry. The tap handler
        /// looks that id up in newDocs to open a Documents built from the insert result. This is
        /// posted to the main thread because it is reached from data callbacks.
        /// </summary>
        private void AddRowToList(FileUpload upload)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                rowContainer.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(50, GridUnitType.Absolute)
                });
                var row = new Grid
                {
                    ClassId = newDocs?.Last().DocumentId.ToString(),
                    BackgroundColor = Color.AliceBlue,
                    Padding = new Thickness(10, 0, 0, 0),
                    Children =
                            {
                                new Label
                                {
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Start,
                                    TextColor = DataManager.Options.DarkText,
                                    Text = upload.FileName + "." + upload.FileExtention
                                },
                                new BoxView
                                {
                                    HeightRequest = 1,
                                    BackgroundColor = DataManager.Options.PageBackground,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.End
                                }
                            }
                };
                var rowTap0 = new TapGestureRecognizer();
                rowTap0.Tapped += (s, e) =>
                {

                    // The lookup goes through ClassId instead of capturing a Documents object, so
                    // each row stays tied to the id it was given when it was built.
                    var doc = newDocs.LastOrDefault(l => l.DocumentId.ToString() == row.ClassId);

                    if (doc != null)
                    {
                        OpenDocument(doc);
                    }
                };
                row.GestureRecognizers.Add(rowTap0);
                rowContainer.Children.Add(row, 0, rowId++);
            });

        }

        /// <summary>
        /// Finalises the stored file under "UploadId_FileName.Extension" in the "documents"
        /// container. This is the same name every chunk call used. For example, UploadId 42 with
        /// "scan" and "pdf" gives "42_scan.pdf".
        /// </summary>
        private void CompleteUpload()
        {
            DataManager.DataAccess.GetData(
                "CompleteUploadToAzureStorage",
                new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("FileName", _currentFileUpload.UploadId + "_" + _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention),
                    new Param("Container", "documents")
                },
                CompleteMessageSend);
        }

        /// <summary>
        /// Two callers reach this method. After CompleteUpload it receives a result, and if any
        /// queued file still has bytes it loops back into InsertNextDocument. When
        /// InsertNextDocument finds nothing pending it calls with no result. Either way the finish
        /// step runs once nothing is pending.
        /// </summary>
        private void CompleteMessageSend(IAsyncResult result = null)
        {
            if (result != null)
            {
                var jsonResultSet = DataManager.DataAccess.GetObject<Newtonsoft.Json.Linq.JObject>(result);

                if (fileUploads.Any(f => f.BytesToUpload != null && f.BytesToUpload.Count > 0))
                {
                    // More documents to attach to this message
                    InsertNextDocument();
                    return;
                }
            }

            // We have completed working on uploading all documents
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The finish step runs on the main thread. It adds a row for the last entry in
                // fileUploads, hides the overlay, shows the success alert, and for event pages
                // leaves the page.
                AddRowToList(fileUploads.Last());

                if (OverlayController != null && OverlayController.IsOverlayVisible())
                {
                    OverlayController.HideOverlay();
                }

                await DisplayAlert(HelperMethods.GetTranslationText("Success", DataManager), HelperMethods.GetTranslationText("Attached", DataManager), "OK");



                if (_events != null)
                {
                    await this.Navigation.PopAsync();
                }
            });
        }
        /// <summary>
        /// Sends one chunk. It takes up to ChunkSize bytes from the front, removes them, and
        /// numbers the chunk. For example, with a ChunkSize of 1000 and 2500 bytes, chunks 1, 2 and
        /// 3 carry 1000, 1000 and 500 bytes. The fourth call then finds the list empty and calls
        /// CompleteUpload.
        /// </summary>
        private void UploadNextChunk()
        {
            if (_currentFileUpload == null || _currentFileUpload.BytesToUpload == null || _currentFileUpload.BytesToUpload.Count == 0)
            {
                // We are done uploading!
                CompleteUpload();
                return;
            }

            var nextBytes = _currentFileUpload.BytesToUpload.Take(_currentFileUpload.ChunkSize).ToArray();

            // Removing nextBytes.Length instead of ChunkSize keeps the last, shorter chunk from
            // overrunning the list.
            _currentFileUpload.BytesToUpload.RemoveRange(0, nextBytes.Length);
            _currentFileUpload.CurrentChunk++;

            DataManager.DataAccess.GetData(
                "UploadChunkToAzureStorage",
                new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("FileName", _currentFileUpload.UploadId + "_" + _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention),
                    new Param("Container", "documents"),
                    new Param("ChunkNo", _currentFileUpload.CurrentChunk),
                    new Param("BytesBase64String", Convert.ToBase64String(nextBytes))
                },
                UploadFilePartCompleted);

        }


        /// <summary>
        /// The reply decides the next step. "Success" sends the next chunk. Any other text is shown
        /// to the user, and an empty reply gets a generic message. On failure isUploading is
        /// cleared and the overlay hidden. The FileUpload keeps its unsent bytes, so it still
        /// counts as pending in fileUploads.
        /// </summary>
        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                var sr = DataManager.DataAccess.GetObject<StringResult>(result);

                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    if (sr.Value == "Success")
                    {
                        // We succesfully uploaded this file part
                        //  --> This function will continue to call itselv to upload the rest of the chunk
                        UploadNextChunk();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            isUploading = false;
                            if (OverlayController != null && OverlayController.IsOverlayVisible())
                            {
                                OverlayController.HideOverlay();
                            }
                            DisplayAlert(
                               HelperMethods.GetTranslationText("Upload Failed", DataManager),
                                HelperMethods.GetTranslationText("Failed to upload documents to this message, details below", DataManager) + ":\n\n" + sr.Value,
                                "OK"
                                );
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        isUploading = false;
                        if (OverlayController != null && OverlayController.IsOverlayVisible())
                        {
                            OverlayController.HideOverlay();
                        }
                        DisplayAlert(
                       HelperMethods.GetTranslationText("Upload Failed", DataManager),
                        HelperMethods.GetTranslationText("An unknown error occured while uploading documents to this message, sorry about that", DataManager),
                        "OK"
                        );
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions here, including from reading the result, go to DataManager's shared
                // handler instead of the alerts above.
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Shows the overlay if it is not already visible, then chooses the file to upload. That is
        /// the last queued entry with bytes left, so if A and then B were queued, B goes first. It
        /// then creates the record as an active "Attachment" with ItemId 0, owned and created by
        /// the current MultiUser.
        /// </summary>
        private void InsertNextDocument()
        {
            // Posted to the main thread without waiting, so the selection and the InsertDocument
            // call below can run before the overlay appears.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (OverlayController != null && !OverlayController.IsOverlayVisible())
                {
                    OverlayController.ChangeOverlayText("Uploading...");
                    OverlayController.ShowOverlay();
                }
            });


            // Get the next document and upload it
            _currentFileUpload = fileUploads.LastOrDefault(d => d.BytesToUpload != null && d.BytesToUpload.Count > 0);

            if (_currentFileUpload == null)
            {
                // Nothing is pending, so the chain goes straight to the finish step with no
                // result.
                CompleteMessageSend();
                return;
            }

            isUploading = true;

            DataManager.DataAccess.CallProcedure(
                DataManager.SessionId,
                "InsertDocument",
                new List<Param>
                {
                    new Param("MultiUserId", ((MultiUser)DataManager.MultiUser).MultiUserId),
                    new Param("DocumentType", "Attachment"),
                    new Param("FileName", _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention),
                    new Param("CreateId", ((MultiUser)DataManager.MultiUser).MultiUserId),
                    new Param("ItemId", 0),
                    new Param("Active", 1)
                },
                InsertDocumentCompleted);
        }

        /// <summary>
        /// Reads the id of the inserted record. isUploading is cleared before the result is
        /// checked, so a new pick is allowed whatever the outcome. An empty result hides the
        /// overlay and shows an alert, and the chain stops there.
        /// </summary>
        private void InsertDocumentCompleted(IAsyncResult result)
        {
            try
            {
                var resultData = DataManager.DataAccess.GetList<NewIdObj>(result, true, null);

                isUploading = false; // Allow user to do next upload






                if (resultData == null || resultData.Count == 0)
                {
                    // Insert of new document failed

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (OverlayController != null && OverlayController.IsOverlayVisible())
                        {
                            OverlayController.HideOverlay();
                        }
                        DisplayAlert(
                            HelperMethods.GetTranslationText("Upload Failed", DataManager),
                            HelperMethods.GetTranslationText("An unknown error occured while uploading documents to this message, sorry about that", DataManager),
                            "OK");
                    });
                }
                else
                {
                    // Save and return the ID of the new document for use of image upload
                    _currentFileUpload.UploadId = resultData[0].NewId;
                    // The new entry mirrors the fields just sent to InsertDocument, so the tap on
                    // the new row can open it without fetching again.
                    newDocs.Add(new Documents
                    { //added this list when I noticed a bug when uploading more than 1 file at a time
                        DocumentId = resultData[0].NewId,
                        FileName = _currentFileUpload.FileName + "." + _currentFileUpload.FileExtention,
                        MultiUserId = ((MultiUser)DataManager.MultiUser).MultiUserId,
                        ItemId = 0,
                        Active = 1,
                        DocumentType = "Attachment",
                    });
                    // Document have been saved to the DB, next we need to upload the file to the azure storage
                    UploadNextChunk();
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// PushAsync is not awaited, so the tap handler returns right away.
        /// </summary>
        private void OpenDocument(Documents document)
        {
            Navigation.PushAsync(new ViewDocument(DataManager, document));
        }

        /// <summary>
        /// Puts the label into mainGrid's row and shows mainGrid directly, with no ScrollView and
        /// no add button. It marshals to the main thread because it is called from data callbacks.
        /// </summary>
        private void DisplayNotice()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                mainGrid.Children.Add(new Label
                {
                    Text = "There are no documents attached.",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20, 0),
                    TextColor = DataManager.Options.AlternativeTextOnDarkBackground
                }, 0, 0);

                Content = mainGrid;
            });
        }


        /// <summary>
        /// Created by Render. AddRowToList appends to it afterwards.
        /// </summary>
        private Grid rowContainer;
        /// <summary>
        /// The next free row index in rowContainer, advanced by both Render and AddRowToList.
        /// </summary>
        private int rowId;
    }
}
