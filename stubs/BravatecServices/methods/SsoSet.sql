-- reply: value
-- Mints a one-time SSO guid for the session's user (course players and web content sign in with it).
-- Key says what it is for; Guid is a free-text description of the caller.
INSERT INTO SSO (Session_Guid, MultiUserId, SingleId, Client_Guid, Key, Created, Expires)
SELECT @NewGuid, nullif(MultiUserId, 0), nullif(SingleId, 0), @Guid, @Key, @Now, strftime('%Y-%m-%dT%H:%M:%S', @Now, '+5 minutes')
FROM UserSessions
WHERE Session_Guid = @Session;
SELECT Session_Guid FROM SSO WHERE Session_Guid = @NewGuid;
