-- reply: dataset
-- One resource of an organisation (or shared with its branding).
SELECT r.ResourceId, r.MultiId, r.ResourceType, r.FileName, r.DefaultMedia, r.Description, r.ThumbnailResourceId, r.Active,
	r.ResourceCategoryId, r.DisplayOrder, r.CreateId, r.AmendId, r.CreateDate, r.AmendDate, c.Description AS Category,
	r.BrandingId, r.Version, r.Hosting_Type
FROM Resources r
JOIN Multis m ON m.MultiId = @MultiId AND (r.MultiId = m.MultiId OR r.BrandingId = m.BrandingId)
LEFT JOIN ResourceCategories c ON c.ResourceCategoryId = r.ResourceCategoryId
WHERE r.ResourceId = @ResourceId AND r.Active = 1;
