-- The summary (position, site) of one user, or of the users of an organisation, of one site or all.
SELECT mu.MultiUserId, mu.MultiId, mu.PositionId, mu.SiteId, mu.DivisionId,
	(SELECT s.Manager_MultiUserId FROM Sites s WHERE s.SiteId = mu.SiteId) AS ParentId,
	mu.Title, mu.Firstname, mu.Surname, p.Description AS Position, st.Description AS SiteName, NULL AS Division, mu.VirtualUser,
	mu.Firstname || ' ' || mu.Surname AS FullName
FROM MultiUsers mu
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
LEFT JOIN Sites st ON st.SiteId = mu.SiteId
WHERE mu.MultiId = @MultiId
	AND (@MultiUserId IS NULL OR mu.MultiUserId = @MultiUserId)
	AND (@SiteId IS NULL OR mu.SiteId = @SiteId)
	AND (@Active IS NULL OR mu.Active = @Active)
ORDER BY mu.Surname, mu.Firstname;
