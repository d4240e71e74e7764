-- The e-learning courses (not custom ones) a user may take, with the user's status in each and how far through it the user is.
SELECT p.ProductId, p.CustomCourseId,
	CASE r.Status WHEN 'Passed' THEN 'Complete' WHEN 'Failed' THEN 'Fail' WHEN 'In Progress' THEN 'Incomplete' ELSE 'Not Started' END AS CurrentStatus,
	coalesce(r.Percentage_Complete, CASE r.Status WHEN 'Passed' THEN 100 ELSE 0 END) AS PercentageComplete
FROM MultiUsers mu
JOIN Products_Used pu ON pu.MultiId = mu.MultiId
JOIN Products p ON p.ProductId = pu.ProductId AND p.Active = 1 AND p.CustomCourseId = 0
LEFT JOIN Course_Results r ON r.MultiUserId = mu.MultiUserId AND r.ProductId = p.ProductId
WHERE mu.MultiUserId = @MultiUserId
ORDER BY p.ProductId;
