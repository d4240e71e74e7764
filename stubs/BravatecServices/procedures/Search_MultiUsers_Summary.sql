-- Users of an organisation whose name holds the search term; HasDescendants 1: only users who manage a site. A page at a time.
SELECT mu.MultiUserId, mu.MultiId, mu.PositionId, mu.SiteId, mu.DivisionId,
	(SELECT s.Manager_MultiUserId FROM Sites s WHERE s.SiteId = mu.SiteId) AS ParentId,
	mu.Title, mu.Firstname, mu.Surname, p.Description AS Position, st.Description AS SiteName, NULL AS Division, mu.VirtualUser,
	mu.Firstname || ' ' || mu.Surname AS FullName
FROM MultiUsers mu
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
LEFT JOIN Sites st ON st.SiteId = mu.SiteId
WHERE mu.MultiId = @MultiId
	AND (COALESCE(@ActiveOnly, 0) = 0 OR mu.Active = 1)
	AND (COALESCE(@ExcludeVirtualUsers, 0) = 0 OR mu.VirtualUser = 0)
	AND (COALESCE(@HasDescendants, 0) = 0 OR EXISTS (SELECT 1 FROM Sites s WHERE s.Manager_MultiUserId = mu.MultiUserId))
	AND (@SearchTerm IS NULL OR replace(lower(mu.Firstname || mu.Surname), ' ', '') LIKE '%' || replace(lower(@SearchTerm), ' ', '') || '%')
ORDER BY mu.Surname, mu.Firstname
LIMIT COALESCE(@PageSize, -1) OFFSET (COALESCE(@CurrentPage, 1) - 1) * COALESCE(@PageSize, 0);
