-- reply: value
-- A user takes back their like of a news item.
DELETE FROM News_Likes WHERE NewsId = @NewsId AND MultiUserId = @MultiUserId;
SELECT changes() AS Value;
