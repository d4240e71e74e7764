-- reply: value
-- Creates an appraisal assign, or (AppraisalAssignId given) updates it: the manager, the line manager, the status
-- and the agreed meeting (the values not given are kept).
INSERT INTO Appraisal_Assigns (AppraisalAssignId, AppraisalId, EmployeeMultiUserId, ManagerMultiUserId, LineManagerMultiUserId, AppraisalStatus,
	AssignDate, MeetingDate, MeetingLocation, AmendId, AmendDate)
VALUES (nullif(@AppraisalAssignId, 0), @AppraisalId, @EmployeeMultiUserId, coalesce(@ManagerMultiUserId, 0), @LineManagerMultiUserId,
	coalesce(@AppraisalStatus, 'Awaiting Employee'), coalesce(@AssignDate, @Now), @MeetingDate, @MeetingLocation, @Amend_Id, @Now)
ON CONFLICT (AppraisalAssignId) DO UPDATE SET ManagerMultiUserId = excluded.ManagerMultiUserId,
	LineManagerMultiUserId = coalesce(excluded.LineManagerMultiUserId, LineManagerMultiUserId), AppraisalStatus = excluded.AppraisalStatus,
	MeetingDate = coalesce(excluded.MeetingDate, MeetingDate), MeetingLocation = coalesce(excluded.MeetingLocation, MeetingLocation),
	AmendId = coalesce(excluded.AmendId, AmendId), AmendDate = excluded.AmendDate;
SELECT coalesce(nullif(@AppraisalAssignId, 0), last_insert_rowid());
