/*
 * Wraps a message result as one list row, with colours drawn from the Options given at
 * construction and from the read flag, while equality and hashing rest on MessageId alone, so two
 * rows for the same message compare equal.
 */
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class MessageListViewItem : GetMultiUserMessagesResult
    {
        private Options o_Options;

        public MessageListViewItem(Options Options)
        {
            o_Options = Options;
        }

        public string SenderText { get; set; }
        public string TitleText { get; set; }
        public Color TextColour => o_Options.DarkText;
        /// <summary>
        /// Only HasRead equal to 1 counts as read; any other value, such as 0 or 2, gets Primary
        /// here and in the background.
        /// </summary>
        public Color SubjectTextColour => HasRead == 1 ? o_Options.Secondary : o_Options.Primary;
        public Color BackgroundColour => HasRead == 1 ? Color.White : o_Options.Primary;
        public string DateTimeText { get; set; }
        public View RightIcon { get; set; }
        public GridLength Spacing => new GridLength(3);
        public Command OnCheck { get; set; }
        public Command ArchiveItem { get; set; }
        public Command OpenMessageTap { get; set; }

        public static bool operator ==(MessageListViewItem message1, MessageListViewItem message2)
        {
            // The reference test runs first, so two nulls compare equal before the null check
            // below rejects one-sided nulls.
            if (ReferenceEquals(message1, message2)) return true;
            if (ReferenceEquals(message1, null) || ReferenceEquals(message2, null)) return false;
            return message1.MessageId == message2.MessageId;
        }

        public static bool operator !=(MessageListViewItem message1, MessageListViewItem message2)
        {
            return !(message1 == message2);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is MessageListViewItem)) return false;
            return this == (MessageListViewItem) obj;
        }

        /// <summary>
        /// Equal rows share a MessageId and therefore a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return MessageId;
        }
    }
}
