-- The appraisal assigns of an employee (their own appraisals), with the appraisal, the names and the employee's organisation,
-- site and position, newest first.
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
WHERE aa.EmployeeMultiUserId = @MultiUserId AND aa.ArchivedDate IS NULL
ORDER BY aa.AssignDate DESC, aa.AppraisalAssignId;
