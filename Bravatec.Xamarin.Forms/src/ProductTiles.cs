namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Most toggles are nullable ints, so treat null separately from 0 when deciding whether a
    /// feature is on.
    /// </summary>
    public class ProductTiles
    {
        public int ProductTileId; // ProductTileId (Primary key)
        public int ProductId; // ProductId
        /// <summary>
        /// The URL fields are plain strings, and nothing here checks that they are well formed.
        /// </summary>
        public string ImageUrl; // ImageUrl
        public string Colour; // Colour
        public string IconUrl; // IconUrl
        public string TitleFront; // TitleFront
        public string TitleBack; // TitleBack
        public string BackDesc; // BackDesc
        public string InCourseLogoUrl; // InCourseLogoUrl
        public string InCourseTitle; // InCourseTitle
        public string InCourseMenuImageUrl; // InCourseMenuImageUrl
        public int? Active; // Active
        public string XapName; // XapName
        /// <summary>
        /// ContentScaling is non-nullable and reads 0 when never set.
        /// </summary>
        public int ContentScaling; // ContentScaling
        public int? HTML5Live; // HTML5Live
        public int? XCoursePlayerLive; // XCoursePlayerLive
        public int? HideInCourseProgressPercentage; // HideInCourseProgressPercentage
        public int? HideLoadingBar; // HideLoadingBar
        public int? DisableScreensaver; // DisableScreensaver
        public string MoreInfoXaml; // MoreInfoXaml
        public string MoreInfoVideoUrl; // MoreInfoVideoUrl
        public string MoreInfoImageUrls; // MoreInfoImageUrls
        public string ScormLaunchUrl; // ScormLaunchUrl
        public int? CustomMenuPage; // CustomMenuPage
        public int? CustomFeedbackPage; // CustomFeedbackPage
    }
}
