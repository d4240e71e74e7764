-- The site a user works at, with its organisation.
SELECT s.SiteId, s.Description AS CompanyName, m.MultiId, m.CompanyName AS MultiName
FROM MultiUsers mu
JOIN Sites s ON s.SiteId = mu.SiteId
JOIN Multis m ON m.MultiId = s.MultiId
WHERE mu.MultiUserId = @MultiUserId;
