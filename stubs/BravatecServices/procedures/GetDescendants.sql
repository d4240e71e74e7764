-- Everyone below a user: the users at the sites the user manages and at all the sites below them.
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @MultiUserId AND MultiId = @MultiId
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
)
SELECT mu.MultiUserId, mu.MultiId, mu.PositionId, mu.SiteId, mu.DivisionId,
	(SELECT s.Manager_MultiUserId FROM Sites s WHERE s.SiteId = mu.SiteId) AS ParentId,
	mu.Title, mu.Firstname, mu.Surname, p.Description AS Position, st.Description AS SiteName, NULL AS Division, mu.VirtualUser,
	mu.Firstname || ' ' || mu.Surname AS FullName
FROM MultiUsers mu
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
LEFT JOIN Sites st ON st.SiteId = mu.SiteId
WHERE mu.SiteId IN (SELECT SiteId FROM managed) AND mu.MultiUserId <> @MultiUserId AND mu.Active = 1
ORDER BY mu.Surname, mu.Firstname;
