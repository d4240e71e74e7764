-- reply: array
-- The active videos (and their thumbnails) the session user can see.
SELECT r.ResourceId, r.MultiId, r.ResourceType, r.FileName, r.DefaultMedia, r.Description, r.ThumbnailResourceId, r.Active,
	r.ResourceCategoryId, r.DisplayOrder, r.CreateDate, c.Description AS Category, r.BrandingId, r.Version, r.Hosting_Type,
	CASE WHEN r.ResourceType = 'Thumbnail' THEN @BaseUrl || '/blob/resources/' || r.ResourceId || '_' || replace(r.FileName, ' ', '%20') END AS ThumbnailUrl
FROM UserSessions s
JOIN MultiUsers mu ON mu.MultiUserId = s.MultiUserId
JOIN Multis m ON m.MultiId = mu.MultiId
JOIN Resources r ON r.MultiId = m.MultiId OR r.BrandingId = m.BrandingId
LEFT JOIN ResourceCategories c ON c.ResourceCategoryId = r.ResourceCategoryId
WHERE s.Session_Guid = @Session
	AND r.Active = 1
	AND (r.ResourceType = 'Video' OR r.ResourceId IN (SELECT v.ThumbnailResourceId FROM Resources v WHERE v.ResourceType = 'Video'))
ORDER BY r.ResourceId;
