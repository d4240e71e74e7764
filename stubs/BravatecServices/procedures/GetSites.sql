-- The sites of an organisation, or (MultiUserId given) the sites that user manages and those below them.
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @MultiUserId
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
)
SELECT s.SiteId, s.MultiId, coalesce(s.Manager_MultiUserId, 0) AS SiteMultiUserId, s.Description AS SiteName, s.Description
FROM Sites s
WHERE s.MultiId = @MultiId AND (@MultiUserId IS NULL OR s.SiteId IN (SELECT SiteId FROM managed))
ORDER BY s.Description;
