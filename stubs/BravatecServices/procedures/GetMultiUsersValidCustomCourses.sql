-- The organisation's own (custom) courses a user may take, with the user's status (Pass when passed) and progress.
SELECT p.CustomCourseId AS CustomCoursesId,
	CASE r.Status WHEN 'Passed' THEN 'Pass' WHEN 'Failed' THEN 'Fail' WHEN 'In Progress' THEN 'Incomplete' ELSE 'Not Started' END AS CurrentStatus,
	r.Percentage_Complete AS PercentageComplete
FROM MultiUsers mu
JOIN Products_Used pu ON pu.MultiId = mu.MultiId
JOIN Products p ON p.ProductId = pu.ProductId AND p.Active = 1 AND p.CustomCourseId > 0
LEFT JOIN Course_Results r ON r.MultiUserId = mu.MultiUserId AND r.ProductId = p.ProductId
WHERE mu.MultiUserId = @MultiUserId
ORDER BY p.CustomCourseId;
