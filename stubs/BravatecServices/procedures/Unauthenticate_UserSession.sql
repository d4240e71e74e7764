-- Ends the listed sessions (the app's stored sessions, at sign-in and sign-out).
UPDATE UserSessions SET Ended = @Now
WHERE Ended IS NULL AND Session_Guid IN (SELECT value FROM json_each(@IdList));
SELECT changes() AS Ended;
