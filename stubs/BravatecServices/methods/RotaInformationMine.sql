-- json: Shifts
-- The session user's own shifts between StartDate and EndDate, at any site (AM: starting before noon).
SELECT mu.MultiUserId, mu.Firstname, mu.Surname, mu.PositionId, p.Description AS Position, mu.DivisionId, d.Description AS Division,
	(SELECT json_group_array(json_object('Start', r.Start, 'End', r.End, 'Location_Object_Id', r.SiteId,
		'AM', json(CASE WHEN substr(r.Start, 12, 2) < '12' THEN 'true' ELSE 'false' END)))
	FROM Rota_Shifts r WHERE r.MultiUserId = mu.MultiUserId AND r.Start >= @StartDate AND r.Start < @EndDate) AS Shifts,
	1 AS "Order", 0 AS SecondaryOrder
FROM UserSessions s
JOIN MultiUsers mu ON mu.MultiUserId = s.MultiUserId
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
LEFT JOIN Divisions d ON d.DivisionId = mu.DivisionId
WHERE s.Session_Guid = @Session;
