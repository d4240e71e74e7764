-- The address a user's notifications go to (empty when none is stored).
SELECT coalesce(Email, '') AS Email_Address
FROM MultiUsers
WHERE MultiUserId = @MultiUserId;
