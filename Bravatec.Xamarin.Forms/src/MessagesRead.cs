using System;

namespace Bravatec.Xamarin.Forms
{
    public class MessagesRead
    {
        public int MessagesReadId; // MessagesReadId (Primary key)
        public int MessageId; // MessageId
        public int MultiUserId; // MultiUserId
        public int HasRead; // HasRead
        /// <summary>
        /// ReadDate cannot be null here, unlike NewsRead.ReadDate.
        /// </summary>
        public System.DateTime ReadDate; // ReadDate
    }
}
