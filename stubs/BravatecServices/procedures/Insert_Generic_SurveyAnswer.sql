-- Saves the answer to a question of a survey assignment (a second answer replaces the first); the assignment is then in progress.
UPDATE Generic_SurveyAnswer SET Answer = @Answer, Active = coalesce(@Active, 1), AmendId = @AmendId, AmendDate = @Now
WHERE SurveyAssignId = @SurveyAssignId AND SurveyQuestionId = @SurveyQuestionId;
INSERT INTO Generic_SurveyAnswer (SurveyAssignId, SurveyQuestionId, Answer, Active, CreateId, AmendId, CreateDate, AmendDate)
SELECT @SurveyAssignId, @SurveyQuestionId, @Answer, coalesce(@Active, 1), @AmendId, @AmendId, @Now, @Now
WHERE changes() = 0;
UPDATE Generic_SurveyAssign SET Status = CASE WHEN Status = 'Not Started' THEN 'In Progress' ELSE Status END,
	Percentage_Complete = (SELECT 100 * count(DISTINCT a.SurveyQuestionId) / max(1, (SELECT count(*) FROM Generic_SurveyQuestion q
			JOIN Generic_SurveySection s ON s.Id = q.SectionId WHERE s.SurveyId = Generic_SurveyAssign.SurveyId AND q.Active = 1))
		FROM Generic_SurveyAnswer a WHERE a.SurveyAssignId = @SurveyAssignId)
WHERE SurveyAssignId = @SurveyAssignId;
SELECT Id FROM Generic_SurveyAnswer WHERE SurveyAssignId = @SurveyAssignId AND SurveyQuestionId = @SurveyQuestionId;
