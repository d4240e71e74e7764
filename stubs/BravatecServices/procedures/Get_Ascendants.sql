-- A user and the people above them, nearest first: Level 1 is the user, then the manager of each site up from the user's
-- own (a site without a manager is skipped), up to Levels levels.
WITH RECURSIVE up(SiteId, Depth) AS (
	SELECT mu.SiteId, 0 FROM MultiUsers mu WHERE mu.MultiUserId = @MultiUserId
	UNION ALL
	SELECT s.Parent_SiteId, up.Depth + 1 FROM up JOIN Sites s ON s.SiteId = up.SiteId WHERE s.Parent_SiteId IS NOT NULL
),
managers(MultiUserId, Depth) AS (
	SELECT s.Manager_MultiUserId, min(up.Depth)
	FROM up JOIN Sites s ON s.SiteId = up.SiteId
	WHERE s.Manager_MultiUserId IS NOT NULL AND s.Manager_MultiUserId <> @MultiUserId
	GROUP BY s.Manager_MultiUserId
),
levels(MultiUserId, Level) AS (
	SELECT @MultiUserId, 1
	UNION ALL
	SELECT MultiUserId, 1 + (SELECT count(*) FROM managers n WHERE n.Depth <= m.Depth) FROM managers m
)
SELECT mu.MultiUserId AS Multiuserid, mu.Firstname, mu.Surname, p.Description AS Position, l.Level
FROM levels l
JOIN MultiUsers mu ON mu.MultiUserId = l.MultiUserId AND mu.Active = 1
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
WHERE l.Level <= coalesce(@Levels, 4)
ORDER BY l.Level;
