/*
 * Page listing the people who reacted to an upload. The constructor starts a
 * "Get_UserUploadsLikes" call and shows a spinner. GetInfoCompleted gathers the rows into
 * _postInfo; for ReactionType.Both it sends a second request with Dislike = 1 before drawing. Draw
 * builds the row items on the main thread, swaps the spinner for a ListView, and then
 * LoadProfilePictures fetches each author's picture URL and sets it on the row. Tapping a row
 * opens that user's profile when the options allow it.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SocialLearningViewInfo : MenuContainerPage
    {
        DataManager _dataManager;
        UserUploads _upload;
        /// <summary>
        /// Tracks the pass of the Both case: 0 for the first request, 1 once the second has been
        /// sent.
        /// </summary>
        int _dislikesOnly;
        List<UserUploadReactionInfo> _postInfo;
        ReactionType _reactionType;
        Grid _mainGrid;
        ObservableCollection<SocialLearningListInfoViewItem> _listedInfo;

        public SocialLearningViewInfo(DataManager dataManager, UserUploads upload, ReactionType reactionType = ReactionType.Both):base(false)
        {
            _dataManager = dataManager;
            Title = "Reactions";
            _upload = upload;
            _reactionType = reactionType;
            if (_dataManager.Options.BackgroundImage != null) BackgroundImage = _dataManager.Options.BackgroundImage;
            BackgroundColor = _dataManager.Options.PageBackground;

            // For Both, the assignment inside the Dislike parameter sets _dislikesOnly to 0 and
            // sends 0 as the first value. Otherwise the enum's integer value is sent as is.
            _dataManager.DataAccess.CallProcedure(_dataManager.SessionId, "Get_UserUploadsLikes", new List<Param>() {
                new Param("UserUploadId", "int", _upload.Id, "Input"),
                new Param("Dislike", reactionType == ReactionType.Both ? _dislikesOnly = 0 : (int)reactionType)
            }, GetInfoCompleted);

            _mainGrid = new Grid()
            {
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition() { Width = GridLength.Star }
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition() { Height = GridLength.Star }
                }
            };
            _mainGrid.Children.Add(new ActivityIndicator()
            {
                IsEnabled = true,
                IsRunning = true,
                IsVisible = true,
                HeightRequest = 40,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Color = _dataManager.Options.ActivityIndicatorColor
            }, 0, 0);
            Content = _mainGrid;
        }

        /// <summary>
        /// Callback for each reaction query. Results are appended to _postInfo, so with Both the
        /// list holds the first pass's rows followed by the second pass's rows.
        /// </summary>
        void GetInfoCompleted(IAsyncResult result)
        {
            try
            {
                var list = _dataManager.DataAccess.GetList<UserUploadReactionInfo>(result);
                if (_postInfo == null) _postInfo = new List<UserUploadReactionInfo>();
                _postInfo.AddRange(list);

                if (_reactionType != ReactionType.Both)
                {
                    Draw();
                    return;
                }

                if (_dislikesOnly == 0)
                {
                    // The pre-increment sends Dislike 1 and marks the second pass, so the next
                    // completion goes on to Draw.
                    _dataManager.DataAccess.CallProcedure(_dataManager.SessionId, "Get_UserUploadsLikes", new List<Param>() {
                    new Param("UserUploadId", "int", _upload.Id, "Input"),
                    new Param("Dislike", ++_dislikesOnly)
                    }, GetInfoCompleted);
                    return;
                }
                Draw();
                _dislikesOnly = 0;
            }
            catch (Exception ex)
            {
                // Failures reading the results or starting the second request go to the shared
                // fault handler, and the spinner stays in place.
                _dataManager.GenericFaultHandling(ex);
            }
        }

        void Draw()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A new collection is built from all of _postInfo, and each row starts with the
                // embedded placeholder picture.
                _listedInfo = new ObservableCollection<SocialLearningListInfoViewItem>();
                foreach (var item in _postInfo)
                {
                    _listedInfo.Add(new SocialLearningListInfoViewItem()
                    {
                        Id = item.GUID,
                        TitleText = item.Firstname.Trim() + " " + item.Surname.Trim(),
                        TextColour = _dataManager.Options.DarkText,
                        BackgroundColour = Color.Transparent,
                        DividerColour = _dataManager.Options.DarkText,
                        IconUrl = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"),
                        ResourceId = item.Author_Profile_Pic_Id
                    });
                }

                var userList = new ListView
                {
                    ItemTemplate = new DataTemplate(typeof(ListViewRowWithIconNoDesc)),
                    ItemsSource = _listedInfo,
                    SeparatorVisibility = SeparatorVisibility.None
                };
                userList.ItemSelected += (sender, e) =>
                {
                    if (_dataManager.Options.OpenUserProfileOnSocialLearningReactions && e.SelectedItem != null)
                    {
                        // Rows map back to reactions by GUID, which Draw copied into Id.
                        var u = _postInfo.FirstOrDefault(r => r.GUID == ((SocialLearningListInfoViewItem)e.SelectedItem).Id);
                        if (u != null)
                        {
                            Navigation.PushAsync(new UserProfile(_dataManager, u.MultiUserId, false));
                            userList.SelectedItem = null;
                            return;
                        }
                    }
                    // Clearing the selection lets the same row be picked again. The ItemSelected
                    // event this raises with a null item falls through the null check above.
                    userList.SelectedItem = null;
                };

                // Index 0 is the activity indicator added in the constructor, the grid's only
                // child until now.
                _mainGrid.Children.RemoveAt(0);
                _mainGrid.Children.Add(userList);
                LoadProfilePictures();
            });
        }

        /// <summary>
        /// Runs on the main thread from Draw. It requests a storage URL for "{ResourceId}.jpg" for
        /// each row; for example, ResourceId 42 asks for "42.jpg". The placeholder stays when the
        /// answer is null or blank.
        /// </summary>
        void LoadProfilePictures()
        {
            foreach (var info in _listedInfo)
            {
                _dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Forms.Param>()
                {
                    new Forms.Param("Session", _dataManager.SessionId),
                    new Forms.Param("ContainerName", "userprofilepics"),
                    new Forms.Param("FileName", $"{info.ResourceId}.jpg")
                }, ar =>
                {
                    var sr = _dataManager.DataAccess.GetObject<StringResult>(ar);
                    if (sr == null || string.IsNullOrWhiteSpace(sr.Value))
                    {
                        return;
                    }

                    // IconUrl raises PropertyChanged, so the update is posted to the main thread,
                    // where the bound row redraws.
                    Device.BeginInvokeOnMainThread(() => {
                        info.IconUrl = ImageSource.FromUri(new Uri(sr.Value));
                    });
                });
            }
        }
    }
}
