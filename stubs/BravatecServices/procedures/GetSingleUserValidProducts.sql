-- The courses a single user (no organisation) may take, with the user's status in each and how far through it they are.
SELECT p.ProductId,
	CASE s.Status WHEN 'Passed' THEN 'Complete' WHEN 'Failed' THEN 'Fail' WHEN 'In Progress' THEN 'Incomplete' ELSE 'Not Started' END AS CurrentStatus,
	coalesce(s.Percentage_Complete, CASE s.Status WHEN 'Passed' THEN 100 ELSE 0 END) AS PercentageComplete
FROM Single_Products s
JOIN Products p ON p.ProductId = s.ProductId AND p.Active = 1
WHERE s.SingleId = @SingleId
ORDER BY p.ProductId;
