using System;

namespace Bravatec.Xamarin.Forms
{
    public class NewsComments
    {
        public int NewsCommentsId; // NewsCommentsId (Primary key)
        public int NewsId; // NewsId
        public int MultiUserId; // MultiUserId
        /// <summary>
        /// Comments may be null or empty, and nothing here limits its length.
        /// </summary>
        public string Comments; // Comments
        public System.DateTime CommentDate; // CommentDate
    }
}
