-- session: none
-- reply: value
-- Signs in with user name and password (the landing page's public account): a new session guid, or nothing.
INSERT INTO UserSessions (Session_Guid, MultiUserId, SingleId, DeviceIdentifier, DeviceType, ApplicationId, Version, Created, Expires)
SELECT @NewGuid, MultiUserId, 0, @DeviceIdentifier, @DeviceType, @ApplicationId, @Version, @Now, @SessionExpires
FROM MultiUsers
WHERE UserName = @Username AND Password = @Password AND Active = 1;
INSERT INTO UserSessions (Session_Guid, MultiUserId, SingleId, DeviceIdentifier, DeviceType, ApplicationId, Version, Created, Expires)
SELECT @NewGuid, 0, SingleId, @DeviceIdentifier, @DeviceType, @ApplicationId, @Version, @Now, @SessionExpires
FROM Singles
WHERE UserName = @Username AND Password = @Password AND Active = 1
	AND NOT EXISTS (SELECT 1 FROM UserSessions WHERE Session_Guid = @NewGuid);
UPDATE MultiUsers SET LastLogin = @Now WHERE MultiUserId = (SELECT MultiUserId FROM UserSessions WHERE Session_Guid = @NewGuid);
UPDATE Singles SET LastLogin = @Now WHERE SingleId = (SELECT SingleId FROM UserSessions WHERE Session_Guid = @NewGuid);
SELECT Session_Guid FROM UserSessions WHERE Session_Guid = @NewGuid;
