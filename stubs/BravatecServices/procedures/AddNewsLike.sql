-- A user likes a news item (once); returns who likes it now.
INSERT OR IGNORE INTO News_Likes (NewsId, MultiUserId, LikeDate) VALUES (@NewsId, @MultiUserId, @Now);
SELECT l.MultiUserId, trim(coalesce(mu.Firstname, '') || ' ' || coalesce(mu.Surname, '')) AS Liker, l.LikeDate
FROM News_Likes l
JOIN MultiUsers mu ON mu.MultiUserId = l.MultiUserId
WHERE l.NewsId = @NewsId
ORDER BY l.LikeDate DESC;
