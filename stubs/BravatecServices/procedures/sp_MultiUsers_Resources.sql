-- The resources a user can see: those of the user's organisation and those shared with its branding.
SELECT r.ResourceId, r.MultiId, r.ResourceType, r.FileName, r.DefaultMedia, r.Description, r.ThumbnailResourceId, r.Active,
	r.ResourceCategoryId, r.DisplayOrder, r.CreateId, r.AmendId, r.CreateDate, r.AmendDate, c.Description AS Category,
	r.BrandingId, r.Version, r.Hosting_Type,
	CASE WHEN r.ResourceType = 'Thumbnail' THEN @BaseUrl || '/blob/resources/' || r.ResourceId || '_' || replace(r.FileName, ' ', '%20') END AS ThumbnailUrl
FROM MultiUsers mu
JOIN Multis m ON m.MultiId = mu.MultiId
JOIN Resources r ON r.MultiId = m.MultiId OR r.BrandingId = m.BrandingId
LEFT JOIN ResourceCategories c ON c.ResourceCategoryId = r.ResourceCategoryId
WHERE mu.MultiUserId = @MultiUserId
	AND (@ResourceId IS NULL OR r.ResourceId = @ResourceId)
	AND (@ResourceCategoryId IS NULL OR r.ResourceCategoryId = @ResourceCategoryId)
	AND (@Active IS NULL OR r.Active = @Active)
ORDER BY r.ResourceId;
