-- Resets a user's failed attempt at a SCORM course: the attempt is logged in Course_Resets (CreateId: who reset it),
-- its result and answers are removed, so the course starts afresh. Nothing happens when it is not failed.
INSERT INTO Course_Resets (MultiUserId, ProductId, Score, Attempts, CreateId, Reset_Date)
SELECT MultiUserId, ProductId, Score, Attempts, @CreateId, @Now
FROM Course_Results
WHERE MultiUserId = @MultiUserId AND ProductId = @ProductId AND Status = 'Failed';
DELETE FROM Course_Answers WHERE MultiUserId = @MultiUserId AND ProductId = @ProductId
	AND EXISTS (SELECT 1 FROM Course_Results WHERE MultiUserId = @MultiUserId AND ProductId = @ProductId AND Status = 'Failed');
DELETE FROM Course_Results WHERE MultiUserId = @MultiUserId AND ProductId = @ProductId AND Status = 'Failed';
