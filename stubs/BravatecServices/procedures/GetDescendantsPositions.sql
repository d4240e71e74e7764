-- The positions held by the (active) users below a user: those at the sites the user manages and at all the sites below them.
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @MultiUserId AND MultiId = @MultiId
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
)
SELECT DISTINCT p.PositionId, p.Description
FROM Positions p
JOIN MultiUsers mu ON mu.PositionId = p.PositionId AND mu.MultiId = @MultiId AND mu.Active = 1
WHERE mu.SiteId IN (SELECT SiteId FROM managed)
ORDER BY p.Description;
