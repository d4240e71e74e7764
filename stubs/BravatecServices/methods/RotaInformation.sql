-- json: Shifts
-- The rota of a site (Site_MultiId; 0: every site of the session user's organisation) between StartDate and EndDate:
-- one row per person with shifts in that time, with their shifts (AM: starting before noon).
SELECT mu.MultiUserId, mu.Firstname, mu.Surname, mu.PositionId, p.Description AS Position, mu.DivisionId, d.Description AS Division,
	(SELECT json_group_array(json_object('Start', r.Start, 'End', r.End, 'Location_Object_Id', r.SiteId,
		'AM', json(CASE WHEN substr(r.Start, 12, 2) < '12' THEN 'true' ELSE 'false' END)))
	FROM Rota_Shifts r WHERE r.MultiUserId = mu.MultiUserId AND r.Start >= @StartDate AND r.Start < @EndDate
		AND (coalesce(@Site_MultiId, 0) = 0 OR r.SiteId = @Site_MultiId)) AS Shifts,
	row_number() OVER (ORDER BY mu.Surname, mu.Firstname) AS "Order", 0 AS SecondaryOrder
FROM UserSessions s
JOIN MultiUsers me ON me.MultiUserId = s.MultiUserId
JOIN MultiUsers mu ON mu.MultiId = me.MultiId
LEFT JOIN Positions p ON p.PositionId = mu.PositionId
LEFT JOIN Divisions d ON d.DivisionId = mu.DivisionId
WHERE s.Session_Guid = @Session
	AND EXISTS (SELECT 1 FROM Rota_Shifts r WHERE r.MultiUserId = mu.MultiUserId AND r.Start >= @StartDate AND r.Start < @EndDate
		AND (coalesce(@Site_MultiId, 0) = 0 OR r.SiteId = @Site_MultiId))
ORDER BY mu.Surname, mu.Firstname;
