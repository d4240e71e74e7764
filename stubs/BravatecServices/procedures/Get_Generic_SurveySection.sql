-- The active sections of a survey (or one section by Id).
SELECT Id, SurveyId, Title, Description, "Order", Active, LiveStartDate, LiveEndDate
FROM Generic_SurveySection
WHERE (@Id IS NULL OR Id = @Id) AND (@SurveyId IS NULL OR SurveyId = @SurveyId) AND Active = 1
ORDER BY "Order", Id;
