-- The sites whose incidents a user may see: those the user manages and the sites below them; all of the organisation's sites for an incident administrator.
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE MultiId = @MultiId AND (Manager_MultiUserId = @MultiUserId
		OR EXISTS (SELECT 1 FROM MultiUsers WHERE MultiUserId = @MultiUserId AND IncidentAdmin = 1))
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
)
SELECT s.SiteId, s.MultiId, s.Site_MultiUserId AS SiteMultiUserId, s.Description AS SiteName, s.Description
FROM Sites s
WHERE s.SiteId IN (SELECT SiteId FROM managed)
ORDER BY s.Description;
