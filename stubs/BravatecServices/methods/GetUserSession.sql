-- reply: object
-- Who the session belongs to: a multi (organisation) user or a single user; the other id is 0.
SELECT MultiUserId, SingleId FROM UserSessions WHERE Session_Guid = @Session;
