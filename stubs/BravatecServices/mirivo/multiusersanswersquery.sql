-- The answers a user gave in a course's exam, in the order given (ProductId may be a custom course id).
SELECT a.MultiUserId, a.Id AS RecordedObjectsId, @ProductId AS ProductId,
	strftime('%Y%m%d', a.Action_Date) AS ActionDate, strftime('%H:%M:%S', a.Action_Date) AS ActionDate_Time,
	a.Reference, a.Value, a.IsCorrect, a.Question
FROM Course_Answers a
JOIN Products p ON p.ProductId = a.ProductId
WHERE a.MultiUserId = @MultiUserId AND (p.ProductId = @ProductId AND p.CustomCourseId = 0 OR p.CustomCourseId = @ProductId)
ORDER BY a.Action_Date, a.Id;
