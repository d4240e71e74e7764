-- reply: array
-- The active resources the session user can see whose description or file name holds the search term
-- (in one category, or every category for 0), with how many terms matched and how often the organisation opened them.
SELECT r.ResourceId, r.MultiId, r.ResourceType, r.FileName, r.DefaultMedia, r.Description, r.ThumbnailResourceId, r.Active,
	r.ResourceCategoryId, r.DisplayOrder, r.CreateDate, c.Description AS Category, r.BrandingId, r.Version, r.Hosting_Type,
	1 AS Term_Match,
	(SELECT count(*) FROM Resource_Views v JOIN MultiUsers u ON u.MultiUserId = v.MultiUserId
		WHERE v.ResourceId = r.ResourceId AND u.MultiId = m.MultiId) AS AllTime
FROM UserSessions s
JOIN MultiUsers mu ON mu.MultiUserId = s.MultiUserId
JOIN Multis m ON m.MultiId = mu.MultiId
JOIN Resources r ON r.MultiId = m.MultiId OR r.BrandingId = m.BrandingId
LEFT JOIN ResourceCategories c ON c.ResourceCategoryId = r.ResourceCategoryId
WHERE s.Session_Guid = @Session
	AND r.Active = 1
	AND r.ResourceType <> 'Thumbnail'
	AND (coalesce(@CategoryId, 0) = 0 OR r.ResourceCategoryId = @CategoryId)
	AND (r.Description LIKE '%' || coalesce(@SearchTerm, '') || '%' OR r.FileName LIKE '%' || coalesce(@SearchTerm, '') || '%')
ORDER BY r.Description;
