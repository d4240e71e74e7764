-- Active users of the searching user's organisation whose name holds the search term, but not the searcher. A page at a time.
SELECT mu.MultiUserId, mu.MultiId, mu.PositionId, mu.SiteId, mu.DivisionId, mu.Title, mu.Firstname, mu.Surname,
	p.Description AS Position, st.Description AS SiteName, mu.VirtualUser, mu.Firstname || ' ' || mu.Surname AS FullName
FROM MultiUsers mu
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
LEFT JOIN Sites st ON st.SiteId = mu.SiteId
WHERE mu.MultiId = (SELECT me.MultiId FROM MultiUsers me WHERE me.MultiUserId = @Multiuserid)
	AND mu.MultiUserId <> @Multiuserid
	AND mu.Active = 1
	AND (@Search_Term IS NULL OR replace(lower(mu.Firstname || mu.Surname), ' ', '') LIKE '%' || replace(lower(@Search_Term), ' ', '') || '%')
ORDER BY mu.Surname, mu.Firstname
LIMIT COALESCE(@PageSize, -1) OFFSET (COALESCE(@CurrentPage, 1) - 1) * COALESCE(@PageSize, 0);
