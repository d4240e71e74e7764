/*
 * Loads a resource record by id through a stored procedure and opens it according to its type.
 * YouTube and video resources go to the data manager's video player, links open directly, and
 * stored files first get a storage URL before they are shown in a pushed web-view page or handed
 * to the operating system. GetManager keeps one cached instance per id, so State, Resource and the
 * computed handler type persist between calls. PrepareOpen is the entry point: it triggers Load
 * when needed, passing itself as the callback, then branches on HandlerType. Most completion
 * paths, successful or not, raise ResourceOpened to tell listeners the attempt has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.IO;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class ResourceManager
	{
		/// <summary>
		/// Resolved on every access by casting the shared menu DataManager, so loading and opening
		/// depend on that static being set first.
		/// </summary>
		private DataManager _dataManager { get { return (DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager; } }
        /// <summary>
        /// PrepareOpen moves this to Attempting and Load moves it to Loaded or Failed; PrepareOpen
        /// branches on it to decide whether a fetch is needed.
        /// </summary>
        public State State { get; set; }

        /// <summary>
        /// Unsupported doubles as the marker for a handler type that has not been computed yet.
        /// </summary>
        private ResourceHandlerType _handlerType = ResourceHandlerType.Unsupported;
        public ResourceHandlerType HandlerType
        {
            get
            {
                // Because Unsupported is also the marker, a resource classified as Unsupported (a
                // zip on iOS) is reclassified on every read, while other results are cached;
                // GetHandlerType reads Resource, so this needs a loaded record.
                if (_handlerType == ResourceHandlerType.Unsupported)
                    return _handlerType = GetHandlerType();

                return _handlerType;
            }
        }
        public Bravatec.Xamarin.Forms.Resources Resource { get; private set; }
        /// <summary>
        /// Before a successful Load this is the id given to the constructor; afterwards it is the
        /// id on the loaded record, cast to int.
        /// </summary>
        public int ResourceId { get { return (Resource == null ? _resourceId : (int)Resource.ResourceId); } }
        private int _resourceId;

        /// <summary>
        /// Created lazily by GetManager and holds one instance per resource id for the life of the
        /// process.
        /// </summary>
        private static Dictionary<int, ResourceManager> _resourceManagers;

        public ResourceManager(int resourceId)
        {
            _resourceId = resourceId;
        }

        /// <summary>
        /// Returns the cached manager for the id, creating and storing one on first request, so two
        /// calls with 42 return the same object and share its State and Resource.
        /// </summary>
        public static ResourceManager GetManager(int resourceId)
        {
            if (_resourceManagers == null)
                _resourceManagers = new Dictionary<int, ResourceManager>();


            if (!_resourceManagers.ContainsKey(resourceId))
                _resourceManagers.Add(resourceId, new ResourceManager(resourceId));

            return _resourceManagers[resourceId];
        }

        /// <summary>
        /// Calls GetResourceById with the constructor id; the reply is handled in the lambda, and
        /// callback runs on the main thread only after a record is stored and State is Loaded.
        /// </summary>
        public void Load(Action callback = null)
        {
            _dataManager.DataAccess.CallProcedure(_dataManager.SessionId, "GetResourceById", new List<Bravatec.Xamarin.Forms.Param> { new Bravatec.Xamarin.Forms.Param("ResourceId", _resourceId) },
                ar =>
                {
                    try
                    {
                        var list = _dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Resources>(ar, true);

                        // A null or empty list, or a null first item, counts as a failed load: the
                        // user is alerted, State becomes Failed so a later PrepareOpen retries,
                        // and ResourceOpened is raised without running callback.
                        if (list == null || list.Count == 0 || list.FirstOrDefault() == null)
                        {
                            Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage.DisplayAlert("Notice", "Error while loading resource " + this.ResourceId, "Close"); });
                            this.State = State.Failed;
                            OnResourceOpened(this, new EventArgs());
                            return;
                        }

                        this.Resource = list.FirstOrDefault();
                        this.State = State.Loaded;
                        if (callback != null)
                            Device.BeginInvokeOnMainThread(callback);
                    }
                    catch (Exception ee)
                    {
                        // An exception while reading the reply also leaves State Failed, so the
                        // next PrepareOpen fetches again.
                        this.State = State.Failed;
                        _dataManager.GenericFaultHandling(ee);
                        OnResourceOpened(this, new EventArgs());
                    }
                });
        }

        /// <summary>
        /// Example: a fresh manager in Unloaded moves to Attempting, calls Load with this method as
        /// the callback, and after a successful load re-enters with State Loaded, skipping the
        /// fetch and reaching the switch on HandlerType.
        /// </summary>
        public void PrepareOpen()
        {
            // Calls that arrive while a load is in flight return at once, so repeated taps do not
            // start parallel fetches.
            if (State == State.Attempting)
                return;

            if (State == State.Unloaded || State == State.Attempting || State == State.Failed)
            {
                this.State = State.Attempting;
                Load(PrepareOpen);
                return;
            }

            // ResourceOpened is raised before each throw so listeners are released even though the
            // caller sees an exception.
            if (Resource == null)
            {
                OnResourceOpened(this, new EventArgs());
                throw new NullReferenceException("Resouce is null");
            }

            // Only a type equal to "Category" with exactly that casing is rejected here.
            if (this.Resource.ResourceType == "Category")
            {
                OnResourceOpened(this, new EventArgs());
                throw new System.IO.InvalidDataException("Open method does not support the opening of categories!");
            }


            switch (this.HandlerType)
            {
                // YouTube plays Resource.FileName as the video source, and ResourceOpened is
                // raised right after handing it to the player.
                case ResourceHandlerType.YouTube:
                    _dataManager.PlayVideo(Resource.Description, this.Resource.FileName, ResourceId, 0);
                    OnResourceOpened(this, new EventArgs());
                    return;
                case ResourceHandlerType.Video:
                case ResourceHandlerType.Regular:
                    // Video and Regular files need a storage URL whose file name is the resource
                    // id, an underscore and the file name, so id 42 with guide.pdf asks for
                    // 42_guide.pdf; ResourceOpened is left to GetAzureStorageUrlCompleted or Open.
                    _dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>() {
                            new Param("Session", _dataManager.SessionId),
                            new Param("ContainerName", "resources"),
                            new Param("FileName", this.ResourceId + "_" + this.Resource.FileName),
                        },
                        this.GetAzureStorageUrlCompleted);
                    return;
                case ResourceHandlerType.Link:
                    // Link uses FileName itself as the URL, opened on the main thread.
                    Device.BeginInvokeOnMainThread(() => { this.Open(Resource.FileName); });
                    OnResourceOpened(this, new EventArgs());
                    return;
                // Reached for Unsupported and any other handler value, naming the resource type in
                // the message.
                default:
                    Application.Current.MainPage.DisplayAlert("Notice", "The resource type '" + this.Resource.ResourceType + "' is not supported on your platform. Please go to our web console to view this resource.", "Close");
                    OnResourceOpened(this, new EventArgs());
                    return;
            }
        }


        /// <summary>
        /// Completion of the storage URL request. A null or blank URL alerts the user and raises
        /// ResourceOpened; a video goes straight to the player with the returned URL; anything else
        /// goes to Open on the main thread, which raises ResourceOpened itself.
        /// </summary>
        private void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {

                var data = _dataManager.DataAccess.GetObject<StringResult>(result);
                if (data == null || string.IsNullOrWhiteSpace(data.Value))
                {
                    Device.BeginInvokeOnMainThread(() => { Application.Current.MainPage.DisplayAlert("Notice", "Error while opening resource " + this.ResourceId, "Close"); });
                    OnResourceOpened(this, new EventArgs());
                    return;
                }

                if (this.HandlerType == ResourceHandlerType.Video)
                {
                    _dataManager.PlayVideo(Resource.Description, data.Value, ResourceId, 0);
                    OnResourceOpened(this, new EventArgs());
                    return;
                }

                Device.BeginInvokeOnMainThread(() => { this.Open(data.Value); });
            }
            catch (Exception e)
            {
                _dataManager.GenericFaultHandling(e);
                OnResourceOpened(this, new EventArgs());
            }
        }

        /// <summary>
        /// Shows a URL in the app or outside it and raises ResourceOpened on each path that ends
        /// normally; being async void it cannot be awaited, and it reads Resource for the
        /// description and type checks, so a loaded record is required.
        /// </summary>
        public async void Open(string url, bool markAsViewed = false, string description = null)
        {
            // The viewed mark does not wait for its reply, which goes to the data manager's
            // MarkResourceViewedCompleted.
            if (markAsViewed)
            {
                _dataManager.DataAccess.CallProcedure(_dataManager.SessionId, "MarkResourceViewed", new List<Param>
                    {
                        new Param("MultiUserId", ((MultiUser)_dataManager.MultiUser).MultiUserId),
                        new Param("ResourceId", ResourceId)
                    }, _dataManager.MarkResourceViewedCompleted);
            }

            if (description == null)
                description = this.Resource.Description;

            // For url-type resources pointing at YouTube the player is given Resource.FileName,
            // and the url argument is ignored.
            if (this.Resource.ResourceType.Equals("url", StringComparison.CurrentCultureIgnoreCase))
            {
                if (this.Resource.FileName.ToLower().Contains("youtube.com/") || this.Resource.FileName.ToLower().Contains("youtu.be/"))
                {
                    _dataManager.PlayVideo(description, this.Resource.FileName, ResourceId, 0);
                    OnResourceOpened(this, new EventArgs());
                    return;
                }
            }

            // Checked after the YouTube shortcut, so a blank url still plays a YouTube resource.
            if (string.IsNullOrWhiteSpace(url))
            {
                OnResourceOpened(this, new EventArgs());
                throw new Exception("You must pass through a URL that has a value!");
            }

            var openPage = new Grid { BackgroundColor = Color.White };
            var pageLoader = new ActivityIndicator { Color = _dataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            var cp_ResourceViewer = new ContentPage { Title = description, BackgroundColor = _dataManager.Options.PageBackground };
            var wv = new WebView { BackgroundColor = _dataManager.Options.PageBackground, IsVisible = true };

            // The url's file type picks one of three renderings: images in generated HTML,
            // non-video files on Android through the system, and the rest in a web view.
            var fileExt = FileTypeExtentions.GetFileType(url);
            //Image
            if (fileExt == FileType.Image)
            {
                // Wraps the image in a minimal page at full width so it scales to the screen
                // width.
                var html = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" + HelperMethods.GetUrl(url) + "\" /></div></body></html>";

                NavigationPage.SetHasNavigationBar(cp_ResourceViewer, _dataManager.Options.ShowNavBarMenu);

                openPage.Children.Add(wv, 0, 0);
                // The loader is removed only while it is a child of openPage, so repeated
                // Navigated events do nothing further.
                wv.Navigated += (sender, e) => Device.BeginInvokeOnMainThread(() =>
                {
                    if (pageLoader == null || ! openPage.Children.Contains(pageLoader))
                        return;

                    wv.IsVisible = true;
                    openPage.Children.Remove(pageLoader);
                });

                wv.Source = new HtmlWebViewSource { Html = html };

                // The page is pushed first and the web view is assigned as its content afterwards.
                await global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(cp_ResourceViewer);
                cp_ResourceViewer.Content = wv;

                OnResourceOpened(this, new EventArgs());
                return;
            }
            //Other file
            else if (Device.RuntimePlatform == "Android" && FileTypeExtentions.GetFileType(url) != FileType.Video)
            {
                // On Android, files that are neither images nor videos leave the app and open with
                // whatever the system picks for the URI.
                Device.OpenUri(new Uri(url));
                OnResourceOpened(this, new EventArgs());
                return;
            }

            NavigationPage.SetHasNavigationBar(cp_ResourceViewer, _dataManager.Options.ShowNavBarMenu);
            // Windows, Windows Phone and Other split again: URLs served by one specific secure
            // storage handler are downloaded through the platform DownloadPDFFile service with the
            // resource type, and other URLs load in a web view placed in openPage.
            if (Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone || Device.OS == TargetPlatform.Other)
            {
                var src = HelperMethods.GetUrl(url);
                if (src.Contains("http://www.resource-host.example/SecureHandlers/AzureStorage.ashx"))
                {
                    DependencyService.Get<DownloadPDFFile>().RunThis(src, Resource.ResourceType);
                    // A spinner page without a navigation bar is pushed while the platform service
                    // handles the file.
                    cp_ResourceViewer.Content = new ActivityIndicator { IsEnabled = true, IsRunning = true };
                    NavigationPage.SetHasNavigationBar(cp_ResourceViewer, false);
                    await global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(cp_ResourceViewer);
                    OnResourceOpened(this, new EventArgs());
                    return;
                }
                else
                {
                    wv.Source = src;

                    openPage.Children.Add(wv, 0, 0);
                    wv.Navigated += (sender, e) => Device.BeginInvokeOnMainThread(() =>
                    {
                        if (pageLoader == null || !openPage.Children.Contains(pageLoader))
                            return;

                        wv.IsVisible = true;
                        openPage.Children.Remove(pageLoader);
                    });
                    cp_ResourceViewer.Content = openPage;
                }

                await global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(cp_ResourceViewer);

                OnResourceOpened(this, new EventArgs());
                return;
            }

            // Remaining cases, such as iOS or video files on Android, load the resolved URL
            // straight into a web view.
            wv.Source = HelperMethods.GetUrl(url);
            cp_ResourceViewer.Content = wv;

            await global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(cp_ResourceViewer);
            OnResourceOpened(this, new EventArgs());
        }

        private ResourceHandlerType GetHandlerType()
        {
            var type = this.Resource.ResourceType.ToLower();
            // Zip archives are Unsupported on iOS only, which sends PrepareOpen to its default
            // alert.
            if (type == "zip" && Device.OS == TargetPlatform.iOS)
                return ResourceHandlerType.Unsupported;

            if (type.StartsWith("mp4") || type.StartsWith("video") || type.StartsWith("mov"))
                return ResourceHandlerType.Video;

            var fileName = this.Resource.FileName.ToLower();
            if (type.StartsWith("url"))
            {
                if (fileName.Contains("youtube.com/") || fileName.Contains("youtu.be/"))
                {
                    return ResourceHandlerType.YouTube;
                }
            }

            if (fileName.StartsWith("http://") || fileName.StartsWith("https://"))
                return ResourceHandlerType.Link;

            return ResourceHandlerType.Regular;
        }

        /// <summary>
        /// A public field rather than an event, so outside code can also assign or clear it
        /// directly.
        /// </summary>
        public EventHandler ResourceOpened;
        public void OnResourceOpened(object sender, EventArgs args)
        {
            // Copying into a local before the null check means a handler removed between the check
            // and the call cannot cause a null invocation.
            var handler = ResourceOpened;
            if (handler != null)
                handler(sender, args);
        }
    }
}
