-- The answers given in a survey assignment (or one answer by Id).
SELECT Id, SurveyAssignId, SurveyQuestionId, Answer, Active, CreateId, AmendId, CreateDate, AmendDate
FROM Generic_SurveyAnswer
WHERE (@Id IS NULL OR Id = @Id) AND (@SurveyAssignId IS NULL OR SurveyAssignId = @SurveyAssignId) AND Active = 1
ORDER BY Id;
