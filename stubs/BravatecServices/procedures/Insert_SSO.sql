-- Mints a one-time SSO guid for the session's user, valid for Expiry_Seconds; Key says what it opens
-- ("<SingleId>;<MultiUserId>;newsmedia;<NewsId>" for a news item's media), Client_Guid who asks.
INSERT INTO SSO (Session_Guid, MultiUserId, SingleId, Client_Guid, Key, Created, Expires)
SELECT @NewGuid, nullif(MultiUserId, 0), nullif(SingleId, 0), @Client_Guid, @Key, @Now,
	strftime('%Y-%m-%dT%H:%M:%S', @Now, '+' || coalesce(@Expiry_Seconds, 30) || ' seconds')
FROM UserSessions
WHERE Session_Guid = @Session;
SELECT rowid AS Id, Client_Guid, Key, coalesce(@Expiry_Seconds, 30) AS Expiry_Seconds, Created AS Session_Date, Used AS Utilised_Date,
	Expires AS Expiry_Date, Session_Guid
FROM SSO
WHERE Session_Guid = @NewGuid;
