-- One resource.
SELECT r.ResourceId, r.MultiId, r.ResourceType, r.FileName, r.DefaultMedia, r.Description, r.ThumbnailResourceId, r.Active,
	r.ResourceCategoryId, r.DisplayOrder, r.CreateId, r.AmendId, r.CreateDate, r.AmendDate, c.Description AS Category,
	r.BrandingId, r.Version, r.Hosting_Type
FROM Resources r
LEFT JOIN ResourceCategories c ON c.ResourceCategoryId = r.ResourceCategoryId
WHERE r.ResourceId = @ResourceId;
