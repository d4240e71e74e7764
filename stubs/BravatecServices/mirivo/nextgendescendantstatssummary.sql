-- One row over everyone below a user (the users at the sites the user manages and below them) and the organisation's courses:
-- how many course places are passed, failed, part done and not started, the share of people who passed every course
-- (PercentCompliant) and who started none (PercentNotStarted), and the most and least used courses (by results).
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @MultiUserId
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
),
people AS (
	SELECT MultiUserId, MultiId FROM MultiUsers
	WHERE Active = 1 AND MultiUserId <> @MultiUserId AND SiteId IN (SELECT SiteId FROM managed)
),
places AS (
	SELECT pe.MultiUserId, p.ProductId, p.CustomCourseId, p.Title, r.Status
	FROM people pe
	JOIN Products_Used pu ON pu.MultiId = pe.MultiId
	JOIN Products p ON p.ProductId = pu.ProductId AND p.Active = 1
	LEFT JOIN Course_Results r ON r.MultiUserId = pe.MultiUserId AND r.ProductId = p.ProductId
),
usage AS (
	SELECT ProductId, CustomCourseId, Title, count(Status) AS Used FROM places GROUP BY ProductId
),
most AS (SELECT * FROM usage ORDER BY Used DESC, Title LIMIT 1),
least AS (SELECT * FROM usage ORDER BY Used, Title LIMIT 1)
SELECT (SELECT count(*) FROM usage) AS TotalCourses,
	(SELECT count(*) FROM places WHERE Status = 'Passed') AS NoPassed,
	(SELECT count(*) FROM places WHERE Status = 'Failed') AS Failed,
	(SELECT count(*) FROM places WHERE Status = 'In Progress') AS PartComplete,
	(SELECT count(*) FROM places WHERE Status IS NULL) AS NotStarted,
	coalesce((SELECT CASE WHEN CustomCourseId > 0 THEN CustomCourseId ELSE ProductId END FROM most), 0) AS MostAccessedProductId,
	coalesce((SELECT CASE WHEN CustomCourseId > 0 THEN CustomCourseId ELSE ProductId END FROM least), 0) AS LeastAccessedProductId,
	coalesce(round(100.0 * (SELECT count(*) FROM people pe WHERE NOT EXISTS (
		SELECT 1 FROM places pl WHERE pl.MultiUserId = pe.MultiUserId AND coalesce(pl.Status, '') <> 'Passed'))
		/ nullif((SELECT count(*) FROM people), 0)), 0) AS PercentCompliant,
	coalesce(round(100.0 * (SELECT count(*) FROM people pe WHERE NOT EXISTS (
		SELECT 1 FROM places pl WHERE pl.MultiUserId = pe.MultiUserId AND pl.Status IS NOT NULL))
		/ nullif((SELECT count(*) FROM people), 0)), 0) AS PercentNotStarted,
	coalesce((SELECT Title FROM most), '') AS MostAccessed,
	coalesce((SELECT Title FROM least), '') AS LeastAccessed,
	coalesce((SELECT CASE WHEN CustomCourseId > 0 THEN 'Custom' ELSE 'Product' END FROM least), '') AS LeastRecordType,
	coalesce((SELECT CASE WHEN CustomCourseId > 0 THEN 'Custom' ELSE 'Product' END FROM most), '') AS MostRecordType;
