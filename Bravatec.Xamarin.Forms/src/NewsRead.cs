using System;

namespace Bravatec.Xamarin.Forms
{
    public class NewsRead
    {
        public int NewsReadId; // NewsReadId (Primary key)
        public int NewsId; // NewsId
        public int HasRead; // HasRead
        public System.DateTime? ReadDate; // ReadDate
        /// <summary>
        /// MultiUserId is nullable here, unlike in the other read and assign rows.
        /// </summary>
        public int? MultiUserId; // MultiUserId
    }
}
