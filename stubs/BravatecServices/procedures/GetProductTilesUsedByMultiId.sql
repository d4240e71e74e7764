-- The course tiles of the products an organisation uses.
SELECT t.ProductTileId, t.ProductId, @BaseUrl || '/blob/products/' || t.Image_File AS ImageUrl, t.Colour,
	@BaseUrl || '/blob/products/' || t.Icon_File AS IconUrl, t.TitleFront, t.TitleBack, t.BackDesc,
	@BaseUrl || '/blob/products/' || t.InCourseLogo_File AS InCourseLogoUrl, t.InCourseTitle,
	@BaseUrl || '/blob/products/' || t.InCourseMenuImage_File AS InCourseMenuImageUrl, t.Active, t.XapName, t.ContentScaling,
	t.HTML5Live, t.XCoursePlayerLive, t.HideInCourseProgressPercentage, t.HideLoadingBar, t.DisableScreensaver,
	t.MoreInfoXaml, t.MoreInfoVideoUrl, t.MoreInfoImageUrls, t.ScormLaunchUrl, t.CustomMenuPage, t.CustomFeedbackPage
FROM Products_Used pu
JOIN ProductTiles t ON t.ProductId = pu.ProductId
WHERE pu.MultiId = @MultiId AND t.Active = 1
ORDER BY t.TitleFront;
