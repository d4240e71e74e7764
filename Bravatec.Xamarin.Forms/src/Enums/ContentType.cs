namespace Bravatec.Xamarin.Forms.Enums
{
    /// <summary>
    /// Contains informatio about the content types
    /// </summary>
    public enum ContentType
    {
        //1st for backwards compatibility
        None = -1,

        /// <summary>
        /// The numbering starts at 1, so Video, Text and Uri are 2, 3 and 4; default(ContentType)
        /// is 0 and matches no member.
        /// </summary>
        Image = 1,

        Video,

        Text,

        Uri
    }
}
