-- reply: value
-- Starts the upload of a how-to video by the session's user; answers its id.
INSERT INTO HowTo_Uploads (MultiUserId, Title, Started)
SELECT MultiUserId, @Title, @Now FROM UserSessions WHERE Session_Guid = @Session AND MultiUserId > 0;
SELECT CASE WHEN changes() = 1 THEN last_insert_rowid() ELSE 0 END;
