-- The sites of an organisation (MultiUserId given: only the sites that user manages and those below them).
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @MultiUserId AND MultiId = @MultiId
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
)
SELECT s.SiteId, s.MultiId, coalesce(s.Manager_MultiUserId, 0) AS SiteMultiUserId, s.Description AS SiteName, s.Description,
	CAST(s.SiteId AS TEXT) AS SiteNo, parent.Description AS Region
FROM Sites s
LEFT JOIN Sites parent ON parent.SiteId = s.Parent_SiteId
WHERE s.MultiId = @MultiId AND (@MultiUserId IS NULL OR s.SiteId IN (SELECT SiteId FROM managed))
ORDER BY s.Description;
