-- A user's training timeline: the courses of the organisation the user has started (Supplier *BRAVATEC e-Learning, or
-- *BRAVATEC e-Learning Custom with the custom course id), the news the user read, the resources the user viewed (ProductId =
-- ResourceId, first and last view) and the user's active external training records (ProductId = TrainingRecordId). Dates in MIRIVO's form (yyyyMMdd).
SELECT r.MultiUserId, CASE WHEN p.CustomCourseId > 0 THEN p.CustomCourseId ELSE p.ProductId END AS ProductId,
	p.Title AS Description,
	CASE r.Status WHEN 'Passed' THEN 'Pass' WHEN 'Failed' THEN 'Fail' ELSE 'Part Complete' END AS Outcome,
	CASE WHEN p.CustomCourseId > 0 THEN '*BRAVATEC e-Learning Custom' ELSE '*BRAVATEC e-Learning' END AS Supplier,
	strftime('%Y%m%d', coalesce(r.First_Accessed, r.Last_Accessed)) AS StartDate,
	strftime('%Y%m%d', r.Last_Accessed) AS EndDate
FROM Course_Results r
JOIN Products p ON p.ProductId = r.ProductId
JOIN MultiUsers mu ON mu.MultiUserId = r.MultiUserId
JOIN Products_Used pu ON pu.MultiId = mu.MultiId AND pu.ProductId = p.ProductId
WHERE r.MultiUserId = @MultiUserId
UNION ALL
SELECT nr.MultiUserId, n.NewsId, n.NewsTitle, 'Read', '*BRAVATEC e-Learning News',
	strftime('%Y%m%d', nr.Read_Date), strftime('%Y%m%d', nr.Read_Date)
FROM News_Read nr
JOIN News n ON n.NewsId = nr.NewsId
WHERE nr.MultiUserId = @MultiUserId
UNION ALL
SELECT v.MultiUserId, v.ResourceId, r.Description, 'Viewed', '*BRAVATEC e-Learning Resource',
	strftime('%Y%m%d', min(v.Viewed_Date)), strftime('%Y%m%d', max(v.Viewed_Date))
FROM Resource_Views v
JOIN Resources r ON r.ResourceId = v.ResourceId
WHERE v.MultiUserId = @MultiUserId
GROUP BY v.MultiUserId, v.ResourceId
UNION ALL
SELECT t.MultiUserId, t.TrainingRecordId, t.Description, t.Outcome, t.Supplier,
	strftime('%Y%m%d', t.StartDate), strftime('%Y%m%d', t.EndDate)
FROM TrainingRecords t
WHERE t.MultiUserId = @MultiUserId AND t.Active = 1;
