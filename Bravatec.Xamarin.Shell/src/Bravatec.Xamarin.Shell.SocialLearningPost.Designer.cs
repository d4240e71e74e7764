using Plugin.SimpleAudioPlayer;
using System.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Enums;
using Bravatec.Xamarin.Forms.Controllers;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using System.IO;
using Xamarin.Essentials;
using Bravatec.Xamarin.Shell.Classes.Interfaces;

namespace Bravatec.Xamarin.Shell
{
    public class SocialLearningPost : MenuContainerPage
    {
        DataManager DataManager;
        SocialLearning p_ParentPage;

        Entry e_Title, e_Tags;
        Editor e_Description;
        Button btn_Upload;
        Button btn_Select_Image;
        Button btn_Select_Video;
        Label lbl_Status;
        StackLayout sl_Status;
        public static int SelectedItem;
        PickerExtended p_Category;
        List<CategoryString> l_Categories = new List<CategoryString>();
        FileUpload fileUpload;

        private ILoadingOverlayControl _overlayController;
        public ILoadingOverlayControl OverlayController
        {
            get
            {
                if (_overlayController == null)
                    _overlayController = DependencyService.Get<ILoadingOverlayControl>();

                return _overlayController;
            }
        }

        public SocialLearningPost(DataManager dataManager, SocialLearning ParentPage) : base(false)
        {
            this.DataManager = dataManager;

            p_ParentPage = ParentPage;

            Title = "Post Item";

            BackgroundColor = this.DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.BackgroundImage;
            }

            double ItemSpacing = 12;

            StackLayout MainStack = new StackLayout() { Padding = 10, Spacing = 1 };

