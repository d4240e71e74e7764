-- The active questions of a survey or of one of its sections (or one question by Id).
SELECT q.Id, q.SectionId, q.QuestionTypeId, q.QuestionOrder, q.QuestionDescription, q.Information, q.QuestionParameters, q.Mandatory, q.Active
FROM Generic_SurveyQuestion q
JOIN Generic_SurveySection s ON s.Id = q.SectionId
WHERE (@Id IS NULL OR q.Id = @Id) AND (@SurveyId IS NULL OR s.SurveyId = @SurveyId) AND (@SectionId IS NULL OR q.SectionId = @SectionId)
	AND q.Active = 1
ORDER BY s."Order", q.QuestionOrder;
