-- The organisation of an on-demand user (the app calls this instead of Get_Multi for organisation 93227).
SELECT m.MultiId, m.CompanyName, m.Address1, m.Town, m.Postcode, m.Latitude, m.Longitude, m.BrandingId, m.ManagerOnlyOnlineCerts
FROM MultiUsers mu
JOIN Multis m ON m.MultiId = mu.MultiId
WHERE mu.MultiUserId = @User_Id;
