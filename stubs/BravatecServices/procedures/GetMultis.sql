-- The organisations with the given ids.
SELECT MultiId, CompanyName, Address1, Town, Postcode, Latitude, Longitude, ManagerOnlyOnlineCerts
FROM Multis
WHERE MultiId IN (SELECT value FROM json_each(@MultiIds))
ORDER BY CompanyName;
