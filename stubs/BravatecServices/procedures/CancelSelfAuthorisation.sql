-- reply: value
-- A user takes back their own sign-off (not once a manager has signed it off).
UPDATE Authorisation_Assigns SET SelfAuthDate = NULL, EmployeeComments = coalesce(@Comments, EmployeeComments)
WHERE AuthorisationAssignId = @AuthorisationAssignId AND MultiUserId = @MultiUserId AND AuthorisedDate IS NULL;
SELECT CASE changes() WHEN 1 THEN 'Success' ELSE 'Not found' END;
