-- What the user's organisation uses most. DataSetNames picks the set:
-- TrendingCourses: courses by how many of its users have opened them;
-- TrendingDocuments: resources by how often its users opened them (in the last day, 7, 30, 365 days and ever).
SELECT p.ProductId, count(*) * 1.0 AS UsageCount, p.Title AS Description,
	CASE WHEN p.CustomCourseId > 0 THEN 'Custom' ELSE 'Course' END AS CourseType,
	NULL AS ResourceId, NULL AS ResourceType, NULL AS Filename, NULL AS ThumbnailResourceId, NULL AS Active,
	NULL AS Last1Day, NULL AS Last7Days, NULL AS Last30Days, NULL AS Last365Days, NULL AS AllTime
FROM MultiUsers me
JOIN MultiUsers mu ON mu.MultiId = me.MultiId
JOIN Course_Results r ON r.MultiUserId = mu.MultiUserId
JOIN Products p ON p.ProductId = r.ProductId
WHERE me.MultiUserId = @MultiUserId AND @DataSetNames = 'TrendingCourses'
GROUP BY p.ProductId
UNION ALL
SELECT NULL, NULL, res.Description, NULL,
	res.ResourceId, res.ResourceType, res.FileName, res.ThumbnailResourceId, res.Active,
	sum(v.Viewed_Date >= strftime('%Y-%m-%dT%H:%M:%S', @Now, '-1 days')),
	sum(v.Viewed_Date >= strftime('%Y-%m-%dT%H:%M:%S', @Now, '-7 days')),
	sum(v.Viewed_Date >= strftime('%Y-%m-%dT%H:%M:%S', @Now, '-30 days')),
	sum(v.Viewed_Date >= strftime('%Y-%m-%dT%H:%M:%S', @Now, '-365 days')),
	count(*)
FROM MultiUsers me
JOIN MultiUsers mu ON mu.MultiId = me.MultiId
JOIN Resource_Views v ON v.MultiUserId = mu.MultiUserId
JOIN Resources res ON res.ResourceId = v.ResourceId AND res.Active = 1
WHERE me.MultiUserId = @MultiUserId AND @DataSetNames = 'TrendingDocuments'
GROUP BY res.ResourceId
ORDER BY 2 DESC, 14 DESC;
