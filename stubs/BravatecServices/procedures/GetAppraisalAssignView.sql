-- The appraisal assigns of an employee (their own appraisals), newest first.
SELECT * FROM AppraisalAssign_View
WHERE EmployeeMultiUserId = @MultiUserId AND ArchivedDate IS NULL
ORDER BY AssignDate DESC, AppraisalAssignId;
