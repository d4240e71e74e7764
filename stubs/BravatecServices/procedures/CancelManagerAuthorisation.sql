-- reply: value
-- A manager takes back a sign-off.
UPDATE Authorisation_Assigns SET AuthorisedById = NULL, AuthorisedDate = NULL
WHERE AuthorisationAssignId = @AuthorisationAssignId AND AuthorisedDate IS NOT NULL;
SELECT CASE changes() WHEN 1 THEN 'Success' ELSE 'Not found' END;
