-- reply: value
UPDATE Authorisation_Assigns SET NA = 0
WHERE AuthorisationAssignId = @AuthorisationAssignId AND MultiUserId = @MultiUserId AND AuthorisedDate IS NULL;
SELECT CASE changes() WHEN 1 THEN 'Success' ELSE 'Not found' END;
