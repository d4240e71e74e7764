-- One user by id (the password stays on the server).
SELECT mu.MultiUserId, mu.MultiId, mu.SiteId, s.Description AS SiteName, mu.PositionId, mu.Title, mu.Firstname, mu.Initials,
	mu.Surname, mu.Email, mu.UserName, mu.StartDate, mu.Active, mu.Admin, mu.CompanyAdmin, mu.CreateId, mu.CreateDate
FROM MultiUsers mu
LEFT JOIN Sites s ON s.SiteId = mu.SiteId
WHERE mu.MultiUserId = @Id;
