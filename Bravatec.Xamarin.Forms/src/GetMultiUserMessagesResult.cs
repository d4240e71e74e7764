/*
 * One message row with its creator, recipients, HTML content and read state; HasRead and Active
 * are ints, and unlike the field-based records it uses properties, which Xamarin.Forms bindings
 * require.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
    public class GetMultiUserMessagesResult
    {
        public int Active { get; set; } // Active
        public DateTime CreateDate { get; set; } // CreateDate
        public int CreateId { get; set; } // CreateId
        public string Creator { get; set; } // Creator
        public int HasRead { get; set; } // HasRead
        public string HtmlContent { get; set; } // HtmlContent
        public int MessageId { get; set; } // MessageId
        public string MessageLink { get; set; } // MessageLink
        public string MessageTitle { get; set; } // MessageTitle
        public int MultiId { get; set; } // MultiId
        public string Recipients { get; set; } // Recipients
    }
}
