-- An organisation.
SELECT MultiId, CompanyName, Address1, Town, Postcode, Latitude, Longitude, BrandingId, ManagerOnlyOnlineCerts
FROM Multis
WHERE MultiId = @MultiId;
