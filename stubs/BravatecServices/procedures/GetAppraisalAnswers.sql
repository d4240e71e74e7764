-- The answers given on an appraisal assign; with IncludeLinked 1 also the employee's answers on earlier assigns of the same appraisal.
SELECT an.AppraisalAnswerId, an.AppraisalAssignId, an.AppraisalQuestionId, an.MultiUserId, coalesce(an.AnswerValue, '') AS AnswerValue,
	coalesce(an.Comments, '') AS Comments, an.AnswerOveridden
FROM Appraisal_Answers an
JOIN Appraisal_Assigns aa ON aa.AppraisalAssignId = an.AppraisalAssignId
JOIN Appraisal_Assigns cur ON cur.AppraisalAssignId = @AppraisalAssignId
WHERE an.AppraisalAssignId = @AppraisalAssignId
	OR (coalesce(@IncludeLinked, 0) = 1 AND aa.AppraisalId = cur.AppraisalId AND aa.EmployeeMultiUserId = cur.EmployeeMultiUserId AND aa.AssignDate < cur.AssignDate)
ORDER BY an.AppraisalAnswerId;
