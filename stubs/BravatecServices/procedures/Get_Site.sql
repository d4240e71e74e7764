-- Sites of an organisation; with MultiUserIdList, the site of each of those users (SiteMultiUserId the user).
SELECT s.SiteId, s.MultiId, mu.MultiUserId AS SiteMultiUserId, s.Description AS SiteName, s.Description
FROM Sites s
LEFT JOIN MultiUsers mu ON mu.SiteId = s.SiteId AND @MultiUserIdList IS NOT NULL AND mu.MultiUserId IN (SELECT value FROM json_each(@MultiUserIdList))
WHERE s.MultiId = @MultiId
	AND (@SiteId IS NULL OR s.SiteId = @SiteId)
	AND (@Search_Term IS NULL OR s.Description LIKE '%' || @Search_Term || '%')
	AND (@MultiUserIdList IS NULL OR mu.MultiUserId IS NOT NULL)
ORDER BY s.Description
LIMIT COALESCE(@PageSize, -1) OFFSET (COALESCE(@CurrentPage, 1) - 1) * COALESCE(@PageSize, 0);
