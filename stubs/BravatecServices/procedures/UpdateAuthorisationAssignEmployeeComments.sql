-- reply: value
-- The session's user saves their comment on one of their checklist items.
UPDATE Authorisation_Assigns SET EmployeeComments = @EmployeeComment
WHERE AuthorisationAssignId = @AuthorisationAssignId
	AND MultiUserId = (SELECT MultiUserId FROM UserSessions WHERE Session_Guid = @Session);
SELECT CASE changes() WHEN 1 THEN 'Success' ELSE 'Not found' END;
