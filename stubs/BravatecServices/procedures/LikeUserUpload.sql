-- Keeps the user's like or dislike of a post (at most one of them); both 0 takes the reaction away.
DELETE FROM User_Upload_Likes WHERE UserUploadId = @UserUploadId AND MultiUserId = @MultiUserId AND coalesce(@Like, 0) = 0 AND coalesce(@Dislike, 0) = 0;
INSERT INTO User_Upload_Likes (UserUploadId, MultiUserId, "Like", Dislike, Guid)
SELECT @UserUploadId, @MultiUserId, CASE WHEN @Like = 1 THEN 1 ELSE 0 END, CASE WHEN @Like = 1 THEN 0 ELSE 1 END, @NewGuid
WHERE @Like = 1 OR @Dislike = 1
ON CONFLICT (UserUploadId, MultiUserId) DO UPDATE SET "Like" = excluded."Like", Dislike = excluded.Dislike;
SELECT @UserUploadId AS Id;
