-- Resets a user's failed attempt at a custom course (by its custom course id): the attempt is logged in Course_Resets,
-- its result and answers are removed, so the course starts afresh. Nothing happens when it is not failed.
INSERT INTO Course_Resets (MultiUserId, ProductId, Score, Attempts, CreateId, Reset_Date)
SELECT r.MultiUserId, r.ProductId, r.Score, r.Attempts, (SELECT MultiUserId FROM UserSessions WHERE Session_Guid = @Session), @Now
FROM Course_Results r
JOIN Products p ON p.ProductId = r.ProductId
WHERE r.MultiUserId = @MultiUserId AND p.CustomCourseId = @CustomCourseId AND p.CustomCourseId > 0 AND r.Status = 'Failed';
DELETE FROM Course_Answers WHERE MultiUserId = @MultiUserId
	AND ProductId IN (SELECT ProductId FROM Products WHERE CustomCourseId = @CustomCourseId AND CustomCourseId > 0)
	AND ProductId IN (SELECT ProductId FROM Course_Results WHERE MultiUserId = @MultiUserId AND Status = 'Failed');
DELETE FROM Course_Results WHERE MultiUserId = @MultiUserId AND Status = 'Failed'
	AND ProductId IN (SELECT ProductId FROM Products WHERE CustomCourseId = @CustomCourseId AND CustomCourseId > 0);
