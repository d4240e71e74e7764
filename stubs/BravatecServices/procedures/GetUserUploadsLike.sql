-- The user's like or dislike (1 or 0) of a post; no row when neither.
SELECT "Like", Dislike FROM User_Upload_Likes WHERE UserUploadId = @UserUploadId AND MultiUserId = @MultiUserId;
