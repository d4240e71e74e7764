-- reply: value
-- Moves an appraisal assign to a new status; "Complete" also records when it was completed.
UPDATE Appraisal_Assigns
SET AppraisalStatus = @Status, AmendId = @AmendId, AmendDate = @Now,
	CompleteDate = CASE WHEN @Status = 'Complete' THEN @Now ELSE CompleteDate END
WHERE AppraisalAssignId = @AppraisalAssignId;
SELECT CASE changes() WHEN 1 THEN 'Success' ELSE 'Not found' END;
