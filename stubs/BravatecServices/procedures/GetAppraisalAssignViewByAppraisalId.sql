-- The appraisal assigns a user takes part in (as employee, manager or line manager); Exclude 1 leaves out the given
-- appraisal, else only it is listed. Names and the employee's organisation, site and position come with each.
SELECT a.AppraisalId, aa.AppraisalAssignId, aa.EmployeeMultiUserId, aa.ManagerMultiUserId, e.MultiId, e.MultiId AS EmployeeMultiId,
	aa.ManagerMultiUserId AS ManagerAnswerMuid, e.PositionId AS EmployeePositionId, e.SiteId AS EmployeeSiteId, e.DivisionId AS EmployeeDivisionId,
	m.PositionId AS ManagerPositionId, aa.LineManagerMultiUserId, aa.LineManComments,
	CASE WHEN a.EndDate IS NOT NULL AND a.EndDate < @Now THEN 1 ELSE 0 END AS AppraisalEnded, aa.ArchivedById,
	a.Title, a.Introduction, trim(coalesce(e.Firstname, '') || ' ' || coalesce(e.Surname, '')) AS Employee,
	trim(coalesce(m.Firstname, '') || ' ' || coalesce(m.Surname, '')) AS Manager, aa.AppraisalStatus,
	trim(coalesce(l.Firstname, '') || ' ' || coalesce(l.Surname, '')) AS LineManager, a.IntroVideoUrl, aa.MeetingLocation,
	aa.AssignDate, aa.CompleteDate, aa.MeetingDate, aa.ArchivedDate, a.AppraisalTerm
FROM Appraisal_Assigns aa
JOIN Appraisals a ON a.AppraisalId = aa.AppraisalId
JOIN MultiUsers e ON e.MultiUserId = aa.EmployeeMultiUserId
LEFT JOIN MultiUsers m ON m.MultiUserId = aa.ManagerMultiUserId
LEFT JOIN MultiUsers l ON l.MultiUserId = aa.LineManagerMultiUserId
WHERE @MultiUserId IN (aa.EmployeeMultiUserId, aa.ManagerMultiUserId, aa.LineManagerMultiUserId)
	AND (@AppraisalId IS NULL OR (coalesce(@Exclude, 0) = 1 AND a.AppraisalId <> @AppraisalId) OR (coalesce(@Exclude, 0) = 0 AND a.AppraisalId = @AppraisalId))
ORDER BY aa.AssignDate DESC, aa.AppraisalAssignId;
