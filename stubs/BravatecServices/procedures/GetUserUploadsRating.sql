-- The user's star rating of a post; no row when not rated.
SELECT Rating FROM User_Upload_Ratings WHERE UserUploadId = @UserUploadId AND MultiUserId = @MultiUserId;
