-- The courses (products) the session user's organisation uses, with their pictures.
SELECT p.ProductId, p.CustomCourseId, p.Title, p.Category, p.Colour,
	@BaseUrl || '/blob/products/' || p.Icon_File AS IconUrl,
	@BaseUrl || '/blob/products/' || p.Image_File AS ImageUrl,
	p.ScormLaunchUrl, p.HTML5Live, p.Active, p.Active AS Enabled
FROM UserSessions s
JOIN MultiUsers mu ON mu.MultiUserId = s.MultiUserId
JOIN Products_Used pu ON pu.MultiId = mu.MultiId
JOIN Products p ON p.ProductId = pu.ProductId
WHERE s.Session_Guid = @Session
ORDER BY p.Title;