            MainStack.Children.Add(new Label() { Text = "Post your own 'Social Learning' item.", TextColor = DataManager.Options.AlternativeColorTextDarkBG, FontSize = 14 });
            MainStack.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = ItemSpacing });

            MainStack.Children.Add(new Label
            {
                FontSize = 12,
                TextColor = DataManager.Options.AlternativeColorTextDarkBG,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span {Text = "* ",ForegroundColor =  Color.Red},
                        new Span { Text="Title..." }
                    }
                }
            });
            e_Title = new Entry { PlaceholderColor = DataManager.Options.PlaceholderTextColour, BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Title", MaxLength = 499 };
            MainStack.Children.Add(e_Title);
            MainStack.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = ItemSpacing });

            MainStack.Children.Add(new Label() { Text = "Description...", TextColor = DataManager.Options.AlternativeColorTextDarkBG, FontSize = 12 });

            int MaxCount = 999;

            e_Description = new Editor { HeightRequest = 75, TextColor = DataManager.Options.DarkText, BackgroundColor = DataManager.Options.EditorBackgroundColor, MaxLength = MaxCount };


            Label lbl_CountLeft = new Label { Text = MaxCount.ToString() + " characters left", TextColor = DataManager.Options.AlternativeColorTextDarkBG, FontSize = 12, HorizontalOptions = LayoutOptions.End };

            e_Description.TextChanged += (sender, e) => {

                int LeftCount = MaxCount - e_Description.Text.Length;

                lbl_CountLeft.Text = LeftCount.ToString() + " characters left";
            };

            MainStack.Children.Add(e_Description);
            MainStack.Children.Add(lbl_CountLeft);
            MainStack.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = ItemSpacing });


            MainStack.Children.Add(new Label
            {
                FontSize = 12,
                TextColor = DataManager.Options.AlternativeColorTextDarkBG,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span {Text = "* ",ForegroundColor =  Color.Red},
                        new Span { Text="Category..." }
                    }
                }
            });

            p_Category = new PickerExtended() { Title = "Category" };
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (AppInfo.RequestedTheme == AppTheme.Dark)
                {
                    p_Category.BackgroundColor = Color.FromHex("686868");
                }
                else
                {
                    p_Category.BackgroundColor = Color.White;
                }
            }
            else
            {
                p_Category.BackgroundColor = Color.FromHex("F2F2F2");
            }
            p_Category.FontSize = 14;
            p_Category.PlaceholderTextColor = DataManager.Options.PlaceholderTextColour;
            p_Category.TextColor = Color.Black;

            MainStack.Children.Add(p_Category);

            this.DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserUploadCategories", new List<Param> { new Param("MultiId", ((MultiUser)DataManager.MultiUser).MultiId) }, result =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        l_Categories = this.DataManager.DataAccess.GetList<CategoryString>(result);

                        l_Categories = l_Categories.OrderBy(o => o.Category).ToList();

                        p_Category.Items.Add("-- Please Select --");
                        foreach (CategoryString item in l_Categories.OrderBy(o => o.Category))
                        {
                            p_Category.Items.Add(item.Category);
                        }
                    }
                    catch (Exception ex2)
                    {
                        DisplayAlert("Error", ex2.Message, "OK");
                    }
                });
            });



            MainStack.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = ItemSpacing });

            MainStack.Children.Add(new Label() { Text = "Tags (keywords, separated by commas e.g. 'bar,beer,serve')...", TextColor = DataManager.Options.AlternativeColorTextDarkBG, FontSize = 12 });
            e_Tags = new CustomEntry() { PlaceholderColor = DataManager.Options.PlaceholderTextColour, BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Tags", Keyboard = Keyboard.Create(KeyboardFlags.None), MaxLength = 499 };
            MainStack.Children.Add(e_Tags);
            MainStack.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = ItemSpacing });
            MainStack.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = ItemSpacing });


            Grid g_Controls = new Grid() { Padding = 0, ColumnSpacing = 5 };
            g_Controls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Controls.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            btn_Select_Image = new BackgroundButton
            {
                Text = "Select Image",
                FontFamily = DataManager.Options.TextFamily,
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = DataManager.Options.LargeTextSize - 2,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = DataManager.Options.MainButtonBorders
            };

            btn_Select_Image.Clicked += async (sender, e) =>
            {
                var photo = await MediaController.GetPhotoFromUserAction();

                if (photo.Item2 == null)
                {
                    await DisplayAlert("Notice", "Please select a photo", "Close");
                    return;
                }
                else
                {
                    fileUpload = new FileUpload();

                    var data = DependencyService.Get<IFileStorage>().ReadAllBytes(photo.Item2.Path);

                    ExifLib.ExifOrientation orientation = ExifLib.ExifOrientation.TopLeft;
                    try
                    {
                        var exif = ExifLib.ExifReader.ReadJpeg(new MemoryStream(data));
                        orientation = exif.Orientation;
                    }
                    catch (Exception)
                    {
                    }
                    var bytes = new byte[0];

                    switch (orientation)
                    {
                        case ExifLib.ExifOrientation.TopLeft:
                        default:
                            bytes = DependencyService.Get<IImageManipulator>().RotateFromBytes(data, 0);
                            break;

                        case ExifLib.ExifOrientation.BottomRight:
                            bytes = DependencyService.Get<IImageManipulator>().RotateFromBytes(data, 180);
                            break;

                        case ExifLib.ExifOrientation.RightTop:
                            bytes = DependencyService.Get<IImageManipulator>().RotateFromBytes(data, 90);
                            break;

                        case ExifLib.ExifOrientation.LeftBottom:
                            bytes = DependencyService.Get<IImageManipulator>().RotateFromBytes(data, 270);
                            break;
                    }

                    if (bytes.Length == 0)
                    {
                        bytes = data;
                    }

                    using (var memory = new MemoryStream(bytes))
                    {
                        s_UploadFileExtension = photo.Item2.Path.FileExtention("jpg");
                        l_BytesToUpload = memory.ToArray().ToList();

                        DataManager.RecordActivity(34, "News Add - Image Selected");
                        lbl_Status.Text = "Image Selected";
                        sl_Status.IsVisible = true;
                        btn_Upload.IsVisible = true;

                        photo.Item2.Dispose();
                    }

                    if (lbl_Status.Text == "Image Selected")
                    {
                        btn_Select_Video.IsEnabled = false;
                        btn_Select_Image.IsEnabled = false;
                    }
                    else
                    {
                        btn_Select_Video.IsEnabled = true;
                        btn_Select_Image.IsEnabled = true;
                    }
                }
            };

            btn_Select_Video = new BackgroundButton
            {
                Text = "Select Video",
                FontFamily = DataManager.Options.TextFamily,
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = DataManager.Options.LargeTextSize - 2,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = DataManager.Options.MainButtonBorders
            };

            btn_Select_Video.Clicked += async (sender, e) =>
            {
                var result = await MediaController.GetVideoFromUserAction();

                if (result.Item2 == null)
                {
                    await DisplayAlert("Notice", "Please select a video", "Close");
                    return;
                }
                else
                {
                    fileUpload = new FileUpload();

                    using (var memory = new MemoryStream())
                    {
                        result.Item2.GetStream().CopyTo(memory);

                        s_UploadFileExtension = "mp4";
                        l_BytesToUpload = memory.ToArray().ToList();

                        DataManager.RecordActivity(34, "News Add - Video Selected");
                        lbl_Status.Text = "Video Selected";
                        sl_Status.IsVisible = true;
                        btn_Upload.IsVisible = true;

                        result.Item2.Dispose();
                    }

                    if (lbl_Status.Text == "Video Selected")
                    {
                        btn_Select_Video.IsEnabled = false;
                        btn_Select_Image.IsEnabled = false;
                    }
                    else
                    {
                        btn_Select_Video.IsEnabled = true;
                        btn_Select_Image.IsEnabled = true;
                    }
                }
            };

            Grid.SetColumn(btn_Select_Image, 0);
            Grid.SetColumnSpan(btn_Select_Image, 1);
            Grid.SetColumn(btn_Select_Video, 1);
            Grid.SetColumnSpan(btn_Select_Video, 1);

            g_Controls.Children.Add(btn_Select_Image);
            g_Controls.Children.Add(btn_Select_Video);

            MainStack.Children.Add(g_Controls);

            MainStack.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = ItemSpacing });

            sl_Status = new StackLayout { IsVisible = false, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, Spacing = 5 };

            lbl_Status = new Label { TextColor = DataManager.Options.DarkText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            sl_Status.Children.Add(lbl_Status);

            Image img_CancelAdd = new Image
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CrossGrey.png", assembly: null),
                WidthRequest = 20,
                HeightRequest = 20
            };

            img_CancelAdd.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    sl_Status.IsVisible = false;
                    btn_Select_Image.IsEnabled = true;
                    btn_Select_Video.IsEnabled = true;
                    l_BytesToUpload.Clear();
                    s_UploadFileExtension = "text";
                })
            });

            sl_Status.Children.Add(img_CancelAdd);

            MainStack.Children.Add(sl_Status);

            MainStack.Children.Add(new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = ItemSpacing });

            btn_Upload = new BackgroundButton()
            {
                IsEnabled = dataManager.Options.SampleAppView ? false : true,
                Text = "Post Item",
                IsVisible = true,
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = 20,                
                FontAttributes = FontAttributes.Bold,
                CornerRadius = DataManager.Options.MainButtonBorders
            };


            btn_Upload.Clicked += (sender, e) =>
            {
                if (FormIsValid(true))
                {
                    DependencyService.Get<ISettingsManager>().SetSleepMode(false);

                    DataManager.RecordActivity(34, "Social Learning - Post Item - Begin Upload");

                    btn_Select_Image.IsEnabled = false;
                    btn_Select_Video.IsEnabled = false;

                    OverlayController.ShowOverlay();
                    OverlayController.ChangeOverlayText("Uploading Post");

                    btn_Upload.IsEnabled = false;

                    e_Title.IsEnabled = false;

                    e_Description.IsEnabled = false;

                    i_TotalBytesToUpload = l_BytesToUpload.Count;

                    DataManager.DataAccess.GetData("StartUserUpload", new List<Param>
                    {
                        new Param("Session", DataManager.SessionId),
                        new Param("Title", "NVarchar", e_Title.Text, "Input"),
                        new Param("Description", "NVarchar", !string.IsNullOrWhiteSpace(e_Description.Text) ? e_Description.Text : "", "Input"),
                        new Param("Category", l_Categories[p_Category.SelectedIndex - 1].Category),
                        new Param("Tags", "NVarchar", !string.IsNullOrWhiteSpace(e_Tags.Text) ? e_Tags.Text : "", "Input"),
                        new Param("FileType", s_UploadFileExtension.Replace(".", ""))
                    }, StartUserUploadCompleted);
                }
            };

            MainStack.Children.Add(btn_Upload);

            Content = new ScrollView() { Content = MainStack };
        }

      
        private bool FormIsValid(bool ShowMessages)
        {
            if (string.IsNullOrWhiteSpace(e_Title.Text))
            {
                DisplayAlert("Please enter a title", "", "OK");
                return false;
            }
            if (p_Category.SelectedIndex < 1)
            {
                DisplayAlert("Please select a category", "", "OK");
                return false;
            }
            if (l_BytesToUpload == null || l_BytesToUpload.Count == 0)
            {
                if (string.IsNullOrWhiteSpace(e_Description.Text))
                {
                    DisplayAlert("Please attach a media item or write a description", "", "OK");
                    return false;
                }
            }

            return true;
        }

        int i_CurrentChunkNo;
        int i_TotalBytesToUpload;
        List<byte> l_BytesToUpload = new List<byte>();
        string s_UploadFileExtension = "text";
        int i_UploadChunkSize = 46080;//<--MUST Be divisible by 3, because we convert it to base64 string before uploading it

        int i_UploadId;

        private void StartUserUploadCompleted(IAsyncResult result)
        {
            try
            {
                var res = DataManager.DataAccess.GetObject<IntResult>(result);

                if (res.Value > 0)
                {
                    i_UploadId = res.Value;

                    i_CurrentChunkNo = 0;

                    UploadNextChunk();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RestoreAfterUpload();
                        Navigation.PopAsync();
                        DisplayAlert("Error", "Error starting upload", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    RestoreAfterUpload();
                    Navigation.PopAsync();
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }

        private void RestoreAfterUpload()
        {
            OverlayController.HideOverlay();
            DependencyService.Get<ISettingsManager>().SetSleepMode(true);
        }

        private void UploadNextChunk()
        {
            if (l_BytesToUpload.Count > 0)
            {
                byte[] chunk = l_BytesToUpload.Take(i_UploadChunkSize).ToArray();

                l_BytesToUpload.RemoveRange(0, chunk.Length);

                i_CurrentChunkNo++;

                DataManager.DataAccess.GetData("UploadFilePart", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", i_UploadId),
                    new Param("Extension", s_UploadFileExtension.Replace(".", "")),
                    new Param("Container", "social"),
                    new Param("ChunkNo", i_CurrentChunkNo),
                    new Param("BytesBase64String", Convert.ToBase64String(chunk))
                }, UploadFilePartCompleted);
            }
            else
            {
                //we have finished building the file, so now we need to call finalise
                DataManager.DataAccess.GetData("EndUserUpload", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", i_UploadId)
                }, EndUserUploadCompleted);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    int result = Convert.ToInt32(Math.Round(((Convert.ToDouble(i_TotalBytesToUpload - l_BytesToUpload.Count) / Convert.ToDouble(i_TotalBytesToUpload)) * 100), 0));
                    lbl_Status.Text = "Uploading... " + result.ToString() + "%";
                    OverlayController.ChangeOverlayText(lbl_Status.Text);
                }
                catch
                {
                }
            });
        }

        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                var res = DataManager.DataAccess.GetObject<StringResult>(result);

                if (!string.IsNullOrWhiteSpace(res.Value))
                {
                    if (res.Value == "Success")
                    {
                        UploadNextChunk();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            RestoreAfterUpload();
                            Navigation.PopAsync();
                            DisplayAlert("Oops", "The file has failed to upload. Please try again", "OK");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RestoreAfterUpload();
                        Navigation.PopAsync();
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
                }
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    RestoreAfterUpload();
                    Navigation.PopAsync();
                    DisplayAlert("Upload Failed", "The file has failed to upload. Please try again", "OK");
                });
            }
        }

        private void EndUserUploadCompleted(IAsyncResult result)
        {
            try
            {
                var uploadResult = DataManager.DataAccess.GetObject<BoolResult>(result);

                if (uploadResult.Value)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            OverlayController.HideOverlay();
                            p_ParentPage.ChildContextChanged = true;
                            p_ParentPage.l_PendingItemsToDraw.Clear();
                            Navigation.PopAsync();
                        }
                        catch (Exception)
                        {
                            OverlayController.HideOverlay();
                        }

                        DependencyService.Get<ISettingsManager>().SetSleepMode(true);

                        var message = "Your post has been submitted for approval.";
                        var config = DataManager.MultiUser.GenericConfigMultiLevel.Where(c => c.Generic_Configuration_Key_Id == 222 && c.Value == "1").Count();

                        if(config > 0)
                        {
                            message = "Your post has been submitted.";
                        }

                        if (SelectedItem == 2)
                        {
                            message += "\n\nYour video will be available once it is processed; this may take a few minutes.";
                            SelectedItem = 0;
                        }

                        DisplayAlert("Upload Complete", message, "OK");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RestoreAfterUpload();
                        Navigation.PopAsync();
                        DisplayAlert("Upload Failed", "The file has failed to upload. Please try again", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    RestoreAfterUpload();
                    Navigation.PopAsync();
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }
    }
}
