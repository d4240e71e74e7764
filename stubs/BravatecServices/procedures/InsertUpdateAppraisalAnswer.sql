-- Saves one answer (AppraisalAnswerId 0: new, or the one this user already gave to the question on the assign); answers its id.
INSERT INTO Appraisal_Answers (AppraisalAnswerId, AppraisalAssignId, AppraisalQuestionId, MultiUserId, AnswerValue, Comments, AnswerOveridden, AmendId, AmendDate)
VALUES (nullif(@AppraisalAnswerId, 0), @AppraisalAssignId, @AppraisalQuestionId, @MultiUserId, @AnswerValue, coalesce(@Comments, ''), @AnswerOveridden, @AmendId, @Now)
ON CONFLICT DO UPDATE SET AnswerValue = excluded.AnswerValue, Comments = excluded.Comments, AnswerOveridden = excluded.AnswerOveridden,
	AmendId = excluded.AmendId, AmendDate = excluded.AmendDate;
SELECT AppraisalAnswerId AS Id FROM Appraisal_Answers
WHERE AppraisalAssignId = @AppraisalAssignId AND AppraisalQuestionId = @AppraisalQuestionId AND MultiUserId = @MultiUserId;
