-- The posts of the user's organisation waiting for review (uploaded, neither approved nor rejected, not archived):
-- only for a reviewer (the feature "Social Learning Reviewer" applies to them); nothing for anyone else.
SELECT u.Id, u.MultiUserId, u.Title, u.Description, u.Category, u.Tags, u.FileType,
	a.Firstname || ' ' || a.Surname AS Author, s.Description AS SiteName,
	u.UploadStartDate, u.UploadEndDate, u.Approved, u.Rejected,
	0 AS Comments, 0 AS Likes, 0 AS Dislikes, 0 AS Liked, 0 AS Disliked
FROM MultiUsers me
JOIN User_Uploads u
JOIN MultiUsers a ON a.MultiUserId = u.MultiUserId AND a.MultiId = me.MultiId
LEFT JOIN Sites s ON s.SiteId = a.SiteId
WHERE me.MultiUserId = @MultiUserId
	AND u.Approved = 0 AND u.Rejected = 0 AND u.Archived = 0 AND u.UploadEndDate IS NOT NULL
	AND me.MultiUserId IN (SELECT MultiUserId FROM Social_Learning_Reviewers)
ORDER BY u.UploadEndDate;
