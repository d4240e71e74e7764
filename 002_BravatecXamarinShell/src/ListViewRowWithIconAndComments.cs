using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// ViewCell for a live social learning post (SocialLearningListViewItem): the post as in ListViewRowIconCommentsNoAction,
	/// where tapping the like and dislike icons likes or dislikes the post. Its context action removes the post.
	/// </summary>
	public class ListViewRowWithIconAndComments : ListViewRowIconCommentsNoAction
	{
		public ListViewRowWithIconAndComments() : base(true)
		{
			var likeTap = new TapGestureRecognizer();
			likeTap.SetBinding(TapGestureRecognizer.CommandProperty, "LikeItem");
			LikeIcon.GestureRecognizers.Add(likeTap);

			var dislikeTap = new TapGestureRecognizer();
			dislikeTap.SetBinding(TapGestureRecognizer.CommandProperty, "DislikeItem");
			DislikeIcon.GestureRecognizers.Add(dislikeTap);

			var removeItem = new MenuItem { Text = "Remove", IsDestructive = true };
			removeItem.SetBinding(MenuItem.CommandProperty, "ArchiveItem");
			ContextActions.Add(removeItem);
		}
	}
}
