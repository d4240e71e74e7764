-- A user and everyone below: the users at the sites the user manages and at all the sites below them; without a user,
-- everyone of the organisation. ParentId is the manager of the user's site.
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @MultiUserId AND MultiId = @MultiId
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
)
SELECT mu.MultiUserId, mu.MultiId, mu.SiteId, mu.PositionId, mu.DivisionId, mu.Title, mu.Firstname, mu.Surname, mu.Email,
	mu.StaffId, mu.Active, mu.VirtualUser, p.Description AS Position, st.Description AS SiteName, st.Manager_MultiUserId AS ParentId
FROM MultiUsers mu
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
LEFT JOIN Sites st ON st.SiteId = mu.SiteId
WHERE mu.MultiId = @MultiId AND mu.Active = 1
	AND (@MultiUserId IS NULL OR mu.MultiUserId = @MultiUserId OR mu.SiteId IN (SELECT SiteId FROM managed))
ORDER BY mu.Surname, mu.Firstname;
