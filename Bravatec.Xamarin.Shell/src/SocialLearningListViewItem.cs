/*
 * Wraps one social learning post as a bindable list row: it turns the post's counts, date, author
 * and media into display strings, images and views, and exposes commands for liking, disliking,
 * archiving, approving and rejecting it. Each command updates the row first, then sends a
 * stored-procedure call through DataManager.DataAccess and handles the reply in a callback. The
 * shared Navigating flag is set while a call is pending and cleared when its callback ends or
 * fails, so the same row takes one action at a time. Archive, approve and reject also remove the
 * matching entry from the owning SocialLearning lists and ask it to redraw.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using SlideOverKit;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class SocialLearningListViewItem : SocialWithReadFlag
	{
		/// <summary>
		/// Supplies the colours, the dislike-button text and the dislike-visibility setting read by
		/// the bindings below; set only by the constructor.
		/// </summary>
		private Options o_Options;

		public SocialLearningListViewItem(Options Options)
		{
			o_Options = Options;
		}

		public DataManager DataManager { get; set; }
		public SocialLearning sl_SocialLearning { get; set; }
		public bool InLiveList { get; set; }
		public bool InPendingList { get; set; }
		/// <summary>
		/// Exposes the inherited Id under this name; it is read-only.
		/// </summary>
		public int ClassId
		{
			get { return Id; }
		}

		public View RightIcon { get; set; }
		public bool CustomIcons { get; set; }
		public string CustomUrl { get; set; }
		public ImageSource DeleteUrl { get; set; }
		public bool MediaActive { get; set; }
		private string _mediaUrl;
		public string MediaUrl
		{
			get => _mediaUrl;
			set
			{
				_mediaUrl = value;
				OnPropertyChanged("MediaUrl");
			}
		}

		public Color TextColour { get; set; }

		

		public string IconUrl
		{
			get
			{
				if (CustomIcons && CustomUrl != null) return CustomUrl;

				switch (FileType.ToLower())
				{
					case "mov":
					case "mp4":
					case "wmv":
						return "";
					case "jpg":
					case "jpeg":
					case "png":
					case "gif":
						return "";
					default:
						return "";
				}
			}
		}

		public string TitleText
		{
			get { return TitleToDisplay; }
		}

		public string DescriptionText
		{
			get
			{
				String s = "";
				if (!String.IsNullOrWhiteSpace(Description)) s += Description;
				return s;
			}
		}

		/// <summary>
		/// Uploads whose end date is more than one year before the local now show as
		/// day/month/two-digit year, and newer ones as day plus abbreviated month; for example, 5
		/// March of the current year gives "05 Mar". The month name follows the current culture. A
		/// missing date gives an empty string.
		/// </summary>
		public string DateText
		{
			get
			{
				String s = "";
				if (UploadEndDate.HasValue)
				{
					if (UploadEndDate.Value < DateTime.Now.AddYears(-1)) s += UploadEndDate.Value.ToString("dd/MM/yy");
					else s += UploadEndDate.Value.ToString("dd MMM");
				}

				return s;
			}
		}

		public string NameText
		{
			get
			{
				String s = "";
				if (!String.IsNullOrWhiteSpace(Author)) s += Author;
				return s;
			}
		}

		public Color BackgroundColour { get; set; }
		public Color DividerColour { get; set; }

		public bool HideSocialDislikeButton
		{
			get
			{
				return !o_Options.HideSocialDislike;
			}
		}

		/// <summary>
		/// Missing counts show as "0" rather than an empty label; the same holds for the two
		/// properties below.
		/// </summary>
		public string CommentsNum
		{
			get
			{
				if (Comments.HasValue) return Comments.ToString();
				else return "0";
			}
		}
		public string LikesNum
		{
			get
			{
				if (Likes.HasValue) return Likes.ToString();
				else return "0";
			}
		}
		public string DislikesNum
		{
			get
			{
				if (Dislikes.HasValue) return Dislikes.ToString();
				else return "0";
			}
		}

		/// <summary>
		/// Hides the base property so that every assignment also notifies the count text and icon
		/// bound to it. This is needed because those getters compute their values and raise nothing
		/// themselves.
		/// </summary>
		public new int? Likes
		{
			get { return base.Likes; }
			set
			{
				base.Likes = value;
				OnPropertyChanged("LikesNum");
				OnPropertyChanged("LikedIconURL");
			}
		}
		public new int? Dislikes
		{
			get { return base.Dislikes; }
			set
			{
				base.Dislikes = value;
				OnPropertyChanged("DislikesNum");
				OnPropertyChanged("DislikedIconURL");
			}
		}

		public Color CommentsNumColor
		{
			get
			{
				return o_Options.DarkText;
			}
		}

		/// <summary>
		/// When SocialLearningDislikeButtonText is exactly "Love", the like button uses the
		/// LikeTrue/LikeFalse images. Otherwise it uses like_true/like_false. Only a Liked value of
		/// true selects the filled image.
		/// </summary>
		public ImageSource LikedIconURL
		{
			get
			{
				return ImageSource.FromResource(Liked == true
					? o_Options.SocialLearningDislikeButtonText == "Love"?"Bravatec.Xamarin.Shell.Images.LikeTrue.png":"Bravatec.Xamarin.Shell.Images.like_true.png"
					: o_Options.SocialLearningDislikeButtonText == "Love" ? "Bravatec.Xamarin.Shell.Images.LikeFalse.png" : "Bravatec.Xamarin.Shell.Images.like_false.png");
			}
		}
		/// <summary>
		/// In "Love" mode the dislike button reuses the like_true/like_false images. In any other
		/// mode it uses the Dislike images.
		/// </summary>
		public ImageSource DislikedIconURL
		{
			get
			{
				return ImageSource.FromResource(Disliked == true
					? o_Options.SocialLearningDislikeButtonText == "Love"?"Bravatec.Xamarin.Shell.Images.like_true.png":"Bravatec.Xamarin.Shell.Images.DislikeTrue.png"
					: o_Options.SocialLearningDislikeButtonText == "Love"? "Bravatec.Xamarin.Shell.Images.like_false.png":"Bravatec.Xamarin.Shell.Images.DislikeFalse.png");
			}
		}

		/// <summary>
		/// Acts as the busy flag for this row. The lambdas passed to each Command read it, but
		/// nothing here raises ChangeCanExecute when it changes, so the early return in each
		/// Execute method is what actually blocks a second tap.
		/// </summary>
		public bool Navigating { get; set; }

		private Command _LikeItem;
		/// <summary>
		/// Created lazily on first read, and the same instance is kept for later reads; the
		/// commands below follow the same pattern.
		/// </summary>
		public Command LikeItem
		{
			get => this._LikeItem ?? (_LikeItem = new Command(ExecuteLikeItem, () => !Navigating));
		}

		private Command _DislikeItem;
		public Command DislikeItem
		{
			get => this._DislikeItem ?? (_DislikeItem = new Command(ExecuteDislikeItem, () => !Navigating));
		}
		private Command _ApproveItem;
		public Command ApproveItem
		{
			get => this._ApproveItem ?? (_ApproveItem = new Command(ExecuteApproveItem, () => !Navigating));
		}
		private Command _RejectItem;
		public Command RejectItem
		{
			get => this._RejectItem ?? (_RejectItem = new Command(ExecuteRejectItem, () => !Navigating));
		}

		/// <summary>
		/// Toggles the like state and changes the counts before the server replies. Only an
		/// explicit false Liked counts as not yet liked. Liking a post that was disliked also
		/// clears the dislike and lowers Dislikes, but never below zero. The procedure gets Like=1
		/// and Dislike=0, or both 0 when unliking. The reply is only parsed to check that it
		/// succeeds; the local counts are not rolled back on failure.
		/// </summary>
		private void ExecuteLikeItem()
		{
			if (Navigating) return;

			if (this.Liked == false)
			{
				Navigating = true;

				Liked = true;
				// Going from null to 1 matters because null + 1 would stay null for a nullable
				// int.
				if (Likes != null) Likes = Likes + 1;
				else Likes = 1;
				if (Disliked != null && Disliked == true)
				{
					this.Disliked = false;
					if (Dislikes != null && Dislikes > 0) Dislikes = Dislikes - 1;
					OnPropertyChanged("DislikesNum");
					OnPropertyChanged("DislikedIconURL");
				}

				OnPropertyChanged("LikesNum");
				OnPropertyChanged("LikedIconURL");

				// The callback clears Navigating on both success and failure so that the row
				// accepts taps again.
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "LikeUserUpload", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("UserUploadId", Id), new Param("Like", 1), new Param("Dislike", 0) }, result =>
					{
						try
						{
							DataManager.DataAccess.GetObject<StringResult>(result);
							Navigating = false;
						}
						catch (Exception ex)
						{
							Navigating = false;
							DataManager.GenericFaultHandling(ex);
						}
					});
			}
			else
			{
				Navigating = true;

				Liked = false;
				if (Likes != null) Likes = Likes - 1;
				else Likes = 0;

				OnPropertyChanged("LikesNum");
				OnPropertyChanged("LikedIconURL");

				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "LikeUserUpload", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("UserUploadId", Id), new Param("Like", 0), new Param("Dislike", 0) }, result =>
					{
						try
						{
							DataManager.DataAccess.GetObject<StringResult>(result);
							Navigating = false;
						}
						catch (Exception ex)
						{
							Navigating = false;
							DataManager.GenericFaultHandling(ex);
						}
					});

			}
		}

		/// <summary>
		/// Mirrors ExecuteLikeItem for the dislike side. Disliking a liked post clears Liked and
		/// lowers Likes, then sends Like=0 and Dislike=1; undoing a dislike sends 0 for both.
		/// </summary>
		private void ExecuteDislikeItem()
		{
			if (Navigating) return;

			if (this.Disliked == false)
			{
				Navigating = true;

				Disliked = true;
				if (Dislikes != null) Dislikes = Dislikes + 1;
				else Dislikes = 1;
				if (Liked != null && Liked == true)
				{
					this.Liked = false;
					if (Likes != null) Likes = Likes - 1;
					OnPropertyChanged("LikesNum");
					OnPropertyChanged("LikedIconURL");
				}
				OnPropertyChanged("DislikesNum");
				OnPropertyChanged("DislikedIconURL");

				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "LikeUserUpload", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("UserUploadId", Id), new Param("Like", 0), new Param("Dislike", 1) }, result =>
					{
						try
						{
							DataManager.DataAccess.GetObject<StringResult>(result);
							Navigating = false;
						}
						catch (Exception ex)
						{
							Navigating = false;
							DataManager.GenericFaultHandling(ex);
						}
					});
			}
			else
			{
				Navigating = true;

				Disliked = false;
				// A null or zero count ends at 0 here, so the displayed count does not go
				// negative.
				if (Dislikes != null && Dislikes > 0) Dislikes = Dislikes - 1;
				else Dislikes = 0;


				OnPropertyChanged("DislikesNum");
				OnPropertyChanged("DislikedIconURL");

				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "LikeUserUpload", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("UserUploadId", Id), new Param("Like", 0), new Param("Dislike", 0) }, result =>
					{
						try
						{
							DataManager.DataAccess.GetObject<StringResult>(result);
							Navigating = false;
						}
						catch (Exception ex)
						{
							Navigating = false;
							DataManager.GenericFaultHandling(ex);
						}
					});

			}
		}

		/// <summary>
		/// Builds a new view on every read. A null MediaUrl gives an empty view of zero height.
		/// Videos (mp4, mov) show a thumbnail at height 300 with a play icon overlaid in a padded
		/// grid. An empty or whitespace URL falls back to the bundled video image. The jpg, jpeg
		/// and png types load through CachedImageExtended, which downsamples to the view size.
		/// Every other type, gif included, gets a zero-height placeholder.
		/// </summary>
		public View MediaView
		{
			get
			{
				if (MediaUrl == null)
				{
					var r = new ContentView();
					r.HeightRequest = 0;
					r.Content = null;
					return r;
				}

				switch (FileType.ToLower())
				{
					case "mp4":
					case "mov":
						var g = new Grid();

						var i1 = new Image { Aspect = Aspect.AspectFit };

						var i2 = new Image { Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.play.png") };
						// Stacking both children in cell 0,0 overlays the play icon on the
						// thumbnail, and the padding of 20 keeps the icon smaller than the image.
						var grid = new Grid { Padding = 20 };
						grid.Children.Add(i2, 0, 0);

						g.Children.Add(i1, 0, 0);
						g.Children.Add(grid, 0, 0);

						if (!String.IsNullOrWhiteSpace(MediaUrl)) i1.Source = HelperMethods.GetUrl(this.MediaUrl);
						else i1.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.video.png");

						var r2 = new ContentView { Content = g };
						r2.HeightRequest = 300;

						return r2;

					case "jpg":
					case "jpeg":
					case "png":
						var image = new CachedImageExtended
						{
							HeightRequest = 300,
							Source = new Uri(HelperMethods.GetUrl(MediaUrl)),
							Aspect = Aspect.AspectFit,
							DownsampleToViewSize = true,
						};
						return image;

					case "text":
					case "audio":
					default:
						ContentView emptyTextView = new ContentView();
						emptyTextView.HeightRequest = 0;
						return emptyTextView;
				}
			}
		}




		private Command _archiveItem;
		public Command ArchiveItem => this._archiveItem ?? (_archiveItem = new Command(ExecuteArchiveItem, () => !Navigating));

		/// <summary>
		/// Asks for confirmation first; Navigating is only set after the user confirms. On success,
		/// it removes the item from the live list when InLiveList is true, and otherwise from the
		/// pending list. The list and redraw work is marshalled to the main thread because the
		/// callback may arrive on another thread.
		/// </summary>
		async private void ExecuteArchiveItem()
		{
			if (Navigating) return;

			bool answer = await Application.Current.MainPage.DisplayAlert("Remove Item", "Are you sure?", "Yes", "Cancel");
			if (answer == true)
			{
				Navigating = true;

				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ArchiveUserUpload", new List<Param> { new Param("Id", Id) }, r =>
					{
						try
						{
							DataManager.DataAccess.GetObject<Newtonsoft.Json.Linq.JObject>(r);

							Device.BeginInvokeOnMainThread(() =>
							{
								if (this.InLiveList == true)
								{
									var item = sl_SocialLearning.l_SocialLearningItems.FirstOrDefault(f => f.Id == this.Id);
									if (item != null)
									{
										sl_SocialLearning.l_SocialLearningItems.Remove(item);
										// The draw collection is emptied before redrawing, so that
										// DrawLiveList starts from a clean list and does not
										// append duplicates.
										this.sl_SocialLearning.l_LiveItemsToDraw.Clear();
										this.sl_SocialLearning.DrawLiveList();
									}
								}
								else
								{
									var item = sl_SocialLearning.l_PendingItems.FirstOrDefault(f => f.Id == this.Id);
									if (item != null)
									{
										sl_SocialLearning.l_PendingItems.Remove(item);
										this.sl_SocialLearning.l_PendingItemsToDraw.Clear();
										this.sl_SocialLearning.DrawPendingList(false);
									}
								}

								Application.Current.MainPage.DisplayAlert("Notice", "Post has been removed successfully!", "Close");
								// On success Navigating is cleared only after the main-thread work
								// has run. On failure it is cleared at once in the catch.
								Navigating = false;
							});
						}
						catch (Exception ex)
						{
							Navigating = false;
							DataManager.GenericFaultHandling(ex);
						}
					});
			}
		}

		/// <summary>
		/// On failure it clears Navigating and returns before touching the pending list. On
		/// success, the pending draw collection is replaced with a new empty one, the item is
		/// removed from the pending list, and the list is redrawn. The procedure is told the
		/// current MultiUserId as the approver.
		/// </summary>
		void ExecuteApproveItem()
		{
			if (Navigating) return;
			Navigating = true;

			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ApproveUserUpload", new List<Param>() { new Param("UserUploadId", Id), new Param("CheckedById", DataManager.MultiUser.MultiUserId) }, result =>
				{
					try
					{
						DataManager.DataAccess.GetObject<StringResult>(result);
					}
					catch (Exception ex)
					{
						Navigating = false;
						DataManager.GenericFaultHandling(ex);
						return;
					}
					Device.BeginInvokeOnMainThread(() =>
						{
							var item = sl_SocialLearning.l_PendingItems.FirstOrDefault(f => f.Id == Id);
							if (item != null)
							{
								sl_SocialLearning.l_PendingItemsToDraw = new ObservableCollection<SocialLearningListViewItem>();
								sl_SocialLearning.l_PendingItems.Remove(item);
								sl_SocialLearning.DrawPendingList(false);
							}

							Application.Current.MainPage.DisplayAlert("Approved", "Post has been approved. This will transfer to the Live Feed shortly.", "OK");
						});
					// Runs right after queuing the main-thread work, so the row can become
					// tappable again before the list has been redrawn.
					Navigating = false;
				});
		}

		/// <summary>
		/// Follows the same path as ExecuteApproveItem but calls RejectUserUpload, passes true to
		/// DrawPendingList and shows the rejection notice.
		/// </summary>
		void ExecuteRejectItem()
		{
			if (Navigating) return;
			Navigating = true;

			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "RejectUserUpload", new List<Param>() { new Param("UserUploadId", Id), new Param("CheckedById", DataManager.MultiUser.MultiUserId) }, result =>
				{
					try
					{
						DataManager.DataAccess.GetObject<StringResult>(result);
					}
					catch (Exception ex)
					{
						Navigating = false;
						DataManager.GenericFaultHandling(ex);
						return;
					}
					Device.BeginInvokeOnMainThread(() =>
						{
							var item = sl_SocialLearning.l_PendingItems.FirstOrDefault(f => f.Id == Id);
							if (item != null)
							{
								sl_SocialLearning.l_PendingItemsToDraw = new ObservableCollection<SocialLearningListViewItem>();
								sl_SocialLearning.l_PendingItems.Remove(item);
								sl_SocialLearning.DrawPendingList(true);
							}

							Application.Current.MainPage.DisplayAlert("Rejected", "Post has been rejected.", "OK");
						});
					Navigating = false;
				});
		}


	}
}
