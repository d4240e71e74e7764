-- A user's course and exam minutes on one course (ProductId may be a custom course id), beside the averages of the user's
-- organisation (Company...) and of every user (Bravatec...) who has a result on it.
SELECT mu.MultiUserId, @ProductId AS ProductId,
	coalesce(r.Minutes_Spent, 0) * 1.0 AS CourseTime,
	coalesce(r.Exam_Minutes, 0) * 1.0 AS ExamTime,
	coalesce((SELECT avg(x.Minutes_Spent) FROM Course_Results x WHERE x.ProductId = p.ProductId), 0) AS BravatecCourseTime,
	coalesce((SELECT avg(x.Minutes_Spent) FROM Course_Results x JOIN MultiUsers xu ON xu.MultiUserId = x.MultiUserId
		WHERE x.ProductId = p.ProductId AND xu.MultiId = mu.MultiId), 0) AS CompanyCourseTime,
	coalesce((SELECT avg(x.Exam_Minutes) FROM Course_Results x WHERE x.ProductId = p.ProductId), 0) AS BravatecExamTime,
	coalesce((SELECT avg(x.Exam_Minutes) FROM Course_Results x JOIN MultiUsers xu ON xu.MultiUserId = x.MultiUserId
		WHERE x.ProductId = p.ProductId AND xu.MultiId = mu.MultiId), 0) AS CompanyExamTime
FROM MultiUsers mu
JOIN Products p ON (p.ProductId = @ProductId AND p.CustomCourseId = 0 OR p.CustomCourseId = @ProductId)
LEFT JOIN Course_Results r ON r.MultiUserId = mu.MultiUserId AND r.ProductId = p.ProductId
WHERE mu.MultiUserId = @MultiUserId;
