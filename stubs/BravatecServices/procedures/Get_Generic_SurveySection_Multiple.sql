-- The active sections (quiz rounds) of several surveys.
SELECT Id, SurveyId, Title, Description, "Order", Active, LiveStartDate, LiveEndDate
FROM Generic_SurveySection
WHERE SurveyId IN (SELECT value FROM json_each(@SurveyIds)) AND Active = 1
ORDER BY SurveyId, "Order", Id;
