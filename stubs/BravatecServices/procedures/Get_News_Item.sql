-- One company news item as the user sees it (the user's organisation's or global news, active and live), with whether the
-- user has read it; nothing when it was made inactive or is not the user's. NewsContent is as stored (the text, or a file's name).
-- json: ImageUrls
SELECT n.NewsId, n.MultiId, n.NewsTitle, n.NewsType, n.NewsContent, n.Caption, n.Author, n.CreateDate, n.CreateId, n.Active,
	n.GlobalNews, n.AllowComments, n.Priority, n.Live_Start_Date, n.Live_End_Date,
	(r.NewsId IS NOT NULL) AS HasRead, r.Read_Date AS ReadDate, p.Description AS Position, si.Description AS Site,
	(SELECT json_group_array(@BaseUrl || '/blob/news/' || replace(value, ' ', '%20')) FROM json_each(n.Image_Files)) AS ImageUrls
FROM MultiUsers mu
JOIN News n ON n.NewsId = @Id AND (n.MultiId = mu.MultiId OR n.GlobalNews = 1)
LEFT JOIN News_Read r ON r.NewsId = n.NewsId AND r.MultiUserId = mu.MultiUserId
LEFT JOIN MultiUsers author ON author.MultiUserId = n.CreateId
LEFT JOIN Positions p ON p.PositionId = author.PositionId
LEFT JOIN Sites si ON si.SiteId = author.SiteId
WHERE mu.MultiUserId = @MultiUserId
	AND n.Active = 1 AND coalesce(n.Live_Start_Date, n.CreateDate) <= @Now
	AND (n.Live_End_Date IS NULL OR n.Live_End_Date > @Now);
