-- Who likes a news item, latest first.
SELECT l.MultiUserId, trim(coalesce(mu.Firstname, '') || ' ' || coalesce(mu.Surname, '')) AS Liker, l.LikeDate
FROM News_Likes l
JOIN MultiUsers mu ON mu.MultiUserId = l.MultiUserId
WHERE l.NewsId = @NewsId
ORDER BY l.LikeDate DESC;
