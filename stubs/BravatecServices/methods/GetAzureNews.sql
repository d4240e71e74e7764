-- reply: array
-- json: ImageUrls
-- The live company news of the session user's organisation (and global news), newest first, with whether the user has read each item.
-- For Image, Video and Audio items NewsContent is the address of the file.
SELECT n.NewsId, n.MultiId, n.NewsTitle, n.NewsType,
	CASE WHEN n.NewsType IN ('Image', 'Video', 'Audio') THEN @BaseUrl || '/blob/news/' || replace(n.NewsContent, ' ', '%20') ELSE n.NewsContent END AS NewsContent,
	n.Caption, n.Author, n.CreateDate, n.CreateId, n.Active,
	n.GlobalNews, n.AllowComments, n.Priority, n.Live_Start_Date, n.Live_End_Date,
	(r.NewsId IS NOT NULL) AS HasRead, r.Read_Date AS ReadDate, p.Description AS Position, si.Description AS Site,
	(SELECT json_group_array(@BaseUrl || '/blob/news/' || replace(value, ' ', '%20')) FROM json_each(n.Image_Files)) AS ImageUrls,
	(SELECT @BaseUrl || '/blob/news/' || replace(value, ' ', '%20') FROM json_each(n.Image_Files) LIMIT 1) AS ThumbnailUrl
FROM UserSessions s
JOIN MultiUsers mu ON mu.MultiUserId = s.MultiUserId
JOIN News n ON n.MultiId = mu.MultiId OR n.GlobalNews = 1
LEFT JOIN News_Read r ON r.NewsId = n.NewsId AND r.MultiUserId = mu.MultiUserId
LEFT JOIN MultiUsers author ON author.MultiUserId = n.CreateId
LEFT JOIN Positions p ON p.PositionId = author.PositionId
LEFT JOIN Sites si ON si.SiteId = author.SiteId
WHERE s.Session_Guid = @Session
	AND (n.Live_End_Date IS NULL OR n.Live_End_Date > @Now)
ORDER BY coalesce(n.Live_Start_Date, n.CreateDate) DESC, n.NewsId DESC;
