namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Rest Call Types
    /// </summary>
    public enum RESTCallType
    {
        /// <summary>
        /// Uses a get REST action
        /// </summary>
        Get,

        /// <summary>
        /// Uses a post REST action
        /// </summary>
        Post,

        /// <summary>
        /// Uses a put REST action
        /// </summary>
        Put,

        /// <summary>
        /// Uses a delete REST action
        /// </summary>
        Delete
    }
}
