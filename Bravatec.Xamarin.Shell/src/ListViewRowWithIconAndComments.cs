using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// ViewCell for a live social learning post (SocialLearningListViewItem): the post as in ListViewRowIconCommentsNoAction,
	/// where tapping the like and dislike icons likes or dislikes the post. Its context action removes the post, on the user's own posts.
	/// </summary>
	public class ListViewRowWithIconAndComments : ListViewRowIconCommentsNoAction
	{
		/// <summary>
		/// base(true) selects the layout-only constructor, so the review actions are not added.
		/// </summary>
		public ListViewRowWithIconAndComments() : base(true)
		{
			var likeTap = new TapGestureRecognizer();
			likeTap.SetBinding(TapGestureRecognizer.CommandProperty, "LikeItem");
			LikeIcon.GestureRecognizers.Add(likeTap);

			var dislikeTap = new TapGestureRecognizer();
			dislikeTap.SetBinding(TapGestureRecognizer.CommandProperty, "DislikeItem");
			DislikeIcon.GestureRecognizers.Add(dislikeTap);
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Cleared because cells are reused. Remove appears only when the post's MultiUserId
			// matches the current user's. item.DataManager must be non-null here.
			ContextActions.Clear();

			var item = BindingContext as SocialLearningListViewItem;
			if (item != null && item.MultiUserId == item.DataManager.MultiUser.MultiUserId)
				ContextActions.Add(new MenuItem { Text = "Remove", IsDestructive = true, Command = item.ArchiveItem });
		}
	}
}
