-- Creates (AppraisalObjectiveId 0) or updates an objective of an employee; answers its id.
INSERT INTO Appraisal_Objectives (AppraisalObjectiveId, MultiUserId, CreatedOnAppraisalAssignId, ObjectiveTitle, ObjectiveDescription, ObjectiveType,
	ActionsPast, ActionsFuture, Measure, SupportRequired, EmployeeRating, ManagerRating, Status, CompleteDate, EmployeeComments, ManagerComments,
	CompletionType, TargetCompletionDate, ActualCompletionDate, Active, AmendId, AmendDate)
VALUES (nullif(@AppraisalObjectiveId, 0), @MultiUserId, @CreatedOnAppraisalAssignId, @ObjectiveTitle, @ObjectiveDescription, @ObjectiveType,
	@ActionsPast, @ActionsFuture, @Measure, @SupportRequired, @EmployeeRating, @ManagerRating, @Status, @CompleteDate, @EmployeeComments, @ManagerComments,
	@CompletionType, @TargetCompletionDate, @ActualCompletionDate, coalesce(@Active, 1), @AmendId, @Now)
ON CONFLICT (AppraisalObjectiveId) DO UPDATE SET ObjectiveTitle = excluded.ObjectiveTitle, ObjectiveDescription = excluded.ObjectiveDescription,
	ObjectiveType = excluded.ObjectiveType, ActionsPast = excluded.ActionsPast, ActionsFuture = excluded.ActionsFuture, Measure = excluded.Measure,
	SupportRequired = excluded.SupportRequired, EmployeeRating = excluded.EmployeeRating, ManagerRating = excluded.ManagerRating, Status = excluded.Status,
	CompleteDate = excluded.CompleteDate, EmployeeComments = excluded.EmployeeComments, ManagerComments = excluded.ManagerComments,
	CompletionType = excluded.CompletionType, TargetCompletionDate = excluded.TargetCompletionDate, ActualCompletionDate = excluded.ActualCompletionDate,
	Active = excluded.Active, AmendId = excluded.AmendId, AmendDate = excluded.AmendDate;
SELECT coalesce(nullif(@AppraisalObjectiveId, 0), last_insert_rowid()) AS Id;
