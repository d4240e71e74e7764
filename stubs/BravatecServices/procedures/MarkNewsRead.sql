-- reply: value
-- Marks a news item read by a user (the first time only).
INSERT OR IGNORE INTO News_Read (NewsId, MultiUserId, Read_Date) VALUES (@NewsId, @MultiUserId, @Now);
SELECT changes() AS Value;
