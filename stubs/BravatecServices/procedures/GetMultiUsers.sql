-- Users of an organisation (optionally only the ids given) with their position.
SELECT mu.MultiUserId, mu.MultiId, mu.SiteId, mu.PositionId, mu.DivisionId, mu.Title, mu.Firstname, mu.Initials, mu.Surname, mu.Email,
	mu.Telephone, mu.Mobile, mu.UserName, mu.StaffId, mu.Active, mu.VirtualUser, mu.Image_Id, mu.Admin, p.Description AS Position
FROM MultiUsers mu
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
WHERE mu.MultiId = @MultiId
	AND (@Active IS NULL OR mu.Active = @Active)
	AND (@MultiUserIds IS NULL OR mu.MultiUserId IN (SELECT value FROM json_each(@MultiUserIds)))
ORDER BY mu.Surname, mu.Firstname;
