-- reply: value
-- Starts the session user's social learning post (its file, if any, follows in parts); answers its id.
INSERT INTO User_Uploads (MultiUserId, Title, Description, Category, Tags, FileType, UploadStartDate)
SELECT s.MultiUserId, @Title, @Description, @Category, @Tags, lower(coalesce(@FileType, 'text')), @Now
FROM UserSessions s
WHERE s.Session_Guid = @Session AND s.MultiUserId > 0 AND trim(coalesce(@Title, '')) <> '' AND coalesce(@Category, '') <> '';
SELECT CASE WHEN changes() = 1 THEN last_insert_rowid() ELSE 0 END AS Id;
