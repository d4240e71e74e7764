-- Assigns a survey to a user again (repeatable surveys).
INSERT INTO Generic_SurveyAssign (SurveyId, MultiUserId, Status, Percentage_Complete, CreateDate)
SELECT SurveyId, @MultiUserId, 'Not Started', 0, @Now FROM Generic_Survey WHERE SurveyId = @SurveyId AND coalesce(@Active, 1) = 1;
SELECT SurveyAssignId AS Id FROM Generic_SurveyAssign WHERE SurveyAssignId = last_insert_rowid() AND changes() = 1;
