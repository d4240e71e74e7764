-- The surveys and quizzes of an organisation (Display_Type 21: team quiz, 22: individual quiz), or one by Id.
SELECT SurveyId AS Id, Title, Description, Active, Display_Type, LiveStartDate, LiveEndDate
FROM Generic_Survey
WHERE (@Id IS NULL OR SurveyId = @Id)
	AND (@MultiId IS NULL OR MultiId = @MultiId)
	AND (@DisplayType IS NULL OR Display_Type = @DisplayType)
ORDER BY SurveyId;
