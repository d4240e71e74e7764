-- The active resources of one category (0: every category) that the session's user can see, and the sub-categories of it
-- holding any (0: the top categories) as rows of type Category (ResourceId: minus the category's id, ResourceCategoryId: the parent's).
SELECT r.ResourceId, r.MultiId, r.ResourceType, r.FileName, r.DefaultMedia, r.Description, r.ThumbnailResourceId, r.Active,
	r.ResourceCategoryId, r.DisplayOrder, r.CreateId, r.AmendId, r.CreateDate, r.AmendDate, c.Description AS Category,
	r.BrandingId, r.Version, r.Hosting_Type,
	CASE WHEN r.ResourceType = 'Thumbnail' THEN @BaseUrl || '/blob/resources/' || r.ResourceId || '_' || replace(r.FileName, ' ', '%20') END AS ThumbnailUrl
FROM UserSessions s
JOIN MultiUsers mu ON mu.MultiUserId = s.MultiUserId
JOIN Multis m ON m.MultiId = mu.MultiId
JOIN Resources r ON r.MultiId = m.MultiId OR r.BrandingId = m.BrandingId
LEFT JOIN ResourceCategories c ON c.ResourceCategoryId = r.ResourceCategoryId
WHERE s.Session_Guid = @Session
	AND r.Active = 1
	AND (@CategoryId = 0 OR r.ResourceCategoryId = @CategoryId)
UNION ALL
SELECT -c.ResourceCategoryId, m.MultiId, 'Category', c.Description, NULL, c.Description, NULL, 1,
	c.ParentCategoryId, NULL, NULL, NULL, NULL, NULL, c.Description, m.BrandingId, NULL, NULL, NULL
FROM UserSessions s
JOIN MultiUsers mu ON mu.MultiUserId = s.MultiUserId
JOIN Multis m ON m.MultiId = mu.MultiId
JOIN ResourceCategories c ON c.ParentCategoryId = @CategoryId
WHERE s.Session_Guid = @Session
	AND EXISTS (SELECT 1 FROM Resources r WHERE r.ResourceCategoryId = c.ResourceCategoryId AND r.Active = 1
		AND r.ResourceType <> 'Thumbnail' AND (r.MultiId = m.MultiId OR r.BrandingId = m.BrandingId))
ORDER BY 1;
