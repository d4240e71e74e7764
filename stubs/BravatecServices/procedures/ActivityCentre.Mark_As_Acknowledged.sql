-- Marks the listed activity items of a user as acknowledged (and seen).
UPDATE ActivityCentre_Feed SET Acknowledged = 1, Seen = 1
WHERE User_Id = @User_Id AND User_Type_Id = @User_Type_Id AND Id IN (SELECT value FROM json_each(@IdList));
SELECT changes() AS Updated;
