-- The resource categories of the resources a user can see (with ExcludeEmptyCategories = 1 only those holding active resources).
SELECT c.ResourceCategoryId, m.MultiId, c.Description, c.ParentCategoryId, 1 AS Active, m.BrandingId
FROM MultiUsers mu
JOIN Multis m ON m.MultiId = mu.MultiId
JOIN ResourceCategories c
WHERE mu.MultiUserId = @MultiUserId
	AND (coalesce(@ExcludeEmptyCategories, 0) = 0 OR EXISTS (SELECT 1 FROM Resources r
		WHERE r.ResourceCategoryId = c.ResourceCategoryId AND r.Active = 1 AND (r.MultiId = m.MultiId OR r.BrandingId = m.BrandingId)))
ORDER BY c.Description;
