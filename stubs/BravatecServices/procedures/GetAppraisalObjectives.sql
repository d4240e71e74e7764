-- The active objectives of an employee.
SELECT o.AppraisalObjectiveId, o.MultiUserId, o.CreatedOnAppraisalAssignId, o.ObjectiveTitle, coalesce(o.ObjectiveDescription, '') AS ObjectiveDescription,
	coalesce(o.ObjectiveType, '') AS ObjectiveType, coalesce(o.ActionsPast, '') AS ActionsPast, coalesce(o.ActionsFuture, '') AS ActionsFuture,
	coalesce(o.Measure, '') AS Measure, coalesce(o.SupportRequired, '') AS SupportRequired, o.EmployeeRating, o.ManagerRating, o.Status, o.CompleteDate,
	o.EmployeeComments, o.ManagerComments, o.CompletionType, o.TargetCompletionDate, o.ActualCompletionDate, o.Active
FROM Appraisal_Objectives o
WHERE o.MultiUserId = @MultiUserId AND o.Active = 1
ORDER BY o.AppraisalObjectiveId;
