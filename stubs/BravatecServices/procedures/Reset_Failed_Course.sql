-- Resets a user's failed attempt at a course: the attempt is logged in Course_Resets, its result and answers are removed,
-- so the course starts afresh. Nothing happens when the course is not failed.
INSERT INTO Course_Resets (MultiUserId, ProductId, Score, Attempts, CreateId, Reset_Date)
SELECT r.MultiUserId, r.ProductId, r.Score, r.Attempts, (SELECT MultiUserId FROM UserSessions WHERE Session_Guid = @Session), @Now
FROM Course_Results r
JOIN Products p ON p.ProductId = r.ProductId AND p.CustomCourseId = 0
WHERE r.MultiUserId = @MultiUserId AND r.ProductId = @ProductId AND r.Status = 'Failed';
DELETE FROM Course_Answers WHERE MultiUserId = @MultiUserId AND ProductId = @ProductId
	AND EXISTS (SELECT 1 FROM Course_Results WHERE MultiUserId = @MultiUserId AND ProductId = @ProductId AND Status = 'Failed')
	AND EXISTS (SELECT 1 FROM Products WHERE ProductId = @ProductId AND CustomCourseId = 0);
DELETE FROM Course_Results WHERE MultiUserId = @MultiUserId AND ProductId = @ProductId AND Status = 'Failed'
	AND EXISTS (SELECT 1 FROM Products WHERE ProductId = @ProductId AND CustomCourseId = 0);
