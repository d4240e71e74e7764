-- The sites of an organisation.
SELECT s.SiteId, s.MultiId, s.Manager_MultiUserId AS SiteMultiUserId, s.Description AS SiteName, s.Description
FROM Sites s
WHERE s.MultiId = @MultiId
ORDER BY s.Description;
