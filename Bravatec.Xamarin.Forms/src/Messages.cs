using System;

namespace Bravatec.Xamarin.Forms
{
    public class Messages
    {
        public int MessageId; // MessageId (Primary key)
        public int MultiId; // MultiId
        public string MessageTitle; // MessageTitle
        public string MessageContent; // MessageContent
        public string MessageLink; // MessageLink
        public int CreateId; // CreateId
        /// <summary>
        /// CreateDate is non-nullable and reads DateTime.MinValue if never assigned.
        /// </summary>
        public System.DateTime CreateDate; // CreateDate
        public int Active; // Active
    }
}
