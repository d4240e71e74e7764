-- reply: value
-- A manager signs off a checklist item of one of their staff.
UPDATE Authorisation_Assigns SET AuthorisedById = @ManagerMultiUserId, AuthorisedDate = @Now, NA = NULL
WHERE AuthorisationAssignId = @AuthorisationAssignId AND MultiUserId <> @ManagerMultiUserId;
SELECT CASE changes() WHEN 1 THEN 'Success' ELSE 'Not found' END;
