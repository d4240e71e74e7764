namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Members are numbered 0, 1 and 2 in order, so New is the default.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Message for a new message (Compose)
        /// </summary>
        New,

        /// <summary>
        /// Message for a replied message
        /// </summary>
        Reply,

        /// <summary>
        /// Message for a forwarded message
        /// </summary>
        Forward
    }
}
