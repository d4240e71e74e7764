-- Notes when the user first opened a post.
INSERT OR IGNORE INTO User_Upload_Views (UserUploadId, MultiUserId, ReadDate) VALUES (@UserUploadId, @MultiUserId, @Now);
SELECT @UserUploadId AS Id;
