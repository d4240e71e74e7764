/*
 * A page that displays a stored document. The constructor shows a spinner and asks the data
 * service for a storage URL built from the document's ID and file name. The completion handler
 * stores the URL and queues Render on the main thread. On platforms other than Android, JPG, PNG
 * and JPEG files are shown in the page with a long-press option to save them. Other files, and
 * images on Android, are opened outside the app, and the page pops itself after one second. The
 * _returned flag keeps that pop from happening more than once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public class ViewDocument : ContentPage
    {
        #region Fields & Properties

        private DataManager DataManager;
        private Documents _document;
        private string _azureUrl;
        private string s_PublicBackNavImageUrl;
        private Grid mainGrid, backNavigationGrid;
        private ActivityIndicator indicator;
        private bool _returned;

        #endregion

        #region Constructor

        private IDevice _IDevice;
        public IDevice IDevice
        {
            // The device service is resolved from DependencyService on first use and then reused.
            get { return _IDevice ?? (_IDevice = DependencyService.Get<IDevice>()); }
        }


        public ViewDocument(DataManager dataManager, Documents document)
        {
            DataManager = dataManager;
            _document = document;
            BackgroundColor = dataManager.Options.PageBackground;
            Title = document.FileName;
            // The back button is shown only on iOS.
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);
            NavigationPage.SetHasNavigationBar(this, true);

            mainGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };

            indicator = new ActivityIndicator { IsRunning = true, IsEnabled = true, IsVisible = true };
            indicator.Color = dataManager.Options.ActivityIndicatorColor;
            indicator.VerticalOptions = LayoutOptions.Center;
            indicator.HorizontalOptions = LayoutOptions.Center;

            mainGrid.Children.Add(indicator);

            Content = mainGrid;

            GetUrl();
        }

        #endregion

        #region Public Methods

        private void GetUrl()
        {
            // The file is requested from the "documents" container under
            // "{DocumentId}_{FileName}"; for example, ID 42 and "report.pdf" give "42_report.pdf".
            DataManager.DataAccess.GetData
                (
                    "GetAzureStorageUrl",
                    new List<Param>()
                    {
                        new Param("Session", DataManager.SessionId),
                        new Param("ContainerName", "documents"),
                        new Param("FileName", _document.DocumentId + "_" + _document.FileName)
                    },
                    GetUrlComplete
                );
        }

        private void GetUrlComplete(IAsyncResult result)
        {
            try
            {
                StringResult value = DataManager.DataAccess.GetObject<StringResult>(result);
                // A missing or blank URL only hides the spinner; the page stays empty and no error
                // is shown.
                if (value?.Value == null || string.IsNullOrWhiteSpace(value.Value) || _returned)
                {
                    Device.BeginInvokeOnMainThread(() => { indicator.IsVisible = false; });
                    return;
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS, spaces are percent-encoded before the string becomes a Uri, so "my
                    // file.pdf" becomes "my%20file.pdf". No other characters are changed.
                    _azureUrl = value.Value.Replace(" ", "%20");
                }
                else
                {
                    _azureUrl = value.Value;
                }

                // This handler runs in the data-access callback, so rendering is handed to the
                // main thread.
                Device.BeginInvokeOnMainThread(Render);
            }
            catch
            {
                // Any failure while reading the result hides the spinner and shows an error, but
                // the page stays open.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    indicator.IsVisible = false;
                    await DisplayAlert("Error", "Unable to load document", "Back");
                });
            }
        }

        private string GetFileType()
        {
            if (!string.IsNullOrWhiteSpace(_document.FileName) && _document.FileName.Contains("."))
            {
                // The extension is the text after the last dot. For example, "scan.v2.JPG" gives
                // "JPG", which Render then lowercases. Names without a dot give "".
                return _document.FileName.Split('.').LastOrDefault();
            }
            return "";
        }

        private void Render()
        {
            // Render is already queued on the main thread; this queues its body once more.
            Device.BeginInvokeOnMainThread(async () =>
            {
                string format = GetFileType().ToLower();
                if (format == "jpg" || format == "png" || format == "jpeg")
                {
                    if (_azureUrl == null)
                    {
                        await DisplayAlert("Error", "Unable to load image", "Back");
                        await Navigation.PopAsync();
                        return;
                    }

                    // On Android, images are handed to the system like any other file, and the
                    // page pops itself one second later.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Device.OpenUri(new Uri(_azureUrl));
                        Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                        {
                            Return();
                            return false; // runs again, or false to stop
                        });
                    }
                    else
                    {
                        // On other platforms the image is shown in the page, and a long press
                        // offers to save it through the platform device service.
                        CachedImageExtended image = new CachedImageExtended
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            Source = ImageSource.FromUri(new Uri(_azureUrl)),
                        };

                        image.LongPress += (sender, e) => Device.BeginInvokeOnMainThread(async () =>
                        {
                            string response = await DisplayActionSheet("Options", "Cancel", null, "Save to gallery");

                            if (response != "Save to gallery")
                            {
                                return;
                            }

                            try
                            {
                                // The image source is rebuilt from the same URL instead of being
                                // taken from the view on screen.
                                IDevice.SaveImageSourceToDevice(ImageSource.FromUri(new Uri(_azureUrl)));
                            }
                            catch
                            {
                                await DisplayAlert("Notice", "Unable to save image to gallery.", "Close");
                            }
                            
                        });

                        mainGrid.Children.Add(image);
                        // The spinner is removed one second after the image is added, whether or
                        // not the image has finished loading.
                        Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                        {
                            mainGrid.Children.Remove(indicator);
                            return false; // runs again, or false to stop
                        });
                    }
                }
                else
                {
                    // Files that are not images open outside the app, and the page pops itself
                    // after one second.
                    Device.OpenUri(new Uri(_azureUrl));
                    Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                    {
                        Return();
                        return false; // runs again, or false to stop
                    });
                }
            });
        }

        private void Return()
        {
            // Repeated calls do nothing, so the page pops at most once.
            if (_returned)
            {
                return;
            }
            _returned = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsync();
            });
        }

        #endregion
    }
}
