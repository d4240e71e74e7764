-- The questions of an appraisal's sections in their order.
SELECT q.AppraisalQuestionId, q.AppraisalSectionId, q.Name, q.Title, q.Description, q.QuestionType, coalesce(q.QuestionParameters, '') AS QuestionParameters,
	coalesce(q.Target, '') AS Target, q.Mandatory, q.LinkedQuestionId
FROM Appraisal_Questions q
JOIN Appraisal_Sections s ON s.AppraisalSectionId = q.AppraisalSectionId
WHERE s.AppraisalId = @AppraisalId
ORDER BY s.SectionOrder, q.QuestionOrder;
