-- 1 when the user manages a site that has sites below it.
SELECT EXISTS (
	SELECT 1
	FROM Sites managed
	JOIN Sites child ON child.Parent_SiteId = managed.SiteId
	WHERE managed.Manager_MultiUserId = @MultiUserId
) AS HasSiteDescendants;
