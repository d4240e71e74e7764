-- The live (approved, not archived) social learning posts of the user's organisation, newest first, a page at a time,
-- only those of the last Timeframe days when given; with their reaction counts and the user's own reaction and view.
SELECT u.Id, u.MultiUserId, u.Title, u.Description, u.Category, u.Tags, u.FileType,
	a.Firstname || ' ' || a.Surname AS Author, s.Description AS SiteName,
	u.UploadStartDate, u.UploadEndDate, u.Approved, u.Rejected, u.CheckedById, u.CheckedDate,
	(SELECT count(*) FROM User_Upload_Comments c WHERE c.UserUploadId = u.Id AND c.Active = 1) AS Comments,
	(SELECT count(*) FROM User_Upload_Likes l WHERE l.UserUploadId = u.Id AND l."Like" = 1) AS Likes,
	(SELECT count(*) FROM User_Upload_Likes l WHERE l.UserUploadId = u.Id AND l.Dislike = 1) AS Dislikes,
	EXISTS (SELECT 1 FROM User_Upload_Likes l WHERE l.UserUploadId = u.Id AND l.MultiUserId = me.MultiUserId AND l."Like" = 1) AS Liked,
	EXISTS (SELECT 1 FROM User_Upload_Likes l WHERE l.UserUploadId = u.Id AND l.MultiUserId = me.MultiUserId AND l.Dislike = 1) AS Disliked,
	v.ReadDate IS NOT NULL AS Viewed, v.ReadDate
FROM MultiUsers me
JOIN User_Uploads u
JOIN MultiUsers a ON a.MultiUserId = u.MultiUserId AND a.MultiId = me.MultiId
LEFT JOIN Sites s ON s.SiteId = a.SiteId
LEFT JOIN User_Upload_Views v ON v.UserUploadId = u.Id AND v.MultiUserId = me.MultiUserId
WHERE me.MultiUserId = @MultiUserId
	AND u.Approved = 1 AND u.Archived = 0 AND u.UploadEndDate IS NOT NULL
	AND (@Timeframe IS NULL OR u.UploadEndDate >= strftime('%Y-%m-%dT%H:%M:%S', @Now, '-' || @Timeframe || ' days'))
ORDER BY u.UploadEndDate DESC, u.Id DESC
LIMIT coalesce(@PageSize, 20) OFFSET (coalesce(@CurrentPage, 1) - 1) * coalesce(@PageSize, 20);
