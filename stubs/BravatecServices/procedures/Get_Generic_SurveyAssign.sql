-- The assignments of a survey (a quiz a user has started), oldest first, filtered by whichever parameters are given.
SELECT a.SurveyAssignId AS Id, a.SurveyId, a.MultiUserId, mu.Firstname, mu.Surname, 1 AS Active,
	a.MultiUserId AS CreateId, a.CreateDate, a.MultiUserId AS AmendId, a.CreateDate AS AmendDate
FROM Generic_SurveyAssign a
LEFT JOIN MultiUsers mu ON mu.MultiUserId = a.MultiUserId
WHERE (@Id IS NULL OR a.SurveyAssignId = @Id)
	AND (@SurveyId IS NULL OR a.SurveyId = @SurveyId)
	AND (@MultiUserId IS NULL OR a.MultiUserId = @MultiUserId)
ORDER BY a.SurveyAssignId;
