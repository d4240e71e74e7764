-- Keeps the user's star rating (1 to 5) of a post.
INSERT INTO User_Upload_Ratings (UserUploadId, MultiUserId, Rating) VALUES (@UserUploadId, @MultiUserId, @Rating)
ON CONFLICT (UserUploadId, MultiUserId) DO UPDATE SET Rating = excluded.Rating;
SELECT @UserUploadId AS Id;
