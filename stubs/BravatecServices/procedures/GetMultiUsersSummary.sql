-- Users of an organisation with their position and site names, of one site or all, or one user.
SELECT mu.MultiUserId, mu.MultiId, mu.PositionId, mu.SiteId, mu.DivisionId, s.Parent_SiteId AS ParentId, mu.Title,
	mu.Firstname, mu.Surname, p.Description AS Position, s.Description AS SiteName, mu.VirtualUser,
	mu.Firstname || ' ' || mu.Surname AS FullName
FROM MultiUsers mu
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
LEFT JOIN Sites s ON s.SiteId = mu.SiteId
WHERE mu.MultiId = @MultiId
	AND (@MultiUserId IS NULL OR mu.MultiUserId = @MultiUserId)
	AND (@SiteId IS NULL OR mu.SiteId = @SiteId)
	AND (@Active IS NULL OR mu.Active = @Active)
ORDER BY mu.Firstname, mu.Surname;
