-- The courses a user may take (those of the organisation) with the user's status in each:
-- Pass, Fail, Incomplete (started) or Not Started, and how far through it the user is.
SELECT p.ProductId, p.CustomCourseId,
	CASE r.Status WHEN 'Passed' THEN 'Pass' WHEN 'Failed' THEN 'Fail' WHEN 'In Progress' THEN 'Incomplete' ELSE 'Not Started' END AS CurrentStatus,
	coalesce(r.Percentage_Complete, 0) AS PercentageComplete
FROM MultiUsers mu
JOIN Products_Used pu ON pu.MultiId = mu.MultiId
JOIN Products p ON p.ProductId = pu.ProductId AND p.Active = 1
LEFT JOIN Course_Results r ON r.MultiUserId = mu.MultiUserId AND r.ProductId = p.ProductId
WHERE mu.MultiUserId = @MultiUserId
ORDER BY p.ProductId;
