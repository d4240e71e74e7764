-- reply: value
-- A user signs off one of their own checklist items (which clears not applicable).
UPDATE Authorisation_Assigns SET SelfAuthDate = @Now, NA = NULL, EmployeeComments = coalesce(@Comments, EmployeeComments)
WHERE AuthorisationAssignId = @AuthorisationAssignId AND MultiUserId = @MultiUserId AND AuthorisedDate IS NULL;
SELECT CASE changes() WHEN 1 THEN 'Success' ELSE 'Not found' END;
