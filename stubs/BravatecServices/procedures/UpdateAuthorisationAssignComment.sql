-- reply: value
-- The session's user (a manager) comments on a checklist item of one of their staff.
UPDATE Authorisation_Assigns SET Comments = @Comment, CommentDate = @Now,
	CommentorId = (SELECT MultiUserId FROM UserSessions WHERE Session_Guid = @Session)
WHERE AuthorisationAssignId = @AuthorisationAssignId;
SELECT CASE changes() WHEN 1 THEN 'Success' ELSE 'Not found' END;
