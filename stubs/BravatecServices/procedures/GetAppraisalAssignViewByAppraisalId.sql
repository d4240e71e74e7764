-- The appraisal assigns a user takes part in (as employee, manager or line manager); Exclude 1 leaves out the given
-- appraisal, else only it is listed.
SELECT * FROM AppraisalAssign_View
WHERE @MultiUserId IN (EmployeeMultiUserId, ManagerMultiUserId, LineManagerMultiUserId)
	AND (@AppraisalId IS NULL OR (coalesce(@Exclude, 0) = 1 AND AppraisalId <> @AppraisalId) OR (coalesce(@Exclude, 0) = 0 AND AppraisalId = @AppraisalId))
ORDER BY AssignDate DESC, AppraisalAssignId;
