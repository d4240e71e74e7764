-- The roles held by the (active) users below a user: those at the sites the user manages and at all the sites below them.
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @MultiUserId AND MultiId = @MultiId
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
)
SELECT DISTINCT r.RoleId, r.MultiId, r.Description, r.Colour
FROM Roles r
JOIN MultiUser_Roles ur ON ur.RoleId = r.RoleId
JOIN MultiUsers mu ON mu.MultiUserId = ur.MultiUserId AND mu.MultiId = @MultiId AND mu.Active = 1
WHERE r.MultiId = @MultiId AND mu.SiteId IN (SELECT SiteId FROM managed)
ORDER BY r.Description;
