-- The courses (and custom courses) a user may take, with the user's status and how far through each one they are.
SELECT CASE WHEN p.CustomCourseId > 0 THEN 0 ELSE p.ProductId END AS ProductId, p.CustomCourseId,
	CASE r.Status
		WHEN 'Passed' THEN CASE WHEN p.CustomCourseId > 0 THEN 'Pass' ELSE 'Complete' END
		WHEN 'Failed' THEN 'Fail'
		WHEN 'In Progress' THEN 'Part Complete'
		ELSE 'Not Started' END AS CurrentStatus,
	CAST(round(100.0 * coalesce(r.Pages_Complete, 0) / p.Total_Pages) AS INTEGER) AS PercentageComplete
FROM MultiUsers mu
JOIN Products_Used pu ON pu.MultiId = mu.MultiId
JOIN Products p ON p.ProductId = pu.ProductId AND p.Active = 1
LEFT JOIN Course_Results r ON r.MultiUserId = mu.MultiUserId AND r.ProductId = p.ProductId
WHERE mu.MultiUserId = @MultiUserId
ORDER BY p.Title;
