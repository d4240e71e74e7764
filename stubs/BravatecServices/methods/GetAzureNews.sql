-- reply: array
-- json: ImageUrls
-- The live company news of the session user's organisation (and global news), newest first, with whether the user has read
-- and liked each item and how many likes and comments it has. For Image, Video and Audio items NewsContent is the address of the file.
-- An article posted for chosen users is only theirs (and its author's).
SELECT n.NewsId, n.MultiId, n.NewsTitle, n.NewsType,
	CASE WHEN n.NewsType IN ('Image', 'Video', 'Audio') THEN @BaseUrl || '/blob/news/' || replace(n.NewsContent, ' ', '%20') ELSE n.NewsContent END AS NewsContent, n.Caption, n.Author, n.CreateDate, n.CreateId, n.Active,
	n.GlobalNews, n.AllowComments, n.Priority, n.Live_Start_Date, n.Live_End_Date,
	(r.NewsId IS NOT NULL) AS HasRead, r.Read_Date AS ReadDate, p.Description AS Position, si.Description AS Site,
	(SELECT json_group_array(@BaseUrl || '/blob/news/' || replace(value, ' ', '%20')) FROM json_each(n.Image_Files)) AS ImageUrls,
	(SELECT @BaseUrl || '/blob/news/' || replace(value, ' ', '%20') FROM json_each(n.Image_Files) LIMIT 1) AS ThumbnailUrl,
	(SELECT count(*) FROM News_Likes l WHERE l.NewsId = n.NewsId) AS NoOfLikes,
	(SELECT count(*) FROM News_Comments c WHERE c.NewsId = n.NewsId AND c.Active = 1) AS NoOfComments,
	EXISTS (SELECT 1 FROM News_Likes l WHERE l.NewsId = n.NewsId AND l.MultiUserId = mu.MultiUserId) AS HasLiked
FROM UserSessions s
JOIN MultiUsers mu ON mu.MultiUserId = s.MultiUserId
JOIN News n ON n.MultiId = mu.MultiId OR n.GlobalNews = 1
LEFT JOIN News_Read r ON r.NewsId = n.NewsId AND r.MultiUserId = mu.MultiUserId
LEFT JOIN MultiUsers author ON author.MultiUserId = n.CreateId
LEFT JOIN Positions p ON p.PositionId = author.PositionId
LEFT JOIN Sites si ON si.SiteId = author.SiteId
WHERE s.Session_Guid = @Session
	AND (n.CreateId = mu.MultiUserId OR NOT EXISTS (SELECT 1 FROM News_Recipients nr WHERE nr.NewsId = n.NewsId)
		OR EXISTS (SELECT 1 FROM News_Recipients nr WHERE nr.NewsId = n.NewsId AND nr.MultiUserId = mu.MultiUserId))
	AND n.Active = 1 AND coalesce(n.Live_Start_Date, n.CreateDate) <= @Now
	AND (n.Live_End_Date IS NULL OR n.Live_End_Date > @Now)
ORDER BY coalesce(n.Live_Start_Date, n.CreateDate) DESC, n.NewsId DESC;
