-- session: none
-- reply: value
-- Exchanges a one-time SSO guid (from the REST sso call or SsoSet) for a new session guid, or nothing.
INSERT INTO UserSessions (Session_Guid, MultiUserId, SingleId, DeviceIdentifier, DeviceType, ApplicationId, Version, Created, Expires)
SELECT @NewGuid, coalesce(MultiUserId, 0), coalesce(SingleId, 0), @DeviceIdentifier, @DeviceType, @ApplicationId, @Version, @Now, @SessionExpires
FROM SSO
WHERE Session_Guid = @Guid AND Used IS NULL AND Expires > @Now;
UPDATE SSO SET Used = @Now WHERE Session_Guid = @Guid AND Used IS NULL AND Expires > @Now;
UPDATE MultiUsers SET LastLogin = @Now WHERE MultiUserId = (SELECT MultiUserId FROM UserSessions WHERE Session_Guid = @NewGuid);
UPDATE Singles SET LastLogin = @Now WHERE SingleId = (SELECT SingleId FROM UserSessions WHERE Session_Guid = @NewGuid);
SELECT Session_Guid FROM UserSessions WHERE Session_Guid = @NewGuid;
