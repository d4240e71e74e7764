-- reply: value
-- A user marks one of their checklist items as not applicable (which clears their sign-off).
UPDATE Authorisation_Assigns SET NA = 1, SelfAuthDate = NULL
WHERE AuthorisationAssignId = @AuthorisationAssignId AND MultiUserId = @MultiUserId AND AuthorisedDate IS NULL;
SELECT CASE changes() WHEN 1 THEN 'Success' ELSE 'Not found' END;
