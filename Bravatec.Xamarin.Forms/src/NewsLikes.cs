using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Nothing here prevents two rows for the same NewsId and MultiUserId.
    /// </summary>
    public class NewsLikes
    {
        public int NewsLikesId; // NewsLikesId (Primary key)
        public int NewsId; // NewsId
        public int MultiUserId; // MultiUserId
        public System.DateTime LikeDate; // LikeDate
    }
}
