-- The course tile of one product.
SELECT t.ProductTileId, t.ProductId, @BaseUrl || '/blob/products/' || t.Image_File AS ImageUrl, t.Colour,
	@BaseUrl || '/blob/products/' || t.Icon_File AS IconUrl, t.TitleFront, t.TitleBack, t.BackDesc,
	@BaseUrl || '/blob/products/' || t.InCourseLogo_File AS InCourseLogoUrl, t.InCourseTitle,
	@BaseUrl || '/blob/products/' || t.InCourseMenuImage_File AS InCourseMenuImageUrl, t.Active, t.XapName, t.ContentScaling,
	t.HTML5Live, t.XCoursePlayerLive, t.HideInCourseProgressPercentage, t.HideLoadingBar, t.DisableScreensaver,
	t.MoreInfoXaml, t.MoreInfoVideoUrl, t.MoreInfoImageUrls, t.ScormLaunchUrl, t.CustomMenuPage, t.CustomFeedbackPage
FROM ProductTiles t
WHERE t.ProductId = @ProductId AND t.Active = 1;
