-- One page (RowFrom..RowTo, counted in users, the user first, then by surname; Filter: part of a name or position) of a user and
-- everyone below, with each one's status on every course of the organisation: CurrentStatus -1 passed, -2 failed,
-- -3 not started, else the percentage of pages done. RecordType 1 course, 2 custom course (ProductId = custom course id).
WITH RECURSIVE managed(SiteId) AS (
	SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @MultiUserId
	UNION
	SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId
),
people AS (
	SELECT mu.MultiUserId, mu.MultiId,
		row_number() OVER (ORDER BY mu.MultiUserId <> @MultiUserId, mu.Surname, mu.Firstname, mu.MultiUserId) AS RowNo
	FROM MultiUsers mu
	WHERE mu.Active = 1 AND (mu.MultiUserId = @MultiUserId OR mu.SiteId IN (SELECT SiteId FROM managed))
		AND (@Filter IS NULL OR @Filter = '' OR (mu.Firstname || ' ' || mu.Surname) LIKE '%' || @Filter || '%'
			OR (SELECT p.Description FROM Positions p WHERE p.PositionId = mu.PositionId) LIKE '%' || @Filter || '%')
)
SELECT pe.MultiUserId, pe.MultiId,
	CASE WHEN p.CustomCourseId > 0 THEN 2 ELSE 1 END AS RecordType,
	CASE WHEN p.CustomCourseId > 0 THEN p.CustomCourseId ELSE p.ProductId END AS ProductId,
	CASE r.Status WHEN 'Passed' THEN '-1' WHEN 'Failed' THEN '-2' WHEN 'In Progress' THEN
		CAST(CAST(round(100.0 * r.Pages_Complete / p.Total_Pages) AS INTEGER) AS TEXT) ELSE '-3' END AS CurrentStatus,
	coalesce(r.Status, 'Not Started') AS ReportStatus
FROM people pe
JOIN Products_Used pu ON pu.MultiId = pe.MultiId
JOIN Products p ON p.ProductId = pu.ProductId AND p.Active = 1
LEFT JOIN Course_Results r ON r.MultiUserId = pe.MultiUserId AND r.ProductId = p.ProductId
WHERE pe.RowNo BETWEEN max(coalesce(@RowFrom, 1), 1) AND coalesce(@RowTo, 25)
ORDER BY pe.RowNo, p.Title;
