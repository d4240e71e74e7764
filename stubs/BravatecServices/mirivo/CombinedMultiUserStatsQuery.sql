-- A user's progress on each course (and custom course: RecordType Custom, ProductId = the custom course id) the user has started.
-- Dates in MIRIVO's form (yyyyMMddTHH:mm:ssZ); times in minutes; PercentQuestionsCorrect is the exam score.
SELECT r.MultiUserId,
	CASE WHEN p.CustomCourseId > 0 THEN p.CustomCourseId ELSE p.ProductId END AS ProductId,
	CASE WHEN p.CustomCourseId > 0 THEN 'Custom' ELSE 'Product' END AS RecordType,
	p.Title AS Description,
	CASE r.Status WHEN 'Passed' THEN 'Pass' WHEN 'Failed' THEN 'Fail' ELSE r.Status END AS CurrentStatus,
	strftime('%Y%m%dT%H:%M:%SZ', r.Last_Accessed) AS ActionDate,
	strftime('%Y%m%dT%H:%M:%SZ', coalesce(r.First_Accessed, r.Last_Accessed)) AS FirstTransactionDate,
	(SELECT strftime('%Y%m%dT%H:%M:%SZ', max(a.Action_Date)) FROM Course_Answers a
		WHERE a.MultiUserId = r.MultiUserId AND a.ProductId = r.ProductId) AS LastQuestionDate,
	CAST(julianday(@Now) - julianday(r.Last_Accessed) AS INTEGER) AS DaysSinceOnline,
	r.Attempts, r.Pages_Complete AS PageCount, p.Total_Pages AS TotalPages,
	round(100.0 * r.Pages_Complete / p.Total_Pages, 1) AS PercentPagesComplete,
	p.Total_Questions AS TotalQuestions,
	(SELECT count(*) FROM Course_Answers a WHERE a.MultiUserId = r.MultiUserId AND a.ProductId = r.ProductId AND a.IsCorrect = 1) AS Correct,
	CAST(r.Score AS REAL) AS PercentQuestionsCorrect,
	p.Pass_Percent AS PassPercent,
	CAST(r.Minutes_Spent AS REAL) AS CourseTime,
	CAST(r.Exam_Minutes AS REAL) AS ExamTime
FROM Course_Results r
JOIN Products p ON p.ProductId = r.ProductId
JOIN MultiUsers mu ON mu.MultiUserId = r.MultiUserId
JOIN Products_Used pu ON pu.MultiId = mu.MultiId AND pu.ProductId = p.ProductId
WHERE r.MultiUserId = @MultiUserId
ORDER BY p.Title;
