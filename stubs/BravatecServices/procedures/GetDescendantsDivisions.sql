-- The divisions of the users below a user: those at the sites the user manages and at all the sites below them.
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @MultiUserId AND MultiId = @MultiId
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
)
SELECT DISTINCT d.DivisionId, d.MultiId, d.Description
FROM Divisions d
JOIN MultiUsers mu ON mu.DivisionId = d.DivisionId AND mu.MultiId = @MultiId AND mu.Active = 1
WHERE d.MultiId = @MultiId AND mu.SiteId IN (SELECT SiteId FROM managed)
ORDER BY d.Description;
