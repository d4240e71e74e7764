-- Users of an organisation whose name, user name or email holds SearchTerm (active and real users only when asked).
SELECT mu.MultiUserId, mu.MultiId, coalesce(mu.PositionId, 0) AS PositionId, coalesce(mu.SiteId, 0) AS SiteId, coalesce(mu.DivisionId, 0) AS DivisionId,
	coalesce(s.Manager_MultiUserId, 0) AS ParentId, mu.Title, mu.Firstname, mu.Surname, p.Description AS Position, s.Description AS SiteName,
	mu.VirtualUser, trim(coalesce(mu.Firstname, '') || ' ' || coalesce(mu.Surname, '')) AS FullName
FROM MultiUsers mu
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
LEFT JOIN Sites s ON s.SiteId = mu.SiteId
WHERE mu.MultiId = @MultiId
	AND (coalesce(@ActiveOnly, 0) = 0 OR mu.Active = 1)
	AND (coalesce(@ExcludeVirtualUsers, 0) = 0 OR mu.VirtualUser = 0)
	AND (mu.Firstname || ' ' || mu.Surname LIKE '%' || @SearchTerm || '%' OR mu.UserName LIKE '%' || @SearchTerm || '%' OR mu.Email LIKE '%' || @SearchTerm || '%')
ORDER BY mu.Surname, mu.Firstname;
