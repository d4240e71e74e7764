-- One row: how many of the organisation's courses the user passed, failed, has part done and not started,
-- the average minutes spent on finished courses, the last course opened and the last sign-in (MIRIVO's yyyyMMddTHH:mm:ssZ).
SELECT
	coalesce(sum(r.Status = 'Passed'), 0) AS NoPassed,
	coalesce(sum(r.Status = 'Failed'), 0) AS Failed,
	coalesce(sum(r.Status = 'In Progress'), 0) AS PartComplete,
	coalesce(sum(r.Status IS NULL), 0) AS NotStarted,
	0 AS ProductId,
	coalesce(avg(CASE WHEN r.Status IN ('Passed', 'Failed') THEN r.Minutes_Spent END), 0) AS AverageCompletionTime,
	coalesce((SELECT p.Title FROM Course_Results r2 JOIN Products p ON p.ProductId = r2.ProductId
		WHERE r2.MultiUserId = mu.MultiUserId ORDER BY r2.Last_Accessed DESC LIMIT 1), '') AS LastCourseAccessed,
	coalesce(strftime('%Y%m%dT%H:%M:%SZ', mu.LastLogin), '') AS LastLogin,
	'Summary' AS RecordType
FROM MultiUsers mu
LEFT JOIN Products_Used pu ON pu.MultiId = mu.MultiId
LEFT JOIN Course_Results r ON r.MultiUserId = mu.MultiUserId AND r.ProductId = pu.ProductId
WHERE mu.MultiUserId = @MultiUserId
GROUP BY mu.MultiUserId;
