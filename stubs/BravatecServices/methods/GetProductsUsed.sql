-- The courses (products) the session user's organisation uses, or a single user's own courses, with their pictures.
SELECT p.ProductId, p.CustomCourseId, p.Title, p.Category, p.Colour,
	@BaseUrl || '/blob/products/' || p.Icon_File AS IconUrl,
	@BaseUrl || '/blob/products/' || p.Image_File AS ImageUrl,
	p.ScormLaunchUrl, p.HTML5Live, p.Active, p.Active AS Enabled
FROM UserSessions s
JOIN Products p ON p.ProductId IN (SELECT pu.ProductId FROM MultiUsers mu JOIN Products_Used pu ON pu.MultiId = mu.MultiId WHERE mu.MultiUserId = s.MultiUserId
	UNION SELECT sp.ProductId FROM Single_Products sp WHERE sp.SingleId = s.SingleId)
WHERE s.Session_Guid = @Session
ORDER BY p.Title;
