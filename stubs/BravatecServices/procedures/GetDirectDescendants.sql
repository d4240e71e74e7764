-- The users directly below a user: those at the sites the user manages and at the sites below them that have no manager of their own.
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @MultiUserId AND MultiId = @MultiId
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
	WHERE s.Manager_MultiUserId IS NULL OR s.Manager_MultiUserId = @MultiUserId
)
SELECT mu.MultiUserId, mu.Firstname, mu.Surname, p.Description AS Position,
	EXISTS (SELECT 1 FROM Sites s WHERE s.Manager_MultiUserId = mu.MultiUserId) AS HasChildren
FROM MultiUsers mu
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
WHERE mu.SiteId IN (SELECT SiteId FROM managed) AND mu.MultiUserId <> @MultiUserId AND mu.Active = 1
ORDER BY mu.Surname, mu.Firstname;
