/*
 * Reaction kinds Like, Dislike and Both, valued 0 to 2.
 */
namespace Bravatec.Xamarin.Shell
{
    public enum ReactionType
    {
        Like = 0,
        Dislike = 1,
        Both = 2
    }
}
