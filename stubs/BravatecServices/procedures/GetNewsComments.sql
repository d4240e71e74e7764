-- The active comments on a news item, oldest first, with the commenter's name.
SELECT c.NewsCommentsId, c.NewsId, c.MultiUserId, c.Comments, c.CommentDate,
	trim(coalesce(mu.Firstname, '') || ' ' || coalesce(mu.Surname, '')) AS Commenter, c.Active
FROM News_Comments c
JOIN MultiUsers mu ON mu.MultiUserId = c.MultiUserId
WHERE c.NewsId = @NewsId AND c.Active = 1
ORDER BY c.CommentDate, c.NewsCommentsId;
