-- The users of an organisation who hold a role (optionally only active ones), with their position; SiteId 0: no site (head office).
SELECT mu.MultiUserId, mu.MultiId, coalesce(mu.SiteId, 0) AS SiteId, mu.PositionId, mu.DivisionId, mu.Title, mu.Firstname, mu.Surname,
	mu.Email, mu.Telephone, mu.Mobile, mu.StaffId, mu.Active, mu.VirtualUser, p.Description AS Position
FROM MultiUser_Roles r
JOIN MultiUsers mu ON mu.MultiUserId = r.MultiUserId AND mu.MultiId = @MultiId
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
WHERE r.RoleId = @RoleId AND (@Active IS NULL OR mu.Active = @Active)
ORDER BY mu.Surname, mu.Firstname;
